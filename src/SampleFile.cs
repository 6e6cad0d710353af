/*
 * Parses a comma-separated samples file into the Samples and Elements tables of a DataSet. A
 * header line fixes the sample columns, followed by element names. Each data line then gives the
 * sample fields and, for each element, a result token and an error token. GetBrowserData makes a
 * first pass that builds only Samples rows with line positions and records header and end-of-file
 * line numbers in FileParams. GetSessionData uses those numbers to read only the requested lines,
 * or every line, linking Elements rows to their sample through SplID. HandleData depends on the
 * state HandleHeader leaves, so a header must be handled before any data line.
 */
namespace ValraRia.Data
{
  using System;
  using System.Data;
  using System.Data.SqlClient;
  using System.Collections;
  using System.Diagnostics;
  using Topos.TPDataTier;
  using Topos.Utilities;
  using System.IO;
  using System.Text.RegularExpressions;
  using Sherpa.SherpaBSTier;
  using Sherpa.BSTierInterface;
  using Topos.ToposExceptions;
  using Sherpa.DataTierInterface;

  public class SampleFile : FileTxt, IGetData
  {
    private DataTable mSplTbl = null;
    private DataTable mElemTbl = null;
    private MakeDataTable mSampleData = null;
    private MakeDataTable mElemData = null;
    /// <summary>
    /// Maps known header captions to a column name, type and null rule; any other caption becomes a
    /// nullable string column.
    /// </summary>
    Hashtable mSampleNames = null;
    private FileParams mFileParams = null;
    private ElementSelect mElemSelect = null;
    private ElementOrder mElemOrder = null;
    /// <summary>
    /// Elements to show, in display order; set by GetSessionData when an element order or subset
    /// applies.
    /// </summary>
    private ArrayList mDisplayOrderElements = null;
    /// <summary>
    /// Element rows of the current sample, held by element name so they can be added in display
    /// order once the line is read.
    /// </summary>
    private Hashtable mElemDataRows = null;
    /// <summary>
    /// Element names from the latest header, in file order; HandleData indexes it by element
    /// position to label each result.
    /// </summary>
    private ArrayList mElemName = new ArrayList();

    /// <summary>
    /// Ordinal of SplID in the Samples table, or -1 when a reused table lacks that column, in which
    /// case element data is not read.
    /// </summary>
    int mSplIDOrd;
    /// <summary>
    /// SplID of the last Samples row added in session mode; it is written into each of that
    /// sample's element rows.
    /// </summary>
    int mSampleID = 1;

    /// <summary>
    /// Number of leading sample fields on a line; tokens past it are element data.
    /// </summary>
    int mSmplTokenCnt = 0;

    int mSplCount = 0;
    
    public SampleFile(string connection) : base(connection)
    {
      mSampleNames = new Hashtable();
      mSampleNames.Add("File #", new MakeTblParams("SampleID", "System.String", true));
      mSampleNames.Add("DateTime", new MakeTblParams("DateTime", "System.DateTime", true));
      mSampleNames.Add("Name", new MakeTblParams("SampleName", "System.String", true));
      mSampleNames.Add("ID", new MakeTblParams("ID", "System.String", true));
      mSampleNames.Add("Field1", new MakeTblParams("Field1", "System.String", true));
      mSampleNames.Add("Field2", new MakeTblParams("Field2", "System.String", true));
      mSampleNames.Add("Mode", new MakeTblParams("Mode", "System.String", false));
      mSampleNames.Add("Type", new MakeTblParams("Type", "System.String", false));
      mSampleNames.Add("ElapsedTime", new MakeTblParams("ElapsedTime", "System.Double", false));

      mSampleNames.Add("Alloy 1", new MakeTblParams("Alloy_1", "System.String", false));
      mSampleNames.Add("Match Qual 1", new MakeTblParams("MatchQual_1", "System.Double", false));

      mSampleNames.Add("Alloy 2", new MakeTblParams("Alloy_2", "System.String", false));
      mSampleNames.Add("Match Qual 2", new MakeTblParams("MatchQual_2", "System.Double", false));


      mSampleNames.Add("Alloy 3", new MakeTblParams("Alloy_3", "System.String", false));
      mSampleNames.Add("Match Qual 3", new MakeTblParams("MatchQual_3", "System.Double", false));

      
    }


    public struct MakeTblParams
    {
      public string mFieldName;
      public string mFieldType;
      public bool mAllowNull;

