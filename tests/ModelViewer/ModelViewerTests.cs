/*
 * Tests the model viewer plugin by driving it through a MyViewerHost opened on a fresh temp
 * folder. Each test writes model files with MyMwmWriter, and some patch in geometry with
 * AddGeometry. The test then acts as a user would: double-clicking the picker tree, clicking
 * buttons, dropping files, editing property grids, and pressing keys and the mouse on the render
 * window. It checks the plugin's windows, the settings and draw calls recorded by MyRenderProxy,
 * and the host's log. Control and grid lookups go by control name, and Single or First throw when
 * a name is absent. Disposing the host ends each test, and the settings test shows that this
 * writes settings.xml for the next host to read.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using MwmBuilder;
using MwmBuilder.Configuration;
using Telerik.WinControls;
using Telerik.WinControls.UI;
using Telerik.WinControls.UI.Docking;
using VRageEditor.Managers.Logger;
using VRageMath;
using VRageRender;
using Xunit;

namespace VRage.Tests.ModelViewer
{
    using global::ModelViewerPlugin;

    public class ModelViewerTests
    {
        /// <summary>
        /// Each call makes a new GUID-named folder under the temp path ("N" gives 32 hex digits
        /// with no hyphens), so tests never see each other's files.
        /// </summary>
        static string NewFolder()
        {
            var folder = Path.Combine(Path.GetTempPath(), "mv-tests-data", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>
        /// Short builder for one material parameter, used inline in Material calls.
        /// </summary>
        static MyModelParameter P(string name, string value)
        {
            return new MyModelParameter { Name = name, Value = value };
        }

        /// <summary>
        /// The parameters array is stored as passed. The name may be null, and the properties test
        /// shows a null name listed as "".
        /// </summary>
        static MyMaterialConfiguration Material(string name, params MyModelParameter[] parameters)
        {
            return new MyMaterialConfiguration { Name = name, Parameters = parameters };
        }

        /// <summary>A model written by the model builder stand-in from its scene file's configuration.</summary>
        static string Model(string path, params MyMaterialConfiguration[] materials)
        {
            // With no materials given, the model gets a single "Hull" material, so every model
            // made here has at least one material and one mesh part.
            var configuration = new MyModelConfiguration { Name = "Default", Materials = materials.Length > 0 ? materials : new[] { Material("Hull") } };
            // The scene path is the model path with its extension swapped, e.g. Models/picked.mwm
            // gives Models/picked.fbx.
            MyMwmWriter.Write(path, new[] { Path.ChangeExtension(path, ".fbx") }, configuration, "", new byte[0]);
            // Returns the path so a call can both create the file and initialise a variable.
            return path;
        }

        /// <summary>
        /// Gives a built model geometry, which the builder stand-in writes empty: the payloads of the geometry tags
        /// are replaced (the format is in stubs/MwmBuilder/MyMwmWriter.cs), and the triangles go to its one mesh part.
        /// Vertices (0,0,0), (2,0,0), (0,4,0), (0,0,3), (1,0,0) with normals +Z; triangles 0-1-2 and 0-4-1, which
        /// has no area and shares its edge 0-1 with the first; box (0,0,0)-(2,4,3); dummy "detector_1" at (1,2,3);
        /// bones "Root" and its child "Arm" at (0,1,0).
        /// </summary>
        static void AddGeometry(string path)
        {
            // Vertex 4 at (1,0,0) lies midway along the edge from vertex 0 to vertex 1, which is
            // what gives triangle 0-4-1 zero area.
            var vertices = new[] { new Vector3(0, 0, 0), new Vector3(2, 0, 0), new Vector3(0, 4, 0), new Vector3(0, 0, 3), new Vector3(1, 0, 0) };
            // Vector list layout: an int count, then X, Y, Z as floats for each vector.
            Action<BinaryWriter, Vector3[]> write = (w, list) => { w.Write(list.Length); foreach (var v in list) { w.Write(v.X); w.Write(v.Y); w.Write(v.Z); } };
            // Writes 16 floats of an identity rotation with the translation in the fourth row, so
            // the dummy and bone positions come from t.
            Action<BinaryWriter, Vector3> matrix = (w, t) => { foreach (var m in new float[] { 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, t.X, t.Y, t.Z, 1 }) w.Write(m); };
            // Each entry maps a tag name to its new payload. Only MeshParts uses the old bytes;
            // the others ignore them and write fresh data. Bones are written as name, parent index
            // and matrix: Root has parent -1 and Arm has parent 0.
            var payloads = new Dictionary<string, Func<byte[], byte[]>>
            {
                { "Vertices", old => Bytes(w => write(w, vertices)) },
                { "Normals", old => Bytes(w => write(w, vertices.Select(x => Vector3.UnitZ).ToArray())) },
                { "Binormals", old => Bytes(w => write(w, vertices.Select(x => Vector3.UnitX).ToArray())) },
                { "Tangents", old => Bytes(w => write(w, vertices.Select(x => Vector3.UnitY).ToArray())) },
                { "TexCoords0", old => Bytes(w => { w.Write(vertices.Length); foreach (var v in vertices) { w.Write(v.X); w.Write(v.Y); } }) },
                { "Dummies", old => Bytes(w => { w.Write(1); w.Write("detector_1"); matrix(w, new Vector3(1, 2, 3)); w.Write(0); }) },
                { "Bones", old => Bytes(w => { w.Write(2); w.Write("Root"); w.Write(-1); matrix(w, Vector3.Zero); w.Write("Arm"); w.Write(0); matrix(w, Vector3.UnitY); }) },
                { "BoundingBox", old => Bytes(w => { foreach (var f in new float[] { 0, 0, 0, 2, 4, 3 }) w.Write(f); }) },
                // The last part ends with its index count, 0; the indices go there.
                { "MeshParts", old => old.Take(old.Length - 4).Concat(Bytes(w => { w.Write(6); foreach (var i in new[] { 0, 1, 2, 0, 4, 1 }) w.Write(i); })).ToArray() },
            };
            // Tags are kept as an ordered list so the rewritten file keeps the original tag order.
            var tags = new List<KeyValuePair<string, byte[]>>();
            // The reader is closed before File.Create truncates the same file, so the file is read
            // fully into memory first.
            using (var reader = new BinaryReader(File.OpenRead(path)))
            {
                // Skips the header, a string and an int, so the loop starts at the first tag.
                reader.ReadString();
                reader.ReadInt32();
                // Each tag is a name string, an int length, then that many payload bytes, read
                // until the stream ends.
                while (reader.BaseStream.Position < reader.BaseStream.Length)
                    tags.Add(new KeyValuePair<string, byte[]>(reader.ReadString(), reader.ReadBytes(reader.ReadInt32())));
            }
            using (var writer = new BinaryWriter(File.Create(path)))
            {
                // The header is written with fixed values rather than the ones read.
                writer.Write("MwmStandIn");
                writer.Write(1);
                foreach (var tag in tags)
                {
                    // Tags with no entry in the table are copied byte for byte.
                    var payload = payloads.ContainsKey(tag.Key) ? payloads[tag.Key](tag.Value) : tag.Value;
                    writer.Write(tag.Key);
                    writer.Write(payload.Length);
                    writer.Write(payload);
                }
            }
        }

        /// <summary>
        /// Helper that runs a write callback into memory and returns the bytes.
        /// </summary>
        static byte[] Bytes(Action<BinaryWriter> write)
        {
            var stream = new MemoryStream();
            // Disposing the writer flushes it before ToArray. MemoryStream.ToArray still works
            // after the stream is closed.
            using (var writer = new BinaryWriter(stream))
                write(writer);
            return stream.ToArray();
        }

        static RadItem PickerButton(WindowModelViewerPicker picker, string name)
        {
            // Searches every row and strip of the command bar. Single throws if no item, or more
            // than one, has the name.
            return MyViewerHost.Control<RadCommandBar>(picker, "radCommandBar1").Rows.SelectMany(x => x.Strips).SelectMany(x => x.Items).Single(x => x.Name == name);
        }

        static RadTreeView PickerTree(WindowModelViewerPicker picker)
        {
            return MyViewerHost.Control<RadTreeView>(picker, "radTreeView1");
        }

        static IEnumerable<RadTreeNode> Nodes(IEnumerable<RadTreeNode> nodes)
        {
            // Flattens the tree depth-first, each node before its children, so searches by Tag
            // reach nodes at any depth.
            return nodes.SelectMany(x => new[] { x }.Concat(Nodes(x.Nodes)));
        }

        static string[] MeshParts(MyViewerHost host)
        {
            // Returns the text of each item in the Model Properties window's mesh part list, in
            // list order. The tests compare these texts to the material names.
            return MyViewerHost.Control<RadListControl>(host.Window<WindowModelProperties>(), "m_meshPartsList").Items.Select(x => x.Text).ToArray();
        }

        static object Get(object obj, string property)
        {
            // Uses TypeDescriptor so properties exposed through custom descriptors are found too.
            // The indexer gives null for an unknown name, so a wrong name fails with a null
            // reference.
            return TypeDescriptor.GetProperties(obj)[property].GetValue(obj);
        }

        /// <summary>Sets a property as the grid does when the user edits it: the value, then the grid's change event.</summary>
        static void Edit(RadPropertyGrid grid, string property, object value)
        {
            // Climbs from the selected item to the root, so the search covers the whole grid
            // whatever is selected.
            var item = grid.SelectedGridItem;
            while (item.Parent != null)
                item = item.Parent;
            // First throws if the grid shows no property with this name.
            item = GridItems(item).First(x => x.PropertyDescriptor != null && x.PropertyDescriptor.Name == property);
            // The old value is taken before the set, because the change event carries it.
            var old = item.Value;
            item.PropertyDescriptor.SetValue(grid.SelectedObject, value);
            // OnPropertyValueChanged is protected on PropertyGrid, so it is called by reflection.
            // This runs the same handlers a user edit would.
            typeof(PropertyGrid).GetMethod("OnPropertyValueChanged", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(grid, new object[] { new PropertyValueChangedEventArgs(item, old) });
        }

        static IEnumerable<GridItem> GridItems(GridItem item)
        {
            // Returns all descendants of item, each before its own children, but not item itself.
            return item.GridItems.Cast<GridItem>().SelectMany(x => new[] { x }.Concat(GridItems(x)));
        }

        static void Drop(MyViewerHost host, string path)
        {
            // Builds drop data in the "FileNameW" format carrying one path. The event allows Move
            // and starts with effect None at point (0,0).
            var data = new DataObject("FileNameW", new[] { path });
            MyViewerHost.Raise(host.Plugin.RenderWindow, "OnDragDrop", new DragEventArgs(data, 0, 0, 0, DragDropEffects.Move, DragDropEffects.None));
        }

        [Fact]
        public void ModelLoadsFromThePickerTheLoadButtonAndDragAndDrop()
        {
            var folder = NewFolder();
            var root = Path.Combine(folder, "Models");
            // The three models have distinct material names, so the mesh part list shows which one
            // was loaded last.
            var picked = Model(Path.Combine(root, "picked.mwm"), Material("Picked"));
            var chosen = Model(Path.Combine(root, "chosen.mwm"), Material("Chosen"));
            // The upper-case name and extension still load, as the drop assertions show.
            var dropped = Model(Path.Combine(root, "DROPPED.MWM"), Material("Dropped"));
            // The dropped model has no collision tag, which ragdoll loading (on by default) must allow: its last
            // tag, HavokCollisionGeometry with no bytes (name length, name, payload length, payload), is cut off.
            using (var file = File.OpenWrite(dropped))
                file.SetLength(file.Length - (1 + "HavokCollisionGeometry".Length + 4 + 4));
            using (var host = new MyViewerHost(folder))
            {
                // Requires both that the plugin reports the path as last loaded and that exactly
                // one render object refers to it.
                Func<string, bool> shown = path => host.Plugin.LastLoadedModel == path && MyRenderProxy.RenderObjects.Values.Count(x => x == path) == 1;
                var picker = host.Window<WindowModelViewerPicker>();
                var tree = PickerTree(picker);
                // The root is added to the settings before the click, so the tree is built from
                // it.
                host.Plugin.ModelViewerSettings.PluginSettings.PickerRootFolders.Add(root);
                PickerButton(picker, "commandBarButton1").PerformClick();
                // The nodes do not appear at once, so the test polls with Until before looking up
                // the picked model's node.
                host.Until(() => Nodes(tree.Nodes).Any(x => picked.Equals(x.Tag)));
                var node = Nodes(tree.Nodes).Single(x => picked.Equals(x.Tag));
                ((DockWindow)picker.Parent).EnsureVisible();
                node.EnsureVisible();
                MyViewerHost.Raise(tree, "OnMouseDoubleClick", new MouseEventArgs(MouseButtons.Left, 2, node.Bounds.X + node.Bounds.Width / 2, node.Bounds.Y + node.Bounds.Height / 2, 0));
                Assert.True(shown(picked));
                Assert.Equal(new[] { "Picked" }, MeshParts(host));

                // The path is chosen before the click, so the load button loads chosen.
                MyViewerHost.Choose(chosen);
                host.Click("loadModelButton");
                Assert.True(shown(chosen));
                Assert.Equal(new[] { "Chosen" }, MeshParts(host));

                // Drag-over carries the "FileName" format while Drop uses "FileNameW". Both must
                // be accepted for the effect to become Move and the drop to load.
                var over = new DragEventArgs(new DataObject("FileName", new[] { dropped }), 0, 0, 0, DragDropEffects.Move, DragDropEffects.None);
                MyViewerHost.Raise(host.Plugin.RenderWindow, "OnDragOver", over);
                Assert.Equal(DragDropEffects.Move, over.Effect);
                Drop(host, dropped);
                Assert.True(shown(dropped));
                Assert.Equal(new[] { "Dropped" }, MeshParts(host));
                // Dropping a .txt path loads nothing: the previous model stays shown and the log
                // gains no entry.
                Drop(host, Path.Combine(root, "notes.txt"));
                Assert.True(shown(dropped));
                // One Info line per successful load, in load order; the .txt drop adds none.
                Assert.Equal(new[] { picked, chosen, dropped }.Select(x => "Loading model " + x), host.Logged(LogSeverity.Info));
            }
        }

        [Fact]
        public void PropertiesAreShownAndValidationWarningsLogged()
        {
            var folder = NewFolder();
            var model = Path.Combine(folder, "hull.mwm");
            // The three-byte collision payload gives the first warning. The material with a null
            // name gives the second.
            MyMwmWriter.Write(model, new[] { "hull.fbx" }, new MyModelConfiguration { Name = "Default", Materials = new[] { Material("Hull"), Material(null) } }, "", new byte[] { 1, 2, 3 });
            using (var host = new MyViewerHost(folder))
            {
                Drop(host, model);
                Assert.Equal(new[] { "Model " + model + " - Unable to load collision geometry", "Material description not set on mesh part. Possible that mesh is corrupted. Replacing with empty mesh description" },
                    host.Logged(LogSeverity.Warning));
                var properties = MyViewerHost.Control<RadPropertyGrid>(host.Window<WindowModelProperties>(), "m_modelGrid").SelectedObject;
                // Only two browsable properties remain on the model object. They are compared in
                // sorted order.
                Assert.Equal(new[] { "ColorMaskHSV", "DiffuseColor" }, TypeDescriptor.GetProperties(properties).Cast<PropertyDescriptor>().Where(x => x.IsBrowsable).Select(x => x.Name).OrderBy(x => x));
                // The null material name appears as "" both on the model object and in the list.
                Assert.Equal(new[] { "Hull", "" }, Get(properties, "MeshParts"));
                Assert.Equal(new[] { "Hull", "" }, MeshParts(host));
            }
        }

        [Fact]
        public void MeshPartsShowTheirMaterials()
        {
            var folder = NewFolder();
            var model = Model(Path.Combine(folder, "ship.mwm"),
                Material("Glass", P("Technique", "GLASS"), P("GlassCW", "GlassOutside"), P("GlassCCW", "GlassInside"), P("GlassSmoothNormals", "true"),
                    P("ColorMetalTexture", "glass_cm.dds"), P("NormalGlossTexture", "glass_ng.dds"), P("AddMapsTexture", "glass_add.dds"), P("AlphamaskTexture", "glass_alpha.dds")),
                Material("Hull", P("Technique", "MESH"), P("ColorMetalTexture", "hull_cm.dds"), P("Shininess", "0.5")));
            using (var host = new MyViewerHost(folder))
            {
                Drop(host, model);
                var window = host.Window<WindowModelProperties>();
                var parts = MyViewerHost.Control<RadListControl>(window, "m_meshPartsList");
                var material = MyViewerHost.Control<RadPropertyGrid>(window, "m_materialGrid");
                // Parts are listed in material order, and the first one starts selected in the
                // material grid.
                Assert.Equal(new[] { "Glass", "Hull" }, parts.Items.Select(x => x.Text));
                Assert.Equal("Glass", Get(material.SelectedObject, "MaterialName"));
                Assert.Equal("GLASS", Get(material.SelectedObject, "Technique").ToString());
                Assert.Equal("GlassOutside", Get(material.SelectedObject, "GlassCW"));
                Assert.Equal("GlassInside", Get(material.SelectedObject, "GlassCCW"));
                // The string "true" is shown as a bool on the grid object.
                Assert.Equal(true, Get(material.SelectedObject, "GlassSmoothNormals"));
                Assert.Equal(new[] { "glass_cm.dds", "glass_ng.dds", "glass_add.dds", "glass_alpha.dds" },
                    new[] { "ColorMetalTexture", "NormalGlossTexture", "AddMapsTexture", "AlphamaskTexture" }.Select(x => Get(material.SelectedObject, x)));

                // Changing the list selection replaces the material grid's object with the second
                // part's material.
                parts.SelectedIndex = 1;
                Assert.Equal("Hull", Get(material.SelectedObject, "MaterialName"));
                Assert.Equal("MESH", Get(material.SelectedObject, "Technique").ToString());
                Assert.Equal("hull_cm.dds", Get(material.SelectedObject, "ColorMetalTexture"));
                // A texture the material does not set reads as null, and GlassSmoothNormals as
                // false.
                Assert.Null(Get(material.SelectedObject, "NormalGlossTexture"));
                Assert.Equal(false, Get(material.SelectedObject, "GlassSmoothNormals"));
            }
        }

        [Fact]
        public void RenderSettingsEditTheRenderersSettings()
        {
            using (var host = new MyViewerHost(NewFolder()))
            {
                var grid = MyViewerHost.Control<RadPropertyGrid>(host.Window<WindowRenderSettings>(), "RenderSettingsPropertyGrid");
                // The grid shows the current renderer settings, checked here before any edit.
                Assert.Equal(MyRenderProxy.Settings.EnableShadows, Get(grid.SelectedObject, "EnableShadows"));
                Edit(grid, "DisplayGbufferNormal", true);
                Edit(grid, "EnableShadows", false);
                Edit(grid, "WindStrength", 2.5f);
                // The grid's DisplayShadowsWithDebug property sets
                // Settings.DisplayShadowSplitsWithDebug, as asserted below.
                Edit(grid, "DisplayShadowsWithDebug", true);
                Assert.Equal(MyRenderProxy.Settings.EnvMult, Get(grid.SelectedObject, "EnvMult"));
                // EnvMult matched the renderer before the edit, so the 0.5 checked below comes
                // from this edit.
                Edit(grid, "EnvMult", 0.5f);
                Edit(grid, "DisplayGbufferMaterialId", true);
                Assert.Equal(0.5f, MyRenderProxy.Settings.EnvMult);
                Assert.True(MyRenderProxy.Settings.DisplayGbufferMaterialId);
                Assert.True(MyRenderProxy.Settings.DisplayShadowSplitsWithDebug);
                Assert.True(MyRenderProxy.Settings.DisplayGbufferNormal);
                Assert.False(MyRenderProxy.Settings.EnableShadows);
                Assert.Equal(2.5f, MyRenderProxy.Settings.WindStrength);
                // The edits leave no pending change flagged.
                Assert.False(MyRenderProxy.SettingsDirty);
                // Turning shadows back on checks that an edit takes effect in both directions.
                Edit(grid, "EnableShadows", true);
                Assert.True(MyRenderProxy.Settings.EnableShadows);
            }
        }

        static MyDebugDrawCall[] Drawn(string kind, Color color)
        {
            // Picks the recorded debug-draw calls of one kind and colour.
            return MyRenderProxy.DebugDrawCalls.Where(x => x.Kind == kind && x.Color == color).ToArray();
        }

        static bool Near(Vector3D a, Vector3D b)
        {
            // Treats points as equal when their Euclidean distance is under 0.01.
            return (a - b).Length() < 0.01;
        }

        [Fact]
        public void DebugDrawOptionsShowInTheDrawCalls()
        {
            var folder = NewFolder();
            var model = Model(Path.Combine(folder, "triangles.mwm"));
            AddGeometry(model);
            using (var host = new MyViewerHost(folder))
            {
                Drop(host, model);
                var options = host.Plugin.ModelViewerSettings.DebugDraw;
                // The debug-draw grid shows this same options object, so setting options directly
                // here acts like editing the grid.
                Assert.Same(options, MyViewerHost.Control<RadPropertyGrid>(host.Window<WindowModelDebugDraw>(), "m_debugDrawGrid").SelectedObject);
                // Each Frame gives a new set of calls; after the grid is turned off, no light grey
                // lines remain.
                host.Frame();
                // By default only the grid (light lines 1 apart, dark ones 5 apart, 50 wide) and the axes.
                Assert.Equal(100, Drawn("Line3D", Color.LightGray).Length);
                Assert.Equal(20, Drawn("Line3D", Color.DarkGray).Length);
                Assert.Equal(new[] { Color.Red, Color.Green, Color.Blue, Color.DarkGray, Color.LightGray }.OrderBy(x => x.PackedValue), MyRenderProxy.DebugDrawCalls.Select(x => x.Color).Distinct().OrderBy(x => x.PackedValue));

                options.DrawGrid = options.DrawAxis = false;
                options.ShowDummies = options.DrawNormals = options.DrawBones = options.DrawBoundingBox = options.ShowStats = true;
                options.ShowOpenBoundaries = options.ShowDegeneratedTriangles = options.DrawSun = options.Wireframe = true;
                host.Frame();
                Assert.Empty(Drawn("Line3D", Color.LightGray));
                // The dummy's label and box sit at (1,2,3), the translation written into its
                // matrix.
                Assert.Contains(Drawn("Text3D", Color.White), x => x.Text == "detector_1" && Near(x.Points[0], new Vector3D(1, 2, 3)));
                Assert.Contains(MyRenderProxy.DebugDrawCalls, x => x.Kind == "OBB" && Near(x.Points[0], new Vector3D(1, 2, 3)));
                var normals = Drawn("Line3D", Color.Green);
                // One normal line per vertex, 5 in all. Every normal is +Z and the line is 0.1
                // long, so each ends 0.1 above its vertex.
                Assert.Equal(5, normals.Length);
                Assert.All(normals, x => Assert.True(Near(x.Points[1] - x.Points[0], new Vector3D(0, 0, 0.1))));
                // Vertex 2 at (0,4,0) is one of the starting points.
                Assert.Contains(normals, x => Near(x.Points[0], new Vector3D(0, 4, 0)));
                // Bone labels come in file order, Root then Arm. The dummy's label is filtered out
                // because it shares the kind and colour.
                Assert.Equal(new[] { "Root", "Arm" }, Drawn("Text3D", Color.White).Select(x => x.Text).Where(x => x != "detector_1"));
                Assert.Contains(Drawn("Text3D", Color.White), x => x.Text == "Arm" && Near(x.Points[0], new Vector3D(0, 1, 0)));
                var box = MyRenderProxy.DebugDrawCalls.Single(x => x.Kind == "AABB");
                // The box corners are the BoundingBox payload (0,0,0)-(2,4,3).
                Assert.True(Near(box.Points[0], Vector3D.Zero) && Near(box.Points[1], new Vector3D(2, 4, 3)));
                // 6 indices / 3 = 2 triangles; 5 vertices.
                Assert.Equal(new[] { "Vertices: 5", "Triangles: 2" }, Drawn("Text2D", Color.Yellow).Select(x => x.Text).Where(x => x.StartsWith("V") || x.StartsWith("T")));
                // Open: the first triangle's edges but 0-1, and the degenerate one's; its corners also get spheres.
                var red = Drawn("Line3D", Color.Red);
                Assert.Contains(red, x => Near(x.Points[0], new Vector3D(2, 0, 0)) && Near(x.Points[1], new Vector3D(0, 4, 0)));
                Assert.DoesNotContain(red, x => Near(x.Points[0], Vector3D.Zero) && Near(x.Points[1], new Vector3D(2, 0, 0)));
                Assert.Contains(Drawn("Sphere", Color.Red), x => Near(x.Points[0], new Vector3D(1, 0, 0)));
                Assert.Single(MyRenderProxy.DebugDrawCalls, x => x.Kind == "Sphere" && x.Size == 0.5f);
                // The Wireframe option is passed on to the renderer's settings.
                Assert.True(MyRenderProxy.Settings.Wireframe);

                options.Wireframe = options.DrawBones = false;
                options.DrawCharacterBones = options.DrawBinormals = options.DrawTangents = true;
                // No collision geometry loads, so the collision shapes and the ragdoll draw nothing.
                options.DrawPhysics = options.DrawRagdoll = true;
                host.Frame();
                // None of the collision or ragdoll shape kinds are drawn.
                Assert.DoesNotContain(MyRenderProxy.DebugDrawCalls, x => x.Kind == "Capsule" || x.Kind == "Triangles" || x.Kind == "Cylinder");
                Assert.False(MyRenderProxy.Settings.Wireframe);
                // One line per vertex for each of the two vector sets just turned on, 5 each.
                Assert.Equal(5, Drawn("Line3D", Color.Pink).Length);
                Assert.Equal(5, Drawn("Line3D", Color.Navy).Length);
                // The single yellow line runs from Root at the origin to Arm at (0,1,0).
                var joint = Drawn("Line3D", Color.Yellow).Single();
                Assert.True(Near(joint.Points[0], Vector3D.Zero) && Near(joint.Points[1], new Vector3D(0, 1, 0)));
            }
        }

        [Fact]
        public void RefreshAndAutoReloadReadTheChangedFile()
        {
            var folder = NewFolder();
            var model = Model(Path.Combine(folder, "hull.mwm"), Material("Old"));
            using (var host = new MyViewerHost(folder))
            {
                // Without auto refresh a change asks in a message box; with it the next frame reloads.
                host.Plugin.ModelViewerSettings.PluginSettings.AutoRefresh = true;
                Drop(host, model);
                Assert.Equal(new[] { "Old" }, MeshParts(host));
                // With the watcher off, only the refresh button can pick up the "Refreshed" write.
                // The click then turns the watcher back on.
                host.Plugin.EnableFileWatcher = false;
                Model(model, Material("Refreshed"));
                host.Click("refreshModelButton");
                Assert.Equal(new[] { "Refreshed" }, MeshParts(host));
                Assert.True(host.Plugin.EnableFileWatcher);

                // With the watcher on and AutoRefresh set, this rewrite is picked up without any
                // click; Until polls until the list shows it.
                Model(model, Material("Reloaded"));
                host.Until(() => MeshParts(host).SequenceEqual(new[] { "Reloaded" }));
            }
        }

        [Fact]
        public void ResetCameraFramesTheModelAgain()
        {
            var folder = NewFolder();
            var model = Model(Path.Combine(folder, "triangles.mwm"));
            AddGeometry(model);
            using (var host = new MyViewerHost(folder))
            {
                // Without a model the camera is 5 up and 20 back.
                Assert.True(Near(MatrixD.Invert(host.Plugin.SpectatorViewMatrix).Translation, new Vector3D(0, 5, 20)));
                Drop(host, model);
                // The box is (0,0,0)-(2,4,3): the camera goes up its height and back five times its depth, looking at its centre.
                var camera = MatrixD.Invert(host.Plugin.SpectatorViewMatrix);
                Assert.True(Near(camera.Translation, new Vector3D(0, 4, 15)));
                Assert.True(Near(camera.Forward, Vector3D.Normalize(new Vector3D(1, 2, 1.5) - new Vector3D(0, 4, 15))));

                // Holding W over two frames moves the camera forward along its view direction, 0.1
                // in total as checked below.
                MyViewerHost.Raise(host.Plugin.RenderWindow, "OnKeyDown", new KeyEventArgs(Keys.W));
                host.Frame();
                host.Frame();
                MyViewerHost.Raise(host.Plugin.RenderWindow, "OnKeyUp", new KeyEventArgs(Keys.W));
                // A right-button drag from (100,100) to (140,90) turns the view without moving the
                // camera.
                MyViewerHost.Raise(host.Plugin.RenderWindow, "OnMouseDown", new MouseEventArgs(MouseButtons.Right, 1, 100, 100, 0));
                MyViewerHost.Raise(host.Plugin.RenderWindow, "OnMouseMove", new MouseEventArgs(MouseButtons.Right, 0, 140, 90, 0));
                MyViewerHost.Raise(host.Plugin.RenderWindow, "OnMouseUp", new MouseEventArgs(MouseButtons.Right, 1, 140, 90, 0));
                var moved = MatrixD.Invert(host.Plugin.SpectatorViewMatrix);
                Assert.True(Near(moved.Translation, camera.Translation + camera.Forward * 0.1));
                Assert.False(Near(moved.Forward, camera.Forward));

                // Reset gives back exactly the framing matrix from the load; Assert.Equal is used
                // here, not Near.
                host.Click("resetSpectatorButton");
                Assert.Equal(camera, MatrixD.Invert(host.Plugin.SpectatorViewMatrix));
            }
        }

        [Fact]
        public void SettingsAreSavedAndReloaded()
        {
            var folder = NewFolder();
            var root = Path.Combine(folder, "Models");
            Model(Path.Combine(root, "hull.mwm"));
            using (var host = new MyViewerHost(folder))
            {
                var settings = host.Plugin.ModelViewerSettings;
                // The plugin's Settings and ModelViewerSettings.PluginSettings are the same
                // object.
                Assert.Same(settings.PluginSettings, host.Plugin.Settings);
                settings.PluginSettings.PickerRootFolders.Add(root);
                settings.PluginSettings.AutoRefresh = true;
                settings.PluginSettings.SunIntensity = 3.5f;
                settings.PluginSettings.LightGridColor = Color.SkyBlue;
                settings.DebugDraw.DrawGrid = false;
                settings.DebugDraw.DrawNormals = true;
                settings.DebugDraw.NormalsLength = 0.25f;
            }
            Assert.True(File.Exists(Path.Combine(folder, "Profile", "ModelViewer", "settings.xml")));
            // A second host on the same folder reads back every value set above.
            using (var host = new MyViewerHost(folder))
            {
                var settings = host.Plugin.ModelViewerSettings;
                Assert.Equal(new[] { root }, settings.PluginSettings.PickerRootFolders);
                Assert.True(settings.PluginSettings.AutoRefresh);
                Assert.Equal(3.5f, settings.PluginSettings.SunIntensity);
                Assert.Equal(Color.SkyBlue, settings.PluginSettings.LightGridColor);
                Assert.False(settings.DebugDraw.DrawGrid);
                Assert.True(settings.DebugDraw.DrawNormals);
                Assert.Equal(0.25f, settings.DebugDraw.NormalsLength);
                // The debug-draw grid is bound to the reloaded DebugDraw object.
                Assert.Same(settings.DebugDraw, MyViewerHost.Control<RadPropertyGrid>(host.Window<WindowModelDebugDraw>(), "m_debugDrawGrid").SelectedObject);
                var tree = PickerTree(host.Window<WindowModelViewerPicker>());
                // The saved root builds the picker tree at start-up, with no button click.
                host.Until(() => tree.Nodes.Count == 1 && tree.Nodes[0].Text == root);
            }
        }

        [Fact]
        public void ModelThatFailsToLoadIsReportedAndTheViewerKeepsRunning()
        {
            var folder = NewFolder();
            var broken = Path.Combine(folder, "broken.mwm");
            // Text content that cannot be read as a model.
            File.WriteAllText(broken, "not a model");
            var model = Model(Path.Combine(folder, "hull.mwm"));
            using (var host = new MyViewerHost(folder))
            {
                string message = null;
                // The handler reads the next form's title and closes it, so the test carries on
                // after the error box.
                MyViewerHost.OnNextForm(form => { message = form.Text; form.Close(); });
                Drop(host, broken);
                Assert.Equal("Error", message);
                Assert.Equal(new[] { "Model load failed" }, host.Logged(LogSeverity.Error));

                // The handler is registered again before the second failing drop.
                MyViewerHost.OnNextForm(form => { message = form.Text; form.Close(); });
                // A path to a nonexistent file fails to load in the same way and is logged with
                // the same message.
                Drop(host, Path.Combine(folder, "missing.mwm"));
                Assert.Equal(new[] { "Model load failed", "Model load failed" }, host.Logged(LogSeverity.Error));
                // After both failures, a frame still runs, the render window still exists, a valid
                // model still loads, and drawing resumes.
                host.Frame();
                Assert.NotNull(host.Plugin.RenderWindow);
                Drop(host, model);
                Assert.Equal(new[] { "Hull" }, MeshParts(host));
                host.Frame();
                Assert.NotEmpty(MyRenderProxy.DebugDrawCalls);
            }
        }

        [Fact]
        public void PickerAddsAndRemovesRootFolders()
        {
            var folder = NewFolder();
            var root = Path.Combine(folder, "Models");
            // Models sit one folder down, so the tree nests Ships under the root. The upper-case
            // file counts as a model, while notes.txt gets no node.
            var hull = Model(Path.Combine(root, "Ships", "hull.mwm"));
            var cargo = Model(Path.Combine(root, "Ships", "CARGO.MWM"));
            File.WriteAllText(Path.Combine(root, "Ships", "notes.txt"), "");
            using (var host = new MyViewerHost(folder))
            {
                var picker = host.Window<WindowModelViewerPicker>();
                var tree = PickerTree(picker);
                // The root is chosen before the click, so the button adds it to the settings.
                MyViewerHost.Choose(root);
                PickerButton(picker, "selectRootButton").PerformClick();
                Assert.Equal(new[] { root }, host.Plugin.ModelViewerSettings.PluginSettings.PickerRootFolders);
                host.Until(() => tree.Nodes.Count == 1 && tree.Nodes[0].Text == root);
                var ships = tree.Nodes[0].Nodes.Single();
                Assert.Equal("Ships", ships.Text);
                // Node tags hold the full model paths, compared here in sorted order.
                Assert.Equal(new[] { cargo, hull }, ships.Nodes.Select(x => (string)x.Tag).OrderBy(x => x));

                var remove = PickerButton(picker, "removeRootButton");
                // Remove is disabled while a subfolder is selected and enabled only for a
                // top-level root node.
                tree.SelectedNode = tree.Nodes[0].Nodes[0];
                Assert.False(remove.Enabled);
                tree.SelectedNode = tree.Nodes[0];
                Assert.True(remove.Enabled);
                // Removing the root empties both the settings list and the tree.
                remove.PerformClick();
                Assert.Empty(host.Plugin.ModelViewerSettings.PluginSettings.PickerRootFolders);
                Assert.Equal(0, tree.Nodes.Count);
            }
        }
    }
}
