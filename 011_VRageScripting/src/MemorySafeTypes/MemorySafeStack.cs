/*
 * A non-generic Stack that charges 24 plus one pointer size per slot or item when built, and one
 * pointer after each Push.
 */
using System;
using System.Runtime.CompilerServices;
using VRage.Library.Compiler;

namespace VRage.Scripting.MemorySafeTypes
{
	public sealed class MemorySafeStack : System.Collections.Stack
	{
		public MemorySafeStack()
			: base()
		{
			IlInjector.AddMemoryUsage(24);
		}

		public MemorySafeStack(int capacity)
			: base(capacity)
		{
			IlInjector.AddMemoryUsage(24 + IntPtr.Size * capacity);
		}

		public MemorySafeStack(System.Collections.ICollection col)
			: base(col)
		{
			IlInjector.AddMemoryUsage(24 + IntPtr.Size * Count);
		}

		/// <summary>
		/// Push is virtual in the base Stack, so calls through a Stack reference are charged too.
		/// </summary>
		public override void Push(object value)
		{
			base.Push(value);
			IlInjector.AddMemoryUsage(IntPtr.Size);
		}
	}
}
