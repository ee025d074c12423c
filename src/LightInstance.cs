/*
 * Keeps a light's active state and shadow mode in step with the Graphics settings, applied at
 * Start and again on each quality or setting event until OnDestroy unsubscribes. It is active at
 * quality 2 or higher, and has hard shadows only above 2 with sunshafts over 0.5.
 */
using UnityEngine;
using Assets.Code.GameLogic.UI.Settings;
using Graphics = Assets.Code.GameLogic.UI.Settings.Graphics;

public class LightInstance : MonoBehaviour {

    // Use this for initialization
    void Start () {
        QualityCHange(Graphics.Quality);
        Graphics.OnQualityChange += QualityCHange;
        Graphics.OnChange += GraphicsOnOnChange;
    }

    private void GraphicsOnOnChange(Graphics.Setting setting, float f)
    {
        if (setting == Graphics.Setting.SUNSHAFTS)
        {
            GetComponent<Light>().shadows = Graphics.Quality > 2 && Graphics.Get(Graphics.Setting.SUNSHAFTS) > 0.5f ? LightShadows.Hard:LightShadows.None;
        }
    }

    private void QualityCHange(int obj)
    {
        gameObject.SetActive(obj > 1);
        GetComponent<Light>().shadows = obj > 2 && Graphics.Get(Graphics.Setting.SUNSHAFTS) > 0.5f ? LightShadows.Hard : LightShadows.None;
    }

    void OnDestroy()
    {
        Graphics.OnQualityChange -= QualityCHange;
        Graphics.OnChange -= GraphicsOnOnChange;
    }
}
