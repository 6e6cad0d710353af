/*
 * Copies a monitored file into an archive folder under a name built from the configured path and
 * an optional time stamp. Later copies are appended to that archive file until the configured rate
 * period has passed since it was created, and then a new archive file is started.
 * UpdateMonitorFileParams must be called first, because ArchiveFile and DeleteFile do nothing
 * while no parameters are set. The current archive file's name and creation time persist between
 * calls and are cleared whenever new parameters arrive.
 */
namespace ValraRia.Data
{
  using System;
  using Sherpa.BSTierInterface;
  using Topos.ToposExceptions;
  using System.IO;

  public class FileArchive
  {
    /// <summary>
    /// Path of the archive file now being appended to; null means the next Archive call must start
    /// or adopt a new file.
    /// </summary>
    private string mLastCreatedFileName;
    /// <summary>
    /// Start of the current rate period: when the current archive was copied, or the creation time
    /// of an existing file that was adopted.
    /// </summary>
    private DateTime mLastCreatedDateTime;
    private string mFileToArchive;
    private MonitorFileParams mMonitorFileParams;

    public FileArchive()
    {
      mLastCreatedFileName = null;
      mLastCreatedDateTime = new DateTime(2010,1,1);
    }

    /// <summary>
    /// Chooses between a new file and appending. With PerDay and a last file created at 09:00,
    /// batchDate is 09:00 the next day: a call at 17:00 the same day appends, and a call at 09:01
    /// the next day copies to a fresh name.
    /// </summary>
    private void Archive(string fileToArchive)
    {
      DateTime batchDate = DateTime.Now;
      
      if (mLastCreatedFileName == null)
      {
        SaveNewFile(fileToArchive);
      }
      else
      {
        // NoRate starts a new archive file on every call and never appends.
        if (mMonitorFileParams.NewArchFilename_Rate ==
                MonitorFileParams.NewArchFilenameRate.NoRate)
        {
          SaveNewFile(fileToArchive);
          return;
        }
        else if (mMonitorFileParams.NewArchFilename_Rate ==
                MonitorFileParams.NewArchFilenameRate.PerHour)
        {
          batchDate = mLastCreatedDateTime.AddHours(1.0);
        }
        else if (mMonitorFileParams.NewArchFilename_Rate ==
                MonitorFileParams.NewArchFilenameRate.PerDay)
        {
          batchDate = mLastCreatedDateTime.AddDays(1.0);
        }
        else if (mMonitorFileParams.NewArchFilename_Rate ==
                MonitorFileParams.NewArchFilenameRate.PerWeek)
        {
          batchDate = mLastCreatedDateTime.AddDays(7.0);
        }
        else if (mMonitorFileParams.NewArchFilename_Rate ==
                MonitorFileParams.NewArchFilenameRate.PerMonth)
        {
          batchDate = mLastCreatedDateTime.AddMonths(1);
        }

        if (DateTime.Now.CompareTo(batchDate) > 0)
        {
          SaveNewFile(fileToArchive);
        }
        else
        {
          AppendFile(fileToArchive);
        }        
      }
    }

    /// <summary>
    /// Copies to a newly built name and makes it current. If that name already exists and no
    /// archive is current yet, the existing file is adopted with its creation time and Archive runs
    /// again. If it exists while another archive is current, the time stamp format is too coarse
    /// for the rate, and an error is thrown. System exceptions are rethrown naming both files.
    /// </summary>
    private void SaveNewFile(string fileToArchive)
    {
      string filename = "Build Destination file problem";
      try 
      {
        filename = BuildArchFilename(fileToArchive);
        if (!File.Exists(filename))
        {
          File.Copy(fileToArchive, filename);
          mLastCreatedFileName = filename;
          mLastCreatedDateTime = DateTime.Now;
        }
        else if (mLastCreatedFileName == null)
        {
          mLastCreatedFileName = filename;
          mLastCreatedDateTime = File.GetCreationTime(filename);
          Archive(fileToArchive);
        }
        else
        {
          throw new BSTierException(
                   string.Format("Archive Failure. Archive File already exist - {0}\n " +
                   "The DateTime filename qualifier might not be unique enough for " +
                   "the Create New File Frequency rate (e.g. for file DateTime format '_yyyMMdd' " +
                   "you need to select at least a new file frequency of 'perDay'.  " +
                   "New file frequency 'perHour' will fail.)",  filename));
        }
      }
      catch (SystemException e)
      {
        throw new BSTierException(
                string.Format("Archive Failure. Failed archiving File - {0} to File - {1}",
                                fileToArchive, filename), e);
      }
    }


