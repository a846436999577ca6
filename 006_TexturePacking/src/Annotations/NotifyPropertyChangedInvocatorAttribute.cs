using System;

namespace TexturePacking.Annotations
{
	/// <summary>
	/// Marks a method that raises PropertyChanged; code analysis reads it, nothing at run time.
	/// </summary>
	[AttributeUsage(AttributeTargets.Method)]
	public sealed class NotifyPropertyChangedInvocatorAttribute : Attribute
	{
	}
}
