using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace AnimationControllerPlugin.DataInteraction
{
    /// <summary>
    /// Property-grid editor of a transition's conditions in the conditions window; Cancel keeps them.
    /// </summary>
    public class UITypeEditorConditionsEditing : UITypeEditor
    {
        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            var edSvc = provider == null ? null : (IWindowsFormsEditorService)provider.GetService(typeof(IWindowsFormsEditorService));
            if (edSvc == null || !(value is MyConditionsEditing))
                return value;

            var conditions = (MyConditionsEditing)value;
            using (var window = new WindowEditTransitionConditions())
            {
                window.SetConditions(conditions.Conditions);
                if (conditions.Transition != null && conditions.Transition.NodeInteractionFrom != null && conditions.Transition.NodeInteractionTo != null)
                    window.SetFromTo(conditions.Transition.NodeInteractionFrom.Name, conditions.Transition.NodeInteractionTo.Name);
                if (edSvc.ShowDialog(window) != DialogResult.OK)
                    return value;

                conditions.Conditions = window.GetConditions();
                return conditions;
            }
        }

        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            return UITypeEditorEditStyle.Modal;
        }
    }
}
