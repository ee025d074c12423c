using Assets.Code;
using UnityEngine;

public class MyHealth : MonoBehaviour
{
    public tk2dSlicedSprite slided;
    public tk2dTextMesh label;

    private Vector2 maxTile;
    public static MyHealth Instance;

    void Awake()
    {
        Instance = this;
        maxTile = slided.dimensions;
    }

    void Update()
    {
        if (PlayerController.Instance != null)
        {
            var livingEntity = PlayerController.Instance.CurrentLivingEntity;

            if (livingEntity != null && livingEntity.MaxHealth > 0)
            {
                slided.dimensions = new Vector2(Mathf.Clamp01(livingEntity.Health / livingEntity.MaxHealth) * maxTile.x, maxTile.y);
                label.text = Mathf.CeilToInt(livingEntity.Health) + " / " + Mathf.CeilToInt(livingEntity.MaxHealth);
            }
        }
    }
}
