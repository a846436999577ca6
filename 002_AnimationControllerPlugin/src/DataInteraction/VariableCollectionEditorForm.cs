/*
 * Property-grid collection editor for node variables: instead of constructing a new item directly,
 * it opens a variable picker dialog and creates a variable with the chosen name and value 0.
 */
using System;
using System.ComponentModel.Design;
using System.Windows.Forms;
using VRage.Game.ObjectBuilders.Animation;

namespace AnimationControllerPlugin.DataInteraction
{
    public class VariableCollectionEditorForm : CollectionEditor
    {
        public VariableCollectionEditorForm(Type type) : base(type)
        {
        }

        protected override object CreateInstance(Type itemType)
        {
            var form = new WindowVariableList();
            form.InitList(null);
            if (form.ShowDialog() == DialogResult.OK)
            {
                return new MyObjectBuilder_AnimationSMVariable { Name = form.SelectedVariable, Value = 0f };
            }

            // A cancelled dialog yields null, not a new variable.
            return null;
        }
    }
}
