/*
 * Gives the property grid a browse editor whose dialog picks folders.
 */
using System.Windows;
using Telerik.WinControls;
using Telerik.WinControls.UI;

namespace VRageEditor
{
    public class VRagePropertyGridBrowseFolderEditor : PropertyGridBrowseEditor
    {
        protected override RadElement CreateEditorElement()
        {
            // Borrows the element built by a separate base editor and sets its dialog type to
            // folder browsing.
            var test = new PropertyGridBrowseEditor();
            var element = test.EditorElement;

            var result = element as RadBrowseEditorElement;
            result.DialogType = BrowseEditorDialogType.FolderBrowseDialog;
            return result;
        }
    }
}
