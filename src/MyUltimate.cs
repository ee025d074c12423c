using Assets.Code;
using Code.Core.Client.UI.Scripts;
using UnityEngine;

public class MyUltimate : MonoBehaviour
{
    public Icon icon;

    public static MyUltimate Instance;

    void Awake()
    {
        Instance = this;
    }

    void OnEnable()
    {
        if (PlayerController.Instance != null)
        {
            var livingEntity = PlayerController.Instance.CurrentLivingEntity;

            if (livingEntity != null && livingEntity.Ultimate != null)
            {
                icon.Texture = livingEntity.Ultimate.Icon;
            }
        }
    }

    void Update()
    {
        var livingEntity = PlayerController.Instance != null ? PlayerController.Instance.CurrentLivingEntity : null;
        if (livingEntity == null || livingEntity.Ultimate == null)
        {
            gameObject.SetActive(false);
        }
    }
}
