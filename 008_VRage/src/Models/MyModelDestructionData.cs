/*
 * Session component that turns the Havok destruction data of models into breakable shapes on
 * background workers. On load it requires Havok destruction and publishes itself through Static.
 * It then preloads a material asset and queues every model linked from a physical model
 * definition, including nested parts, into an asynchronous storage. DestructionLoader does the
 * work for each queued model. It owns a private Havok world, deserializes the destruction buffer,
 * registers the root shape and sends render runtime models for the root and every valid child
 * piece. OnUnload clears Static and disposes the loader.
 */
using System;
using System.Collections.Generic;
using Havok;
using VRage.Definitions;
using VRage.Game;
using VRage.Game.Definitions;
using VRage.Game.Models;
using VRage.Generics;
using VRage.Library.Utils;
using VRage.Logging;
using VRage.Model;
using VRage.Models;
using VRage.ParallelWorkers;
using VRage.Profiler;
using VRage.Session;
using VRage.Systems;
using VRageRender;
using VRageRender.Messages;
using VRageRender.Utils;

namespace VRage.Models
{
    [MySessionComponent(AlwaysOn = true)]
    public class MyModelDestructionData : MySessionComponent
    {
        internal const float DEFAULT_CONVEX_RADIUS = 0.05f;

        /// <summary>
        /// Assigned in OnLoad only after the destruction check passes, and reset to null in
        /// OnUnload.
        /// </summary>
        public static MyModelDestructionData Static { get; private set; }

        /// <summary>
        /// Owns the Havok world and destruction storage that every shape is built in; disposed in
        /// OnUnload.
        /// </summary>
        private readonly DestructionLoader m_loader = new DestructionLoader();
        /// <summary>
        /// Both static settings are read only in OnLoad, so changing them affects the next load,
        /// not the current one.
        /// </summary>
        public static string PreloadMaterialsAsset = @"Models\Special\Destruction_Material_Init_Model.mwm";
        public static bool PreloadAssets = true;

        /// <summary>
        /// Front end over m_loader: Request queues a model for Create on a worker, and TryGetValue
        /// reads the shape produced for that key.
        /// </summary>
        private VRage.ParallelWorkers.AsynchronousLoader<VRage.Game.Models.MyModel, VRage.Game.Models.MyModel, Havok.HkdBreakableShape>.Storage m_storage;

        public MyModelDestructionData()
        {
            this.m_storage = new VRage.ParallelWorkers.AsynchronousLoader<VRage.Game.Models.MyModel, VRage.Game.Models.MyModel, Havok.HkdBreakableShape>.Storage(this.m_loader);
        }

        protected override void OnLoad()
        {
            base.OnLoad();
            // Throws before Static is assigned, so a failed load leaves no published instance.
            if (!HkBaseSystem.DestructionEnabled)
            {
                MyLog.Default.WriteLine("Havok Destruction is not available in this build.");
                throw new InvalidOperationException("Havok Destruction is not available in this build.");
            }
            MyModelDestructionData.Static = this;
            if (MyModelDestructionData.PreloadAssets)
            {
                MyRenderProxy.PreloadMaterials(MyModelDestructionData.PreloadMaterialsAsset);
                PreLoadDestructions();
            }

        }

        protected override void OnUnload()
        {
            Static = null;
            m_loader.Dispose();
            base.OnUnload();
        }

        private void PreLoadDestructions()
        {
            // A set, so a model path linked from several definitions is requested once.
            HashSet<string> models = new HashSet<string>();
            foreach (var definition in MyDefinitionManager.GetOfType<MyPhysicalModelDefinition>())
            {
                foreach (var model in definition.AllLinkedModels)
                {
                    models.Add(model);
                }
            }

            foreach (var modelPath in models)
            {
                // Only physics and metadata are loaded here; render geometry for the pieces is
                // later produced from the breakable shapes themselves.
                var model = MyModels.GetModelOnlyData(modelPath, MyModel.LoadDataEnum.Physics | MyModel.LoadDataEnum.Metadata);
                LoadDestructionAsync(model);
            }
            // Started once, after all requests are queued, on the logic worker group.
            m_loader.StartWork(WorkerGroup.Logic);
        }

