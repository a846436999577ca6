/*
 * Wraps ArrayList so that construction and growth report an estimated byte cost to
 * IlInjector.AddMemoryUsage: a flat 24 for the object plus IntPtr.Size per reference slot. Add and
 * Insert charge one slot only after the base call returns, so a throwing call charges nothing, and
 * range additions are funneled through InsertRange, which charges by the change in Count.
 */
using System;
using System.Collections;
using VRage.Library.Compiler;

namespace VRage.Scripting.MemorySafeTypes
{
    public sealed class MemorySafeArrayList : ArrayList
    {
        public MemorySafeArrayList() : base()
        {
            IlInjector.AddMemoryUsage(24); // Base object overhead estimate

        }

        public MemorySafeArrayList(int capacity) : base(capacity)
        {
            // Charges for the requested capacity, not for stored items; on a 64-bit process
            // capacity 10 costs 24 + 8 * 10 = 104.
            IlInjector.AddMemoryUsage(24 + (IntPtr.Size * capacity)); // Base overhead + array allocation
        }

        public MemorySafeArrayList(ICollection collection) : base(collection)
        {
            IlInjector.AddMemoryUsage(24 + (IntPtr.Size * Count)); // Base overhead + copied elements
        }

        public override int Add(object value)
        {
            var result = base.Add(value);
            IlInjector.AddMemoryUsage(IntPtr.Size); // Reference size
            return result;
        }

        public override void Insert(int index, object value)
        {
            base.Insert(index, value);
            IlInjector.AddMemoryUsage(IntPtr.Size); // Reference size
        }

        public override void AddRange(ICollection collection)
        {
            // Routing through InsertRange keeps the range charge in one place, computed from the
            // Count difference.
            InsertRange(Count, collection);
        }

        public override void InsertRange(int index, ICollection c)
        {
            int oldCount = Count;
            base.InsertRange(index, c);
            IlInjector.AddMemoryUsage(IntPtr.Size * (Count - oldCount)); // Reference size per added element
        }
    }
}
