/*
 * Runs the Monitor tier against a real watch folder. Start opens a session and registers handlers
 * for new data, messages and pending counts. It then starts watching *.csv, with archiving into
 * one file per day and deletion of each source. Each handler turns its event into a short string
 * on mEvents. Next takes those strings in order with a 20-second limit, so each test asserts the
 * sequence of events that dropped files produce. Dispose stops the monitor with MonitorDispose
 * before the temporary folder is removed.
 */
using System;
using System.Collections.Concurrent;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading;
using Sherpa.BaseSetupTier;
using Sherpa.BSTierInterface;
using Sherpa.SherpaBSTier;
using Topos.BaseTypes;
using Topos.ToposExceptions;
using ValraRia.Data;
using Xunit;

/// <summary>The Monitor tier watching a folder, joined to handlers as the example host joins it.</summary>
public class MonitorTests : IDisposable
{
	private readonly TestFiles mFiles = new TestFiles();
	/// <summary>
	/// Handlers run on the monitor's threads; the blocking collection lets the test thread wait for
	/// their strings.
	/// </summary>
	private readonly BlockingCollection<string> mEvents = new BlockingCollection<string>();
	private string mWatch, mArchive;
	private BSTier mTier;
	private IMonitor mMonitor;

	public MonitorTests()
	{
		mWatch = Directory.CreateDirectory(Path.Combine(mFiles.Dir, "watch")).FullName;
		mArchive = Directory.CreateDirectory(Path.Combine(mFiles.Dir, "archive")).FullName;
	}

	public void Dispose()
	{
		// mMonitor is set only by Start, so a test that never started watching skips
		// MonitorDispose.
		if (mMonitor != null)
			((IMonitorBrowser)mTier).MonitorDispose();
		mFiles.Dispose();
	}

	private static string Names(DataTable table, string column)
	{
		// A missing table gives an empty name list, so the event string can still be built.
		return (table == null) ? "" : string.Join(",", table.Rows.Cast<DataRow>().Select(r => r[column]));
	}

	/// <summary>Opens a Monitor session, sets the three handlers and starts watching.</summary>
	private MonitorFileParams Start(bool rt, int sampleCnt, string filter = null)
	{
		AcquisitionType acquisition = rt ? AcquisitionType.MonitorBrowser : AcquisitionType.Monitor;
		mTier = TestFiles.Open("Monitor", acquisition, mFiles.Write("conn.csv", TestFiles.FileA));
		if (filter != null)
			((IMonitorParam)mTier.BaseISetupParams).FilterList.Add("MatchQual_1", filter);
		mMonitor = (IMonitor)mTier;
		// On AVAILABLE the handler first fetches the data with GetMonitorDataUI and then sets the
		// acquisition type back to Start's choice. Each event string lists sample names and
		// element names from DataSetRef in row order.
		mMonitor.SetNewDataDelegate(e =>
		{
			if (e.AcqType == MonitorAcqType.AVAILABLE)
			{
				mMonitor.GetMonitorDataUI();
				mTier.AcquisitionType = acquisition;
			}
			DataSet ds = mTier.DataSetRef;
			mEvents.Add(e.AcqType + " " + Names(ds.Tables["Samples"], "SampleName") + " / " + Names(ds.Tables["Elements"], "Element"));
		});
		mMonitor.SetMessageDelegate(e => mEvents.Add((e.IsSampleStatus ? "status " : "message ") + e.Message));
		mMonitor.SetPendingCntDelegate(e => mEvents.Add("pending " + e.PendingCount));

		MonitorFileParams fileParams = new MonitorFileParams();
		fileParams.MonitorFilePath = mWatch;
		fileParams.MonitorFileName = "*.csv";
		fileParams.IsArchive = true;
		fileParams.ArchivePath = mArchive;
		fileParams.NewArchFilename_Rate = MonitorFileParams.NewArchFilenameRate.PerDay;
		fileParams.IsDeleteFile = true;
		// sampleCnt is the number of samples the tests expect to be gathered before a NEW event is
		// sent.
		mMonitor.SetupMonitor(rt, 0, sampleCnt, fileParams);
		Assert.True(mMonitor.StartMonitoring());
		return fileParams;
	}

	/// <summary>The next event; the monitor gets a moment to finish the file before the next one.</summary>
	private string Next()
	{
		string e;
		Assert.True(mEvents.TryTake(out e, 20000), "no event from the monitor");
		// The pause gives the monitor time to archive and delete the file before the test drops
		// another file or checks the folder.
		Thread.Sleep(300);
		return e;
	}

	private string Drop(string name, params string[] lines)
	{
		string path = Path.Combine(mWatch, name);
		// Every dropped file has the shared header plus Fe and Cr columns, so each sample adds an
		// Fe row and a Cr row to Elements.
		File.WriteAllText(path, TestFiles.Header + "Fe,Fe +/-,Cr,Cr +/-\n" + string.Join("\n", lines) + "\n");
		return path;
	}

	private static string Line(int no, string matchQual)
	{
		// Samples are named S plus their number and share fixed Fe and Cr values; only the match
		// quality differs.
		return TestFiles.Line(no, "S" + no, matchQual, "70.1,0.2,18.2,0.1");
	}

