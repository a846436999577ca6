using System;
using VRage.Components;
using VRage.Game.Common;

namespace VRage.Game.Components
{
	/// <summary>
	/// Inherited is false, so each derived component class needs its own attribute.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class, Inherited = false)]
	public class MyComponentAttribute : MyFactoryTagAttribute, IComponentAttribute
	{
		public bool CommonRoot = false;
		/// <summary>
		/// Specifies if there can only exist one instance of this component type on an entity container. Additional inserts will destroy the previous instance.
		/// </summary>
		public bool ForceUnique = false;
		/// <summary>
		/// Allows for the engine to create dependencies of this type as a fallback, the anticipated use is adding dependencies on grid components.
		/// </summary>
		public bool AllowAutomaticCreation = false;
		internal bool Computed;
		internal Type UniqueParent;
		internal Type DefinitionType;
		internal bool DefinitionRequired = false;

		public MyComponentAttribute(Type objectBuilderType) : base(objectBuilderType, true) { }

		/// <summary>
		/// Constuctor for serializable entity components that don't have an object builder.
		/// </summary>
		public MyComponentAttribute() : base(null, true)
		{ }

		/// <summary>
		/// The component type is the type that the factory tag produces.
		/// </summary>
		Type IComponentAttribute.ComponentType { get { return ProducedType; } }
		Type IComponentAttribute.DefaultImplementation { get { return null; } }
		/// <summary>
		/// Dependency creation is allowed only when AllowAutomaticCreation is set on the attribute.
		/// </summary>
		bool IComponentAttribute.AllowDependencyCreation { get { return AllowAutomaticCreation; } }
		void IComponentAttribute.Init(Type annotatedType) { }
	}

	[AttributeUsage(AttributeTargets.Class)]
	public class MyDefinitionRequiredAttribute : MyComponentDefinitionTypeAttribute
	{
		/// <summary>
		/// Always passes required as true, so the annotated component cannot be created without
		/// this definition type.
		/// </summary>
		public MyDefinitionRequiredAttribute(Type definitionType) : base(definitionType, true)
		{
			DefinitionType = definitionType;
		}
	}

	public class MyComponentDefinitionTypeAttribute : Attribute
	{
		public Type DefinitionType;
		public bool Required;
		/// <summary>
		/// Required defaults to false, so this attribute on its own marks the definition type as
		/// optional.
		/// </summary>
		public MyComponentDefinitionTypeAttribute(Type definitionType, bool required = false)
		{
			DefinitionType = definitionType;
			Required = required;
		}
	}
}
