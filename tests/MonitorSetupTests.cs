/*
 * Checks how a Monitor session keeps its MonitorBrowserParam, both through saving to a stream and
 * restoring, and through SetupMonitorQuery. DialogAnswers drives that query by answering a
 * file-open dialog first and then the browser dialog. Every session opens on conn.csv written from
 * TestFiles.FileA. The tests check which filter list and sample IDs survive, that Monitor OK keeps
 * the same parameter object, and that Cancel puts back the parameters saved before the dialog.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Sherpa.BaseSetupTier;
using Sherpa.SherpaBSTier;
using Topos.BaseTypes;
using ValraRia.Data;
using Xunit;
using static DialogAnswers;

/// <summary>The Monitor tier's parameters and its query setup through the file and monitor browser dialogs.</summary>
public class MonitorSetupTests : IDisposable
{
	private readonly TestFiles mFiles = new TestFiles();

	public void Dispose()
	{
		mFiles.Dispose();
	}

	private BSTier Open(Stream saved = null)
	{
		return TestFiles.Open("Monitor", AcquisitionType.Monitor, mFiles.Write("conn.csv", TestFiles.FileA), saved);
	}

	/// <summary>
	/// The stream is rewound so the new session reads it from the start; that session's parameters
	/// are the restored copy.
	/// </summary>
	private MonitorBrowserParam SaveAndRestore(MonitorBrowserParam param)
	{
		MemoryStream stream = new MemoryStream();
		param.Save(stream);
		stream.Position = 0;
		return (MonitorBrowserParam)Open(stream).BaseISetupParams;
	}

	[Fact]
	public void SavedParametersKeepANonEmptyFilterListAndDropAnEmptyOne()
	{
		MonitorBrowserParam param = (MonitorBrowserParam)Open().BaseISetupParams;
		param.FilterList.Add("MatchQual_1", "> 0.9");
		param.SampleIDs.Add(3);

		MonitorBrowserParam restored = SaveAndRestore(param);
		Assert.Equal("([MatchQual_1] > 0.9)", restored.FilterList.BuildDataViewFilters());
		Assert.Equal(new[] { 3 }, restored.SampleIDs.Cast<int>());

		ColFilterList empty = param.GetNewFilterList();
		// Once the filter list has been replaced with an empty one, saving and restoring gives a
		// list with no entries.
		Assert.Equal(0, SaveAndRestore(param).FilterList.Count);
		Assert.NotSame(empty, param.FilterList);
	}

	[Fact]
	public void MonitorOkKeepsTheChosenRowsAndDeletesAnEmptyFilterList()
	{
		BSTier tier = Open();
		MonitorBrowserParam param = (MonitorBrowserParam)tier.BaseISetupParams;
		ColFilterList shownList = null;
		bool monitorOkShown = false;

		// The first answer types conn.csv into the file dialog; the second records the browser
		// dialog's filter list and whether Monitor OK is visible, then selects the second grid
		// row.
		using (new DialogAnswers(OpenFiles("conn.csv"), form =>
		{
			shownList = ((BrowserSelectBaseDlg)form).FilterList;
			monitorOkShown = Find<Button>(form, "btnMonitorOK").Visible;
			Find<DataGridView>(form, "ultraGrid1").Rows[1].Selected = true;
			Click(form, "Monitor OK");
		}))
			Assert.True(((IMonitorAdvanced)tier).SetupMonitorQuery());

		Assert.True(monitorOkShown);
		Assert.Same(param, tier.BaseISetupParams);
		// Row index 1 is the second sample of FileA, Bar B at LinePos 2, so the kept sample ID is
		// 2.
		Assert.Equal(new[] { 2 }, param.SampleIDs.Cast<int>());
		Assert.NotNull(shownList);
		// The list the dialog worked on is not the object left in the parameters after Monitor OK.
		Assert.NotSame(shownList, param.FilterList);
	}

	[Fact]
	public void CancelledMonitorQueryRestoresTheSavedParameters()
	{
		BSTier tier = Open();
		MonitorBrowserParam param = (MonitorBrowserParam)tier.BaseISetupParams;
		param.FilterList.Add("MatchQual_1", "> 0.9");

		using (new DialogAnswers(OpenFiles("conn.csv"), form =>
		{
			// The box is ticked before Cancel, so the old parameter object ends with running
			// average on while the restored one has it off.
			Find<CheckBox>(form, "chkRunningAvg").Checked = true;
			Click(form, "Cancel");
		}))
			Assert.False(((IMonitorAdvanced)tier).SetupMonitorQuery());

		Assert.True(param.RunningAvgEnable);
		// After Cancel the tier holds another parameter object rebuilt from the values saved
		// before the dialog, filter included.
		MonitorBrowserParam restored = (MonitorBrowserParam)tier.BaseISetupParams;
		Assert.NotSame(param, restored);
		Assert.False(restored.RunningAvgEnable);
		Assert.Equal("([MatchQual_1] > 0.9)", restored.FilterList.BuildDataViewFilters());
	}
}
