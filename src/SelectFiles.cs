/*
 * Setup object that shows a multi-select open-file dialog and writes the chosen paths into a
 * FileParams list. GetFiles does the work and records the outcome. Execute does nothing, and
 * GetStatus reports what the last GetFiles call returned.
 */
using System.IO;
using Infragistics.Win.UltraWinGrid;
using System.Windows.Forms;
using Sherpa.SherpaBSTier;


namespace ValraRia.Data
{
	/// <summary>
	/// This object may choose to use most of this interface
	/// </summary>
	public class SelectFiles : IBSTierSetup
	{
		// Private attributes
		private bool mStatus = false;

		public SelectFiles()
		{
			
		}


		// Public methods
		public bool GetFiles(FileParams fileParams, string rootFilename)
		{
			bool status = false;
			OpenFileDialog dlg = new OpenFileDialog();
			dlg.Multiselect = true;
			// The filter uses the root file's extension. With a null root or one without an
			// extension, the extension is empty and the pattern is a bare asterisk.
			dlg.Filter = string.Format("Garvodor Handheld XRF Result Files (*{0}) | *{0}",
										Path.GetExtension(rootFilename));
			// The dialog starts in the root file's folder when that folder exists, and otherwise
			// in the root of the C drive.
			if (Directory.Exists(Path.GetDirectoryName(rootFilename)))
				dlg.InitialDirectory = Path.GetDirectoryName(rootFilename);
			else
				dlg.InitialDirectory = @"C:\";
			
			dlg.Title = "Select Multiple Garvodor Handheld XRF Result Files";
			if (dlg.ShowDialog() == DialogResult.OK)
			{
				if (dlg.FileNames.Length > 0)
				{
					// The previous list is replaced only when the user confirms with at least one
					// file; on cancel it is left as it was.
					fileParams.FileListClear();
					foreach(string fName in dlg.FileNames)
					{
						fileParams.FileListAdd(fName);
					}
					// The paths are sorted after they are added, so processing order follows
					// FileListSort, not the order in which the user selected the files.
					fileParams.FileListSort();
					status = true;
				}
			}
			else
				status = false;
			dlg.Dispose();

			// GetStatus returns this stored value.
			mStatus = status;
			return status;
		}


		#region IBSTierSetup Members

		/// <summary>
		/// The providers GetFilesAndParams actually gets the work as we are modal
		/// </summary>
		public void Execute()
		{
		}
		#endregion



		#region IDataAcquire Members

		/// <summary>
		/// Yes or no to whether we have a valid or are returning data
		/// </summary>
		/// <returns>The result of the dialog's DialogResult</returns>
		public bool GetStatus()
		{
			return mStatus;
		}
		#endregion
	}
}
