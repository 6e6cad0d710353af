/*
 * Checks the Samples File tier reading result files. It browses a file list into a Samples table
 * and loads chosen lines into Samples and Elements tables linked by a relation. It also covers
 * element subset and order, running averages, append, the connection test, and saving and
 * restoring FileParams. Session sets up both TestFiles files as a setup leaves them, and Load
 * browses first and then retrieves the given LinePos values. The last tests build parameter
 * streams by hand with BinaryFormatter, to check a version 1 stream and a stream of an unrelated
 * type.
 */
using System;
using System.Collections;
using System.Data;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using Sherpa.SherpaBSTier;
using Topos.BaseTypes;
using Topos.ToposExceptions;
using ValraRia.Data;
using Xunit;

public class SamplesFileTests : IDisposable
{
	private readonly TestFiles mFiles = new TestFiles();

	public void Dispose()
	{
		mFiles.Dispose();
	}

	/// <summary>A Samples File session whose setup chose both files, as SelectFiles leaves it.</summary>
	private BSTier Session(out FileParams param)
	{
		// a.csv is written five minutes before b.csv and added after it, so FileListSort decides
		// the order; the browse test expects a.csv first.
		BSTier tier = mFiles.SamplesSession(out param);
		param.FileListAdd(mFiles.PathB);
		param.FileListAdd(mFiles.PathA);
		param.FileListSort();
		return tier;
	}

	private static DataSet Load(BSTier tier, FileParams param, params int[] linePos)
	{
		// Every load here browses before setting SampleIDs, which are LinePos values as browsing
		// reports them.
		tier.GetBrowserData();
		param.SampleIDs.AddRange(linePos);
		return tier.RetrieveData();
	}

	private static string[] Column(DataTable table, string column)
	{
		return table.Rows.Cast<DataRow>().Select(r => Convert.ToString(r[column])).ToArray();
	}

	[Fact]
	public void AddInListsDataTypesAndCreatesEachTier()
	{
		AddInManager manager = new AddInManager();
		// Data type names must match exactly: "Samples file" with a lowercase f gives null instead
		// of a tier.
		Assert.Equal(new[] { "Samples File", "Monitor" }, manager.GetDataTypeList().Cast<string>());
		Assert.IsType<BSTSamplesFile>(manager.GetBSTier(new BSTierInfo("Samples File")));
		Assert.IsType<BSTMonitor>(manager.GetBSTier(new BSTierInfo("Monitor")));
		Assert.Null(manager.GetBSTier(new BSTierInfo("Samples file")));
	}

	[Fact]
	public void BrowseOfTwoFilesCountsLinesAcrossThemAndCollectsElements()
	{
		FileParams param;
		BSTier tier = Session(out param);
		Assert.Equal(new[] { mFiles.PathA, mFiles.PathB }, param.GetFileList.Cast<string>());

		DataTable samples = tier.GetBrowserData().Tables["Samples"];

		Assert.Equal(new[] { "Bar A", "Bar B", "Bar C", "Pipe D", "Brass E" }, Column(samples, "SampleName"));
		// LinePos runs on from a.csv into b.csv instead of restarting, which is why b.csv's
		// samples sit at 5 and 7.
		Assert.Equal(new[] { "1", "2", "4", "5", "7" }, Column(samples, "LinePos"));
		Assert.Equal(new[] { "a.csv", "a.csv", "a.csv", "b.csv", "b.csv" }, Column(samples, "Filename"));
		// Cu and Zn are named only by the header repeated inside b.csv.
		Assert.Equal(new[] { "Fe", "Cr", "Ni", "Cu", "Zn" }, param.GetElemSelect.GetElements().Cast<string>());
	}

	[Fact]
	public void BrowseRefusesAHeaderWithAnUnknownLongToken()
	{
		FileParams param;
		BSTier tier = Session(out param);
		// b.csv is rewritten with a Comment column the header reader does not accept, and browsing
		// throws instead of reading the file.
		File.WriteAllText(mFiles.PathB, TestFiles.Header + "Fe,Fe +/-,Comment,x\n");

		Assert.Throws<BSTierException>(() => tier.GetBrowserData());
	}

