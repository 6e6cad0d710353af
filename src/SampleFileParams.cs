/*
 * Holds the settings a samples session is read with. SampleBrowserParam adds running-average
 * values to its base and writes them, with a version number, through custom serialization.
 * FileParams adds scan state that GetBrowserData fills and GetSessionData consumes: the file list,
 * line count, request position, end-of-file lines per file and header line numbers. Both Save
 * methods serialize the whole object with BinaryFormatter and rethrow failures as BSTierException.
 */
using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using Sherpa.DataTierInterface;
using Sherpa.SherpaBSTier;
using Topos.ToposExceptions;

namespace ValraRia.Data
{
  [Serializable]
  public class SampleBrowserParam : BrowserSelectBaseParam, ISerializable 
  {
    private bool mRunningAvgEnable = false;
    /// <summary>
    /// Written on every save; readers call ReadBaseParams only for streams of version 2 or later.
    /// </summary>
    private int mVersion = 2;
    private int mRunningAvgSplCnt = 2;

    public SampleBrowserParam()
    {
    }       

    /// <summary>
    /// The running-average values are read in every case, but base parameters only when the stored
    /// version is 2 or more.
    /// </summary>
    protected SampleBrowserParam(SerializationInfo info,
                               StreamingContext ctxt) : 
                               base(info, ctxt)
    {
      int version = (int)info.GetValue("SampleBrowserVersion", typeof(int));
      mRunningAvgEnable = info.GetBoolean("RunningAvgEnable");
      mRunningAvgSplCnt = info.GetInt32("RunningAvgSplCnt");
      
      if (version >= 2)
      {
        base.ReadBaseParams(info);
      }
    }

    public override void GetObjectData(SerializationInfo info,
                                  StreamingContext ctxt)
    {
      base.GetObjectData(info, ctxt);
      info.AddValue("SampleBrowserVersion", mVersion);
      info.AddValue("RunningAvgEnable", mRunningAvgEnable);
      info.AddValue("RunningAvgSplCnt", mRunningAvgSplCnt);

      base.SaveBaseParams(info);      
    }

    protected override bool SkipReadSaveBaseParams()
    {
      return true;
    }

    public bool RunningAvgEnable
    {
      get {return mRunningAvgEnable;}
      set {mRunningAvgEnable = value;}
    }

    public int RunningAvgSplCnt
    {
      get {return mRunningAvgSplCnt;}
      set {mRunningAvgSplCnt = value;}
    }

    public override void Save(Stream stream)
    {
      try
      {
        BinaryFormatter formatter = 
          new BinaryFormatter();

        formatter.Serialize(stream, this);
      }
      catch(SerializationException e)
      {
        throw new BSTierException("Failed Saving Session Query params", e);
      }
      catch(TargetInvocationException ee)
      {
        throw new BSTierException("Failed Saving Session Query params", ee);
      }
      catch (SystemException er)
      {
        throw new BSTierException("Failed Saving Session Query Params", er);
      }
    }
  }


  [Serializable]
  public class FileParams : SampleBrowserParam, ISerializable
  {
    private string mFilename = null;
    private string mRootPath = null;
    private ArrayList mFileList = null;
    /// <summary>
    /// Running line number used by both passes; the reader never resets it, so it carries across
    /// files.
    /// </summary>
    private int mLineCnt = 0;
    private int mSampleIdx = 0;
    /// <summary>
    /// Last line number per file name, recorded at the end of GetBrowserData.
    /// </summary>
    private Hashtable mEOFLineCnt = null;
    private bool mIsGetAll = false;
    /// <summary>
    /// Line numbers of repeated headers in scan order, handed out one at a time through
    /// mHeaderLineCntIdx.
    /// </summary>
    private ArrayList mHeaderLineCnt = null;
    private int mHeaderLineCntIdx = 0;

    public FileParams()
    {
      mFileList = new ArrayList();
      mEOFLineCnt = new Hashtable();
      mHeaderLineCnt = new ArrayList();
    }    

