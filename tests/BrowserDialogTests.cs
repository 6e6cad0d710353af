using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Sherpa.SherpaBSTier;
using Topos.BaseTypes;
using ValraRia.Data;
using Xunit;

/// <summary>The sample browser dialog, shown under Xvfb and driven through its own controls.</summary>
public class BrowserDialogTests : IDisposable
{
	private readonly TestFiles mFiles = new TestFiles();

	public void Dispose()
	{
		mFiles.Dispose();
	}

	private static T Find<T>(Form form, string name) where T : Control
	{
		return (T)form.Controls.Find(name, true).Single();
	}

	/// <summary>Shows the dialog of a session on a.csv with line 4 chosen before; the action runs once it is shown.</summary>
	private FileParams ShowDialog(Action<BrowserSelectionDlg, DataGridView> action, out bool status, out string[] preselected)
	{
		string file = mFiles.Write("a.csv", TestFiles.FileA);
		BSTier tier = TestFiles.Open("Samples File", AcquisitionType.Browser, file);
		FileParams param = (FileParams)tier.BaseISetupParams;
		param.FileListAdd(file);
		param.SampleIDs.Add(4);
		string[] shownSelected = null;

		BrowserSelectionDlg dlg = new BrowserSelectionDlg(tier, param);
		dlg.Shown += delegate
		{
			DataGridView grid = Find<DataGridView>(dlg, "ultraGrid1");
			shownSelected = grid.SelectedRows.Cast<DataGridViewRow>().Select(r => r.Cells["SampleName"].Value.ToString()).ToArray();
			action(dlg, grid);
		};
		dlg.Execute();
		status = dlg.GetStatus();
		preselected = shownSelected;
		return param;
	}

	[Fact]
	public void OkWritesTheChosenRowsAndRunningAverageToTheParameters()
	{
		bool status;
		string[] preselected;
		FileParams param = ShowDialog((dlg, grid) =>
		{
			grid.Rows[0].Selected = true;
			Find<CheckBox>(dlg, "chkRunningAvg").Checked = true;
			Find<NumericUpDown>(dlg, "numAvgSmpls").Value = 3;
			Find<Button>(dlg, "btnOK").PerformClick();
		}, out status, out preselected);

		Assert.Equal(new[] { "Bar C" }, preselected);
		Assert.True(status);
		Assert.Equal(new[] { 1, 4 }, param.SampleIDs.Cast<int>());
		Assert.True(param.RunningAvgEnable);
		Assert.Equal(3, param.RunningAvgSplCnt);
	}

	[Fact]
	public void CancelLeavesTheChosenRows()
	{
		bool status;
		string[] preselected;
		FileParams param = ShowDialog((dlg, grid) =>
		{
			grid.ClearSelection();
			grid.Rows[1].Selected = true;
			Find<Button>(dlg, "btnCancel").PerformClick();
		}, out status, out preselected);

		Assert.False(status);
		Assert.Equal(new[] { 4 }, param.SampleIDs.Cast<int>());
	}

	[Fact]
	public void GetAllChoosesEveryRow()
	{
		bool status;
		string[] preselected;
		FileParams param = ShowDialog((dlg, grid) => Find<Button>(dlg, "btnGetAll").PerformClick(), out status, out preselected);

		Assert.True(status);
		Assert.Equal(new[] { 1, 2, 4 }, param.SampleIDs.Cast<int>());
	}
}
