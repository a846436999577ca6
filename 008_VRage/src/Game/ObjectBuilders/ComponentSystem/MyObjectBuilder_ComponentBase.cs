/*
 * Empty abstract bases that place component and session builders in the builder hierarchy. Each
 * class repeats ProtoContract and MyObjectBuilderDefinition itself. The two component definition
 * bases derive from the definition base, so they carry its Id and Enabled.
 */
using ProtoBuf;
using VRage.ObjectBuilders;

namespace VRage.Game.ObjectBuilders.ComponentSystem
{
    [ProtoContract]
    [MyObjectBuilderDefinition]
    public abstract class MyObjectBuilder_ComponentBase : MyObjectBuilder_Base
    {
    }

    [ProtoContract]
    [MyObjectBuilderDefinition]
    public abstract class MyObjectBuilder_EntityComponent : MyObjectBuilder_ComponentBase
    {
    }

    /// <summary>
    /// Lives in the ComponentSystem namespace but derives from the definition base rather than from
    /// MyObjectBuilder_ComponentBase.
    /// </summary>
    [ProtoContract]
    [MyObjectBuilderDefinition]
    public abstract class MyObjectBuilder_ComponentDefinitionBase : MyObjectBuilder_DefinitionBase
    {
    }
}

namespace VRage.Game
{
    [ProtoContract]
    [MyObjectBuilderDefinition]
    public abstract class MyObjectBuilder_EntityComponentDefinition : MyObjectBuilder_DefinitionBase
    {
    }

    [ProtoContract]
    [MyObjectBuilderDefinition]
    public abstract class MyObjectBuilder_SessionComponent : MyObjectBuilder_Base
    {
    }

    /// <summary>
    /// Reads and writes the definitions of a MyObjectBuilder_Definitions, each with its own builder type.
    /// </summary>
    public class MyDefinitionXmlSerializer : VRage.Serialization.Xml.MyAbstractXmlSerializer<MyObjectBuilder_DefinitionBase>
    {
    }
}
