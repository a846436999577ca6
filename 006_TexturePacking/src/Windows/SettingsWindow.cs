/*
 * A WPF dialog that edits the active profile from MySettingsProvider. The constructor fills the
 * filtering and channel-mode combo boxes from enum names, then LoadSettings copies the profile's
 * values and clones of its textures into the controls and an observable list bound to the texture
 * list box. Edits change only those copies until SaveSettings writes them back and calls Save,
 * which runs from OK (when Apply is enabled) or from Apply. Change handlers route through
 * TryEnableOkApplyButton, which sets both buttons from IsValidSettings, and most of them do
 * nothing until finishedLoading is set on first render. The filtering combo box is the exception:
 * its handler writes straight to the active profile on every selection change.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Diagnostics;
using TexturePacking.Entities;

namespace TexturePacking.Windows
{
    /// <summary>
    /// Interaction logic for SettingsWindow.xaml
    /// </summary>
    public partial class SettingsWindow : Window
    {
        private string helpURL = "https://help.example/texture-tool/settings";

        /// <summary>
        /// Stays false until the first render, so change events raised while LoadSettings fills the
        /// controls do not enable the OK and Apply buttons.
        /// </summary>
        private bool finishedLoading;
        /// <summary>
        /// Set by TextBox_PreviewLostKeyboardFocus when the text differs from the bound config
        /// value, then read and cleared by TextBox_LostFocus, so textures are only revalidated
        /// after a real change.
        /// </summary>
        private bool textBoxChanged;

        /// <summary>
        /// Holds clones of the profile textures; the list box item templates edit these objects,
        /// and SaveSettings hands them to the profile.
        /// </summary>
        private ObservableCollection<TextureConfig> outputTextures = new ObservableCollection<TextureConfig>();

        public SettingsWindow()
        {
            InitializeComponent();
            InitFilteringMethods();
            InitAlphamaskChannelModes();
            LoadSettings();
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);
            // OnRender can run many times, and each run sets OK again from a full validation.
            finishedLoading = true;
            btnOK.IsEnabled = IsValidSettings();
        }

        // filtering methods
        private void InitFilteringMethods()
        {
            foreach (string item in Enum.GetNames(typeof(ImageFilteringMethod)))
            {
                cbFiltering.Items.Add(item);
            }
            // Index 0 is selected before the handler is attached, so this first selection does not
            // write to the profile.
            cbFiltering.SelectedIndex = 0;
            cbFiltering.IsEditable = false;
            cbFiltering.SelectionChanged += CbFilteringOnSelectionChanged;
        }

        // channel mode for alphamask
        private void InitAlphamaskChannelModes()
        {
            foreach (string item in Enum.GetNames(typeof (ChannelMode)))
            {
                cbAlphamaskChannelMode.Items.Add(item);
            }
            cbAlphamaskChannelMode.SelectedIndex = 0;
            cbAlphamaskChannelMode.IsEditable = false;
        }

        private void LoadSettings()
        {
            Profile profile = MySettingsProvider.Instance.Active;
            outputTextures.Clear();
            foreach (TextureConfig textureConfig in profile.Textures)
            {
                // Clones keep dialog edits away from the profile's own objects until SaveSettings.
                outputTextures.Add(textureConfig.Clone());
            }
            listboxTextures.ItemsSource = outputTextures;
            cbbInterpolation.SelectedValue = profile.ResizeInterpolation;
            // A count of zero or less leaves the text box unchanged; the same applies to batch
            // count below.
            if (profile.MipmapsCount > 0)
            {
                tbMipmpasCount.Text = profile.MipmapsCount.ToString();
            }
            if (profile.BatchCount > 0)
            {
                tbBatchCount.Text = profile.BatchCount.ToString();
            }
            tbAlphaMask.Text = profile.AlphamaskSuffix;
            cbAlphaMaskIsLinear.IsChecked = profile.AlphamaskIsLinear;
            tbDilationAlphaMask.Text = profile.DilationAlphamaskSuffix;
            // Selecting by enum name matches the items added in InitFilteringMethods; this raises
            // CbFilteringOnSelectionChanged, which writes the same value back to the profile.
            cbFiltering.SelectedValue = profile.ImageFilteringMethod.ToString();

            cbAlphamaskChannelMode.Text = profile.AlphamaskMode.ToString();

            // A negative threshold leaves the text box unchanged.
            if (profile.DilationThreshold >= 0)
            {
                tbDilationThreshold.Text = profile.DilationThreshold.ToString();
            }
        }

        private void SaveSettings()
        {
            Profile profile = MySettingsProvider.Instance.Active;
            profile.ResizeInterpolation = (string)cbbInterpolation.SelectedValue;
            int count;
            // TryParse sets count to 0 on failure, so empty or non-numeric text keeps the
            // profile's previous count. For example, "" gives 0 and nothing is written.
            int.TryParse(tbMipmpasCount.Text, out count);
            if (count > 0)
            {
                MySettingsProvider.Instance.Active.MipmapsCount = count;
            }
            int.TryParse(tbBatchCount.Text, out count);
            if (count > 0)
            {
                MySettingsProvider.Instance.Active.BatchCount = count;
            }
            profile.AlphamaskSuffix = tbAlphaMask.Text;
            profile.AlphamaskIsLinear = cbAlphaMaskIsLinear.IsChecked == true;
            profile.DilationAlphamaskSuffix = tbDilationAlphaMask.Text;
            byte val;
            // Only 0 to 255 parses as a byte; text outside that range keeps the old threshold.
            if (byte.TryParse(tbDilationThreshold.Text, out val))
            {
                profile.DilationThreshold = val;
            }

            int textureCount;
            if (int.TryParse(tbBatchCount.Text, out textureCount) && textureCount > 0)
            {
                MySettingsProvider.Instance.Active.BatchCount = textureCount;
            }

            // parse alphamask channel mode
            ChannelMode channelMode;
            if (Enum.TryParse(cbAlphamaskChannelMode.Text, out channelMode))
            {
                MySettingsProvider.Instance.Active.AlphamaskMode = channelMode;
            }

            // textures
            profile.Textures.Clear();
            // The new list holds the same TextureConfig objects as outputTextures, so edits made
            // in the dialog after Apply act on the profile's objects directly.
            profile.Textures = new List<TextureConfig>(outputTextures);

            profile.Save();
        }

        private bool IsValidSettings()
        {
            // The checks short-circuit in this order, so texture checks run only when the
            // interpolation and counts pass.
            return IsValidInterpolation() && AreValidCounts() && IsValidTextures();
        }

        private bool IsValidInterpolation()
        {
            return !string.IsNullOrEmpty((string)cbbInterpolation.SelectedValue);
        }

        private bool AreValidCounts()
        {
            int value;
            // Empty count boxes count as valid here, and SaveSettings then keeps the old values.
            return (string.IsNullOrEmpty(tbMipmpasCount.Text) || int.TryParse(tbMipmpasCount.Text, out value)) &&
                (string.IsNullOrEmpty(tbBatchCount.Text) || int.TryParse(tbBatchCount.Text, out value));
        }

        private bool IsValidTextures()
        {
            int batchCount;
            // Unlike AreValidCounts, an empty or non-numeric batch count fails here, so an empty
            // batch box disables OK.
            if (!int.TryParse(tbBatchCount.Text, out batchCount))
            {
                return false;
            }

            // allow only single output texture without suffix
            
            if (batchCount > 1)
            {
                // When the batch count is above 1, any stream with an empty suffix in any texture
                // makes the settings invalid. For example, batch 2 with one stream suffix ""
                // returns false.
                if (outputTextures.Any(
                    t =>
                    {
                        return t.Streams.Any(s => String.IsNullOrEmpty(s.Suffix));
                    }))
                {
                    return false;
                }
            }
            
            return outputTextures.All(t => t.IsValid());
        }

        /// <summary>
        /// Callers pass their own quick result. If OK is already on, only Apply is turned on
        /// without revalidating; otherwise both buttons take the full IsValidSettings result. False
        /// turns both off. For example, after Apply (Apply off, OK on), a checkbox change turns
        /// Apply back on.
        /// </summary>
        private void TryEnableOkApplyButton(bool validSetting)
        {
            if (validSetting)
            {
                if (btnOK.IsEnabled)
                {
                    btnApply.IsEnabled = true;
                }
                else
                {
                    btnApply.IsEnabled = btnOK.IsEnabled = IsValidSettings();
                }
            }
            else
            {
                btnOK.IsEnabled = btnApply.IsEnabled = false;
            }
        }

        /// <summary>
        /// The list box lives inside a texture item template, so its TemplatedParent's content is
        /// the owning TextureConfig. Streams is a plain List, so Items.Refresh is needed to show
        /// the new stream, and both buttons stay off until a later edit revalidates.
        /// </summary>
        private void AddChannel(ListBox lstBox)
        {
            ((TextureConfig) ((ContentPresenter) lstBox.TemplatedParent).Content).Streams.Add(
                new StreamConfig(string.Empty,
                    string.Empty,
                    null,
                    false,
                    false,
                    false,
                    null
                    )
                );
            lstBox.Items.Refresh();
            btnOK.IsEnabled = btnApply.IsEnabled = false;
        }

        private void RemoveChannel(ListBox lstBox)
        {
            List<StreamConfig> streams = ((TextureConfig) ((ContentPresenter) lstBox.TemplatedParent).Content).Streams;
            // Keeps at least one stream on each texture: with one item left, nothing is removed.
            if (lstBox.Items.Count > 1)
            {
                streams.Remove((StreamConfig) lstBox.SelectedItem);
                lstBox.Items.Refresh();
                TryEnableOkApplyButton(IsValidTextures());
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // Apply being enabled marks pending changes. When it is off, the dialog closes with
            // false and nothing is saved again.
            if (btnApply.IsEnabled)
            {
                SaveSettings();
                DialogResult = true;
            }
            else
            {
                DialogResult = false;
            }
        }

        private void btnApply_Click(object sender, RoutedEventArgs e)
        {
            // Only Apply is turned off, so a later OK closes the dialog without saving twice.
            btnApply.IsEnabled = false;
            SaveSettings();
            // Tells the owning main window to refresh from the new settings.
            if (Owner != null)
            {
                (Owner as MainWindow)?.NewSettingsInfo();
            }
        }

        private void btnRemoveTexture_Click(object sender, RoutedEventArgs e)
        {
            // The button sits in a panel inside the texture item template; that panel's
            // TemplatedParent holds the TextureConfig to remove.
            TextureConfig textureConfig = (TextureConfig) ((ContentPresenter) ((FrameworkElement) ((Button) sender).Parent).TemplatedParent).Content;
            outputTextures.Remove(textureConfig);
            TryEnableOkApplyButton(IsValidTextures());
        }

        private void btnAddTexture_Click(object sender, RoutedEventArgs e)
        {
            // A new texture starts with empty strings and both buttons stay off until an edit
            // revalidates the list.
            outputTextures.Add(
                new TextureConfig(string.Empty, TextureResizeMode.Input, string.Empty, null, null
                    )
                );
            btnOK.IsEnabled = btnApply.IsEnabled = false;
        }

        private void Expander_Loaded(object sender, RoutedEventArgs e)
        {
            ((Expander)sender).IsExpanded = false;
        }

        // change height of the other stack panel
        private void tbWidth_KeyDown(object sender, KeyEventArgs e)
        {
            // Return copies the width into the sibling "texture_height" box and into the bound
            // texture's Height, giving a square size.
            if (e.Key == Key.Return)
            {
                TextBox txtboxWidth = (TextBox) sender;
                TextBox txtboxHeight = (TextBox) ((StackPanel) txtboxWidth.Parent).FindName("texture_height");
                ((TextureConfig)((ContentPresenter)((StackPanel)((TextBox)sender).Parent).TemplatedParent).Content).Height = txtboxWidth.Text;
                txtboxHeight.Text = txtboxWidth.Text;
            }
        }

        // tool methods
        private void tbMipmpasCount_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (finishedLoading)
            {
                // Passes true without checking the text; TryEnableOkApplyButton revalidates fully
                // only when OK is off.
                TryEnableOkApplyButton(true);
            }
        }

        private void component_CheckChanged(object sender, RoutedEventArgs e)
        {
            if (finishedLoading)
            {
                TryEnableOkApplyButton(true);
            }
        }

        private void cbb_Loaded(object sender, RoutedEventArgs e)
        {
            // Both branches select the first option when a newly templated combo box has no string
            // value yet.
            ComboBox comboBox = (ComboBox)sender;
            // nacitani textury
            if (string.IsNullOrEmpty(comboBox.SelectedValue as string))
            {
                comboBox.SelectedIndex = 0;
            }
            // byla pridana barva do streamu, vyplnit prvni moznost
            else if (comboBox.SelectedValue == null)
            {
                comboBox.SelectedIndex = 0;
            }
        }

        private void cbb_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (finishedLoading)
            {
                TryEnableOkApplyButton(true);
            }
        }

        private void TextBox_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (finishedLoading)
            {
                TextBox textBox = (TextBox) sender;
                string oldValue = null;

                // Names are read as prefix_field: the prefix "texture" binds to a TextureConfig
                // and any other prefix to a StreamConfig. An unmatched field leaves oldValue null,
                // so any text counts as changed.
                string[] splitArray = textBox.Name.Split(new[] { '_' });
                if (splitArray[0] == "texture")
                {
                    TextureConfig textrueConfig = (TextureConfig)((ContentPresenter)textBox.TemplatedParent).Content;
                    switch (splitArray[1])
                    {
                        case "suffix":
                            oldValue = textrueConfig.Suffix;
                            break;
                        case "width":
                            oldValue = textrueConfig.Width;
                            break;
                        case "height":
                            oldValue = textrueConfig.Height;
                            break;
                    }
                }
                else
                {
                    StreamConfig streamConfig = (StreamConfig)((ContentPresenter)textBox.TemplatedParent).Content;
                    switch (splitArray[1])
                    {
                        case "suffix":
                            oldValue = streamConfig.Suffix;
                            break;
                        case "default":
                            // A null default is compared as an empty string, so an empty box over
                            // a null value is not a change.
                            oldValue = streamConfig.DefaultValue != null ? streamConfig.DefaultValue : string.Empty;
                            break;
                    }
                }
                textBoxChanged = textBox.Text != oldValue;
            }
        }

        private void TextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            if (finishedLoading && textBoxChanged)
            {
                TryEnableOkApplyButton(IsValidTextures());
                textBoxChanged = false;
            }
        }

        private void lstboxStream_KeyDown(object sender, KeyEventArgs e)
        {
            ListBox lstBox = (ListBox)sender;
            if (lstBox.SelectedItem == null)
                return;

            // Only Delete, which removes the selected stream, and Return, which adds a stream, are
            // handled.
            if (e.Key != Key.Delete && e.Key != Key.Return)
                return;

            if (e.Key == Key.Delete)
            {
                RemoveChannel(lstBox);
            }
            else if (e.Key == Key.Return)
            {
                AddChannel(lstBox);
            }
        }

        private void btnAddClick(object sender, RoutedEventArgs e)
        {
            // The button's Tag holds the stream list box it acts on.
            ListBox lstBox = (ListBox)((Button)sender).Tag;
            AddChannel(lstBox);
        }

        private void btnRemoveClick(object sender, RoutedEventArgs e)
        {
            ListBox lstBox = (ListBox)((Button)sender).Tag;
            RemoveChannel(lstBox);
        }

        private void btnHelp_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Opens the help address through the shell; any failure is ignored and the dialog
                // stays open.
                Process.Start(helpURL);
            }
            catch (Exception)
            {
                
            }
        }

        private void NumberValidationTextBox(object sender, TextCompositionEventArgs e)
        {
            // Rejects typed input that contains any non-digit.
            Regex regex = new Regex("[^0-9]+");
            e.Handled = regex.IsMatch(e.Text);
        }

        /// <summary>
        /// The typed text is always appended to the end, whatever the caret position, then clamped
        /// and written back by hand. Handled is always true, which stops the normal insert. For
        /// example, "25" plus "9" gives 259, which is shown as "255". Text that will not parse
        /// leaves value at 0, so the box shows "0".
        /// </summary>
        private void ByteNumberValidationTextBox(object sender, TextCompositionEventArgs e)
        {
            NumberValidationTextBox(sender, e);
            if (e.Handled) return;

            TextBox text = (TextBox)sender;
            // have to test content after input
            int value;
            if (!Int32.TryParse(text.Text + e.Text, out value))
            {
                e.Handled = true;
            }
            // clamp value
            text.Text = Math.Max(0, Math.Min(255, value)).ToString();
            text.CaretIndex = text.Text.Length;
            e.Handled = true;
        }

        private void CbFilteringOnSelectionChanged(object sender, SelectionChangedEventArgs selectionChangedEventArgs)
        {
            ImageFilteringMethod method;

            // AddedItems[0] is an enum name string; a name that does not parse resets the profile
            // to DEFAULT and selects the first item.
            if (Enum.TryParse((string)selectionChangedEventArgs.AddedItems[0], out method))
            {
                MySettingsProvider.Instance.Active.ImageFilteringMethod = method;
            }
            else
            {
                MySettingsProvider.Instance.Active.ImageFilteringMethod = ImageFilteringMethod.DEFAULT;
                cbFiltering.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Limits the texture scroll viewer's height to the on-screen distance to the bottom
        /// separator minus 10. For example, separator at y 600 and viewer at y 200 give a limit of
        /// 390.
        /// </summary>
        private void UpdateTextureScrollViewrMaxSize()
        {
            // Screen positions are only measured while the viewer is shown.
            if (!textureScrollViewer.IsVisible) return;

            var sepPos = sepBottom.PointToScreen(new Point(0, 0));
            var newSize =
                textureScrollViewer.PointToScreen(new Point(0, 0));

            textureScrollViewer.MaxHeight = sepPos.Y - newSize.Y - 10;
        }

        private void Expander_OnExpanded(object sender, RoutedEventArgs e)
        {
            // try fix sizes
            UpdateTextureScrollViewrMaxSize();
            // Forces a layout pass so the new MaxHeight takes effect right away.
            textureScrollViewer.UpdateLayout();
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            // Recomputes the limit whenever the window is resized.
            UpdateTextureScrollViewrMaxSize();
        }

        private void ChkCollapseAlphamaskTextures_OnExpanded(object sender, RoutedEventArgs e)
        {
            if (finishedLoading)
            {
                TryEnableOkApplyButton(true);
            }
        }

        private void TbBatchCount_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            int textureCount;
            // A non-numeric batch count turns both buttons off even before loading has finished.
            if (!int.TryParse(tbBatchCount.Text, out textureCount))
            {
                TryEnableOkApplyButton(false);
                return;
            }

            if (finishedLoading)
            {
                TryEnableOkApplyButton(IsValidSettings());
            }
        }

        private void CbAlphamaskChannelMode_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ChannelMode channelmode;
            // The alphamask mode box is checked by name against ChannelMode; a name that does not
            // parse turns both buttons off.
            if (!Enum.TryParse(cbAlphamaskChannelMode.Text, out channelmode))
            {
                TryEnableOkApplyButton(false);
                return;
            }
            TryEnableOkApplyButton(true);
        }

        private void OutputTexture_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (finishedLoading)
            {
                TryEnableOkApplyButton(IsValidTextures());
            }

            ComboBox comboBox = (ComboBox) sender;
            string txtSelValue = (string) comboBox.SelectedValue;
            // textura je barevna
            ((Grid) comboBox.Parent).Children[1].IsEnabled = txtSelValue != StreamConfig.CHANNEL_RGB &&
                                                             txtSelValue != StreamConfig.CHANNEL_GRAYSCALE;
        }

        private void cbbSourceChannel_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (finishedLoading)
            {
                // Source channel changes revalidate the textures once loading has finished.
                TryEnableOkApplyButton(IsValidTextures());
            }
        }
    }
}