      public MakeTblParams(string fieldName, string fieldType, bool allowNull)
      {
        mFieldName = fieldName;
        mFieldType = fieldType;
        mAllowNull = allowNull;
      }
    }


    public string SetFilename
    {
      set 
      { 
        base.Connection = value;
      }
    }


    /// <summary>
    /// Reuses a Samples table already in the DataSet, only locating its SplID column, or creates
    /// one with all sample columns, LinePos in browser mode and an auto-incrementing SplID seeded
    /// at 1. The MakeDataTable wrapper is rebuilt on every call, and HandleHeader then calls AddCol
    /// on it in field order.
    /// </summary>
    private void BuildSamplesTbl(DataSet dataSet, bool isBrowser)
    {
      mSplTbl = dataSet.Tables["Samples"];
      if (mSplTbl == null)
      {
        mSplTbl = new DataTable("Samples");
        dataSet.Tables.Add(mSplTbl);
        mSplTbl.Columns.Add("SampleID", typeof(System.String));
        mSplTbl.Columns.Add("DateTime", typeof(System.DateTime));
        mSplTbl.Columns.Add("SampleName",typeof(System.String));
        mSplTbl.Columns.Add("Mode", typeof(System.String));
        mSplTbl.Columns.Add("Type", typeof(System.String));
        mSplTbl.Columns.Add("Filename", typeof(System.String));
        mSplTbl.Columns.Add("ElapsedTime", typeof(System.Double));
        mSplTbl.Columns.Add("Alloy_1", typeof(System.String));
        mSplTbl.Columns.Add("MatchQual_1", typeof(System.Double));
        mSplTbl.Columns.Add("Alloy_2", typeof(System.String));
        mSplTbl.Columns.Add("MatchQual_2", typeof(System.Double));
        mSplTbl.Columns.Add("Alloy_3", typeof(System.String));
        mSplTbl.Columns.Add("MatchQual_3", typeof(System.Double));

        mSplTbl.Columns.Add("ID", typeof(System.String));
        mSplTbl.Columns.Add("Field1", typeof(System.String));
        mSplTbl.Columns.Add("Field2", typeof(System.String));
        mSplTbl.Columns.Add("SampleCount", typeof(System.Int32));
        if (isBrowser)
        {
          mSplTbl.Columns.Add("LinePos",typeof(System.Int32));
        }
        if (!mSplTbl.Columns.Contains("SplID"))
        {
          DataColumn autoIdCol = new DataColumn("SplID", typeof(int));
          autoIdCol.AutoIncrement = true;
          autoIdCol.AutoIncrementStep = 1;
          autoIdCol.AutoIncrementSeed = 1;
          mSplTbl.Columns.Add(autoIdCol);
          mSplIDOrd = autoIdCol.Ordinal;
        }
      }
      else
      {
        mSplIDOrd = mSplTbl.Columns.IndexOf("SplID");
      }

      mSampleData = new MakeDataTable(mSplTbl);            
    }

    /// <summary>
    /// The four AddCol calls fix the order of the AddData calls in HandleData: element, result,
    /// error, SplID.
    /// </summary>
    private void BuildElemTbl(DataSet dataSet)
    {
      mElemTbl = dataSet.Tables["Elements"];
      if (mElemTbl == null)
      {
        mElemTbl = new DataTable("Elements");
        dataSet.Tables.Add(mElemTbl);
        mElemTbl.Columns.Add("Element",typeof(System.String));
        mElemTbl.Columns.Add("Result",typeof(System.Double));
        mElemTbl.Columns.Add("Error",typeof(System.Double));
        mElemTbl.Columns.Add("SplID",typeof(System.Int32));
        DataColumn autoIdCol = new DataColumn("ElemID",typeof(int));
        autoIdCol.AutoIncrement = true;
        autoIdCol.AutoIncrementStep = 1;
        autoIdCol.AutoIncrementSeed = 1;
        mElemTbl.Columns.Add(autoIdCol);
      }
      mElemData = new MakeDataTable(mElemTbl);
      mElemData.AddCol("Element","System.String",false);
      mElemData.AddCol("Result","System.Double",false);
      mElemData.AddCol("Error","System.Double",false);
      mElemData.AddCol("SplID","System.Int32",false);
    }