    /// <summary>
    /// Only base-class data is restored; this class's scan fields start empty because GetObjectData
    /// writes nothing of its own.
    /// </summary>
    protected FileParams(SerializationInfo info,
                               StreamingContext ctxt) : 
                               base(info, ctxt)
    {
      mFileList = new ArrayList();
      mEOFLineCnt = new Hashtable();
      mHeaderLineCnt = new ArrayList();
    }

    public override void GetObjectData(SerializationInfo info,
                                  StreamingContext ctxt)
    {
      base.GetObjectData(info, ctxt);
    }

    public string Filename
    { 
      get {return mFilename;}
      set {mFilename = value;}
    }

    public string RootPath
    { 
      get {return mRootPath;}
      set {mRootPath = value;}
    }

    public int LineCnt
    { 
      get {return mLineCnt;}
      set {mLineCnt = value;}
    }

    public int SampleIdx
    { 
      get {return mSampleIdx;}
      set {mSampleIdx = value;}
    }
    
    public ArrayList GetFileList
    {
      get{return mFileList;}
    }

    public int GetFileCount
    {
      get{return mFileList.Count;}
    }

    public bool IsGetAll
    {
      get{return mIsGetAll;}
      set{mIsGetAll = value;}
    }

    public void FileListClear()
    {
      if (mFileList!=null)
      {
        mFileList.Clear();
      }
    }

    public void FileListAdd(string file)
    {
      mFileList.Add(file);
    }

    /// <summary>
    /// Orders the files oldest first by last write time.
    /// </summary>
    public void FileListSort()
    {
      mFileList.Sort(new FileDateSorter());
    }

    public void EOFLineCntClear()
    {
      if (mEOFLineCnt != null)
      {
        mEOFLineCnt.Clear();
      }
      else
      {
        mEOFLineCnt = new Hashtable();
      }
    }

    /// <summary>
    /// Hashtable.Add throws if the file name is already present.
    /// </summary>
    public void EOFLineCntAdd(string filename, int eofLineCnt)
    {
      mEOFLineCnt.Add(filename,eofLineCnt);
    }

    public int GetEOFLineCnt(string filename)
    {
      int endOfFile = -1;
      object o = mEOFLineCnt[filename];
      if (o != null)
      {
        endOfFile = (int)o;
      }
      return endOfFile;
    }

    public void HeaderLineCntAdd(int lineNum)
    {
      mHeaderLineCnt.Add(lineNum);
    }

    public void HeaderLineCntClear()
    {
      mHeaderLineCnt.Clear();
      mHeaderLineCntIdx = 0;
    }

    /// <summary>
    /// Returns the next header line number and advances the cursor, or returns -1 once all have
    /// been returned.
    /// </summary>
    public int HeaderLineCntGetNext()
    {
      if ( (mHeaderLineCnt.Count > 0) && (mHeaderLineCntIdx < mHeaderLineCnt.Count) )
      {
        return (int)mHeaderLineCnt[mHeaderLineCntIdx++];
      }
      else
      {
        return -1;
      }
    }
    
    /// <summary>
    /// Steps back one entry, never below the start, so the last number returned is handed out
    /// again.
    /// </summary>
    public void HeaderLineCntPutBack()
    {
      if (mHeaderLineCntIdx != 0)
      {
        mHeaderLineCntIdx--;
      }
    }

    public override void Save(Stream stream)
    {
      try
      {
        BinaryFormatter formatter = 
          new BinaryFormatter();

        formatter.Serialize(stream, this);
      }
      catch(SerializationException e)
      {
        throw new BSTierException("Failed Saving Session Query params", e);
      }
      catch(TargetInvocationException ee)
      {
        throw new BSTierException("Failed Saving Session Query params", ee);
      }
      catch (SystemException er)
      {
        throw new BSTierException("Failed Saving Session Query Params", er);
      }
    }
  }
}
