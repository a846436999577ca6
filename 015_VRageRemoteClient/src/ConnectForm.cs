/*
 * Shows the connection profiles stored in the shared RemoteClientConfiguration instance in a list,
 * and lets the user create, edit, remove or choose one. List item 0 is a "New Connection"
 * placeholder with no value, and picking it opens a blank profile for editing. SaveProfile either
 * updates the selected profile in place or adds a new one, and then writes the configuration to
 * storage. SetEditMode tracks edit state in m_isInEditMode, and the SelectedIndexChanging handler
 * uses that flag to offer a save before the selection moves. Callers read SelectedProfile after
 * the dialog closes with OK.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Telerik.WinControls.UI;
using VRage.RemoteClient.Properties;

namespace VRage.RemoteClient
{
    using System.Text.RegularExpressions;
    using VRage.RemoteClient.Core;
    using static VRage.RemoteClient.Core.RemoteClientConfiguration;

    public class ConnectForm : RadForm
    {
        /// <summary>
        /// Null while the placeholder is selected. SaveProfile takes null to mean it should add a
        /// new profile rather than update one.
        /// </summary>
        private ConnectionProfile m_selectedProfile;
        /// <summary>
        /// Set only by SetEditMode, and read by rlProfiles_SelectedIndexChanging to decide whether
        /// to prompt for a save.
        /// </summary>
        private bool m_isInEditMode;
        private readonly Regex m_urlRegex = new Regex("^(?<protocol>\\w+)://[^/]+?:(?<port>\\d+)", RegexOptions.None, TimeSpan.FromMilliseconds(150));

        private IContainer components;
        private RadListControl rlProfiles;
        private RadGroupBox radGroupBox1;
        private RadTextBox tbRemoteUrl;
        private RadLabel radLabel1;
        private RadSpinEditor numPort;
        private RadLabel radLabel2;
        private RadLabel radLabel3;
        private RadButton btnEdit;
        private RadButton btnConnect;
        private RadButton btnClose;
        private RadButton btnSave;
        private RadButton btnCancel;
        private RadButton btnRemoveProfile;
        private RadTextBox tbProfileName;
        private RadLabel radLabel4;
        private RadTextBox tbKey;

        public ConnectionProfile SelectedProfile
        {
            get { return m_selectedProfile; }
        }

        public ConnectForm()
        {
            InitializeComponent();
        }

        private void ConnectForm_Load(object sender, EventArgs e)
        {
            this.Icon = Icon.FromHandle(Resources.ConnectFilled_16x.GetHicon());

            // The placeholder item has no value, so selecting it makes SelectedValue null. The
            // selection handler uses that null to open a new profile.
            RadListDataItem newItem = new RadListDataItem("New Connection");
            rlProfiles.Items.Add(newItem);

            if (RemoteClientConfiguration.Instance.Profiles != null)
            {
                foreach (ConnectionProfile profile in RemoteClientConfiguration.Instance.Profiles)
                {
                    RadListDataItem item = new RadListDataItem(profile.Name, profile);
                    rlProfiles.Items.Add(item);
                }
            }

            // Selecting index 0 raises SelectedIndexChanged, so the form opens in edit mode with
            // default values.
            rlProfiles.SelectedIndex = 0;
        }

        private void rlProfiles_SelectedIndexChanged(object sender, Telerik.WinControls.UI.Data.PositionChangedEventArgs e)
        {
            if (rlProfiles.SelectedValue == null)
            {
                SetEditMode(true);

                m_selectedProfile = null;

                btnConnect.Enabled = false;

                // SetEditMode(true) has just enabled Cancel, and this line disables it again for
                // the placeholder.
                btnCancel.Enabled = false;
                btnRemoveProfile.Enabled = false;

                ResetProfile();
            }
            else
            {
                SetEditMode(false);

                m_selectedProfile = rlProfiles.SelectedValue as ConnectionProfile;
                // If the value is not a ConnectionProfile, the handler stops and the fields keep
                // what they showed before.
                if (m_selectedProfile == null)
                    return;

                btnRemoveProfile.Enabled = true;

                tbProfileName.Text = m_selectedProfile.Name;
                tbRemoteUrl.Text = m_selectedProfile.Url;
                numPort.Value = m_selectedProfile.Port;
                tbKey.Text = m_selectedProfile.SecurityKey;
            }
        }

        private void ResetProfile()
        {
            tbProfileName.Text = string.Empty;
            tbRemoteUrl.Text = "http://localhost";
            numPort.Value = 8080;
            tbKey.Text = string.Empty;
        }

        private void btnSave_Click(object sender, EventArgs e)
        {
            SaveProfile();
        }

        private void SaveProfile()
        {
            if (string.IsNullOrEmpty(tbKey.Text))
            {
                MessageBox.Show("Not a valid security key.", "Error", MessageBoxButtons.OK);
                return;
            }

            string name = tbProfileName.Text;
            if (string.IsNullOrEmpty(name))
                name = string.Format("{0}:{1}", tbRemoteUrl.Text, numPort.Value);

            if (m_selectedProfile != null)
            {
                m_selectedProfile.Name = name;
                m_selectedProfile.Url = tbRemoteUrl.Text;
                m_selectedProfile.Port = numPort.Value;
                m_selectedProfile.SecurityKey = tbKey.Text;
                // Keeps the list caption in step with the renamed profile.
                rlProfiles.SelectedItem.Text = name;
            }
            else
            {
                ConnectionProfile newProfile = new ConnectionProfile
                {
                    Name = name,
                    Url = tbRemoteUrl.Text,
                    Port = numPort.Value,
                    SecurityKey = tbKey.Text,
                };

                RemoteClientConfiguration.Instance.Profiles.Add(newProfile);

                RadListDataItem item = new RadListDataItem(newProfile.Name, newProfile);
                rlProfiles.Items.Add(item);
                // Selecting the new item runs the selection handlers, which load it as
                // m_selectedProfile and leave edit mode.
                rlProfiles.SelectedItem = item;
            }

            // Writes the whole configuration, including every profile, and not just the one that
            // changed.
            RemoteClientConfiguration.Instance.Save();

            SetEditMode(false);
        }

        private void btnEdit_Click(object sender, EventArgs e)
        {
            SetEditMode(true);
        }

        /// <summary>
        /// Connect and Close are disabled while editing, so the dialog cannot return partway
        /// through an edit.
        /// </summary>
        private void SetEditMode(bool enabled)
        {
            m_isInEditMode = enabled;
            btnSave.Enabled = enabled;
            btnConnect.Enabled = !enabled;
            btnClose.Enabled = !enabled;
            btnCancel.Enabled = enabled;
            tbKey.ReadOnly = !enabled;
            tbRemoteUrl.ReadOnly = !enabled;
            numPort.ReadOnly = !enabled;

            btnEdit.Enabled = !enabled;

            tbProfileName.ReadOnly = !enabled;
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            SetEditMode(false);

            if (m_selectedProfile != null)
            {
                tbProfileName.Text = m_selectedProfile.Name;
                tbRemoteUrl.Text = m_selectedProfile.Url;
                numPort.Value = m_selectedProfile.Port;
                tbKey.Text = m_selectedProfile.SecurityKey;
            }
            else
            {
                ResetProfile();
            }
        }

        private void btnRemoveProfile_Click(object sender, EventArgs e)
        {
            if (MessageBox.Show("Are you sure you want to remove this profile?", "Confirmation", MessageBoxButtons.YesNo) != DialogResult.Yes)
                return;

            // The confirmation dialog appears before this null check, so on the placeholder the
            // user is asked and then nothing is removed.
            if (m_selectedProfile == null)
                return;

            RemoteClientConfiguration.Instance.Profiles.Remove(m_selectedProfile);
            RemoteClientConfiguration.Instance.Save();

            rlProfiles.Items.Remove(rlProfiles.SelectedItem);
        }

        private void tbRemoteUrl_Validating(object sender, CancelEventArgs e)
        {
            var m = m_urlRegex.Match(tbRemoteUrl.Text);
            if (m.Success)
            {
                decimal port;
                if (decimal.TryParse(m.Groups["port"].Value, out port))
                {
                    numPort.Value = port;
                    tbRemoteUrl.Text = tbRemoteUrl.Text.Replace(":" + m.Groups["port"].Value, string.Empty);
                }
            }

            Uri uriResult;
            bool result = Uri.TryCreate(string.Format("{0}:{1}", tbRemoteUrl.Text, numPort.Value), UriKind.Absolute, out uriResult)
                && uriResult != null
                && uriResult.Scheme == Uri.UriSchemeHttp;

            if (!result)
            {
                MessageBox.Show("Not a valid URL. Use http with DNS name or IP.", "Warning", MessageBoxButtons.OK);
                btnSave.Enabled = false;
                return;
            }
            else
            {
                btnSave.Enabled = true;
            }
        }

        /// <summary>
        /// The key must be valid Base64, because Convert.FromBase64String throws FormatException
        /// otherwise, and an invalid key clears the box. An empty key passes this check but is
        /// rejected later by SaveProfile.
        /// </summary>
        private void tbKey_Validating(object sender, CancelEventArgs e)
        {
            try
            {
                Convert.FromBase64String(tbKey.Text);
            }
            catch (FormatException)
            {
                MessageBox.Show("Not a valid security key.", "Warning", MessageBoxButtons.OK);
                tbKey.Text = string.Empty;
            }
        }

        private void rlProfiles_SelectedIndexChanging(object sender, Telerik.WinControls.UI.Data.PositionChangingCancelEventArgs e)
        {
            // The prompt appears only for an existing profile. An unsaved new entry is discarded
            // without asking, and the selection change is never cancelled.
            if (m_isInEditMode && m_selectedProfile != null)
            {
                if (MessageBox.Show("Do you want to save changes?", "Confirmation", MessageBoxButtons.YesNo) == DialogResult.Yes)
                    SaveProfile();
            }
        }

        /// <summary>
        /// A double-click accepts the dialog the same way Connect does, but only when a real
        /// profile is selected.
        /// </summary>
        private void rlProfiles_DoubleClick(object sender, EventArgs e)
        {
            if (m_selectedProfile == null)
                return;

            this.DialogResult = DialogResult.OK;
            Close();
        }

        /// <summary>
        /// Disposes the designer component container before the base form cleanup runs.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();

            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the layout and wires the event handlers. The port spinner is limited to 65535 and
        /// starts at 8080. Connect and Close carry DialogResult OK and Cancel, which end the modal
        /// dialog.
        /// </summary>
        private void InitializeComponent()
        {
            this.rlProfiles = new RadListControl();
            this.radGroupBox1 = new RadGroupBox();
            this.radLabel1 = new RadLabel();
            this.tbRemoteUrl = new RadTextBox();
            this.radLabel2 = new RadLabel();
            this.numPort = new RadSpinEditor();
            this.radLabel3 = new RadLabel();
            this.btnEdit = new RadButton();
            this.btnClose = new RadButton();
            this.btnSave = new RadButton();
            this.btnCancel = new RadButton();
            this.btnRemoveProfile = new RadButton();
            this.radLabel4 = new RadLabel();
            this.tbProfileName = new RadTextBox();
            this.tbKey = new RadTextBox();
            this.btnConnect = new RadButton();
            ((ISupportInitialize)(this.rlProfiles)).BeginInit();
            ((ISupportInitialize)(this.radGroupBox1)).BeginInit();
            this.radGroupBox1.SuspendLayout();
            ((ISupportInitialize)(this.radLabel1)).BeginInit();
            ((ISupportInitialize)(this.tbRemoteUrl)).BeginInit();
            ((ISupportInitialize)(this.radLabel2)).BeginInit();
            ((ISupportInitialize)(this.numPort)).BeginInit();
            ((ISupportInitialize)(this.radLabel3)).BeginInit();
            ((ISupportInitialize)(this.btnEdit)).BeginInit();
            ((ISupportInitialize)(this.btnClose)).BeginInit();
            ((ISupportInitialize)(this.btnSave)).BeginInit();
            ((ISupportInitialize)(this.btnCancel)).BeginInit();
            ((ISupportInitialize)(this.btnRemoveProfile)).BeginInit();
            ((ISupportInitialize)(this.radLabel4)).BeginInit();
            ((ISupportInitialize)(this.tbProfileName)).BeginInit();
            ((ISupportInitialize)(this.tbKey)).BeginInit();
            ((ISupportInitialize)(this.btnConnect)).BeginInit();
            ((ISupportInitialize)(this)).BeginInit();
            this.SuspendLayout();

            // rlProfiles
            this.rlProfiles.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.rlProfiles.Location = new Point(12, 12);
            this.rlProfiles.Name = "rlProfiles";
            this.rlProfiles.Size = new Size(192, 291);
            this.rlProfiles.TabIndex = 0;
            this.rlProfiles.Text = "radListControl1";
            this.rlProfiles.SelectedIndexChanged += new Telerik.WinControls.UI.Data.PositionChangedEventHandler(this.rlProfiles_SelectedIndexChanged);
            this.rlProfiles.SelectedIndexChanging += new Telerik.WinControls.UI.Data.PositionChangingEventHandler(this.rlProfiles_SelectedIndexChanging);
            this.rlProfiles.DoubleClick += new EventHandler(this.rlProfiles_DoubleClick);

            // radGroupBox1
            this.radGroupBox1.AccessibleRole = AccessibleRole.Grouping;
            this.radGroupBox1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Right;
            this.radGroupBox1.Controls.Add(this.tbKey);
            this.radGroupBox1.Controls.Add(this.tbProfileName);
            this.radGroupBox1.Controls.Add(this.radLabel4);
            this.radGroupBox1.Controls.Add(this.btnCancel);
            this.radGroupBox1.Controls.Add(this.btnSave);
            this.radGroupBox1.Controls.Add(this.btnEdit);
            this.radGroupBox1.Controls.Add(this.radLabel3);
            this.radGroupBox1.Controls.Add(this.numPort);
            this.radGroupBox1.Controls.Add(this.radLabel2);
            this.radGroupBox1.Controls.Add(this.tbRemoteUrl);
            this.radGroupBox1.Controls.Add(this.radLabel1);
            this.radGroupBox1.HeaderText = "Profile";
            this.radGroupBox1.Location = new Point(213, 12);
            this.radGroupBox1.Margin = new Padding(10);
            this.radGroupBox1.Name = "radGroupBox1";
            this.radGroupBox1.Size = new Size(320, 206);
            this.radGroupBox1.TabIndex = 1;
            this.radGroupBox1.Text = "Profile";

            // radLabel1
            this.radLabel1.Location = new Point(5, 71);
            this.radLabel1.Name = "radLabel1";
            this.radLabel1.Size = new Size(70, 18);
            this.radLabel1.TabIndex = 0;
            this.radLabel1.Text = "Remote URL:";

            // tbRemoteUrl
            this.tbRemoteUrl.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.tbRemoteUrl.Location = new Point(5, 95);
            this.tbRemoteUrl.Name = "tbRemoteUrl";
            this.tbRemoteUrl.ReadOnly = true;
            this.tbRemoteUrl.Size = new Size(204, 20);
            this.tbRemoteUrl.TabIndex = 1;
            this.tbRemoteUrl.Text = "http://localhost";
            this.tbRemoteUrl.Validating += new CancelEventHandler(this.tbRemoteUrl_Validating);

            // radLabel2
            this.radLabel2.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.radLabel2.Location = new Point(215, 71);
            this.radLabel2.Name = "radLabel2";
            this.radLabel2.Size = new Size(74, 18);
            this.radLabel2.TabIndex = 2;
            this.radLabel2.Text = "Port Number:";

            // numPort
            this.numPort.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.numPort.Location = new Point(215, 95);
            this.numPort.Maximum = new decimal(new int[] { 65535, 0, 0, 0 });
            this.numPort.Name = "numPort";
            this.numPort.ReadOnly = true;
            this.numPort.Size = new Size(100, 20);
            this.numPort.TabIndex = 3;
            this.numPort.TabStop = false;
            this.numPort.TextAlignment = HorizontalAlignment.Right;
            this.numPort.Value = new decimal(new int[] { 8080, 0, 0, 0 });

            // radLabel3
            this.radLabel3.Location = new Point(5, 121);
            this.radLabel3.Name = "radLabel3";
            this.radLabel3.Size = new Size(69, 18);
            this.radLabel3.TabIndex = 4;
            this.radLabel3.Text = "Security Key:";

            // btnEdit
            this.btnEdit.Location = new Point(5, 173);
            this.btnEdit.Name = "btnEdit";
            this.btnEdit.Size = new Size(70, 24);
            this.btnEdit.TabIndex = 6;
            this.btnEdit.Text = "Edit";
            this.btnEdit.Click += new EventHandler(this.btnEdit_Click);

            // btnClose
            this.btnClose.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.btnClose.DialogResult = DialogResult.Cancel;
            this.btnClose.Image = Resources.Close_red_16x;
            this.btnClose.ImageAlignment = ContentAlignment.MiddleRight;
            this.btnClose.Location = new Point(426, 309);
            this.btnClose.Name = "btnClose";
            this.btnClose.Size = new Size(110, 24);
            this.btnClose.TabIndex = 3;
            this.btnClose.Text = "Close";
            this.btnClose.TextAlignment = ContentAlignment.MiddleLeft;
            this.btnClose.TextImageRelation = TextImageRelation.ImageBeforeText;

            // btnSave
            this.btnSave.Enabled = false;
            this.btnSave.Location = new Point(81, 173);
            this.btnSave.Name = "btnSave";
            this.btnSave.Size = new Size(70, 24);
            this.btnSave.TabIndex = 7;
            this.btnSave.Text = "Save";
            this.btnSave.Click += new EventHandler(this.btnSave_Click);

            // btnCancel
            this.btnCancel.Enabled = false;
            this.btnCancel.Location = new Point(157, 173);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new Size(70, 24);
            this.btnCancel.TabIndex = 8;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.Click += new EventHandler(this.btnCancel_Click);

            // btnRemoveProfile
            this.btnRemoveProfile.Location = new Point(12, 309);
            this.btnRemoveProfile.Name = "btnRemoveProfile";
            this.btnRemoveProfile.Size = new Size(80, 24);
            this.btnRemoveProfile.TabIndex = 4;
            this.btnRemoveProfile.Text = "Remove";
            this.btnRemoveProfile.Click += new EventHandler(this.btnRemoveProfile_Click);

            // radLabel4
            this.radLabel4.Location = new Point(5, 21);
            this.radLabel4.Name = "radLabel4";
            this.radLabel4.Size = new Size(39, 18);
            this.radLabel4.TabIndex = 9;
            this.radLabel4.Text = "Name:";

            // tbProfileName
            this.tbProfileName.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.tbProfileName.Location = new Point(5, 45);
            this.tbProfileName.Name = "tbProfileName";
            this.tbProfileName.ReadOnly = true;
            this.tbProfileName.Size = new Size(310, 20);
            this.tbProfileName.TabIndex = 10;

            // tbKey
            this.tbKey.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.tbKey.Location = new Point(5, 145);
            this.tbKey.Name = "tbKey";
            this.tbKey.Size = new Size(310, 20);
            this.tbKey.TabIndex = 11;
            this.tbKey.Validating += new CancelEventHandler(this.tbKey_Validating);

            // btnConnect
            this.btnConnect.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.btnConnect.DialogResult = DialogResult.OK;
            this.btnConnect.Image = Resources.ConnectFilled_16x;
            this.btnConnect.ImageAlignment = ContentAlignment.MiddleRight;
            this.btnConnect.Location = new Point(308, 309);
            this.btnConnect.Name = "btnConnect";
            this.btnConnect.Size = new Size(110, 24);
            this.btnConnect.TabIndex = 2;
            this.btnConnect.Text = "Connect";
            this.btnConnect.TextAlignment = ContentAlignment.MiddleLeft;
            this.btnConnect.TextImageRelation = TextImageRelation.ImageBeforeText;

            // ConnectForm
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(542, 345);
            this.Controls.Add(this.btnRemoveProfile);
            this.Controls.Add(this.btnClose);
            this.Controls.Add(this.btnConnect);
            this.Controls.Add(this.radGroupBox1);
            this.Controls.Add(this.rlProfiles);
            this.MaximizeBox = false;
            this.MinimumSize = new Size(550, 375);
            this.Name = "ConnectForm";
            this.RootElement.ApplyShapeToControl = true;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Connect";
            this.Load += new EventHandler(this.ConnectForm_Load);
            ((ISupportInitialize)(this.rlProfiles)).EndInit();
            ((ISupportInitialize)(this.radGroupBox1)).EndInit();
            this.radGroupBox1.ResumeLayout(false);
            this.radGroupBox1.PerformLayout();
            ((ISupportInitialize)(this.radLabel1)).EndInit();
            ((ISupportInitialize)(this.tbRemoteUrl)).EndInit();
            ((ISupportInitialize)(this.radLabel2)).EndInit();
            ((ISupportInitialize)(this.numPort)).EndInit();
            ((ISupportInitialize)(this.radLabel3)).EndInit();
            ((ISupportInitialize)(this.btnEdit)).EndInit();
            ((ISupportInitialize)(this.btnClose)).EndInit();
            ((ISupportInitialize)(this.btnSave)).EndInit();
            ((ISupportInitialize)(this.btnCancel)).EndInit();
            ((ISupportInitialize)(this.btnRemoveProfile)).EndInit();
            ((ISupportInitialize)(this.radLabel4)).EndInit();
            ((ISupportInitialize)(this.tbProfileName)).EndInit();
            ((ISupportInitialize)(this.tbKey)).EndInit();
            ((ISupportInitialize)(this.btnConnect)).EndInit();
            ((ISupportInitialize)(this)).EndInit();
            this.ResumeLayout(false);
        }
    }
}