    /// <summary>
    /// Tokens up to Match Qual 3 become sample columns. The counter stops there and the Filename
    /// and SampleCount columns are added. Each later token must be an element name under three
    /// characters, followed by a filler token that is skipped. For example, a header ending in
    /// Match Qual 3,Al,,Cr, yields the element list Al, Cr, and a longer name in that part throws
    /// DataTierException.
    /// </summary>
    private void HandleHeader(bool isBrowser, string token)
    {
      mElemName.Clear();
      mSmplTokenCnt = 1;
      while (!base.IsEndOfFile && !base.IsEndOfLine)
      {
        if ( (token != null) && (token != "") )
        {
          if (base.CurrentToken <= mSmplTokenCnt) 
          {
            string name = token.Trim();
            object sampleInfo = mSampleNames[name];
            if (sampleInfo != null)
            {
              MakeTblParams tblParams = (MakeTblParams)sampleInfo;
              mSampleData.AddCol(tblParams.mFieldName, tblParams.mFieldType, tblParams.mAllowNull);
            }
            else
            {
              mSampleData.AddCol(name, "System.String", true);
            }
            if (name != "Match Qual 3")
            {
              mSmplTokenCnt++;
            }
            else
            {
              mSampleData.AddCol("Filename", "System.String", true);
              mSampleData.AddCol("SampleCount", "System.Int32", true);
            }
          }
          else 
          {
            string name = token.Trim();
            if (name.Length < 3)   // Element name => Al, Li, S, Cr, Etc
            {              
              mElemName.Add(name);
              // Skip over filler
              base.SkipToken(1);
            }
            else
            {
              throw new DataTierException(
                string.Format("File header parsing error, unknown format. Read - '{0}' expected a valid element in the file header",name));
            }
          }
        }
        token = base.GetToken();
      }
      if (isBrowser)
      {
        mSampleData.AddCol("LinePos","System.Int32",false);
      }
    }


    /// <summary>
    /// Sample tokens fill a new Samples record. At the first element token, the record is completed
    /// with the file name, the sample count and, in browser mode, the line number. After that, each
    /// element takes a result token and an error token. Browser mode only notes element names in
    /// the selection, while session mode builds Elements rows.
    /// </summary>
    private void HandleData(bool isBrowser, string token)
    {
      int elemCnt = 0;

      mSampleData.NewRecord();
      
      string element;
      int dataCnt = 0;
      while (!base.IsEndOfFile && !base.IsEndOfLine)
      {
        // mSmplTokenCnt = sample's 1st element name ordinal, (at which point element names start).
        if (base.CurrentToken <= mSmplTokenCnt)
        {
          token = token.Trim();
          mSampleData.AddData(token);
        }
        else
        {
          if (mSplIDOrd == -1)
          {
            break;
          }
          
          // The sample record is closed when dataCnt reaches the sample field count; because
          // dataCnt only grows, this happens at most once per line.
          if (dataCnt == mSmplTokenCnt)
          {
            mSampleData.AddData(Path.GetFileName(base.Connection));
            mSampleData.AddData(mSplCount);              
            
            // Reset for next sample
            elemCnt = 0;
            if (isBrowser)
            {
              mSampleData.AddData(mFileParams.LineCnt);
              mSampleData.NewRecordEnd();
            }
            else
            {
              mSampleData.NewRecordEnd();
              // Reads back the SplID just generated so this sample's element rows can point to it.
              mSampleID = (int)mSplTbl.Rows[mSplTbl.Rows.Count-1][mSplIDOrd];
              // Set the element index
              if (mElemOrder.IsApplyElemOrder)
              {
                mElemDataRows = new Hashtable();
              }
            }
          }

          if ( (token != null) && (token != "") ) 
          {
            // Populate the table for each element in this data set.
            element = mElemName[elemCnt] as string;
            if (isBrowser)
            {   
              mElemSelect.AddElement(element);

              // Skip result field to next element
              base.SkipToken(1);
            }
            else
            {
              mElemData.NewRecord();
              mElemData.AddData(element);

              token = token.Trim();
              mElemData.AddData(token);

              token = base.GetToken();
              token = token.Trim();
              mElemData.AddData(token);

              mElemData.AddData(mSampleID);

              if (mElemOrder.IsApplyElemOrder)
              {
                // Hashtable.Add throws if an element name repeats within one line, and the caller
                // reports that as a parse error.
                mElemDataRows.Add(element, mElemData.GetRow);
              }
              else if (mElemSelect.IsApplySubsetElements)
              {
                if (mDisplayOrderElements.Contains(element))
                {
                  mElemData.NewRecordEnd();
                }
              }
              else
              {
                mElemData.NewRecordEnd();
              } 
            }
          }
          else
          {
            // An empty result token skips its error token, but the element position still advances
            // so later names stay aligned.
            base.SkipToken(1);
          }

          elemCnt++;
        }        
      
        token = base.GetToken();
        dataCnt++;
      }
      //Add any remaining elements to the element table in the ordered as read
      // If choosing to display elements in a particular order ...
      if ((!isBrowser) && (mElemOrder.IsApplyElemOrder))
      {
        AddDisplayElementRows(mElemDataRows, mElemTbl);
      }
    }

