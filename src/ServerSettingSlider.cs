/*
 * A slider for one float ServerSettings entry, stored as a 0–1 fraction and shown mapped onto
 * MinValue..MaxValue.
 */
using Assets.Code.GameLogic.UI.Server;
using Assets.Code.Libaries;
using UnityEngine;

public class ServerSettingSlider : MonoBehaviour
{
    public tk2dSlicedSprite background;
    public tk2dSlicedSprite Slider;
    public tk2dTextMesh TextMesh;
    public Assets.Code.GameLogic.UI.Server.ServerSettings.F Setting;

    public float MinValue = 0;
    public float MaxValue = 100;

    void Start()
    {
        Slider.transform.localPosition = new Vector3(
            background.dimensions.x * background.scale.x / 20 * Assets.Code.GameLogic.UI.Server.ServerSettings.Instance[Setting], 0, 0);

    }

    void LateUpdate()
    {
        // The track is width*scale/20 long; on a 10-unit track, x=2.5 gives 0.25, and values
        // outside the track are clamped to 0 or 1.
        Assets.Code.GameLogic.UI.Server.ServerSettings.Instance[Setting] = Mathf.Clamp01(Slider.transform.localPosition.x /
                                        (background.dimensions.x * background.scale.x / 20));
        Slider.transform.localPosition = new Vector3(
            background.dimensions.x * background.scale.x / 20 * Assets.Code.GameLogic.UI.Server.ServerSettings.Instance[Setting], 0, 0);
        // A fraction of 0.25 shows as "25" when MinValue is 0 and MaxValue is 100, and as "12"
        // when they are 10 and 20 (12.5 truncated).
        TextMesh.text = (int) (MinValue + (MaxValue - MinValue) *
                               Assets.Code.GameLogic.UI.Server.ServerSettings.Instance[Setting]) + "";
    }
}
