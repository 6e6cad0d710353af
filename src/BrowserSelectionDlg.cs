/*
 * Sample selection dialog that adds running-average options to the base browser dialog.
 * InitFromBrowserParam copies the settings from the parameter object into the fields and into the
 * checkbox and number box; it runs in the constructor and again on Load. The control event
 * handlers keep the fields in step with user edits. InitToBrowserParam writes the fields back to
 * the parameter object before the base class does its own part. The options are read and written
 * only when the parameter object is a SampleBrowserParam.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using Infragistics.Win.UltraWinGrid;
using Sherpa.SherpaBSTier;
using Sherpa.BSTierInterface;

namespace ValraRia.Data
{
	/// <summary>
	/// Summary description for BrowserSelectionDlg.
	/// </summary>
	public class BrowserSelectionDlg : BrowserSelectBaseDlg
	{
		// Private attributes
		private bool mRunningAvgEnable = false;
		/// <summary>
		/// The default of 2 is the smallest count GetData acts on, since it averages only when the
		/// count is above 1.
		/// </summary>
		private int mRunningAvgSmplCnt = 2;
		private SampleBrowserParam mSmplBrowserParam = null;
		private System.Windows.Forms.GroupBox grpRunningAvg;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.NumericUpDown numAvgSmpls;
		private System.Windows.Forms.CheckBox chkRunningAvg;
		private System.ComponentModel.IContainer components = null;

	
		#region Public Methods
		public BrowserSelectionDlg() 
		{
			InitializeComponent();
		}

		
		public BrowserSelectionDlg(BSTier bsTier, ISetupParams brParam)
				: base(bsTier, brParam)
		{
			InitializeComponent();

			// The as cast gives null for any other ISetupParams type. The Load handler tests for
			// that before reading the options.
			mSmplBrowserParam = brParam as SampleBrowserParam;
			InitFromBrowserParam();
		}
		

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

		protected override string DefineManualSelectKey()
		{
			// The base dialog receives LinePos as its key for manual selection.
			return "LinePos";
		}

		//-- Following methods are here so developers only have to worry about what it adds to the base methods

		/// <summary>
		/// When closing the dialog, read the properties and set the
		/// data members in the param
		/// </summary>
		protected override void InitToBrowserParam()
		{
			// The fields, not the controls, are the source here, because the event handlers have
			// kept them current.
			mSmplBrowserParam.RunningAvgEnable = mRunningAvgEnable;
			mSmplBrowserParam.RunningAvgSplCnt = mRunningAvgSmplCnt;

			base.InitToBrowserParam();
		}


		/// <summary>
		/// When opening the dialog, read the param data members and apply
		/// them to the dialog objects/properties
		/// </summary>
		protected override void InitFromBrowserParam()
		{
			mRunningAvgEnable = mSmplBrowserParam.RunningAvgEnable;
			// Setting Checked raises CheckedChanged, which also updates the field and whether the
			// number box is enabled.
			chkRunningAvg.Checked = mRunningAvgEnable;
			mRunningAvgSmplCnt = mSmplBrowserParam.RunningAvgSplCnt;
			// Setting Value raises ValueChanged, which writes the same count back. A value outside
			// the control's Minimum and Maximum throws ArgumentOutOfRangeException.
			numAvgSmpls.Value = mRunningAvgSmplCnt;

			// Set explicitly because CheckedChanged does not fire when Checked already had this
			// value.
			numAvgSmpls.Enabled = mRunningAvgEnable;

			base.InitFromBrowserParam();
		}
		#endregion

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.grpRunningAvg = new System.Windows.Forms.GroupBox();
			this.label1 = new System.Windows.Forms.Label();
			this.numAvgSmpls = new System.Windows.Forms.NumericUpDown();
			this.chkRunningAvg = new System.Windows.Forms.CheckBox();
			this.panelData.SuspendLayout();
			this.pnlOptions.SuspendLayout();
			this.panelButtons.SuspendLayout();
			this.pnlSelected.SuspendLayout();
			this.pnlMain.SuspendLayout();
			this.pnlMonitor.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.ultraGrid1)).BeginInit();
			this.grpRunningAvg.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.numAvgSmpls)).BeginInit();
			this.SuspendLayout();
			// 
			// panelData
			// 
			this.panelData.Name = "panelData";
			this.panelData.Size = new System.Drawing.Size(796, 502);
			// 
			// pnlOptions
			// 
			this.pnlOptions.Controls.Add(this.grpRunningAvg);
			this.pnlOptions.Location = new System.Drawing.Point(0, 502);
			this.pnlOptions.Name = "pnlOptions";
			this.pnlOptions.Size = new System.Drawing.Size(956, 104);
			// 
			// panelButtons
			// 
			this.panelButtons.Location = new System.Drawing.Point(0, 606);
			this.panelButtons.Name = "panelButtons";
			this.panelButtons.Size = new System.Drawing.Size(956, 64);
			// 
			// pnlSelected
			// 
			this.pnlSelected.Location = new System.Drawing.Point(0, 462);
			this.pnlSelected.Name = "pnlSelected";
			this.pnlSelected.Size = new System.Drawing.Size(796, 40);
			// 
			// pnlMain
			// 
			this.pnlMain.Name = "pnlMain";
			this.pnlMain.Size = new System.Drawing.Size(956, 502);
			// 
			// pnlTabs
			// 
			this.pnlTabs.DockPadding.Bottom = 10;
			this.pnlTabs.DockPadding.Left = 4;
			this.pnlTabs.DockPadding.Right = 4;
			this.pnlTabs.DockPadding.Top = 4;
			this.pnlTabs.Name = "pnlTabs";
			this.pnlTabs.Size = new System.Drawing.Size(160, 502);
			// 
			// pnlMonitor
			// 
			this.pnlMonitor.Name = "pnlMonitor";
			this.pnlMonitor.Size = new System.Drawing.Size(956, 64);
			// 
			// ultraGrid1
			// 

			this.ultraGrid1.DisplayLayout.BorderStyle = Infragistics.Win.UIElementBorderStyle.Solid;
			this.ultraGrid1.DisplayLayout.Override.AllowRowFiltering = Infragistics.Win.DefaultableBoolean.True;
			this.ultraGrid1.DisplayLayout.Override.CellClickAction = Infragistics.Win.UltraWinGrid.CellClickAction.RowSelect;
			this.ultraGrid1.DisplayLayout.Override.RowFilterAction = Infragistics.Win.UltraWinGrid.RowFilterAction.AppearancesOnly;
			this.ultraGrid1.Name = "ultraGrid1";
			this.ultraGrid1.Size = new System.Drawing.Size(796, 462);
			// 
			// btnSelectAll
			// 
			this.btnSelectAll.Location = new System.Drawing.Point(548, 8);
			this.btnSelectAll.Name = "btnSelectAll";
			// 
			// btnDeselectAll
			// 
			this.btnDeselectAll.Location = new System.Drawing.Point(660, 8);
			this.btnDeselectAll.Name = "btnDeselectAll";
			// 
			// lblNumSelected
			// 
			this.lblNumSelected.Name = "lblNumSelected";
			// 
			// btnShowFilters
			// 
			this.btnShowFilters.Name = "btnShowFilters";
			// 
			// btnMonitorOK
			// 
			this.btnMonitorOK.Location = new System.Drawing.Point(876, 16);
			this.btnMonitorOK.Name = "btnMonitorOK";
			// 
			// btnGetAll
			// 
			this.btnGetAll.Name = "btnGetAll";
			// 
			// grpRunningAvg
			// 
			this.grpRunningAvg.Controls.Add(this.label1);
			this.grpRunningAvg.Controls.Add(this.numAvgSmpls);
			this.grpRunningAvg.Controls.Add(this.chkRunningAvg);
			this.grpRunningAvg.Location = new System.Drawing.Point(24, 16);
			this.grpRunningAvg.Name = "grpRunningAvg";
			this.grpRunningAvg.Size = new System.Drawing.Size(288, 64);
			this.grpRunningAvg.TabIndex = 1;
			this.grpRunningAvg.TabStop = false;
			this.grpRunningAvg.Text = "Running Average";
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(152, 24);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(120, 16);
			this.label1.TabIndex = 3;
			this.label1.Text = "Samples to Average";
			// 
			// numAvgSmpls
			// 
			this.numAvgSmpls.Location = new System.Drawing.Point(104, 24);
			this.numAvgSmpls.Minimum = new System.Decimal(new int[] {
																		2,
																		0,
																		0,
																		0});
			this.numAvgSmpls.Name = "numAvgSmpls";
			this.numAvgSmpls.Size = new System.Drawing.Size(40, 20);
			this.numAvgSmpls.TabIndex = 2;
			this.numAvgSmpls.Value = new System.Decimal(new int[] {
																	  2,
																	  0,
																	  0,
																	  0});
			this.numAvgSmpls.ValueChanged += new System.EventHandler(this.numAvgSmpls_ValueChanged);
			// 
			// chkRunningAvg
			// 
			this.chkRunningAvg.Location = new System.Drawing.Point(16, 24);
			this.chkRunningAvg.Name = "chkRunningAvg";
			this.chkRunningAvg.Size = new System.Drawing.Size(64, 24);
			this.chkRunningAvg.TabIndex = 0;
			this.chkRunningAvg.Text = "Enable";
			this.chkRunningAvg.CheckedChanged += new System.EventHandler(this.chkRunningAvg_CheckedChanged);
			// 
			// BrowserSelectionDlg
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(956, 670);
			this.Name = "BrowserSelectionDlg";
			this.Load += new System.EventHandler(this.BrowserSelectionDlg_Load);
			this.panelData.ResumeLayout(false);
			this.pnlOptions.ResumeLayout(false);
			this.panelButtons.ResumeLayout(false);
			this.pnlSelected.ResumeLayout(false);
			this.pnlMain.ResumeLayout(false);
			this.pnlMonitor.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.ultraGrid1)).EndInit();
			this.grpRunningAvg.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.numAvgSmpls)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion


		#region Event Handlers
		private void BrowserSelectionDlg_Load(object sender, System.EventArgs e)
		{
			if (mSmplBrowserParam != null)
			{
				// The grid data is applied first, then the options are reloaded from the parameter
				// object.
				ApplyBrowserData();
				InitFromBrowserParam();
			}
		}


		private void numAvgSmpls_ValueChanged(object sender, System.EventArgs e)
		{
			// The decimal value is truncated to int; the box shows no decimal places by default.
			mRunningAvgSmplCnt = (int)numAvgSmpls.Value;
		}

		private void chkRunningAvg_CheckedChanged(object sender, System.EventArgs e)
		{
			mRunningAvgEnable = chkRunningAvg.Checked;
			// The count box can be edited only while averaging is enabled.
			numAvgSmpls.Enabled = mRunningAvgEnable;
		}
		#endregion

	}
}
