using System;
using VRage.Entity;
using VRage.Entity.EntityComponents;
using VRage.Game.Entity;
using VRage.ObjectBuilders.Components;
using VRage.ObjectBuilders.Definitions;
using VRage.ObjectBuilders.Interface;
using VRage.Scene;
using VRageMath;
using VRageMath.PackedVector;
using VRageRender;
using VRageRender.Messages;

namespace VRage.Components.Interfaces
{
    /// <summary>
    /// Delegate for damage taken events
    /// </summary>
    /// <param name="damageInformation">Damage information</param>
    public delegate void DamageTakenDelegate(MyDamageInformation damageInformation);

    /// <summary>
    /// Interface for anything in the game that can take damage.
    /// </summary>
    public interface IMyDamageReceiver
    {
        /// <summary>
        /// Called when entity is just taking damage
        /// </summary>
        event DamageTakenDelegate DamageTaken;

        /// <summary>
        /// Do damage to the receiver
        /// </summary>
        /// <param name="di">Damage information</param>
        bool DoDamage(MyDamageInformation di);
    }
}
