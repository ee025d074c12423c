using Assets.Code;
using Code.Core.Client.UI.Scripts;
using UnityEngine;

public class MyPassive : MonoBehaviour
{
    public Icon icon;

    public static MyPassive Instance;

    void Awake()
    {
        Instance = this;
    }

    void OnEnable()
    {
        if (PlayerController.Instance != null)
        {
            var livingEntity = PlayerController.Instance.CurrentLivingEntity;

            if (livingEntity != null && livingEntity.Passive != null)
            {
                icon.Texture = livingEntity.Passive.Icon;
            }
        }
    }
}
