/*
 * Sizes the experience bar to the player entity's share of required experience, e.g. 30 of 120
 * gives a quarter of the width captured in Start.
 */
using Assets.Code;
using Assets.Code.GameLogic.UI.Settings;
using UnityEngine;
using Gameplay = Assets.Code.GameLogic.UI.Settings.Gameplay;

public class MyExperience : MonoBehaviour
{
    public tk2dSlicedSprite tiled;

    private Vector2 maxTile;
    public static MyExperience Instance;

    void Awake()
    {
        Instance = this;
    }

    void Start()
    {
        maxTile = tiled.dimensions;
    }


    void Update()
    {
        if (PlayerController.Instance != null)
        {
            var livingEntity = PlayerController.Instance.CurrentLivingEntity;

            if (livingEntity != null)
            {
                tiled.dimensions = new Vector2(livingEntity.Experience / livingEntity.GetRequiredExp() * maxTile.x, maxTile.y);

                if (livingEntity.Level == Gameplay.Instance[Gameplay.I.MaxLevel])
                {
                    // At max level the bar deactivates itself. Update then stops running, so the
                    // bar stays hidden until other code re-enables it.
                    gameObject.SetActive(false);
                }
            }

        }
    }

}
