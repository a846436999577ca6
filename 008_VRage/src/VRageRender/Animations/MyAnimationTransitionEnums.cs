namespace VRageRender.Animations
{
    /// <summary>
    /// How the target state's animation starts when a transition is taken.
    /// </summary>
    public enum MyAnimationTransitionSyncType
    {
        Restart,
        Synchronize,
        NoSynchronization
    }

    /// <summary>
    /// Blending curve of a transition over its time.
    /// </summary>
    public enum MyAnimationTransitionCurve
    {
        Smooth,
        Linear,
        EaseIn,
        EaseOut
    }
}
