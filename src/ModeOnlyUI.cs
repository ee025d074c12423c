/*
 * Shows its first child only in the chosen game mode, or in every mode when Mode is ALL.
 */
using Assets.Code.GameLogic.UI.Settings;
using UnityEngine;

[ExecuteInEditMode]
public class ModeOnlyUI : MonoBehaviour
{
    public Gameplay.Mode Mode;

    void Update()
    {
        if (!Application.isPlaying)
        {
            // In the editor, a Root child is created if none exists, so play mode has a child at
            // index 0 to toggle.
            if (transform.childCount == 0)
            {
                GameObject root = new GameObject("Root");
                root.transform.parent = transform;
                root.transform.localScale = Vector3.one;
                root.transform.localPosition = Vector3.zero;
                root.transform.localRotation = Quaternion.identity;
            }
        }
        else
        {
            transform.GetChild(0).gameObject.SetActive(Gameplay.Instance.GameMode == Mode || Mode == Gameplay.Mode.ALL);
        }
    }

    void OnValidate()
    {
        // The object's name shows its mode, e.g. [Survival] only.
        name = "[" + Mode + "] only";
    }
}
