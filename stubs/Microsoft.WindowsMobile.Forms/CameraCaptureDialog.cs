/*
 * Stand-in for the Windows Mobile Microsoft.WindowsMobile.Forms.CameraCaptureDialog (the device-only
 * assembly is absent on the desktop). The desktop has no camera, so ShowDialog lets the user pick an
 * existing image file instead, starting in InitialDirectory; FileName is the file picked. The
 * capture settings (DefaultFileName, Resolution, Mode) are kept but a picked file is used as it is.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Microsoft.WindowsMobile.Forms
{
	public enum CameraCaptureMode
	{
		Still,
	}

	public class CameraCaptureDialog : System.ComponentModel.Component
	{
		private string fileName;

		public Form Owner { get; set; }
		public string InitialDirectory { get; set; }
		public string DefaultFileName { get; set; }
		public string Title { get; set; }
		public Size Resolution { get; set; }
		public CameraCaptureMode Mode { get; set; }

		public string FileName
		{
			get { return fileName; }
		}

		public DialogResult ShowDialog()
		{
			using (OpenFileDialog dialog = new OpenFileDialog())
			{
				dialog.Title = Title;
				dialog.InitialDirectory = InitialDirectory;
				dialog.Filter = "Images (*.jpg;*.jpeg;*.png;*.gif;*.bmp)|*.jpg;*.jpeg;*.png;*.gif;*.bmp";
				DialogResult result = dialog.ShowDialog(Owner);
				if (result == DialogResult.OK)
					fileName = dialog.FileName;
				return result;
			}
		}
	}
}
