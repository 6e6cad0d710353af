/*
 * Drives the Samples File setup end to end: each test opens a session whose parameters already
 * hold sample ID 4, scripts the file dialog and browser through DialogAnswers, runs RunSetup, then
 * checks what FileParams and the retrieved Samples table hold. OK writes the browser's selection
 * back, while Cancel at either stage leaves the earlier IDs untouched.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Sherpa.SherpaBSTier;
using Topos.BaseTypes;
using ValraRia.Data;
using Xunit;
using static DialogAnswers;

/// <summary>The Samples File setup, its file dialog and browser dialog shown under Xvfb.</summary>
public class SetupDialogTests : IDisposable
{
	private readonly TestFiles mFiles = new TestFiles();

	public void Dispose()
	{
		mFiles.Dispose();
	}

	/// <summary>A session on b.csv whose parameters chose line 4 before.</summary>
	private BSTier Session(out FileParams param)
	{
		// ID 4 is seeded so each test can see whether an earlier choice is preselected, kept on
		// cancel or replaced.
		BSTier tier = mFiles.SamplesSession(out param);
		param.SampleIDs.Add(4);
		return tier;
	}

	private static string[] Selected(Form form)
	{
		// Names are sorted so the result does not depend on the order in which rows were selected.
		return Find<DataGridView>(form, "ultraGrid1").SelectedRows.Cast<DataGridViewRow>()
			.Select(r => r.Cells["SampleName"].Value.ToString()).OrderBy(n => n).ToArray();
	}

	[Fact]
	public void SetupTakesFilesOldestFirstAndOkWritesTheChosenRowsAndRunningAverage()
	{
		FileParams param;
		BSTier tier = Session(out param);
		string[] preselected = null;

		// The dialog returns b.csv before a.csv, yet the file list is expected as A then B.
		using (new DialogAnswers(OpenFiles("b.csv", "a.csv"), form =>
		{
			preselected = Selected(form);
			Find<DataGridView>(form, "ultraGrid1").Rows[3].Selected = true;
			Find<CheckBox>(form, "chkRunningAvg").Checked = true;
			Find<NumericUpDown>(form, "numAvgSmpls").Value = 3;
			Click(form, "OK");
		}))
			Assert.True(tier.RunSetup());

		Assert.Equal(new[] { mFiles.PathA, mFiles.PathB }, param.GetFileList.Cast<string>());
		Assert.Equal(new[] { "Bar C" }, preselected);
		// ID 4 survives from the preselection and the row at index 3 adds ID 5.
		Assert.Equal(new[] { 4, 5 }, param.SampleIDs.Cast<int>());
		Assert.True(param.RunningAvgEnable);
		Assert.Equal(3, param.RunningAvgSplCnt);
		DataTable samples = tier.RetrieveData().Tables["Samples"];
		Assert.Equal(new[] { "Bar C", "Pipe D" }, samples.Rows.Cast<DataRow>().Select(r => (string)r["SampleName"]));
	}

	[Fact]
	public void CancelledSetupLeavesTheChosenRows()
	{
		FileParams param;
		BSTier tier = Session(out param);

		using (new DialogAnswers(form => Click(form, "Cancel")))
			Assert.False(tier.RunSetup());

		using (new DialogAnswers(OpenFiles("a.csv"), form =>
		{
			// Select All before Cancel shows that a changed selection is discarded, not just an
			// untouched one.
			Click(form, "Select All");
			Click(form, "Cancel");
		}))
			Assert.False(tier.RunSetup());

		Assert.Equal(new[] { 4 }, param.SampleIDs.Cast<int>());
	}

	[Fact]
	public void GetAllChoosesEveryRowAndDeselectAllNone()
	{
		FileParams param;
		BSTier tier = Session(out param);
		using (new DialogAnswers(OpenFiles("a.csv"), form => Click(form, "Get All")))
			Assert.True(tier.RunSetup());
		Assert.Equal(new[] { 1, 2, 4 }, param.SampleIDs.Cast<int>());

		string[] shown = null;
		using (new DialogAnswers(OpenFiles("a.csv"), form =>
		{
			Click(form, "Deselect All");
			shown = Selected(form);
			Click(form, "OK");
		}))
			Assert.True(tier.RunSetup());
		Assert.Empty(shown);
		// Deselect All followed by OK writes an empty ID list rather than keeping the old one.
		Assert.Empty(param.SampleIDs);
	}
}
