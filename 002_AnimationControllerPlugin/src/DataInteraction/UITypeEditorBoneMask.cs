using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace AnimationControllerPlugin.DataInteraction
{
    /// <summary>
    /// Property-grid editor of a layer's bone mask: the bone window checks the masked bones, and OK
    /// returns the checked ones (none checked means no mask).
    /// </summary>
    public class UITypeEditorBoneMask : UITypeEditor
    {
        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            var edSvc = provider == null ? null : (IWindowsFormsEditorService)provider.GetService(typeof(IWindowsFormsEditorService));
            if (edSvc == null || !(value is MyBoneMaskNames))
                return value;

            using (var window = new WindowBoneIndependentRotation())
            {
                window.SetSelectedBones(((MyBoneMaskNames)value).Bones);
                if (edSvc.ShowDialog(window) != DialogResult.OK)
                    return value;

                string[] bones = window.GetSelectedBones();
                return new MyBoneMaskNames { Bones = bones.Length > 0 ? bones : null };
            }
        }

        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            return UITypeEditorEditStyle.Modal;
        }
    }
}
