/*
 * Serializable composite texture built from nine wrapping texture paths, one for each corner, edge
 * and the centre. It also stores an overall size and border sizes taken from the GUI skin padding
 * definition.
 */
using VRage;

namespace ObjectBuilders.Definitions.GUI
{
    public struct SerializableCompositeTexture
    {
        public WrappingTexturePath LeftTop;
        public WrappingTexturePath LeftCenter;
        public WrappingTexturePath LeftBottom;
        public WrappingTexturePath CenterTop;
        public WrappingTexturePath Center;
        public WrappingTexturePath CenterBottom;
        public WrappingTexturePath RightTop;
        public WrappingTexturePath RightCenter;
        public WrappingTexturePath RightBottom;
        public SerializableVector2 Size;
        public MyObjectBuilder_GuiSkinDefinition.PaddingDefinition BorderSizes;
    }
}
