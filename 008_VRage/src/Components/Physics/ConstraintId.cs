/*
 * Identifies a physics constraint by the ids of its two attachment components. It resolves back to
 * the live constraint by looking up both components in a scene, finding the constraint group of
 * the left one, and reading the link data between the pair. Equality and hashing compare Left with
 * Left and Right with Right, so an id with the sides swapped is a different id.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using VRage.Collections;
using VRage.Network;
using VRage.Scene;

namespace VRage.Components.Physics
{
    /// <summary>
    /// A constraint id as constructed by the left and right resources.
    /// </summary>
    [RpcSerializable]
    [DebuggerDisplay("{Left}, {Right}")]
    public struct ConstraintId : IMyObjectIdentifier<MyScene, MyConstraint>, IMyObjectIdentifier
    {
        public readonly EntityComponentId Left;
        public readonly EntityComponentId Right;

        public ConstraintId(MyConstraintAttachmentComponent left, MyConstraintAttachmentComponent right)
        {
            Left = left.Id;
            Right = right.Id;
        }

        public bool TryGetObject(MyScene scene, out MyConstraint instance)
        {
            instance = null;
            MyConstraintAttachmentComponent left;
            MyConstraintAttachmentComponent right;
            // Both components must still be in the scene; if either is missing, instance stays
            // null and false is returned.
            if (!scene.TryGetComponent(Left, out left) || !scene.TryGetComponent(Right, out right)) return false;

            // The group is found from the left component only; a null group means that component
            // belongs to no constraint group.
            var group = scene.Groups<MyPhysicsConstraintGroup>().Get(left);
            if (group == null) return false;
            MyConstraint data;
            if (!group.TryGetLinkData(left, right, out data)) return false;

            instance = data;
            return true;
        }

        bool IMyObjectIdentifier.TryGetObject(object container, out object instance)
        {
            MyConstraint value;
            // The cast throws InvalidCastException if the container is not a MyScene, instead of
            // returning false.
            if (TryGetObject((MyScene)container, out value))
            {
                instance = value;
                return true;
            }

            instance = null;
            return false;
        }

        /// <summary>
        /// Since left and right are given and never changed, orientation shouldn't be needed when comparing out-of-scope
        /// </summary>
        [DefaultComparer]
        public static readonly IEqualityComparer<ConstraintId> Comparer = new LeftRightEqualityComparer();

        private sealed class LeftRightEqualityComparer : IEqualityComparer<ConstraintId>
        {
            public bool Equals(ConstraintId x, ConstraintId y)
            {
                return x.Left.Equals(y.Left) && x.Right.Equals(y.Right);
            }

            public int GetHashCode(ConstraintId obj)
            {
                unchecked
                {
                    // Multiplying Left's hash by the odd prime 397 before the XOR makes (a, b) and
                    // (b, a) usually hash differently. Unchecked lets the multiplication wrap
                    // instead of throwing in a checked build.
                    return (obj.Left.GetHashCode() * 397) ^ obj.Right.GetHashCode();
                }
            }
        }

        public bool Equals(ConstraintId other)
        {
            return Left.Equals(other.Left) && Right.Equals(other.Right);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            // Only a boxed ConstraintId can compare equal; any other type gives false.
            return obj is ConstraintId && Equals((ConstraintId)obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // This uses the same formula as the comparer, so both kinds of hashing agree with
                // Equals.
                return (Left.GetHashCode() * 397) ^ (Right.GetHashCode());
            }
        }

        public static bool operator ==(ConstraintId left, ConstraintId right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(ConstraintId left, ConstraintId right)
        {
            return !left.Equals(right);
        }

        public override string ToString()
        {
            return "{" + Left + ", " + Right + "}";
        }
    }
}
