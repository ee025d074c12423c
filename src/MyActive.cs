/*
 * Shows the player entity's active ability as an icon, a hotkey label and a bar that fills as the
 * cooldown runs out.
 */
using Assets.Code;
using Code.Core.Client.UI.Scripts;
using Assets.Code.Generic;
using Assets.Code.UI.Settings;
using UnityEngine;

public class MyActive : MonoBehaviour
{
    public tk2dSlicedSprite slided;
	public Icon icon;
    public tk2dTextMesh HotKey;

    private Vector2 maxTile;
    public static MyActive Instance;

    void Awake()
    {
        Instance = this;
    }

    void Start()
    {
        // The width set in the scene is taken as the full bar length.
        maxTile = slided.dimensions;
    }

    void OnEnable()
    {
        if(PlayerController.Instance != null)
        {
            var livingEntity = PlayerController.Instance.CurrentLivingEntity;
            // Hotkey and icon are read only on enable, so later changes appear only after the
            // object is re-enabled.
            HotKey.text = ((KeyCode) Controls.Instance.Get(Controls.Setting.Action2)).ToString();

            if (livingEntity != null && livingEntity.Active != null)
            {
                icon.Texture = livingEntity.Active.Icon;
            }
        }
    }

    void Update()
    {
        if (PlayerController.Instance != null)
        {
            var livingEntity = PlayerController.Instance.CurrentLivingEntity;

            if (livingEntity != null && livingEntity.Active != null)
            {
                // Fill is elapsed cooldown over full cooldown: Cooldown 10 with 4 left gives 0.6
                // of maxTile.x.
                slided.dimensions = new Vector2((livingEntity.Active.Cooldown - livingEntity.ActiveCooldown) / livingEntity.Active.Cooldown * maxTile.x, maxTile.y);
            }
        }
    }

    public void WasActivated()
    {
    }
}
