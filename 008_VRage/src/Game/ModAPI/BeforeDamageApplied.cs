using VRage.Components.Interfaces;

namespace VRage.Game.ModAPI {
    /// <inheritdoc cref="IMyDamageSystem.RegisterBeforeDamageHandler"/>
    public delegate void BeforeDamageApplied(ref MyDamageInformation info);
}
