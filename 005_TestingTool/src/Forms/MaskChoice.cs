/*
 * Shows a picker of mask images loaded from the "masks" folder and saves the chosen mask's name in
 * the application settings. The constructor fills the list and preselects the saved mask. Browse
 * imports an image, which PrepareAndAddMask converts to black and white, saves into that folder,
 * then reloads the list with the new mask selected. Ok stores the selection; Cancel and Escape
 * close without changing it.
 */
using System;
using System.IO;
using System.Drawing;
using System.Windows.Forms;

namespace TestingTool.Forms {

	public partial class MaskChoice : Form {

		public MaskChoice() {
			this.InitializeComponent();
			this.ReloadMasks(Properties.Settings.Default.SelectedMask);
		}

		/// <summary>
		/// Rebuilds both the image list and the items from every file in "masks". Each item's
		/// ImageKey is its file name without extension, and the item whose name equals maskKey is
		/// selected.
		/// </summary>
		private void ReloadMasks(string maskKey) {
			this.ActiveControl = this.listViewMasks;

			this.imageListMasks.Images.Clear();
			this.listViewMasks.Items.Clear();

			foreach (string path in Directory.GetFiles("masks")) {
				string fileName = Path.GetFileNameWithoutExtension(path);
				Image image;
				using (FileStream iSource = new FileStream(path, FileMode.Open, FileAccess.Read)) {
					image = (Bitmap)System.Drawing.Bitmap.FromStream(iSource);
				}
				this.imageListMasks.Images.Add(fileName, image);
				ListViewItem item = this.listViewMasks.Items.Add(fileName);
				item.ImageKey = fileName;
				if (fileName.Equals(maskKey)) {
					item.Selected = true;
					item.Focused = true;
				}
			}

			this.listViewMasks.LargeImageList = this.imageListMasks;
			this.listViewMasks.Select();
		}

		private void listViewMaks_SelectedIndexChanged(object sender, EventArgs e) {

		}

		private void MaskBrowseButton_Click(object sender, EventArgs e) {
			if (this.openFileDialogMask.ShowDialog() == System.Windows.Forms.DialogResult.OK) {
				this.PrepareAndAddMask(this.openFileDialogMask.FileName);
			}
		}

		private void PrepareAndAddMask(string filename) {
			Bitmap image;

			// The file is copied into a MemoryStream so the bitmap does not read from the file
			// stream, which this using block closes.
			using (FileStream iSource = new FileStream(filename, FileMode.Open, FileAccess.Read)) {
				MemoryStream iCopy = new MemoryStream();
				iSource.CopyTo(iCopy);
				// CopyTo leaves the position at the end, so without this reset FromStream would
				// start reading at the end of the stream.
				iCopy.Position = 0;
				image = (Bitmap)System.Drawing.Image.FromStream(iCopy);
			}

			Color[,] cols = Utils.BitMapToColorArray(image);

			// Track the darkest and brightest gray values so the threshold can sit at the midpoint
			// of the image's own range.
			int min = 255;
			int max = 0;
			// to grescele
			for (int iCols = 0; iCols < image.Width; iCols++) {
				for (int iRows = 0; iRows < image.Height; iRows++) {
					int val = (int)(Utils.MyRedWeight * cols[iCols, iRows].R + Utils.MyGreenWeight * cols[iCols, iRows].G + Utils.MyBlueWeight * cols[iCols, iRows].B);
					min = (val < min) ? val : min;
					max = (val > max) ? val : max;
					cols[iCols, iRows] = Color.FromArgb(255, val, val, val);
				}
			}

			// do czarnobiałych
			int threshold = (int)(min + (max - min) * 0.5);
			// Example: min 40 and max 200 give threshold 120, so gray 121 becomes white and 120
			// becomes black. A single-tone image gives min equal to max, so every pixel turns
			// black.
			for (int iCols = 0; iCols < image.Width; iCols++) {
				for (int iRows = 0; iRows < image.Height; iRows++) {
					cols[iCols, iRows] = (cols[iCols, iRows].R) > threshold ? Utils.MyWhite : Utils.MyBlack;
				}
			}

			// The mask keeps the imported file's name and replaces any existing file with that
			// name.
			string maskPathToSave = Path.Combine("masks", Path.GetFileName(filename));
			if (File.Exists(maskPathToSave)) {
				File.Delete(maskPathToSave);
			}

			image = Utils.ColorArrayToBitmap(cols, image.PixelFormat);
			image.Save(maskPathToSave);
			image.Dispose();

			this.ReloadMasks(Path.GetFileNameWithoutExtension(filename));
		}

		private void MaskCancelButton_Click(object sender, EventArgs e) {
			this.Close();
		}

		private void MaskOkButton_Click(object sender, EventArgs e) {
			// The list allows only one selection, so "none" is stored exactly when nothing is
			// selected.
			if (this.listViewMasks.SelectedIndices.Count == 0) {
				Properties.Settings.Default.SelectedMask = "none";
			} else if (this.listViewMasks.SelectedIndices.Count == 1) {
				string maskFilename = this.listViewMasks.SelectedItems[0].Text;
				Properties.Settings.Default.SelectedMask = maskFilename;
			}
			this.Close();
		}
        protected override void OnClosed(EventArgs e) {
            this.listViewMasks.Items.Clear();
            this.imageListMasks.Images.Clear();
            this.imageListMasks.Dispose();
            this.listViewMasks.Dispose();
        }
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData) {
            // Escape closes the form without saving a selection, the same as Cancel.
            if (keyData == Keys.Escape) {
                this.Close();
                return true;
            }
            return base.ProcessCmdKey(ref msg, keyData);
        }
    }
}
