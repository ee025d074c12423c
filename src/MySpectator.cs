using Assets.Code.GameLogic.UI;
using UnityEngine;

public class MySpectator : MonoBehaviour
{
    public tk2dTextMesh label;

    public static MySpectator Instance;

    void Awake()
    {
        Instance = this;
        gameObject.SetActive(SpectateButton.IsSpectating);
    }

    void Update()
    {
        var entity = SpectateController.Instance.SpectatingEntity;
        label.text = entity != null ? "Spectating: " + entity.name.Replace("(Clone)", string.Empty) + " (level " + entity.Level + ")" : "Spectating";
    }
}