    /// <summary>
    /// Appends the whole monitored file, byte for byte, to the current archive file. The file is read
    /// in full before writing so that a read failure throws without touching the archive.
    /// </summary>
    private void AppendFile(string fileToArchive)
    {
      byte[] fileData = null;
      
      try
      {
        fileData = File.ReadAllBytes(fileToArchive);
      }
      catch(SystemException e)
      {
        throw new BSTierException(
                          "Archive Failure. Failed reading file data to archive - " +
                          fileToArchive, e);
      }
      // If writing to the current archive fails, the data is copied to a new archive name instead.
      try
      {
        if (fileData != null)
        {
          using (FileStream fs = new FileStream(mLastCreatedFileName, FileMode.Append))
          {
              fs.Write(fileData, 0, fileData.Length);
          }
        }        
      }
      catch (SystemException)
      {
        SaveNewFile(fileToArchive);
      }
    }


    /// <summary>
    /// Joins ArchivePath, a backslash, the file name and its extension, inserting DateTime.Now in
    /// ArchiveDateFormat before or after the name when IsApplyDate is set. For example,
    /// D:\data\run.csv with format _HHmm placed after the name gives run_1405.csv under ArchivePath
    /// at 14:05.
    /// </summary>
    private string BuildArchFilename(string fullFilename)
    {
      string archFilename = null;
      string filenameOnly = Path.GetFileNameWithoutExtension(fullFilename);
      string extension = Path.GetExtension(fullFilename);

      if (!mMonitorFileParams.IsApplyDate)
      {
        archFilename = String.Format(@"{0}\{1}{2}", mMonitorFileParams.ArchivePath,
                                        filenameOnly, extension);
      }
      else if (mMonitorFileParams.ArchDateAppendLoc == MonitorFileParams.ArchDateLoc.BeforeFileName)
      {
        archFilename = String.Format(@"{0}\{1}{2}{3}", mMonitorFileParams.ArchivePath,
                        DateTime.Now.ToString(mMonitorFileParams.ArchiveDateFormat), filenameOnly, extension);
      }
      else
      {
        archFilename = String.Format(@"{0}\{1}{2}{3}", mMonitorFileParams.ArchivePath,
                       filenameOnly, DateTime.Now.ToString(mMonitorFileParams.ArchiveDateFormat), extension);
      }
      return archFilename;
    }



    /// <summary>
    /// Forgets the current archive, so the next ArchiveFile call creates a new file or adopts one
    /// that already has the built name.
    /// </summary>
    public void UpdateMonitorFileParams(MonitorFileParams monitorFileParams)
    {
      mMonitorFileParams = monitorFileParams;
      mLastCreatedFileName = null;
      mLastCreatedDateTime = new DateTime(2010,1,1);
    }


    public void ArchiveFile(string fileToArchive)
    {
      if ( (mMonitorFileParams != null) &&(mMonitorFileParams.IsArchive))
      {
        mFileToArchive = fileToArchive;
        Archive(mFileToArchive);
      }
    }
    
    /// <summary>
    /// Deletes only when IsDeleteFile is set and the file exists, so a missing file is not an
    /// error.
    /// </summary>
    public void DeleteFile(string file)
    {
      if ( (mMonitorFileParams != null) && (mMonitorFileParams.IsDeleteFile) )
      {
        if (File.Exists(file))
        {
          File.Delete(file);
        }
      }      
    }
  }
}
