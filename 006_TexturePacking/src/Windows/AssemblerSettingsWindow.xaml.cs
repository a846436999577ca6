/*
 * A settings dialog for choosing a texture assembler mode and a compression format. The mode combo
 * box holds enum names as strings, and SelectedAssemblerMode parses the current text back into the
 * enum. Both OK and closing the window only hide it, so the same instance keeps its selections and
 * can be shown again or read afterwards. The captions dictionary holds a requirement note for each
 * mode.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Input;
using TexturePacking.Entities;
using TexturePacking.TextureArrayEntities;

namespace TexturePacking.Windows {
    public partial class AssemblerSettingsWindow : Window {
        public AssemblerMode SelectedAssemblerMode {
            get {
                AssemblerMode mode;
                // If the text is not a valid name, TryParse leaves mode at its default zero value,
                // so no exception reaches callers.
                Enum.TryParse(cbbAssemblerMode.Text, out mode);
                return mode;
            }
        }

        public Dictionary<AssemblerMode, string> AssemblerModeEnumCaptions { get { return m_enumCaptions; } }

        private string helpURL = "http://steamcommunity.com/sharedfiles/filedetails/?id=635927143";

        private readonly Dictionary<AssemblerMode, string> m_enumCaptions =
            new Dictionary<AssemblerMode, string>() {
                {AssemblerMode.Cube, "Requires 6 images"},
                {AssemblerMode.Volume, "Requires at least 2 images"},
                {AssemblerMode.Array, "Requires at least 2 images and a feature level 10.0 or better hardware"},
                {AssemblerMode.CubeArray, "Requires a multiple of 6 images and a feature level 10.1 or better hardware"}
            };

        private bool textBoxChanged = false;
        public AssemblerSettingsWindow() {
            InitializeComponent();
            cbbAssemblerMode.ItemsSource = Enum.GetNames(typeof(AssemblerMode));
            // The items are name strings, so the selection must also be a string for the combo box
            // to match it.
            cbbAssemblerMode.SelectedItem = AssemblerMode.Cube.ToString();
            cbbCompressFormat.ItemsSource = TextureConfig.GetTextureFormats();
            cbbCompressFormat.DisplayMemberPath = "Key";
            // Index 1 preselects the second format, so the list needs at least two entries.
            cbbCompressFormat.SelectedIndex = 1;
        }

        private void NumberValidationTextBox(object sender, TextCompositionEventArgs e)
        {
            var regex = new Regex("[^0-9]+");
            // Setting Handled rejects any typed text containing a non-digit, so "7" goes through
            // but "-" or "a" is blocked.
            e.Handled = regex.IsMatch(e.Text);
        } 

        private void btnOK_Click(object sender, RoutedEventArgs e) {
            
            Hide();
        }

        private void btnHelp_Click(object sender, RoutedEventArgs e) {
            try {
                // Any failure to open the help link is swallowed, so the click never throws.
                Process.Start(helpURL);
            } catch(Exception) {
                
            }
        }

        private void AssSettWindow_Closing(object sender, CancelEventArgs e)
        {
            // Cancelling the close and hiding instead keeps the window alive, matching
            // btnOK_Click.
            e.Cancel = true;
            Hide();
        }
    }
}
