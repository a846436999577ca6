/*
 * Property-grid editor that opens a modal variable list, initialised with the current value, and
 * returns the variable the user picks.
 */
using System;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using Graph;
using VRageMath;
using VRageRender.Animations;
using VRage.Game;
using VRage.Game.ObjectBuilders;
using VRage.Utils;
using System.ComponentModel;
using System.Drawing.Design;

namespace AnimationControllerPlugin.DataInteraction
{
    public class UITypeEditorConditionOperatorEditing : UITypeEditor
    {
        public override Object EditValue(ITypeDescriptorContext context, IServiceProvider provider, Object value)
        {
            if (provider != null)
            {
                IWindowsFormsEditorService edSvc = (System.Windows.Forms.Design.IWindowsFormsEditorService)provider.GetService(typeof(System.Windows.Forms.Design.IWindowsFormsEditorService));
                if (edSvc != null)
                {
                    // The edited value is cast to string and passed to InitList as the current
                    // variable name.
                    String variableName = (string)value;
                    WindowVariableList windowVariableList = new WindowVariableList();
                    windowVariableList.InitList(variableName);
                    // Any result other than OK keeps the original name, so cancelling changes
                    // nothing.
                    if (edSvc.ShowDialog(windowVariableList) == System.Windows.Forms.DialogResult.OK)
                    {
                        variableName = windowVariableList.SelectedVariable;
                    }
                    return variableName;
                }
                // Without the editor service, the base editor's behaviour is used; with no
                // provider at all, the value is returned untouched.
                return base.EditValue(context, provider, value);
            }
            else
            {
                return value;
            }
        }

        public override System.Drawing.Design.UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            // Modal style makes the grid show a button that opens the dialog.
            return UITypeEditorEditStyle.Modal;
        }

    }
}
