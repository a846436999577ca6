using System;
using System.Linq;
using VRage.ObjectBuilders;

namespace VRage.Game.ObjectBuilder
{
    /// <summary>
    /// Registers the object builders of the loaded assemblies that build on this library, so that
    /// builders declared outside it (plug-ins, game assemblies) are read and written as xsi:type.
    /// </summary>
    public class MyGlobalTypeMetadata
    {
        public static MyGlobalTypeMetadata Static = new MyGlobalTypeMetadata();

        public void Init(bool includeDictionary = true)
        {
            string name = typeof(MyObjectBuilder_Base).Assembly.GetName().Name;
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
                if (!assembly.IsDynamic && assembly.GetReferencedAssemblies().Any(r => r.Name == name))
                    MyObjectBuilderSerializer.RegisterFromAssembly(assembly);
        }
    }
}
