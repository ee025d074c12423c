using Assets.Code;
using UnityEngine;

public class MyLevel : MonoBehaviour
{
    public tk2dTextMesh label;

    public static MyLevel Instance;

    void Awake()
    {
        Instance = this;
    }

    void Update()
    {
        if (PlayerController.Instance != null && PlayerController.Instance.CurrentLivingEntity != null)
        {
            label.text = "Level " + PlayerController.Instance.CurrentLivingEntity.Level;
        }
    }
}