    /// <summary>
    /// Adds held rows in display order and stops once every held row is placed; elements absent
    /// from the list are left out. For example, held Al, Cr, Fe with order Fe, Ni, Al, Cr adds Fe,
    /// Al, Cr.
    /// </summary>
    private void AddDisplayElementRows(Hashtable dataRowsHash, DataTable tbl)
    {
      object dataRow;
      int starterSize = dataRowsHash.Count;
      int itemsAdded = 0;

      foreach (string elmName in mDisplayOrderElements)
      {
        dataRow = dataRowsHash[elmName];
        if (dataRow != null)
        {
          tbl.Rows.Add((DataRow)dataRow);
          itemsAdded++;
          if (itemsAdded == starterSize)
          {
            break;
          }
        }
      }
    }

    #region IGetData Members

    /// <summary>
    /// The first header is read before counting starts, and LineCnt is never reset here, so
    /// numbering continues from its current value. Repeated headers are recorded by line number.
    /// Every error is rethrown as DataTierException, and the file is always closed.
    /// </summary>
    public void GetBrowserData(DataSet dataSet, ISetupParams setupParam)
    {
      mFileParams = setupParam as FileParams;
      mElemSelect = mFileParams.GetElemSelect;
      bool isBrowser = true;
      try
      {
        base.Open();
        BuildSamplesTbl(dataSet, isBrowser);
        // Read first line to test file format
        string line = base.GetLine();
        string token;
        if (line != null)
        {
          base.Tokenize("[,]");            
          token = base.GetToken();
          HandleHeader(isBrowser, token);
        }        

        // Init first data line
        line = base.GetLine();

        while (!base.IsEndOfFile)
        {
          mFileParams.LineCnt++;
          // Process only lines containing data
          if ( (line != null) && (line != ""))
          {
            base.Tokenize("[,]");            
            token = base.GetToken();

            if (token == "File #")
            {
              HandleHeader(isBrowser, token);
              mFileParams.HeaderLineCntAdd(mFileParams.LineCnt);
            }
            else
            {
             mSplCount++;
             HandleData(isBrowser, token);
            }
          }

          line = base.GetLine();
        }

        // EOFLineCntAdd uses Hashtable.Add, so scanning the same file again needs EOFLineCntClear
        // first.
        mFileParams.EOFLineCntAdd(base.Connection,mFileParams.LineCnt);
      }
      catch (DataTierEndOfFile e) 
      {
        throw new DataTierException("File parsing error", 
                   "Possible Cause: File doesn't exist, Attempt to parse incorrect file or file format has " +
                   "been modified ",e);
      }
      catch (DataTierEndOfLine e) 
      {
        throw new DataTierException("File parsing error", 
          "Possible Cause: File doesn't exist, Attempt to parse incorrect file or file format has " +
          "been modified ",e);
      }
      catch (DataTierException er)
      {
        throw new DataTierException("File parsing error", 
          "Possible Cause: File doesn't exist, Attempt to parse incorrect file or file format has " +
          "been modified ",er);
      }
      catch (Exception ex)
      {
        throw new DataTierException("File parsing error",
          "Possible Cause: File doesn't exist, Attempt to parse incorrect file or file format has " +
          "been modified ", ex);
      }
      finally
      {
        base.Close();
      }

    }

