/*
 * A non-generic Queue that stores object references, so it charges 24 plus one pointer size per
 * slot or item when built and one pointer per Enqueue.
 */
using System;
using System.Runtime.CompilerServices;
using VRage.Library.Compiler;

namespace VRage.Scripting.MemorySafeTypes
{
	public sealed class MemorySafeQueue : System.Collections.Queue
	{
		public MemorySafeQueue()
			: base()
		{
			IlInjector.AddMemoryUsage(24);
		}

		public MemorySafeQueue(int capacity)
			: base(capacity)
		{
			IlInjector.AddMemoryUsage(24 + IntPtr.Size * capacity);
		}

		public MemorySafeQueue(System.Collections.ICollection col)
			: base(col)
		{
			IlInjector.AddMemoryUsage(24 + IntPtr.Size * Count);
		}

		public MemorySafeQueue(int capacity, float growFactor)
			: base(capacity, growFactor)
		{
			IlInjector.AddMemoryUsage(24 + IntPtr.Size * capacity);
		}

		/// <summary>
		/// Enqueue is virtual in the base Queue, so this override is charged even when called
		/// through a Queue reference.
		/// </summary>
		public override void Enqueue(object value)
		{
			base.Enqueue(value);
			IlInjector.AddMemoryUsage(IntPtr.Size);
		}
	}
}
