using Assets.Code;
using UnityEngine;

public class PlaytimeBar : MonoBehaviour
{
    public tk2dTextMesh PointsLabel;
    public tk2dTextMesh FishLabel;

    public static PlaytimeBar Instance;

    void Awake()
    {
        Instance = this;
    }

    void Update()
    {
        PointsLabel.text = PlayerCurrency.Amount + " points";
        var livingEntity = PlayerController.Instance != null ? PlayerController.Instance.CurrentLivingEntity : null;
        FishLabel.text = livingEntity != null ? livingEntity.name.Replace("(Clone)", string.Empty) : string.Empty;
    }
}
