/*
 * Checks FileArchive, which copies a result file into an archive folder and can delete the source,
 * all as a MonitorFileParams object sets it up. Each test builds its archive folder inside its own
 * temporary TestFiles folder, so files archived by one test never meet another's. The tests cover
 * a daily archive name with the date after or before the file name, appending within one day, a
 * new file for each call when no rate is set, refusal of a name that exists, and the settings that
 * leave archiving and deletion off.
 */
using System;
using System.IO;
using Sherpa.BSTierInterface;
using Topos.ToposExceptions;
using ValraRia.Data;
using Xunit;

public class FileArchiveTests : IDisposable
{
	private readonly TestFiles mFiles = new TestFiles();
	private readonly string mArchive;

	public FileArchiveTests()
	{
		// The archive folder sits inside the temporary folder, so disposing mFiles removes it with
		// everything archived.
		mArchive = Directory.CreateDirectory(Path.Combine(mFiles.Dir, "archive")).FullName;
	}

	public void Dispose()
	{
		mFiles.Dispose();
	}

	/// <summary>
	/// Archiving is always on here; a null dateFormat turns IsApplyDate off, so the archive name is
	/// the source name unchanged.
	/// </summary>
	private FileArchive Archive(MonitorFileParams.NewArchFilenameRate rate, string dateFormat = null,
		MonitorFileParams.ArchDateLoc dateLoc = MonitorFileParams.ArchDateLoc.AfterFileName)
	{
		MonitorFileParams param = new MonitorFileParams();
		param.IsArchive = true;
		param.ArchivePath = mArchive;
		param.NewArchFilename_Rate = rate;
		param.IsApplyDate = dateFormat != null;
		param.ArchiveDateFormat = dateFormat;
		param.ArchDateAppendLoc = dateLoc;
		FileArchive archive = new FileArchive();
		archive.UpdateMonitorFileParams(param);
		return archive;
	}

	private string InArchive(string name)
	{
		return File.ReadAllText(Path.Combine(mArchive, name));
	}

	[Fact]
	public void TheFirstFileIsCopiedWithItsDateAndTheNextAppendedWithinTheDay()
	{
		// Uses the same pattern as the date formats below, so the expected names match whatever
		// day the test runs on.
		string today = DateTime.Now.ToString("yyyyMMdd");
		FileArchive after = Archive(MonitorFileParams.NewArchFilenameRate.PerDay, "_yyyyMMdd");
		// With PerDay and "_yyyyMMdd" after the name, run.csv is archived as run_ plus today's
		// date plus .csv, and next.csv is appended to that same file instead of getting its own,
		// as the assertion shows.
		after.ArchiveFile(mFiles.Write("run.csv", "one\n"));
		after.ArchiveFile(mFiles.Write("next.csv", "two\n"));
		Assert.Equal("one\ntwo\n", InArchive("run_" + today + ".csv"));
		// A file that is not UTF-8 is appended byte for byte.
		string latin1 = Path.Combine(mFiles.Dir, "latin1.csv");
		File.WriteAllBytes(latin1, new byte[] { 0x42, 0xE9, 0x0A });
		after.ArchiveFile(latin1);
		// The last three expected bytes are the three bytes written to latin1.csv, unchanged after
		// the earlier content.
		Assert.Equal(new byte[] { 0x6F, 0x6E, 0x65, 0x0A, 0x74, 0x77, 0x6F, 0x0A, 0x42, 0xE9, 0x0A },
			File.ReadAllBytes(Path.Combine(mArchive, "run_" + today + ".csv")));

		// A second archive with the date before the name writes a separate file; the count of two
		// shows the file named with the date after the name was left as it was.
		Archive(MonitorFileParams.NewArchFilenameRate.PerDay, "yyyyMMdd_", MonitorFileParams.ArchDateLoc.BeforeFileName)
			.ArchiveFile(mFiles.Write("run.csv", "three\n"));
		Assert.Equal("three\n", InArchive(today + "_run.csv"));
		Assert.Equal(2, Directory.GetFiles(mArchive).Length);
	}

	[Fact]
	public void NoRateMakesANewFileEachTimeAndRefusesANameThatExists()
	{
		// NoRate with no date format keeps each source name, so two differently named sources give
		// two archive files.
		FileArchive archive = Archive(MonitorFileParams.NewArchFilenameRate.NoRate);
		archive.ArchiveFile(mFiles.Write("run.csv", "one\n"));
		archive.ArchiveFile(mFiles.Write("next.csv", "two\n"));
		Assert.Equal("one\n", InArchive("run.csv"));
		Assert.Equal("two\n", InArchive("next.csv"));

		// A third run.csv collides with the archived one: the message names the clash and the
		// archived content stays as the first copy.
		BSTierException e = Assert.Throws<BSTierException>(() => archive.ArchiveFile(mFiles.Write("run.csv", "three\n")));
		Assert.Contains("already exist", e.Message);
		Assert.Equal("one\n", InArchive("run.csv"));
	}

	[Fact]
	public void NothingIsArchivedWhileOffAndDeleteNeedsItsSetting()
	{
		// IsArchive and IsDeleteFile are left unset, so neither call below is expected to change
		// any file.
		MonitorFileParams param = new MonitorFileParams();
		param.ArchivePath = mArchive;
		FileArchive archive = new FileArchive();
		archive.UpdateMonitorFileParams(param);
		string file = mFiles.Write("run.csv", "one\n");

		archive.ArchiveFile(file);
		archive.DeleteFile(file);
		Assert.Empty(Directory.GetFiles(mArchive));
		Assert.True(File.Exists(file));

		// The flag is set on the object already given to UpdateMonitorFileParams; the assertion
		// shows the archive reads it without another update.
		param.IsDeleteFile = true;
		archive.DeleteFile(file);
		Assert.False(File.Exists(file));
	}
}