        /// <summary>
        /// Walks ModelParts of any IMyModel recursively, but only MyModel instances are queued,
        /// since the storage is keyed by MyModel.
        /// </summary>
        private void LoadDestructionAsync(IMyModel model)
        {
            if (model == null)
                return;

            if (model is MyModel myModel)
            {
                MyRenderProxy.PreloadMaterials(model.AssetName);
                m_storage.Request(myModel);
            }

            foreach (var part in model.ModelParts)
            {
                if (part.Model == null)
                    continue;
                LoadDestructionAsync(part.Model);
            }
        }

        /// <summary>
        /// Looks up the stored shape for a MyModel; any other IMyModel implementation is ignored.
        /// </summary>
        public void LoadDestruction(IMyModel model)
        {
            HkdBreakableShape shape = default;
            if (model is MyModel myModel)
            {
                m_storage.TryGetValue(myModel, ref shape);
            }
        }

        /// <summary>
        /// Writes one log line for each section whose GetSectionData call returns true, with its
        /// triangle count and material.
        /// </summary>
        private static void LogFracturePieceModelData(MyModel originalModel, IPhysicsMesh physMesh)
        {
            int sectionsCount = physMesh.GetSectionsCount();
            for (int sectionIndex = 0; sectionIndex < sectionsCount; sectionIndex++)
            {
                int hkVertexCount = 0;
                int hkTriangleCount = 0;
                string hkMaterial = null;
                if (physMesh.GetSectionData(sectionIndex, ref hkVertexCount, ref hkTriangleCount, ref hkMaterial))
                {
                    MyLog.Default.Info("Physics mesh cection data of '{0}': triangle count: {1}; material: {2}", originalModel.AssetName, hkTriangleCount, hkMaterial);
                }
            }
        }

        /// <summary>
        /// Only lowers radii, never raises them. With radius 0.05, a convex shape at 0.1 becomes
        /// 0.05 and one at 0.02 keeps 0.02. For a container, only its direct convex children are
        /// changed.
        /// </summary>
        private static void SetConvexRadius(HkdBreakableShape bShape, float radius)
        {
            var currentShape = bShape.GetShape();
            if (currentShape.IsConvex)
            {
                var convex = (HkConvexShape)currentShape;
                if (convex.ConvexRadius > radius)
                    convex.ConvexRadius = radius;
            }
            else if (currentShape.IsContainer())
            {
                var container = currentShape.GetContainer();
                while (container.IsValid)
                {
                    if (container.CurrentValue.IsConvex)
                    {
                        var convex = (HkConvexShape)container.CurrentValue;
                        if (convex.ConvexRadius > radius)
                            convex.ConvexRadius = radius;
                    }
                    container.Next();
                }
            }
        }
    }

    class DestructionLoader : AsynchronousLoader<MyModel, MyModel, HkdBreakableShape>, IDisposable
    {
        private readonly HkWorld m_hkWorld;
        private readonly HkDestructionStorage m_destructionStorage;

        public DestructionLoader() : base(default, null, true) {
            // Private world used only for deserializing and querying destruction data; it is
            // marked for write while the destruction world is attached.
            m_hkWorld = new HkWorld(true, 50000f, float.MaxValue, false, 4, 0.6f);
            m_hkWorld.MarkForWrite();
            m_hkWorld.DestructionWorld = new HkdWorld(m_hkWorld);
            m_hkWorld.UnmarkForWrite();
            // Storage bound to that destruction world, used for loading buffers, registering
            // shapes and extracting piece meshes.
            m_destructionStorage = new HkDestructionStorage(m_hkWorld.DestructionWorld);
        }

        /// <summary>
        /// Body is empty, so a second request for a key already held changes nothing here.
        /// </summary>
        protected override void HandleConflict(MyModel key, in MyModel existing, in MyModel newArgs) { }

        /// <summary>
        /// Called by the base loader for each requested key; the args value is not used.
        /// </summary>
        protected override HkdBreakableShape Create(MyModel key, in MyModel args) => this.LoadDestructionSimple(key);