	[Fact]
	public void LoadReadsTheChosenLinesAcrossFilesWithRelatedElements()
	{
		FileParams param;
		BSTier tier = Session(out param);

		// LinePos 2, 5 and 7 are Bar B, Pipe D and Brass E; the third sample's MatchQual_1 comes
		// back as a double, and its child rows through the Elements relation are Cu and Zn.
		DataSet ds = Load(tier, param, 2, 5, 7);

		DataTable samples = ds.Tables["Samples"];
		Assert.Equal(new[] { "Bar B", "Pipe D", "Brass E" }, Column(samples, "SampleName"));
		Assert.Equal(0.99, samples.Rows[2]["MatchQual_1"]);
		DataRow[] brass = samples.Rows[2].GetChildRows(ds.Relations["Elements"]);
		Assert.Equal(new[] { "Cu", "Zn" }, brass.Select(r => (string)r["Element"]));
		Assert.Equal(35.4, brass[1]["Result"]);
		// 3 + 2 + 2 = 7 element rows: Bar B has Fe, Cr and Ni, Pipe D has Fe and Cr, and Brass E
		// has Cu and Zn.
		Assert.Equal(7, ds.Tables["Elements"].Rows.Count);
		// RetrieveData returns the tier's own data set, the same object DataSetRef exposes.
		Assert.Same(ds, tier.DataSetRef);
	}

	[Fact]
	public void LoadOfAllLinesReadsEverySample()
	{
		FileParams param;
		BSTier tier = Session(out param);
		param.IsGetAll = true;

		DataSet ds = Load(tier, param);

		// IsGetAll loads all five samples with no SampleIDs set, and SampleCount numbers them 1 to
		// 5 in file order.
		Assert.Equal(new[] { "1", "2", "3", "4", "5" }, Column(ds.Tables["Samples"], "SampleCount"));
		// 12 element rows: Bar A 3, Bar B 3, Bar C 2 because its Cr is empty, Pipe D 2 and Brass E
		// 2.
		Assert.Equal(12, ds.Tables["Elements"].Rows.Count);
	}

	[Fact]
	public void LoadKeepsTheElementSubsetAndDisplayOrder()
	{
		FileParams param;
		BSTier tier = Session(out param);
		// Only Fe and Ni are selected, so with the subset on, Bar A and Bar B each give those two
		// rows.
		param.GetElemSelect.SelectElement("Fe");
		param.GetElemSelect.SelectElement("Ni");
		param.GetElemSelect.IsApplySubsetElements = true;

		DataSet ds = Load(tier, param, 1, 2);
		Assert.Equal(new[] { "Fe", "Ni", "Fe", "Ni" }, Column(ds.Tables["Elements"], "Element"));

		param.GetElemSelect.IsApplySubsetElements = false;
		// RetrieveData runs again with the new settings and no new browse; the order sets the
		// sequence of each sample's element rows.
		param.GetElemOrder.SetOrder(new[] { "Ni", "Cr", "Fe" });
		param.GetElemOrder.IsApplyElemOrder = true;
		ds = tier.RetrieveData();
		Assert.Equal(new[] { "Ni", "Cr", "Fe", "Ni", "Cr", "Fe" }, Column(ds.Tables["Elements"], "Element"));

		// With a subset applied too, the order keeps only the selected elements.
		param.GetElemSelect.IsApplySubsetElements = true;
		ds = tier.RetrieveData();
		Assert.Equal(new[] { "Ni", "Fe", "Ni", "Fe" }, Column(ds.Tables["Elements"], "Element"));
	}

	[Fact]
	public void LoadAddsRunningAverageOnlyWhenEnabledForTwoOrMoreSamples()
	{
		FileParams param;
		BSTier tier = Session(out param);
		param.RunningAvgEnable = true;
		// With a sample count of 1 no RunningAverage column is added, even though averaging is
		// enabled.
		param.RunningAvgSplCnt = 1;

		Assert.False(Load(tier, param, 1, 2, 4).Tables["Elements"].Columns.Contains("RunningAverage"));

		param.RunningAvgSplCnt = 2;
		// With a count of 2 the column appears: Bar A's rows are empty, and each later value
		// averages the element over that sample and the one before. For example, Fe of Bar A and
		// Bar B is (68.51234 + 70.1) / 2 = 69.30617, shown as 69.3062, and Ni of Bar B and Bar C
		// is (8.1 + 12.0) / 2 = 10.05.
		DataTable elements = tier.RetrieveData().Tables["Elements"];
		// Rows: Fe, Cr, Ni of Bar A and Bar B, then Fe, Ni of Bar C (its Cr is empty).
		Assert.Equal(new[] { "", "", "", "69.3062", "17.65", "9.65", "69", "10.05" }, Column(elements, "RunningAverage"));
	}

	[Fact]
	public void AppendAddsToTheCurrentDataSet()
	{
		FileParams param;
		BSTier tier = Session(out param);
		DataSet first = Load(tier, param, 1);

		// In Append mode the same data set comes back, now holding Bar A and then Brass E, with
		// SplID going on to 2.
		param.SampleIDs.Clear();
		param.SampleIDs.Add(7);
		tier.AcquisitionType = AcquisitionType.Append;
		DataSet appended = tier.RetrieveData();

		Assert.Same(first, appended);
		DataTable samples = appended.Tables["Samples"];
		Assert.Equal(new[] { "Bar A", "Brass E" }, Column(samples, "SampleName"));
		Assert.Equal(new[] { "1", "2" }, Column(samples, "SplID"));
		Assert.Equal(new[] { "Cu", "Zn" }, samples.Rows[1].GetChildRows("Elements").Select(r => (string)r["Element"]));
	}

