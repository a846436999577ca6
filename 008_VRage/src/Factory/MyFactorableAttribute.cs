/*
 * Tags a class or interface with an object factory type for metadata indexing. It reports that
 * factory as the target type, and the first generic argument of the factory's closed
 * MyObjectFactory<,> base as the attribute type.
 */
using System;
using VRage.Logging;
using VRage.Meta;

namespace VRage.Factory
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface, Inherited = false)]
    public class MyFactorableAttribute : MyAttributeMetadataIndexerAttributeBase
    {
        readonly Type m_factoryType;
        readonly Type m_attributeType;

        /// <summary>
        /// MyFactorable attribute constructor.
        /// </summary>
        /// <param name="factoryType">Factory type. Can be any type derived from MyObjectFactory&lt;IObjectBuilder, Type&gt;</param>
        public MyFactorableAttribute(Type factoryType)
        {
            m_factoryType = factoryType;
            {
                var baseType = typeof(MyObjectFactory<,>);
                if (!m_factoryType.IsInstanceOfGenericType(baseType))
                {
                    MyLog.Default.Error("Type {0} is not an object factory", factoryType.Name);
                    // When the type is not a factory, AttributeType stays null while TargetType
                    // still returns the type that was passed in.
                    return;
                }
                // Climbs the base-type chain to the closed MyObjectFactory<,> so that its first
                // type argument can be read.
                while (!(factoryType.IsGenericType && factoryType.GetGenericTypeDefinition() == baseType))
                    factoryType = factoryType.BaseType;

                m_attributeType = factoryType.GenericTypeArguments[0];
            }
        }

        public override Type AttributeType
        {
            get { return m_attributeType; }
        }

        public override Type TargetType
        {
            get { return m_factoryType; }
        }
    }
}