        /// <summary>
        /// Returns the first breakable shape of the model. If shapes were already loaded it returns
        /// that shape directly. It returns NullObject when there is no destruction data or
        /// deserialization fails.
        /// </summary>
        private HkdBreakableShape LoadDestructionSimple(MyModel model)
        {
            if (model == null)
                throw new ArgumentNullException(nameof(model));
            if (model.HavokBreakableShapes != null && model.HavokBreakableShapes.Length > 0)
            {
                return model.HavokBreakableShapes[0];
            }
            if (model.HavokDestructionData == null)
                return NullObject;

            string assetName = model.AssetName;
            model.LoadUV = true;

            bool newDestruction = false;
            bool newStorage = false;
            if (model.HavokDestructionData != null)
            {
                try
                {
                    if (model.HavokBreakableShapes == null)
                    {
                        model.HavokBreakableShapes = m_destructionStorage.LoadDestructionDataFromBuffer(model.HavokDestructionData);
                        newDestruction = true;
                        newStorage = true;
                    }
                }
                catch
                {
                    model.HavokBreakableShapes = null;
                }
            }
            // The raw buffers are dropped on success and on failure. A later call therefore never
            // re-parses them: it either returns the cached shape or hits the null-data check and
            // returns NullObject.
            model.HavokDestructionData = null;
            model.HavokData = null;
            if (model.HavokBreakableShapes == null)
            {
                MyLog.Default.WriteLine(string.Format("Model {0} - Unable to load havok destruction data", model.AssetName));
                return NullObject;
            }
            HkdBreakableShape shape = model.HavokBreakableShapes[0];
            if (newStorage)
            {
                // Registered under the model's asset name, captured before the buffers were
                // cleared.
                m_destructionStorage.RegisterShape(shape, assetName);
            }
            if (newDestruction)
            {
                // Piece render data is built only for shapes deserialized in this call, not for
                // shapes already present on the model.
                CreatePieceData(shape);
            }

            return shape;
        }

        /// <summary>
        /// Sends the root shape's mesh to the renderer under its ShapeName only if extraction
        /// produced at least one section, then does the same for the whole child hierarchy.
        /// </summary>
        private void CreatePieceData(HkdBreakableShape breakableShape)
        {
            MyRenderMessageAddRuntimeModel addMessage = MyRenderProxy.PrepareAddRuntimeModel();
            ProfilerShort.Begin("GetDataFromShape");
            MyPhysicsMesh physicsMesh = new MyPhysicsMesh(addMessage.ModelData);
            m_destructionStorage.GetDataFromShape(breakableShape, physicsMesh);
            if (addMessage.ModelData.Sections.Count > 0)
                MyRenderProxy.AddRuntimeModel(breakableShape.ShapeName, addMessage);
            ProfilerShort.End();

            var children = new List<HkdShapeInstanceInfo>();
            breakableShape.GetChildren(children);
            LoadChildrenShapes(children);
        }

        /// <summary>
        /// Depth-first over the piece tree. Each child mesh is moved by its instance transform
        /// before it is sent. An invalid child is skipped together with its whole subtree.
        /// </summary>
        private void LoadChildrenShapes(List<HkdShapeInstanceInfo> children)
        {
            foreach (var child in children)
            {
                if (!child.IsValid()) continue;
                MyRenderMessageAddRuntimeModel addMessage = MyRenderProxy.PrepareAddRuntimeModel();
                ProfilerShort.Begin("GetDataFromShape");
                MyPhysicsMesh physicsMesh = new MyPhysicsMesh(addMessage.ModelData);
                m_destructionStorage.GetDataFromShapeInstance(child, physicsMesh);
                physicsMesh.Transform(child.GetTransform());
                if (addMessage.ModelData.Sections.Count > 0)
                    MyRenderProxy.AddRuntimeModel(child.ShapeName, addMessage);
                ProfilerShort.End();

                var grandChildren = new List<HkdShapeInstanceInfo>();
                child.GetChildren(grandChildren);
                LoadChildrenShapes(grandChildren);
            }
        }

        public void Dispose()
        {
            // Pending work is cancelled first so no Create runs against the storage or world being
            // disposed.
            CancelAll();
            // Disposal runs from the storage outward: storage, then destruction world, then the
            // Havok world it was attached to.
            if (m_destructionStorage != null) m_destructionStorage.Dispose();
            if (m_hkWorld != null)
            {
                if (m_hkWorld.DestructionWorld != null)
                {
                    m_hkWorld.DestructionWorld.Dispose();
                    m_hkWorld.DestructionWorld = null;
                }
                m_hkWorld.Dispose();
            }
        }
    }
}
