using VRage;
using VRage.Library.Collections;
using VRageMath;

namespace VRage.Components.Entity.CubeGrid
{
    /// <summary>
    /// Counts occupied cubes in a list of 2D planes, based on which the grid is divided.
    /// </summary>
    public class MyGridDataBlockPlaneCounter
    {
        /// <summary>
        /// Each list holds one counter per plane along its axis, indexed by the plane coordinate,
        /// which may be negative.
        /// </summary>
        private readonly MyPNList<int> m_xBlockCounter = new MyPNList<int>();
        private readonly MyPNList<int> m_yBlockCounter= new MyPNList<int>();
        private readonly MyPNList<int> m_zBlockCounter = new MyPNList<int>();

        /// <summary>
        /// Minimum index in space of all planes. Min.X is smallest X etc.
        /// </summary>
        public Vector3I Min { get { return new Vector3I(m_xBlockCounter.MinIndex, m_yBlockCounter.MinIndex, m_zBlockCounter.MinIndex); } }

        /// <summary>
        /// Maxmimum index in space of all planes. Max.X is largest X etc.
        /// </summary>
        public Vector3I Max { get { return new Vector3I(m_xBlockCounter.MaxIndex, m_yBlockCounter.MaxIndex, m_zBlockCounter.MaxIndex); } }

        /// <summary>
        /// Extends the counter to accomodate the given index
        /// </summary>
        public void GrowToIndex(Vector3I index)
        {
            m_xBlockCounter.GrowToIndex(index.X);
            m_yBlockCounter.GrowToIndex(index.Y);
            m_zBlockCounter.GrowToIndex(index.Z);
        }

        /// <summary>
        /// Callers must grow the counter to cover pos first; this only increments the three plane
        /// counters that contain the cell.
        /// </summary>
        public void Add(Vector3I pos)
        {
            m_xBlockCounter[pos.X]++;
            m_yBlockCounter[pos.Y]++;
            m_zBlockCounter[pos.Z]++;
        }

        /// <summary>
        /// Removing a cell that was never added drives its plane counters negative, and TryShrink
        /// then keeps those planes.
        /// </summary>
        public void Remove(Vector3I pos)
        {
            m_xBlockCounter[pos.X]--;
            m_yBlockCounter[pos.Y]--;
            m_zBlockCounter[pos.Z]--;
        }

        /// <summary>
        /// Pops empty planes from each end of every axis until an occupied plane is reached. The
        /// negative side stops before index 0 and the positive side stops below 0, so index 0
        /// itself is never popped.
        /// </summary>
        public void TryShrink()
        {
            while (m_xBlockCounter.MinIndex < 0 && m_xBlockCounter[m_xBlockCounter.MinIndex] == 0)
                m_xBlockCounter.PopNegative();
            while (m_xBlockCounter.MaxIndex >= 0 && m_xBlockCounter[m_xBlockCounter.MaxIndex] == 0)
                m_xBlockCounter.PopPositive();

            while (m_yBlockCounter.MinIndex < 0 && m_yBlockCounter[m_yBlockCounter.MinIndex] == 0)
                m_yBlockCounter.PopNegative();
            while (m_yBlockCounter.MaxIndex >= 0 && m_yBlockCounter[m_yBlockCounter.MaxIndex] == 0)
                m_yBlockCounter.PopPositive();

            while (m_zBlockCounter.MinIndex < 0 && m_zBlockCounter[m_zBlockCounter.MinIndex] == 0)
                m_zBlockCounter.PopNegative();
            while (m_zBlockCounter.MaxIndex >= 0 && m_zBlockCounter[m_zBlockCounter.MaxIndex] == 0)
                m_zBlockCounter.PopPositive();
        }

        public void Clear()
        {
            m_xBlockCounter.Clear();
            m_yBlockCounter.Clear();
            m_zBlockCounter.Clear();
        }
    }
}
