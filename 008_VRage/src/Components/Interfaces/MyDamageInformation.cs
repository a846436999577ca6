/*
 * Holds one damage event with live entity references. The companion struct swaps those references
 * for entity ids and resolves the ids back to entities through a scene. A null reference becomes
 * id 0 on the way out, and each id is looked up again on the way back.
 */
using VRage.Game.Entity;
using VRage.Game.ModAPI;
using VRage.Scene;

namespace VRage.Components.Interfaces
{
    public struct MyDamageInformation
    {
        public float Amount;
        public VRage.Utils.MyStringHash Type;
        public MyEntity Attacker;
        public MyHitInfo? HitInfo;
        public MyEntity DamagedEntity;
        public long DamagedSecondaryId;

        /// <summary>
        /// The constructor always leaves DamagedEntity null and DamagedSecondaryId 0, so callers
        /// must assign both separately when they matter.
        /// </summary>
        public MyDamageInformation(float amount, VRage.Utils.MyStringHash type, MyEntity attacker = null, MyHitInfo? hitInfo = null)
        {
            Attacker = attacker;
            Amount = amount;
            Type = type;
            DamagedEntity = null;
            DamagedSecondaryId = 0;
            HitInfo = hitInfo;
        }
    }

    public struct MyDamageInformationSerializable
    {
        public long DamagedEntityId;
        public long DamagedSecondaryId;
        public long AttackerId;
        public float Amount;
        public VRage.Utils.MyStringHash Type;
        public MyHitInfo? HitInfo;

        public MyDamageInformationSerializable(MyDamageInformation di)
        {
            // A null entity reference is stored as id 0 here, and the same happens for the other
            // reference on the next line.
            DamagedEntityId = di.DamagedEntity != null ? di.DamagedEntity.EntityId : 0;
            AttackerId = di.Attacker != null ? di.Attacker.EntityId : 0;
            Amount = di.Amount;
            Type = di.Type;
            DamagedSecondaryId = di.DamagedSecondaryId;
            // HitInfo and the other value fields are copied as they are; only the two entity
            // references are turned into ids.
            HitInfo = di.HitInfo;
        }

        /// <summary>
        /// The lookups' boolean results are not checked, so each entity field takes whatever the
        /// scene's TryGetEntity writes to its out value, including for id 0 or an id no longer in
        /// the scene.
        /// </summary>
        public MyDamageInformation Deserialize(MyScene scene)
        {
            scene.TryGetEntity((EntityId)DamagedEntityId, out var entity);
            scene.TryGetEntity((EntityId)AttackerId, out var attacker);
            return new MyDamageInformation
            {
                Amount = this.Amount,
                Attacker = attacker,
                DamagedEntity = entity,
                DamagedSecondaryId = DamagedSecondaryId,
                HitInfo = HitInfo,
                Type = Type
            };
        }
    }
}
