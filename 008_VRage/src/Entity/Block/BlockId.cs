/*
 * Identifies a grid block by one 64-bit unsigned value, and equality, hashing and text output all
 * depend on that value alone. TryGetObject asks a MyGridDataComponent for the matching MyBlock.
 * The non-generic interface version casts its argument to that component and returns the block as
 * object. XML reading and writing use decimal text, while ToString uses hex, so the two text forms
 * differ.
 */
namespace VRage.Entity.Block
{
    using System.Collections.Generic;
    using System.Xml.Schema;
    using System.Xml.Serialization;
    using VRage.Collections;
    using VRage.Components.Entity.CubeGrid;
    using VRage.Network;
    using VRage.Scene;
    using VRage.Serialization;

    [RpcSerializable]
    public struct BlockId : IMyObjectIdentifier<MyGridDataComponent, MyBlock>, IMyObjectIdentifier, IXmlSerializable
    {
        /// <summary>
        /// Compares only m_value, the same rule as Equals and GetHashCode, so hashed collections
        /// give the same result with either.
        /// </summary>
        private sealed class ValueEqualityComparer : IEqualityComparer<BlockId>
        {
            bool IEqualityComparer<BlockId>.Equals(BlockId x, BlockId y)
            {
                return x.m_value == y.m_value;
            }

            int IEqualityComparer<BlockId>.GetHashCode(BlockId obj)
            {
                return obj.m_value.GetHashCode();
            }
        }

        [DefaultComparer]
        public static readonly IEqualityComparer<BlockId> Comparer = new ValueEqualityComparer();

        /// <summary>
        /// The id whose value is zero.
        /// </summary>
        public static readonly BlockId Null = 0L;

        [Serialize]
        ulong m_value;
        [NoSerialize]
        public ulong Value { get { return m_value; } }

        public BlockId(ulong value)
        {
            m_value = value;
        }

        /// <summary>
        /// Keeps the bits unchanged, so -1 becomes 0xFFFFFFFFFFFFFFFF rather than failing.
        /// </summary>
        public static implicit operator BlockId(long BlockId)
        {
            return new BlockId((ulong)BlockId);
        }

        public static implicit operator BlockId(ulong BlockId)
        {
            return new BlockId(BlockId);
        }

        public bool TryGetObject(MyGridDataComponent gridData, out MyBlock instance)
        {
            return gridData.TryGetBlock(this, out instance);
        }

        bool IMyObjectIdentifier.TryGetObject(object gridData, out object instance)
        {
            MyBlock block;
            if (TryGetObject((MyGridDataComponent)gridData, out block))
            {
                instance = block;
                return true;
            }
            else
            {
                // An out parameter must be assigned on every path, so a failed lookup yields null.
                instance = null;
                return false;
            }
        }

        #region Equality and Hash code
        public bool Equals(BlockId other)
        {
            return m_value == other.m_value;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
            {
                return false;
            }

            // Matches only a boxed BlockId, so a boxed ulong with the same value gives false.
            return obj is BlockId && Equals((BlockId)obj);
        }

        public override int GetHashCode()
        {
            return m_value.GetHashCode();
        }

        public static bool operator ==(BlockId left, BlockId right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(BlockId left, BlockId right)
        {
            return !left.Equals(right);
        }
        #endregion
        public override string ToString()
        {
            // Zero-padded to sixteen hex digits, so 255 prints as 00000000000000FF.
            return m_value.ToString("X16");
        }

        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(System.Xml.XmlReader reader)
        {
            var s = reader.ReadString();
            // Expects decimal text as WriteXml writes it, not the hex form from ToString.
            m_value = ulong.Parse(s);
            reader.Read(); // Move to the next id.
        }

        public void WriteXml(System.Xml.XmlWriter writer)
        {
            // Decimal, so 255 is written as "255" and ReadXml parses it back to the same value.
            writer.WriteString(m_value.ToString());
        }
    }
}
