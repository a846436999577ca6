/*
 * Holds a physical model definition: model paths, a physical material, a color shift range and a
 * mass. Init copies these from the builder, but MassProperties stays empty until the nested
 * handler's AfterLoad runs on workers once the definitions are loaded. That step reads the model's
 * collision shape, approximates each leaf shape by its bounding box at the material's density, and
 * then rescales the result to a user-given mass if there is one. Unload calls Cleanup on every
 * definition of this type in the set.
 */
namespace VRage.Definitions
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using global::ObjectBuilders.Definitions.GUI;
    using VRage.Components;
    using VRage.Definitions.Engine;
    using VRage.Game;
    using VRage.Game.Definitions;
    using VRage.Game.Models;
    using VRage.Library.Collections;
    using VRage.Logging;
    using VRage.ParallelWorkers;
    using VRageMath;

    [MyDefinitionType(typeof(MyObjectBuilder_PhysicalModelDefinition), typeof(PhysicalModelDefinitionHandler)), MyDefinitionGroup, MyDependency(typeof(MyPhysicalMaterialDefinition))]
    public class MyPhysicalModelDefinition : MyVisualDefinitionBase
    {
        public string Model;
        public List<string> AdditionalModels;
        public MyPhysicalMaterialDefinition PhysicalMaterial;
        public Vector3 MinColorShift;
        public Vector3 MaxColorShift;
        public bool UseModelIntersection;
        /// <summary>
        /// Empty after Init; filled only by the handler's AfterLoad, and Mass reads it.
        /// </summary>
        public Havok.HkMassProperties MassProperties;
        /// <summary>
        /// Zero when the builder gives no mass, which InitMassProperties treats as no override.
        /// </summary>
        private float m_userDefinedMass;
        /// <summary>
        /// -1 marks the id as not yet resolved, and ModelId fills it in on first use.
        /// </summary>
        private int m_modelId = -1;

        protected override void Init(MyObjectBuilder_DefinitionBase builder)
        {
            base.Init(builder);
            MyObjectBuilder_PhysicalModelDefinition definition = (MyObjectBuilder_PhysicalModelDefinition) builder;
            this.Model = definition.Model;
            // Always a list after Init, even when the builder has none, so AllLinkedModels and
            // callers can iterate it.
            this.AdditionalModels = new List<string>();
            if (definition.AdditionalModels != null)
            {
                foreach (string str in definition.AdditionalModels)
                {
                    this.AdditionalModels.Add(str);
                }
            }
            this.PhysicalMaterial = MyDefinitionManager.Get<MyPhysicalMaterialDefinition>(definition.PhysicalMaterial, false);
            if (this.PhysicalMaterial == null)
            {
                MyDefinitionBase.Log.Error($"Invalid material '{definition.PhysicalMaterial}' for {definition.Id}");
                // Falls back to the first loaded material of this type, which is still null if
                // none is loaded; GetShapeMassProperties then uses density 1.
                this.PhysicalMaterial = MyDefinitionManager.GetOfType<MyPhysicalMaterialDefinition>().FirstOrDefault<MyPhysicalMaterialDefinition>();
            }
            this.m_userDefinedMass = definition.Mass.GetValueOrDefault();
            this.MassProperties = new Havok.HkMassProperties();
            // An absent shift becomes the zero vector, so both bounds default to no color change.
            this.MinColorShift = (Vector3) (definition.MinColorShift ?? (ColorDefinitionHSV) Vector3.Zero);
            this.MaxColorShift = (Vector3) (definition.MaxColorShift ?? (ColorDefinitionHSV) Vector3.Zero);
            this.UseModelIntersection = definition.UseModelIntersection.GetValueOrDefault();
        }

        /// <summary>
        /// Falls back to a 1 kg unit cube when there is no path, no valid collision shape or a
        /// non-positive computed mass, so later scaling never divides by zero.
        /// </summary>
        private static Havok.HkMassProperties InitMassProperties(string modelPath, float userDefinedMass, MyPhysicalMaterialDefinition physicalMaterial)
        {
            Havok.HkMassProperties shapeMassProperties;
            if (string.IsNullOrEmpty(modelPath))
            {
                shapeMassProperties = InitDefaultMassProperties();
            }
            else
            {
                // Only metadata and physics data are requested; if no model data comes back, the
                // null-conditional leaves the shape null and the default is used.
                Havok.HkShape? collisionShape = MyModels.GetModelOnlyData(modelPath, new MyModel.LoadDataEnum?(MyModel.LoadDataEnum.Metadata | MyModel.LoadDataEnum.Physics))?.CollisionShape;
                if ((collisionShape == null) || !collisionShape.Value.IsValid)
                {
                    shapeMassProperties = InitDefaultMassProperties();
                }
                else
                {
                    shapeMassProperties = GetShapeMassProperties(collisionShape.Value, physicalMaterial);
                    if (shapeMassProperties.Mass <= 0f)
                    {
                        shapeMassProperties = InitDefaultMassProperties();
                    }
                }
            }
            // Scales inertia by the same factor as mass: a computed 4 kg with a user mass of 10
            // gives massScale 2.5, so every one of the nine tensor entries is multiplied by 2.5.
            if ((userDefinedMass > 0f) && (shapeMassProperties.Mass > 0f))
            {
                float massScale = userDefinedMass / shapeMassProperties.Mass;
                shapeMassProperties.Mass = userDefinedMass;
                for (int i = 0; i <= 2; i++)
                {
                    for (int j = 0; j <= 2; j++)
                    {
                        shapeMassProperties.InertiaTensor[i, j] = shapeMassProperties.InertiaTensor[i, j] * massScale;
                    }
                }
            }
            return shapeMassProperties;
        }

        /// <summary>
        /// Works recursively: a list shape combines the results of its valid children, and any
        /// other shape is treated as a solid box filling its local bounding box.
        /// </summary>
        private static Havok.HkMassProperties GetShapeMassProperties(Havok.HkShape shape, MyPhysicalMaterialDefinition physicalMaterial)
        {
            if (shape.ShapeType == Havok.HkShapeType.List)
            {
                Havok.HkListShape shape2 = (Havok.HkListShape) shape;
                List<Havok.HkMassElement> list;
                // The pooled list is handed back after CombineMassProperties has used it.
                PoolManager.Get<List<Havok.HkMassElement>>(out list);
                Havok.HkShapeContainerIterator iterator = shape2.GetIterator();
                while (iterator.IsValid)
                {
                    Havok.HkShape currentValue = iterator.CurrentValue;
                    if (currentValue.IsValid)
                    {
                        Havok.HkMassProperties shapeMassProperties = GetShapeMassProperties(iterator.CurrentValue, physicalMaterial);
                        // Children with zero mass, such as flat bounding boxes, are left out of
                        // the combination.
                        if (shapeMassProperties.Mass > 0f)
                        {
                            // The identity transform works because each leaf result already
                            // carries its own offset from the translation applied below.
                            Havok.HkMassElement item = new Havok.HkMassElement {
                                Properties = shapeMassProperties,
                                Tranform = Matrix.Identity
                            };
                            list.Add(item);
                        }
                    }
                    iterator.Next();
                }
                Havok.HkMassProperties properties = Havok.HkInertiaTensorComputer.CombineMassProperties(list);
                PoolManager.Return<List<Havok.HkMassElement>>(ref list);
                return properties;
            }
            Vector4 min = default(Vector4);
            Vector4 max = default(Vector4);
            shape.GetLocalAABB(0f, ref min, ref max);
            Vector3 boxMin = new Vector3(min.X, min.Y, min.Z);
            Vector3 boxMax = new Vector3(max.X, max.Y, max.Z);
            float density = (physicalMaterial != null) ? physicalMaterial.Density : 1f;
            // Box volume times density: min (-1,-1,-1), max (1,1,1) and density 2 give 2·2·2·2 =
            // 16.
            float mass = (((boxMax.X - boxMin.X) * (boxMax.Y - boxMin.Y)) * (boxMax.Z - boxMin.Z)) * density;
            // Takes half extents, so the box is built around the origin and then moved to its real
            // centre by the translation in the mass element.
            Havok.HkMassProperties boxMassProperties = Havok.HkInertiaTensorComputer.ComputeBoxVolumeMassProperties(0.5f * (boxMax - boxMin), mass);
            return Havok.HkInertiaTensorComputer.CombineMassProperties(new List<Havok.HkMassElement> { new Havok.HkMassElement { 
                Properties = boxMassProperties,
                Tranform = Matrix.CreateTranslation(0.5f * (boxMin + boxMax))
            } });
        }

        private static Havok.HkMassProperties InitDefaultMassProperties()
        {
            // Half extents of 0.5 make a 1×1×1 cube with mass 1.
            return Havok.HkInertiaTensorComputer.ComputeBoxVolumeMassProperties(0.5f * Vector3.One, 1f);
        }

        /// <summary>
        /// Hook that the handler's Unload calls for each definition; it does nothing at this level.
        /// </summary>
        protected virtual void Cleanup()
        {
        }

        /// <summary>
        /// Yields lazily, with Model first when it is set and then each additional model in order.
        /// </summary>
        public virtual IEnumerable<string> AllLinkedModels
        {
            get
            {
                if (this.Model != null)
                {
                    yield return this.Model;
                }
                if (this.AdditionalModels != null)
                {
                    foreach (string additionalModel in this.AdditionalModels)
                    {
                        yield return additionalModel;
                    }
                }
            }
        }

        public int ModelId
        {
            get
            {
                // If MyModel.GetId returns a negative value, the cache stays unset and the lookup
                // runs again on the next read.
                if (this.m_modelId < 0)
                {
                    this.m_modelId = MyModel.GetId(this.Model);
                }
                return this.m_modelId;
            }
        }

        public float Mass =>
            this.MassProperties.Mass;

        /// <summary>
        /// Registered through the MyDefinitionType attribute, so this type's definitions are loaded
        /// and unloaded through it.
        /// </summary>
        protected class PhysicalModelDefinitionHandler : MyDefinitionHandler
        {
            public override void AfterLoad(MyDefinitionSet set, List<MyDefinitionBase> definitions)
            {
                base.AfterLoad(set, definitions);
                // Every entry is cast to MyPhysicalModelDefinition, and the mass of each is
                // computed on worker threads; ExecuteOrWait blocks until all are done, so
                // MassProperties is filled in when AfterLoad returns.
                Workers.ForEach<MyDefinitionBase>(definitions, delegate (MyDefinitionBase def) {
                    MyPhysicalModelDefinition definition = (MyPhysicalModelDefinition) def;
                    definition.MassProperties = MyPhysicalModelDefinition.InitMassProperties(definition.Model, definition.m_userDefinedMass, definition.PhysicalMaterial);
                }, null, 4).ExecuteOrWait();
            }

            public override void Unload(MyDefinitionSet set)
            {
                // Cleanup runs once for each definition of this type that the set returns.
                foreach (MyPhysicalModelDefinition definition in set.GetDefinitions<MyPhysicalModelDefinition>())
                {
                    definition.Cleanup();
                }
            }
        }
    }
}
