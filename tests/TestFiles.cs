using System;
using System.IO;
using Sherpa.SherpaBSTier;
using Topos.BaseTypes;
using Topos.TPDBConnection;
using ValraRia.Data;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Result files in a temporary folder, and a tier opened on them as the example host does.</summary>
public class TestFiles : IDisposable
{
	public const string Header = "File #,DateTime,Name,ID,Field1,Field2,Mode,Type,ElapsedTime,Alloy 1,Match Qual 1,Alloy 2,Match Qual 2,Alloy 3,Match Qual 3,";

	public static string Line(int no, string name, string matchQual, string elements)
	{
		return string.Format("{0},2024-01-15 10:{0:00}:00,{1},,,,Alloy,Metal,10.5,316,{2},304,0.80,321,0.70,{3}", no, name, matchQual, elements);
	}

	// A: LinePos 1, 2, (3 empty), 4.  B: LinePos 5, (6 repeated header), 7.
	public static readonly string FileA = Header + "Fe,Fe +/-,Cr,Cr +/-,Ni,Ni +/-\n" +
		Line(1, "Bar A", "0.95", "68.51234,0.2,17.1,0.1,11.2,0.1") + "\n" +
		Line(2, "Bar B", "0.85", "70.1,0.2,18.2,0.1,8.1,0.1") + "\n\n" +
		Line(3, "Bar C", "0.97", "67.9,0.2,,,12.0,0.1") + "\n";
	public static readonly string FileB = Header + "Fe,Fe +/-,Cr,Cr +/-\n" +
		Line(4, "Pipe D", "0.91", "86.0,0.3,12.5,0.1") + "\n" +
		Header + "Cu,Cu +/-,Zn,Zn +/-\n" +
		Line(5, "Brass E", "0.99", "61.5,0.3,35.4,0.3") + "\n";

	public readonly string Dir = Path.Combine(Path.GetTempPath(), "valraria-" + Guid.NewGuid().ToString("N"));
	public string PathA, PathB;

	public TestFiles()
	{
		Directory.CreateDirectory(Dir);
	}

	public string Write(string name, string text)
	{
		string path = Path.Combine(Dir, name);
		File.WriteAllText(path, text);
		return path;
	}

	/// <summary>The tier of the named data type, with a session open on the connection file.</summary>
	public static BSTier Open(string dataType, AcquisitionType acquisition, string connection, Stream saved = null)
	{
		BSTier tier = new AddInManager().GetBSTier(new BSTierInfo(dataType));
		tier.AcquisitionType = acquisition;
		tier.OpenSession(new DBConnection(connection), saved);
		return tier;
	}

	/// <summary>A Samples File session on b.csv, with a.csv written five minutes before it.</summary>
	public BSTier SamplesSession(out FileParams param)
	{
		PathA = Write("a.csv", FileA);
		PathB = Write("b.csv", FileB);
		File.SetLastWriteTime(PathA, DateTime.Now.AddMinutes(-5));
		BSTier tier = Open("Samples File", AcquisitionType.Browser, PathB);
		param = (FileParams)tier.BaseISetupParams;
		return tier;
	}

	public void Dispose()
	{
		try { Directory.Delete(Dir, true); } catch (IOException) {}
	}
}
