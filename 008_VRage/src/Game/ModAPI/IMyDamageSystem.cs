/*
 * Registers destroy, before-damage and after-damage handlers, each with an integer priority; the
 * before-damage delegate receives the damage information by ref.
 */
using System;
using VRage.Components.Interfaces;

namespace VRage.Game.ModAPI {
    public interface IMyDamageSystem {
        void RegisterDestroyHandler(int priority, Action<MyDamageInformation> handler);
        void RegisterBeforeDamageHandler(int priority, BeforeDamageApplied handler);
        void RegisterAfterDamageHandler(int priority, Action<MyDamageInformation> handler);
    }
}
