using System;

namespace VRage.Game.Definitions
{
    /// <summary>
    /// Ties a definition class to the object builder it is made from.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class MyDefinitionTypeAttribute : Attribute
    {
        public readonly Type ObjectBuilderType;
        public readonly Type PostProcessor;

        public MyDefinitionTypeAttribute(Type objectBuilderType, Type postProcessor = null)
        {
            ObjectBuilderType = objectBuilderType;
            PostProcessor = postProcessor;
        }
    }
}
