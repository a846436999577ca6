/*
 * Wraps the mesh part list that a model importer reports in its tag data and serves it to a
 * property grid, to validation and to configuration export. The constructor keeps that list
 * itself, so Validate's repairs land on the same part objects the importer handed out. MeshParts,
 * GetMeshMaterial and export all read fields of each part's material descriptor, so Validate has
 * to run first whenever a part may lack one. GetModelConfiguration walks this object's public
 * properties and each part's descriptor by reflection, turning every non-null value into a name
 * and string pair.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.ComponentModel;
using VRageMath;
using System.Windows.Forms;
using VRageRender.Import;
using VRageRender;
using MwmBuilder.Configuration;
using VRageEditor.Validators;

namespace ModelViewerPlugin
{
    class MyModelProperties:IValidator
    {
        /// <summary>
        /// Validate adds this once per repaired part, so two parts without a descriptor give two
        /// identical entries.
        /// </summary>
        const string MESH_ERROR_MESSAGE_DEF = "Material description not set on mesh part. Possible that mesh is corrupted. Replacing with empty mesh description";

        List<MyMeshPartInfo> m_meshParts;
        uint m_renderEntityId;

        public MyModelProperties(MyModelImporter modelImporter, uint renderEntityId)
        {
            m_renderEntityId = renderEntityId;
            Dictionary<string, object> tagData = modelImporter.GetTagData();

            // Indexing throws KeyNotFoundException when the importer reported no MeshParts entry,
            // and the cast throws when that entry is not a List of MyMeshPartInfo.
            m_meshParts = (List<MyMeshPartInfo>)tagData["MeshParts"];
        }

        [Browsable(false)]
        public uint RenderEntity => m_renderEntityId;


        /// <summary>
        /// Browsable(false) hides this from the grid and also keeps it out of
        /// GetModelConfiguration. Each read builds a new list with one name per part, in list
        /// order, keeping duplicates.
        /// </summary>
        [DisplayName("Mesh parts"), Description("Different model mesh parts"), Category("Model properties"), Browsable(false)]
        public List<string> MeshParts
        {
            get
            {
                List<string> meshParts = new List<string>();

                foreach (MyMeshPartInfo m in m_meshParts)
                {
                    meshParts.Add(m.m_MaterialDesc.MaterialName);
                }
                return meshParts;
            }
        }

        [DisplayName("Diffuse color"), Description("Model diffuse color"), Category("Model"), Editor(typeof(VRageEditor.VRageColorPropEditor), typeof(Telerik.WinControls.UI.BaseInputEditor))]
        public VRageMath.Color DiffuseColor { get; set; }

        [DisplayName("Color mask HSV"), Description("Model color mask"), Category("Model"), Editor(typeof(VRageEditor.VRageColorPropEditor), typeof(Telerik.WinControls.UI.BaseInputEditor))]
        public VRageMath.Color ColorMaskHSV { get; set; }

        /// <summary>
        /// Repairs parts in place by giving each part whose descriptor is null a new descriptor
        /// built from meshPartName. With three parts of which two lack a descriptor, it returns two
        /// messages; when every part has one, it returns an empty list.
        /// </summary>
        public IEnumerable<string> Validate()
        {
            List<string> errorMessages = new List<string>();
            foreach (MyMeshPartInfo m in m_meshParts)
            {
                string meshPartName = string.Empty;
                if (m.m_MaterialDesc == null)
                {
                    m.m_MaterialDesc = new MyMaterialDescriptor(meshPartName);
                    errorMessages.Add(MESH_ERROR_MESSAGE_DEF);
                }
            }
            return errorMessages;
        }

        /// <summary>
        /// Returns the descriptor of the first part whose MaterialName equals meshName exactly,
        /// with case counting, or null when none matches. With duplicate names, later parts are
        /// never reached.
        /// </summary>
        public MyMaterialDescriptor GetMeshMaterial(string meshName)
        {
            foreach (var mesh in m_meshParts)
            {
                if (mesh.m_MaterialDesc.MaterialName == meshName)
                    return mesh.m_MaterialDesc;
            }
            return null;
        }



        /// <summary>
        /// Returns one entry per part in list order, holding the parts' own descriptor objects, so
        /// a part with a null descriptor yields a null entry.
        /// </summary>
        public List<MyMaterialDescriptor> GetModelMaterials()
        {
            List<MyMaterialDescriptor> mats = new List<MyMaterialDescriptor>();
            foreach (MyMeshPartInfo m in m_meshParts)
            {
                mats.Add(m.m_MaterialDesc);
            }
            return mats;
        }

        /// <summary>
        /// Starts with one parameter per defaultVars entry, whose Value comes from ToString, so a
        /// null value throws. Browsable public properties of this object then overwrite a default
        /// of the same name or are appended. Example: defaults DiffuseColor and Scale give
        /// DiffuseColor carrying the property's text, Scale unchanged, and ColorMaskHSV appended.
        /// </summary>
        public MyModelConfiguration GetModelConfiguration(Dictionary<string, object> defaultVars)
        {
            MyModelConfiguration modelConfiguration = new MyModelConfiguration();
            modelConfiguration.Name = "Default";
            List<MyModelParameter> modelParams = new List<MyModelParameter>(defaultVars.Select(s => new MyModelParameter{Name = s.Key, Value = s.Value.ToString()}));

            foreach (PropertyInfo prop in this.GetType().GetProperties())
            {
                object value = prop.GetValue(this);
                // This reads the attribute on each property. A property without a Browsable
                // attribute counts as browsable; Browsable(false) properties are not exported.
                var browseAttr = System.Attribute.GetCustomAttribute(prop, typeof(BrowsableAttribute)) as BrowsableAttribute;
                if ((browseAttr == null || browseAttr.Browsable) && value != null)
                {
                    // The name match is exact and case-sensitive, and only the first default with
                    // that name is updated.
                    MyModelParameter modelParam = modelParams.Find(x => x.Name == prop.Name);
                    if (modelParam == null)
                    {
                        modelParam = new MyModelParameter();
                        modelParams.Add(modelParam);
                    }
                    modelParam.Name = prop.Name;
                    
                    modelParam.Value = value.ToString();
                }
            }
            modelConfiguration.Parameters = modelParams.ToArray();
            List<MyMaterialConfiguration> matConfigurations = new List<MyMaterialConfiguration>();
            foreach (MyMaterialDescriptor materialDescriptor in this.GetModelMaterials())
            {
                // Produces one material configuration per part, in part order. A null descriptor
                // fails inside GetMaterialConfiguration at mat.GetType().
                matConfigurations.Add(GetMaterialConfiguration(materialDescriptor));
            }
            modelConfiguration.Materials = matConfigurations.ToArray();
            return modelConfiguration;
        }

        /// <summary>
        /// Builds parameters from every public property of the descriptor's runtime type that has a
        /// non-null value, then appends every Textures entry and then every UserData entry. Nothing
        /// is merged, so a texture or user key equal to a property name yields two parameters with
        /// that name.
        /// </summary>
        MyMaterialConfiguration GetMaterialConfiguration(MyMaterialDescriptor mat)
        {
            MyMaterialConfiguration materialConfiguration = new MyMaterialConfiguration();

            PropertyInfo[] properties = mat.GetType().GetProperties();

            List<MyModelParameter> parameters = new List<MyModelParameter>();
            foreach (PropertyInfo p in properties)
            {
                object value = p.GetValue(mat);
                if (value != null)
                {
                    MyModelParameter param = new MyModelParameter();
                    param.Name = p.Name;
                    param.Value = value.ToString();
                    parameters.Add(param);
                }
            }

            foreach (var t in mat.Textures)
            {
                MyModelParameter param = new MyModelParameter();
                param.Name = t.Key;
                param.Value = t.Value;
                parameters.Add(param);
            }

            foreach (var u in mat.UserData)
            {
                MyModelParameter param = new MyModelParameter();
                param.Name = u.Key;
                param.Value = u.Value;
                parameters.Add(param);
            }

            materialConfiguration.Name = mat.MaterialName;
            materialConfiguration.Parameters = parameters.ToArray();
            return materialConfiguration;
        }
    }
}