    /// <summary>
    /// Fills both tables for every line when IsGetAll is set, otherwise only for line numbers in
    /// SampleIDs starting at SampleIdx. Requests are matched in list order against rising line
    /// counts, so they must be ascending.
    /// </summary>
    public void GetSessionData(DataSet dataSet, ISetupParams setupParam)
    {
      bool isBrowser = false;
      mFileParams = setupParam as FileParams;
      mElemSelect = mFileParams.GetElemSelect;
      // The display list takes the ordered elements when an order applies, else the selected
      // subset; with neither it is not changed.
      mElemOrder = mFileParams.GetElemOrder;
      // If choosing to display only a subset of elements, must apply this to the elements
      // table buildup. If also choosing to display elements in a particular order
      // must make changes while building up element data.
      //
      if (mElemOrder.IsApplyElemOrder)
        mDisplayOrderElements = mElemOrder.GetElemOrderToApply(mElemSelect);
      else if (mElemSelect.IsApplySubsetElements)
      {
        mDisplayOrderElements = mElemSelect.GetSelectedElements();       
      }

      string line, token; 
      int eofLineCnt, lineHeader, sampleID;

      int sampleIdx = mFileParams.SampleIdx;
      try
      {
        base.Open();
        BuildSamplesTbl(dataSet, isBrowser);
        BuildElemTbl(dataSet);
        // Read first line to test file format
        line = base.GetLine();

        // If nothing was read, the file is empty or entity doesn't exist
        if (line != null)
        {
          base.Tokenize("[,]");
          token = base.GetToken();
          HandleHeader(isBrowser, token);        
        }

        eofLineCnt = mFileParams.GetEOFLineCnt(base.Connection);
        // Skips recorded header lines before the current count, leaving lineHeader at the next
        // header ahead, or -1.
        do
        {
          lineHeader = mFileParams.HeaderLineCntGetNext();
        }while ((lineHeader < mFileParams.LineCnt) && (lineHeader != -1));

        if (mSplIDOrd != -1)
        {
          if (mSplTbl.Rows.Count > 0)
          {
            // SampleCount continues from the last SplID in the table, across files read into one
            // DataSet.
            mSplCount = (int)mSplTbl.Rows[mSplTbl.Rows.Count-1][mSplIDOrd];
          }
          else
          {
            mSplCount = 0;
          }

          line = base.GetLine();
          while (!base.IsEndOfFile && ((sampleIdx < mFileParams.SampleIDs.Count) || mFileParams.IsGetAll))
          {
            // Compare the sample ids read to the selected sample ids passed in.
            // Ex - Requested to read sample id's 8973.  We read the file line
            // by line until the line number is = 8973.
            if (!mFileParams.IsGetAll)
            {
              mFileParams.LineCnt++;
              sampleID = (int)mFileParams.SampleIDs[sampleIdx];
              // A request past this file's last line belongs to a later file, so reading stops
              // with sampleIdx still on that request.
              if ((sampleID > eofLineCnt) && (eofLineCnt != -1))
              {
                mFileParams.LineCnt = eofLineCnt;
                break;
              }
              // Process only lines containing data
              if ( (line != null) && (line != ""))
              {
                base.Tokenize("[,]");            
                token = base.GetToken();

                if (mFileParams.LineCnt == sampleID)
                {
                  sampleIdx++;
                  mSplCount++;
                  HandleData(isBrowser, token);
                }
                // Handle the case where only a header and no data within the file
                else if((lineHeader != -1) && (lineHeader == mFileParams.LineCnt))
                {
                  // A header between requested samples reloads the element names used by the data
                  // lines after it.
                  HandleHeader(isBrowser, token);
                  lineHeader = mFileParams.HeaderLineCntGetNext();
                }
              }
            }
            // Read all
            else
            {
              // Process only lines containing data
              if ( (line != null) && (line != ""))
              {
                base.Tokenize("[,]");            
                token = base.GetToken();
  
                if (token == "File #")
                {
                  HandleHeader(isBrowser, token);
                }
                else
                {
                  mSplCount++;
                  HandleData(isBrowser, token);
                }
              }
            }

            line = base.GetLine();
          }
        }
        
      }
      catch (DataTierEndOfFile e) 
      {
        throw new DataTierException("File parsing error", 
          "Possible Cause: File doesn't exist, Attempt to parse incorrect file or file format has " +
          "been modified ",e);
      }
      catch (DataTierEndOfLine e) 
      {
        throw new DataTierException("File parsing error", 
          "Possible Cause: File doesn't exist, Attempt to parse incorrect file or file format has " +
          "been modified ",e);
      }
      catch (DataTierException er)
      {
        throw new DataTierException("File parsing error", 
          "Possible Cause: File doesn't exist, Attempt to parse incorrect file or file format has " +
          "been modified ",er);
      }
      catch (Exception ex)
      {
        throw new DataTierException("File parsing error",
          "Possible Cause: File doesn't exist, Attempt to parse incorrect file or file format has " +
          "been modified ", ex);
      }
      finally
      {
        // Storing the position and stepping the header cursor back one lets the next call resume
        // at the same request.
        mFileParams.SampleIdx = sampleIdx;
        mFileParams.HeaderLineCntPutBack();
        base.Close();
      }

    }

    #endregion
  }
}
