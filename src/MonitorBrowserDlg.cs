/*
 * Variant of the sample selection dialog used in monitor mode. It keeps an IMonitorBrowser and,
 * when the user closes with OK, passes the dialog's DataSet to it so the monitor can record what
 * was selected. The constructor switches the base dialog into monitor mode, and the parameter and
 * option handling is inherited.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Sherpa.SherpaBSTier;
using Sherpa.BSTierInterface;


namespace ValraRia.Data
{
	/// <summary>
	/// Summary description for MonitorBrowserDlg
	/// </summary>
	public class MonitorBrowserDlg : BrowserSelectionDlg
	{
		private IMonitorBrowser mIMonBrowser = null;

		private System.ComponentModel.Container components = null;

		#region Public Methods
		public MonitorBrowserDlg() 
		{
			InitializeComponent();
		}


		public MonitorBrowserDlg(BSTier bsTier, ISetupParams smplParam, IMonitorBrowser iMonBrowser)
				: base(bsTier, smplParam)
		{
			mIMonBrowser = iMonBrowser;
			// Only the parameterless constructor runs this class's InitializeComponent. Here the
			// layout comes from the base constructor, and monitor mode is then switched on with a
			// null argument.
			InitMonitorMode(null);		
		}
		#endregion

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}


		//-- Following methods are here so developers only have to worry about what it adds to the base methods
		protected override void InitToBrowserParam()
		{
			// The base write-back runs first, so the parameter object is up to date before the
			// monitor sees the result.
			base.InitToBrowserParam();

			// Nothing is saved on Cancel or when no monitor was supplied.
			if ((DialogResult == DialogResult.OK) && (mIMonBrowser != null))
			{
				//--If the monitor select path yields a result, have a look at the param data to see what
				// all was selected.
				mIMonBrowser.MonitorSaveBrParams(DataSetRef);
			}
		}
		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(768, 478);
			this.Name = "MonitorBrowserDlg";
			this.Text = "MonitorBrowserDlg";
		}
		#endregion
	}
}
