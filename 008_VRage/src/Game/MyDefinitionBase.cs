/*
 * Holds a definition's id, enabled flag and owning package, and converts it to and from an object
 * builder. The public Init records the package and log context, then calls the virtual Init that
 * subclasses extend. GetObjectBuilder reverses this, and the IMyObject members route serialization
 * through both paths.
 */
using VRage.Core;
using VRage.Data;
using VRage.Utils;
using VRage.ObjectBuilders;
using VRage.Game.Definitions;
using VRage.Scene;
using VRage.Engine;
using VRage.Logging;
using VRageMath;
using VRageRender.Animations;

namespace VRage.Game
{
    [MyDefinitionType(typeof(MyObjectBuilder_DefinitionBase))]
    public class MyDefinitionBase : IMyObject
    {
        public MyDefinitionId Id;
        public IApplicationPackage Package;
        /// <summary>
        /// Shared by every definition; SetLog must run before any Init, since Init writes
        /// Log.Context.
        /// </summary>
        protected static NamedLogger Log;

        public bool Enabled = true;

        internal static void SetLog(ILogger logger) {
            Log = new NamedLogger(logger);
        }

        public void Init(MyObjectBuilder_DefinitionBase builder, IApplicationPackage modContext)
        {
            Package = modContext;
            Log.Context = builder;
            Init(builder);
        }

        /// <summary>
        /// Overrides that skip this base call leave Id and Enabled unchanged.
        /// </summary>
        protected virtual void Init(MyObjectBuilder_DefinitionBase builder)
        {
            Id = builder.Id;
            Enabled = builder.Enabled;
        }

        public virtual MyObjectBuilder_DefinitionBase GetObjectBuilder()
        {
            MyObjectBuilder_DefinitionBase myObjectBuilder_DefinitionBase;
            myObjectBuilder_DefinitionBase = MyDefinitionFactory.Get().CreateObjectBuilder<MyObjectBuilder_DefinitionBase>(this);
            myObjectBuilder_DefinitionBase.Id = Id;
            myObjectBuilder_DefinitionBase.Enabled = Enabled;
            return myObjectBuilder_DefinitionBase;
        }

        public override string ToString() {
            // Main-package or package-less definitions print only their id; others print the
            // package name, a slash, then the id.
            if (Package == null || Package.IsMain)
                return Id.ToString();
            return $"{Package.Name}/{Id.ToString()}";
        }

        #region IMyObject

        MyDefinitionId IMyObject.DefinitionId => Id;
        IMyObjectIdentifier IMyObject.Id => Id;
        bool IMyObject.NeedsSerialize => true;

        /// <summary>
        /// Builders of other types are ignored; this path skips the public Init, so Package and
        /// Log.Context stay unchanged.
        /// </summary>
        void IMyObject.Deserialize(MyObjectBuilder_Base builder)
        {
            var obj = builder as MyObjectBuilder_DefinitionBase;
            if (obj != null)
                Init(obj);
        }

        MyObjectBuilder_Base IMyObject.Serialize()
        {
            return GetObjectBuilder();
        }

        #endregion
    }
}
