/*
 * Base component for effects on a living entity: subclasses set up state in Initialize, change the
 * entity each tick in Apply using the stack count and time step, and undo it in Deinitialize.
 */
using UnityEngine;

public abstract class ABuff : MonoBehaviour
{
    public Texture2D Icon;
    
    [Multiline(10)]
    public string Description;


    public float Duration = 1;
    public Color Color = Color.white;

    public abstract void Initialize(Assets.Code.LivingEntity e);

    public abstract void Apply(Assets.Code.LivingEntity e, int stack, float delta = -1);
    public abstract void Deinitialize(Assets.Code.LivingEntity e);
    public virtual bool CanStack { get { return true; } }

    public virtual bool HasTime { get { return true; } }
    /// <summary>
    /// Lets a buff end early, whatever time it has left.
    /// </summary>
    public virtual bool NeedsToBeRemoved(Assets.Code.LivingEntity e) { return false; }
    public virtual float GetProgress(Assets.Code.LivingEntity e) { return 1; }
}
