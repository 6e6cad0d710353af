// Stand-in for the host application's framework (Sherpa.SherpaBSTier): the base sample browser
// dialog. A plain form that shows the tier's browse in a grid and writes the chosen rows' keys
// to the browser parameters.
using System;
using System.Collections;
using System.Data;
using System.Windows.Forms;
using Infragistics.Win.UltraWinGrid;
using Topos.ToposExceptions;

namespace Sherpa.SherpaBSTier
{
	public class BrowserSelectBaseDlg : Form, IBSTierSetup
	{
		protected Panel panelData;
		protected Panel pnlOptions;
		protected Panel panelButtons;
		protected Panel pnlSelected;
		protected Panel pnlMain;
		protected Panel pnlTabs;
		protected Panel pnlMonitor;
		protected UltraGrid ultraGrid1;
		protected Button btnSelectAll;
		protected Button btnDeselectAll;
		protected Label lblNumSelected;
		protected Button btnShowFilters;
		protected Button btnMonitorOK;
		protected Button btnGetAll;
		protected Button btnOK;
		protected Button btnCancel;

		private BSTier mBSTier = null;
		private BrowserParam mBrowserParam = null;

		public BrowserSelectBaseDlg()
		{
			InitializeComponent();
		}

		public BrowserSelectBaseDlg(BSTier bsTier, ISetupParams brParam) : this()
		{
			mBSTier = bsTier;
			mBrowserParam = brParam as BrowserParam;
		}

		/// <summary>The browse shown in the grid.</summary>
		public DataSet DataSetRef { get; private set; }

		public ColFilterList FilterList { get; set; }

		/// <summary>Shows the monitor panel with its Monitor OK button.</summary>
		public bool IsMonitor
		{
			set { pnlMonitor.Visible = value; }
		}

		public void InitMonitorMode(ColFilterList filterList)
		{
			IsMonitor = true;
			FilterList = filterList;
		}

		/// <summary>The Samples column whose values are written to SampleIDs.</summary>
		protected virtual string DefineManualSelectKey()
		{
			return null;
		}

		/// <summary>Runs the tier's browse and shows its Samples table.</summary>
		protected void ApplyBrowserData()
		{
			try
			{
				DataSetRef = mBSTier.GetBrowserData();
				ultraGrid1.DataSource = DataSetRef.Tables["Samples"];
			}
			catch (BSTierException e)
			{
				MessageBox.Show(this, e.Message, Text);
			}
		}

		/// <summary>Selects the rows whose key is in SampleIDs.</summary>
		protected virtual void InitFromBrowserParam()
		{
			ultraGrid1.ClearSelection();
			if (mBrowserParam == null)
				return;
			foreach (DataGridViewRow row in ultraGrid1.Rows)
				row.Selected = mBrowserParam.SampleIDs.Contains(KeyOf(row));
		}

		/// <summary>On OK, writes the selected rows' keys to SampleIDs in ascending order.</summary>
		protected virtual void InitToBrowserParam()
		{
			if ((DialogResult != DialogResult.OK) || (mBrowserParam == null))
				return;
			ArrayList ids = new ArrayList();
			foreach (DataGridViewRow row in ultraGrid1.SelectedRows)
				ids.Add(KeyOf(row));
			ids.Sort();
			mBrowserParam.SampleIDs.Clear();
			mBrowserParam.SampleIDs.AddRange(ids);
		}

		private object KeyOf(DataGridViewRow row)
		{
			return ((DataRowView)row.DataBoundItem)[DefineManualSelectKey()];
		}

		protected override void OnFormClosing(FormClosingEventArgs e)
		{
			InitToBrowserParam();
			base.OnFormClosing(e);
		}

		public void Execute()
		{
			ShowDialog();
		}

		public bool GetStatus()
		{
			return DialogResult == DialogResult.OK;
		}

		private void InitializeComponent()
		{
			panelData = new Panel();
			pnlOptions = new Panel();
			panelButtons = new Panel();
			pnlSelected = new Panel();
			pnlMain = new Panel();
			pnlTabs = new Panel();
			pnlMonitor = new Panel();
			ultraGrid1 = new UltraGrid();
			btnSelectAll = new Button();
			btnDeselectAll = new Button();
			lblNumSelected = new Label();
			btnShowFilters = new Button();
			btnMonitorOK = new Button();
			btnGetAll = new Button();
			btnOK = new Button();
			btnCancel = new Button();

			ultraGrid1.Dock = DockStyle.Fill;
			ultraGrid1.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
			ultraGrid1.MultiSelect = true;
			ultraGrid1.ReadOnly = true;
			ultraGrid1.AllowUserToAddRows = false;
			ultraGrid1.SelectionChanged += delegate
			{
				lblNumSelected.Text = string.Format("{0} selected", ultraGrid1.SelectedRows.Count);
			};

			lblNumSelected.Location = new System.Drawing.Point(8, 12);
			lblNumSelected.AutoSize = true;
			btnSelectAll.Text = "Select All";
			btnSelectAll.Click += delegate { ultraGrid1.SelectAll(); };
			btnDeselectAll.Text = "Deselect All";
			btnDeselectAll.Click += delegate { ultraGrid1.ClearSelection(); };
			pnlSelected.Dock = DockStyle.Bottom;
			pnlSelected.Controls.AddRange(new Control[] { lblNumSelected, btnSelectAll, btnDeselectAll });

			panelData.Dock = DockStyle.Fill;
			panelData.Controls.Add(ultraGrid1);
			panelData.Controls.Add(pnlSelected);

			// The grid holds no filter rows in this stand-in.
			btnShowFilters.Text = "Show Filters";
			btnShowFilters.Visible = false;
			pnlTabs.Dock = DockStyle.Right;
			pnlTabs.Controls.Add(btnShowFilters);

			pnlMain.Dock = DockStyle.Fill;
			pnlMain.Controls.Add(panelData);
			pnlMain.Controls.Add(pnlTabs);

			pnlOptions.Dock = DockStyle.Bottom;

			btnOK.Text = "OK";
			btnOK.Name = "btnOK";
			btnOK.Location = new System.Drawing.Point(700, 20);
			btnOK.DialogResult = DialogResult.OK;
			btnCancel.Text = "Cancel";
			btnCancel.Name = "btnCancel";
			btnCancel.Location = new System.Drawing.Point(790, 20);
			btnCancel.DialogResult = DialogResult.Cancel;
			btnGetAll.Text = "Get All";
			btnGetAll.Location = new System.Drawing.Point(610, 20);
			btnGetAll.Click += delegate
			{
				ultraGrid1.SelectAll();
				DialogResult = DialogResult.OK;
			};
			panelButtons.Dock = DockStyle.Bottom;
			panelButtons.Controls.AddRange(new Control[] { btnGetAll, btnOK, btnCancel });

			btnMonitorOK.Text = "Monitor OK";
			btnMonitorOK.DialogResult = DialogResult.OK;
			pnlMonitor.Dock = DockStyle.Bottom;
			pnlMonitor.Visible = false;
			pnlMonitor.Controls.Add(btnMonitorOK);

			Text = "Select Samples";
			AcceptButton = btnOK;
			CancelButton = btnCancel;
			Controls.Add(pnlMain);
			Controls.Add(pnlOptions);
			Controls.Add(pnlMonitor);
			Controls.Add(panelButtons);
		}
	}
}
