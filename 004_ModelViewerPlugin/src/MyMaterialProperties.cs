/*
 * Wraps an importer material descriptor in an object whose attributes drive a property grid. The
 * four texture paths appear under "Textures" with a browse editor, the draw technique appears
 * under "Material" with a drop-down editor, and the material name is kept but hidden. The
 * constructor copies the name, the glass settings and the technique, then maps the known texture
 * keys onto their properties.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;
using Telerik.WinControls.UI;
using VRageRender.Import;

namespace ModelViewerPlugin
{
    internal class MyMaterialProperties
    {
        /// <summary>
        /// A null descriptor leaves every property at its default: null strings, false, and
        /// default(MyMeshDrawTechnique).
        /// </summary>
        public MyMaterialProperties(MyMaterialDescriptor material)
        {
            if (material != null)
            {
                MaterialName = material.MaterialName;
                GlassCCW = material.GlassCCW;
                GlassCW = material.GlassCW;
                GlassSmoothNormals = material.GlassSmoothNormals;

                MyMeshDrawTechnique tehnique;
                // The TryParse result is ignored, so a technique string that names no enum member
                // (matching is case-sensitive) leaves tehnique at default(MyMeshDrawTechnique)
                // instead of failing.
                Enum.TryParse(material.Technique, out tehnique);
                Technique = tehnique;

                foreach (var texture in material.Textures)
                {
                    // Keys are matched exactly and case-sensitively, and any other key is skipped.
                    // For example, "colormetaltexture" sets nothing.
                    switch (texture.Key)
                    {
                        case "ColorMetalTexture": 
                            ColorMetalTexture = texture.Value;
                            break;
                        case "NormalGlossTexture": 
                            NormalGlossTexture = texture.Value;
                            break;
                        case "AddMapsTexture": 
                            AddMapsTexture = texture.Value;
                            break;
                        case "AlphamaskTexture": 
                            AlphamaskTexture = texture.Value;
                            break;
                    }
                }
            }
        }

        public string GlassCCW { get; set; }

        public string GlassCW { get; set; }

        public bool GlassSmoothNormals { get; set; }

        [DisplayName("Color Metal Texture (DX11)")]
        [Description("Color Metal Texture - used in DirectX 11 renderer")]
        [Category("Textures")]
        [Editor(typeof(PropertyGridBrowseEditor), typeof(BaseInputEditor))]
        public string ColorMetalTexture { get; set; }

        [DisplayName("Normal Gloss Texture (DX11)")]
        [Description("Normal Gloss Texture - used in DirectX 11 renderer")]
        [Category("Textures")]
        [Editor(typeof(PropertyGridBrowseEditor), typeof(BaseInputEditor))]
        public string NormalGlossTexture { get; set; }

        [DisplayName("Add Maps Texture (DX11)")]
        [Description("Add Maps Texture - used in DirectX11 renderer")]
        [Category("Textures")]
        [Editor(typeof(PropertyGridBrowseEditor), typeof(BaseInputEditor))]
        public string AddMapsTexture { get; set; }

        [DisplayName("Alpha Mask Texture (DX11)")]
        [Description("Alpha Mask Texture - used in DirectX11 renderer")]
        [Category("Textures")]
        [Editor(typeof(PropertyGridBrowseEditor), typeof(BaseInputEditor))]
        public string AlphamaskTexture { get; set; }

        [DisplayName("Material Render Technique")]
        [Description("Material Render Technique")]
        [Editor(typeof(PropertyGridDropDownListEditor), typeof(BaseInputEditor))]
        [Category("Material")]
        public MyMeshDrawTechnique Technique { get; set; }

        /// <summary>
        /// Hidden from the grid but still carried on the object, so the edited properties can be
        /// matched back to their material.
        /// </summary>
        [Browsable(false)]
        public string MaterialName { get; set; }
    }
}
