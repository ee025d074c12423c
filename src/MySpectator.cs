using UnityEngine;

public class MySpectator : MonoBehaviour
{
    public tk2dTextMesh label;

    public static MySpectator Instance;

    void Awake()
    {
        Instance = this;
        gameObject.SetActive(SpectateController.Instance != null && SpectateController.Instance.enabled);
    }

    void Update()
    {
        var entity = SpectateController.Instance != null ? SpectateController.Instance.SpectatingEntity : null;
        label.text = entity != null ? "Spectating: " + entity.name.Replace("(Clone)", string.Empty) + " (level " + entity.Level + ")" : "Spectating";
    }
}
