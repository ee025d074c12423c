/*
 * Keeps its GameObject only in the matching game mode: in play, Awake destroys it unless the
 * Gameplay singleton's GameMode equals Mode or Mode is all. Edit-mode Awake and OnDestroy skip the
 * base logic, and OnValidate renames the object after its mode.
 */
using Assets.Code.GameLogic.UI.Settings;
using UnityEngine;

// ReSharper disable once CheckNamespace
public class ModeOnly : Assets.Code.Thing
{
    public Gameplay.Mode Mode;

    protected override void Awake()
    {
        if (!Application.isPlaying) return;
        base.Awake();
        if (Assets.Code.Libaries.Generic.JsonMonoSingleton<Gameplay, Gameplay.B, Gameplay.S, Gameplay.I, Gameplay.F>.Instance.GameMode != Mode && Mode != Gameplay.Mode.all)
            Destroy(this.gameObject);
    }

    void OnValidate()
    {
        name = "[" + Mode + "] only";
    }

    protected override void OnDestroy()
    {
        if (!Application.isPlaying) return;
        base.OnDestroy();
    }
}