	[Fact]
	public void ANewFileIsDeliveredArchivedAndDeletedUntilStopped()
	{
		Start(false, 1);
		string file = Drop("s1.csv", Line(1, "0.95"));

		// With a count of 1 the first file gives NEW at once; the source is gone, and its content
		// is in the day's archive file, named after the first file.
		Assert.Equal("NEW S1 / Fe,Cr", Next());
		Assert.False(File.Exists(file));
		Assert.Contains("S1", File.ReadAllText(Path.Combine(mArchive, "s1.csv")));

		Assert.True(mMonitor.MonitorStatus());
		// After stopping, a newly dropped file produces no event within 1.5 seconds.
		Assert.False(mMonitor.StopMonitoring());
		Assert.False(mMonitor.MonitorStatus());
		Drop("s2.csv", Line(2, "0.95"));
		string e;
		Assert.False(mEvents.TryTake(out e, 1500), e);
	}

	[Fact]
	public void SamplesAreHeldUntilTheRequestedCountIsReached()
	{
		Start(false, 2);

		Drop("s1.csv", Line(1, "0.95"));
		// With a count of 2, each file first reports how many samples are held; the second file
		// reaches the count, and the next event sends both samples.
		Assert.Equal("pending 1", Next());
		Drop("s2.csv", Line(2, "0.95"));
		Assert.Equal("pending 2", Next());
		Assert.Equal("NEW S1,S2 / Fe,Cr,Fe,Cr", Next());
		// Both files went into the one archive file of the day.
		Assert.Equal(new[] { "s1.csv" }, Directory.GetFiles(mArchive).Select(Path.GetFileName));
	}

	[Fact]
	public void HeldSamplesAreSentOnRequestAndHostMessagesReachTheMessageHandler()
	{
		Start(false, 2);
		IMonitorAdvanced advanced = (IMonitorAdvanced)mTier;

		Drop("s1.csv", Line(1, "0.95"));
		Assert.Equal("pending 1", Next());
		// The request sends the single held sample before the count is reached; a second request
		// finds nothing pending.
		Assert.True(advanced.GetMonitorDataPending());
		Assert.Equal("NEW S1 / Fe,Cr", Next());
		Assert.False(advanced.GetMonitorDataPending());

		mTier.AddMonitorMessage("checked by hand");
		mTier.AddMonitorSampleStatus("Bar A passed");
		// Host messages reach the message handler in the order they were added, and IsSampleStatus
		// tells the two kinds apart.
		Assert.Equal("message checked by hand", Next());
		Assert.Equal("status Bar A passed", Next());
	}

	[Fact]
	public void AFilterKeepsOnlyMatchingLinesAndAFileWithNoneIsStillArchived()
	{
		Start(false, 1, "> 0.9").MonitorFile_Type = MonitorFileParams.MonitorFileType.New_File_Per_Sample;

		// The filter keeps lines whose MatchQual_1 is above 0.9: S1 at 0.95 and S3 at 0.97 pass,
		// S2 at 0.85 does not.
		Drop("s1.csv", Line(1, "0.95"), Line(2, "0.85"), Line(3, "0.97"));
		Assert.Equal("NEW S1,S3 / Fe,Cr,Fe,Cr", Next());

		// No line of S4 passes, so no event is expected; the file is still archived and deleted,
		// and the loop waits up to 100 × 100 ms for the deletion.
		string none = Drop("s4.csv", Line(4, "0.5"));
		for (int i = 0; i < 100 && File.Exists(none); i++)
			Thread.Sleep(100);
		Assert.False(File.Exists(none));
		Assert.Contains("S4", File.ReadAllText(Path.Combine(mArchive, "s1.csv")));
		Assert.Empty(mEvents);
	}

	[Fact]
	public void ARefusedFilterSendsNoMoreThanFourMessages()
	{
		// The monitor refuses the filter "> > 0.9": the first four files each bring a message
		// starting "Monitor Filter - ", and the fifth brings nothing within two seconds.
		Start(false, 1, "> > 0.9");

		for (int i = 1; i <= 4; i++)
		{
			Drop("s" + i + ".csv", Line(i, "0.95"));
			Assert.StartsWith("message Monitor Filter - ", Next());
		}
		Drop("s5.csv", Line(5, "0.95"));
		string e;
		Assert.False(mEvents.TryTake(out e, 2000), e);
	}

	[Fact]
	public void RealTimeSendsNewDataFirstThenAvailableDataThatTheHostAppends()
	{
		// In real-time mode the first file comes as NEW; the second comes as AVAILABLE, and after
		// the handler's fetch the data set holds both S1 and S2.
		Start(true, 1);

		Drop("s1.csv", Line(1, "0.95"));
		Assert.Equal("NEW S1 / Fe,Cr", Next());
		Drop("s2.csv", Line(2, "0.95"));
		Assert.Equal("AVAILABLE S1,S2 / Fe,Cr,Fe,Cr", Next());
	}

	[Fact]
	public void SetupRefusesAMissingFolderAndTheFormWithoutFileParameters()
	{
		// Start is not used here, so mMonitor stays null and Dispose does not call MonitorDispose.
		mTier = TestFiles.Open("Monitor", AcquisitionType.Monitor, mFiles.Write("conn.csv", TestFiles.FileA));
		IMonitor monitor = (IMonitor)mTier;
		MonitorFileParams fileParams = new MonitorFileParams();
		fileParams.MonitorFilePath = Path.Combine(mFiles.Dir, "missing");
		fileParams.MonitorFileName = "*.csv";

		// Setup throws for a watch folder that does not exist, and also for the overload given no
		// file parameters.
		Assert.Throws<BSTierException>(() => monitor.SetupMonitor(false, 0, 1, fileParams));
		Assert.Throws<BSTierException>(() => monitor.SetupMonitor(false, 0, 1));
	}
}