	[Fact]
	public void ConnectionTestPassesOnTheFileAndFailsWhenItIsMissing()
	{
		string file = mFiles.Write("a.csv", TestFiles.FileA);
		TestFiles.Open("Samples File", AcquisitionType.Browser, file).TestConnection();

		BSTier missing = TestFiles.Open("Samples File", AcquisitionType.Browser, file + ".gone");
		// The failure message names the missing path.
		BSTierException e = Assert.Throws<BSTierException>(() => missing.TestConnection());
		Assert.Contains("a.csv.gone", e.Message);
	}

	[Fact]
	public void SavedParametersRestoreRunningAverageSampleIdsAndElements()
	{
		FileParams param;
		BSTier tier = Session(out param);
		param.RunningAvgEnable = true;
		param.RunningAvgSplCnt = 3;
		param.SampleIDs.AddRange(new[] { 2, 5 });
		param.GetElemSelect.SelectElement("Cr");
		MemoryStream stream = new MemoryStream();
		// The restored session opens on a.csv alone, and the test expects the file list not to be
		// restored, giving a count of 0.
		tier.BaseISetupParams.Save(stream);
		stream.Position = 0;

		FileParams restored = (FileParams)TestFiles.Open("Samples File", AcquisitionType.Browser, mFiles.PathA, stream).BaseISetupParams;

		Assert.True(restored.RunningAvgEnable);
		Assert.Equal(3, restored.RunningAvgSplCnt);
		Assert.Equal(new[] { 2, 5 }, restored.SampleIDs.Cast<int>());
		Assert.Equal(new[] { "Cr" }, restored.GetElemSelect.GetSelectedElements().Cast<string>());
		Assert.Equal(0, restored.GetFileCount);
	}

	/// <summary>Writes a FileParams stream as version 1 of SampleBrowserParam wrote it.</summary>
	[Serializable]
	private class Version1Params : ISerializable
	{
		/// <summary>
		/// SetType makes deserialization build a FileParams from these values; only the version and
		/// the two running average values are written, with no sample IDs or element settings.
		/// </summary>
		public void GetObjectData(SerializationInfo info, StreamingContext ctxt)
		{
			info.SetType(typeof(FileParams));
			info.AddValue("SampleBrowserVersion", 1);
			info.AddValue("RunningAvgEnable", true);
			info.AddValue("RunningAvgSplCnt", 4);
		}
	}

	[Fact]
	public void AVersion1StreamRestoresWithEmptyElementSettings()
	{
		string file = mFiles.Write("a.csv", TestFiles.FileA);
		MemoryStream stream = new MemoryStream();
		new BinaryFormatter().Serialize(stream, new Version1Params());
		stream.Position = 0;

		// Restoring keeps the version 1 values and leaves the settings that version 1 lacks empty
		// or off.
		FileParams restored = (FileParams)TestFiles.Open("Samples File", AcquisitionType.Browser, file, stream).BaseISetupParams;

		Assert.Equal(4, restored.RunningAvgSplCnt);
		Assert.Empty(restored.SampleIDs);
		Assert.Empty(restored.GetElemSelect.GetSelectedElements());
		Assert.False(restored.GetElemOrder.IsApplyElemOrder);
	}

	/// <summary>A type that is not a parameter type, and notes when a stream makes one.</summary>
	[Serializable]
	private class NotParams : ISerializable
	{
		/// <summary>
		/// Static so the test can read it after the failed open; only the deserializing constructor
		/// sets it.
		/// </summary>
		public static bool Made;
		public NotParams() {}
		protected NotParams(SerializationInfo info, StreamingContext ctxt) { Made = true; }
		public void GetObjectData(SerializationInfo info, StreamingContext ctxt) {}
	}

	[Fact]
	public void ACorruptOrForeignParameterStreamIsRefused()
	{
		string file = mFiles.Write("a.csv", TestFiles.FileA);
		// Three arbitrary bytes do not form a valid stream, and the open must fail with a
		// BSTierException in particular.
		Assert.Throws<BSTierException>(() => TestFiles.Open("Samples File", AcquisitionType.Browser, file, new MemoryStream(new byte[] { 1, 2, 3 })));

		// A stream of another type is refused before that type is made.
		MemoryStream stream = new MemoryStream();
		// NotParams serializes without error, so the refusal below comes from its type and not
		// from bad bytes.
		new BinaryFormatter().Serialize(stream, new NotParams());
		stream.Position = 0;
		Assert.Throws<BSTierException>(() => TestFiles.Open("Samples File", AcquisitionType.Browser, file, stream));
		Assert.False(NotParams.Made);
	}
}
