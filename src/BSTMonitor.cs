using System;
using System.IO;
using System.Data;
using System.Collections;
using System.Text;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

using Topos.ToposExceptions;
using Sherpa.SherpaBSTier;
using Sherpa.BaseSetupTier;
using Sherpa.DataTierInterface;
using Sherpa.BSTierInterface;
using Topos.TPDataTier;
using Topos.TPDBConnection;

namespace ValraRia.Data
{
	/// <summary>
	/// This component manages the interaction between a monitor GUI or AddIn and file data
	/// </summary>
	public class BSTMonitor : BSTSamplesFile, IMonitor, IMonitorAdvanced, IMonitorBrowser
	{
		private ProviderFile mProviderFile = null;
		//Browser setup and param
		protected SampleBrowserParam mSmplBrParam = null;
		protected MonitorBrowserParam mMonBrParam = null;
		private Stream mSaveBrwParams = null;


		private DataTable mMonTbl = null;
		private DataSet mMonDS = null;
		private DataTable mSmplTbl = null;
		private DataView mDataView = null;

		protected bool mTest = false;
		protected int mRequestedSampleCnt = -1;
		protected int mUnProcessedSampleCnt = 0;
		protected int mErrorOverrunCnt = 0;
		//flag indicating an event has occured but the data has not been retrieved, and event processed
		protected bool mDataEvalInProgress = false;
		protected bool mGetDataInProgress = false;
		protected bool mProcessingData = false;
		protected object mGetDataLock = null;
		protected object mMsgLock = null;

		private MonitorDataEventArg mMonitorDataEventArg = new MonitorDataEventArg();
		//Delegates and delegate handlers
		// the delegate that is called when new data is acquired
		private MonNewDataHandler mDelegateNewData = null; //MonitorDataHandler class
		// the delegate called when a message is available
		private MonMessageHandler mDelegateMessage = null; //MonitorMsgHandler class
		// the delegate called when a pending tables count is available
		private MonPendingCntHandler mDelegatePendingCnt = null; //MonitorStatHandler class

		//trigger processes
		// file watcher used to detect changes in a file
		private FileSystemWatcher mFileWatcher = null;
		// Last write date/time of the file
		private DateTime mFileDate = DateTime.Now;

		//Some Monitor Params
		private MonitorFileParams mMonitorFileParam = null;
		private FileArchive mFileArch = null;
		private string mSmplTblName = "Samples";
		private bool mIsFileArchived = false;

		//test members
		protected int mTestLastId = -1;
		protected int mLastProcID = -1;
		protected int mErrorOverrunMax = 5;

		public BSTMonitor()
		{
			//Delete and Append record support
			mDeleteEnabled = false;
			mRequeryEnable = false;
			mAppendEnable = false;
			mRefreshEnable = false;

			mIsMonitorMode = true;
			mIsMonitorRT = false;
			mIsMonitorStarted = false;

			mMonTbl = new DataTable();
			mMonDS = new DataSet();
			mGetDataLock = new object();
			mMsgLock = new object();
			mMonitorDataEventArg = new MonitorDataEventArg();

			//send/process file updates to this class
			mFileWatcher = new FileSystemWatcher();
			mFileWatcher.EnableRaisingEvents = false;
			mFileDate = DateTime.Now;
			mFileArch = new FileArchive();
		}

		protected void Dispose( bool disposing )
		{

		}

		protected override Provider ProviderRef
		{
			get {return mProviderFile;  }
		}

		protected override DataSet GetDataSet
		{
			get { return mMonDS; }
		}

		public MonitorType GetMonitorType
		{ 
			get { return (  MonitorType.DATAFILE ); }
		}

		/// <summary>
		/// Return a reference to each client(such as a monitor setup plug-in) after the plug-in has been 
		/// instantiated by the monitor components and  the plug-in has an opportunity to display 
		/// monitor setup properties as an alternative to a monitor browser
		/// </summary>
		/// <returns></returns>
		public object GetAddInProperties()
		{
			return null;
		}

		/// <summary>
		/// creates an IN list for manually selected samples
		/// </summary>
		/// <param name="tbl">manual sample table</param>
		/// <param name="idColName">sample ID column name</param>
		/// <returns></returns>
		private string BuildManualWhereList( DataTable tbl, string idColName)
		{
			StringBuilder sb = null;

			if(tbl.Rows.Count > 0)
			{
				int idx = tbl.Columns.IndexOf(idColName);
					
				if(idx != -1)
				{
					foreach(DataRow row in tbl.Rows)
					{
						// Single quotes are doubled so an id such as O'Neil stays one string
						// literal in the list.
						string id = Convert.ToString(row[idx]).Replace("'", "''");
						if(sb == null)
						{
							sb = new StringBuilder();
							// The first id opens the list, so two rows "A" and "B" give "
							// ('A','B') ", ready to follow an IN keyword.
							sb.AppendFormat(@" ('{0}'", id); 
						}
						else
						{
							sb.AppendFormat(@",'{0}'", id);
						}
					}
					sb.Append(@") ");
					return sb.ToString();
				}
			}
			// Null comes back for an empty table or when the id column is missing, never an empty
			// "()".
			return null;
		}

		/// <summary>
		/// Returns true when the file could not be opened after all retries, or as soon as it has
		/// vanished; false once an exclusive open succeeds.
		/// </summary>
		private bool FileInUse(string pathfilename, int retries, int delay_msec, out string errorMsg)
		{
			errorMsg = "";
			for (; retries > 0; retries--)
			{
				try
				{
					// Opening with the default share mode fails while the writer still holds the
					// file, so this empty open is the readiness test.
					using (FileStream fs = new FileStream(pathfilename, FileMode.Open)) { }
					return false;
				}
				catch (IOException er)
				{
					errorMsg = er.Message;
					if (File.Exists(pathfilename))
					{
						// Only wait and retry while the file still exists; a deleted file will
						// never become readable.
						System.Threading.Thread.Sleep(delay_msec);
					}
					else
						return true;
				}
			}

			// With retries of zero or less the loop never runs and the file is reported as in use.
			return true;
		}
		//************************************************
		//Overidable Provider Methods
		//************************************************
		protected override void EstablishDataTiers()
		{
			// The provider is only known as a base Provider, so data tiers are set up only when it
			// really is a ProviderFile.
			this.mProviderFile = this.ProviderRef as ProviderFile;
			if (this.mProviderFile != null)
				base.EstablishDataTiers();
		}

		protected override IBSTierSetup InvokeBSTierSetup()
		{
			return null;
		}

		protected override ISetupParams EstablishSetupParams()
		{
			mMonBrParam = new MonitorBrowserParam();
			// One MonitorBrowserParam object serves as the sample browser, setup and file
			// parameters, so all four fields must point at the same instance.
			mSmplBrParam = mMonBrParam;
			mISetupParams = mMonBrParam;
			mFileParams = mMonBrParam;

			return mISetupParams;
		}

		protected override ISetupParams EstablishSetupParams(Stream stream)
		{
			try 
			{
				BinaryFormatter binForm = new BinaryFormatter();
				binForm.Binder = new SetupParamsBinder();
  
				// This stream is the one written by Save in SetupMonitorQuery, so it must hold a
				// MonitorBrowserParam.
				this.mMonBrParam = (MonitorBrowserParam)binForm.Deserialize( stream );
				if ( this.mMonBrParam == null ) 
					throw new BSTierException("Failed reading Query Parameters");  
			} catch(SerializationException e) 
			{
				throw new BSTierException("Failed reading Query Parameters", e);  
			} 
			catch(System.Reflection.TargetInvocationException e)
			{
				throw new BSTierException("Failed reading Query Parameters", e);  
			}
			catch(SystemException e)
			{
				throw new BSTierException("Failed reading Query Parameters", e);  
			}

			// The restored object replaces all shared parameter references together, just as the
			// parameterless overload does.
			if ( this.mMonBrParam != null) 
			{
				this.mSmplBrParam = this.mMonBrParam;
				mISetupParams = this.mMonBrParam;
				mFileParams = this.mMonBrParam;
			}

			return mISetupParams;
		}

		protected override void EstablishDepSessionObjects()
		{
		}

		public override void EstablishProvider(DBConnection dbCon)
		{
			this.mProviderFile = new ProviderFile();
			// SetProviderRef is assigned before the null check, so the base already holds the new
			// provider when this method returns.
			this.SetProviderRef = this.mProviderFile;

			if (this.mProviderFile == null)
			{
				throw new BSTierException("Failed to get a valid database provider");
			}
		}

		protected override DataSet GetData()
		{
			return new DataSet();
		}

		protected void ApplyFilters(ArrayList sampleIDs, int sampleIdIndex)
		{
			// Filtering is skipped entirely if any filter column is missing from the file data,
			// since the row filter could not resolve it.
			bool colnameexists = true;
			//m standard browser filter, get from ColFilterList()
			IMonitorParam monCrit = this.mSmplBrParam as IMonitorParam;

			string[] filter_colnames = monCrit.FilterList.FilterColNames();

			if(filter_colnames != null)
			{
				foreach(string fname in filter_colnames)
				{
					if( !this.mMonTbl.Columns.Contains(fname))
					{
						colnameexists = false;
						break;
					}
				}

				if(colnameexists)
				{
					// The view is bound only for this pass, and the finally block unbinds it so no
					// filter or table outlives the call.
					mDataView.Table = mMonTbl;
					try
					{
						string filterStr = monCrit.FilterList.BuildDataViewFilters();
						mDataView.RowFilter = filterStr;
						if (mDataView.Count > 0)
						{
							for ( int i = 0; (i < mDataView.Count); i++ )
							{
								// sampleIdIndex is the "LinePos" column, so the collected ids are
								// line positions within the file.
								sampleIDs.Add(mDataView[i][sampleIdIndex]);
							}
						}
					}
					//Notify EvaluateException exceptions - invalid Monitor Filter Expression
					catch (EvaluateException e)
					{
						// mErrorOverrunCnt caps messages: with the default maximum of 5, only the
						// first four errors after a reset reach the user.
						mErrorOverrunCnt++;
						if(mErrorOverrunCnt < mErrorOverrunMax)
							this.SendMonitorMessage( new MonitorMsgEventArg("Monitor Filter - Invalid Expression " + e.Message) );
					}
					//Notify DataException exceptions - Monitor Filter did not resolve         
					catch( DataException e)
					{
						mErrorOverrunCnt++;
						if(mErrorOverrunCnt < mErrorOverrunMax)
							this.SendMonitorMessage( new MonitorMsgEventArg("Monitor Filter - " + e.Message) );
					}
					catch( SystemException e)
					{
						mErrorOverrunCnt++;
						if(mErrorOverrunCnt < mErrorOverrunMax)
							this.SendMonitorMessage( new MonitorMsgEventArg("Monitor Filter - " + e.Message) );
					}
					finally
					{
						mDataView.RowFilter = null;
						mDataView.Table = null;
					}
				}
			}
		}

		protected virtual BrowserSelectionDlg GetBrowserDlg()
		{
			return new MonitorBrowserDlg(this, mISetupParams, this);
		}

		protected void FileOnRenamed( object sender, RenamedEventArgs e)
		{
			ProcessFile(e.FullPath);
		}

		protected void FileOnChanged( object sender, FileSystemEventArgs e)
		{
			ProcessFile(e.FullPath);
		}

		protected void ProcessFile(string fullPath)
		{
			if(!File.Exists(fullPath))
			{
				return;
			}
			//
			//Handheld Customizations Start
			//
			string errMsg;
			DateTime tempFileDate;
			// Up to 8 tries one second apart, so a busy file can block this handler for about 8
			// seconds before giving up.
			if(this.FileInUse(fullPath, 8, 1000, out errMsg))
			{
				mErrorOverrunCnt++;
				if(mErrorOverrunCnt < mErrorOverrunMax)
				{
					if(File.Exists(fullPath))
						this.SendMonitorMessage( new MonitorMsgEventArg(string.Format("Failed to open file. File might be in use by another process. File - {0}\n{1}", fullPath, errMsg)) );
					else
						this.SendMonitorMessage( new MonitorMsgEventArg(string.Format("File does not exist. You might have 2 or more Monitors running with the same path/file and delete enabled. File - {0}\n{1}", fullPath, errMsg)) );
				}
				return;
			}

			tempFileDate = File.GetLastWriteTime(fullPath);

			// Watchers raise several Changed events for one write; an unchanged last write time
			// means this write was already handled.
			if(this.mFileDate.CompareTo(tempFileDate) == 0)
			{
				//Handheld Customizations End
				return;
			}

			this.mFileDate = tempFileDate;

			// A new file is processed only when no evaluation, retrieval or client delivery is
			// still running; otherwise it only counts as pending.
			if(!mDataEvalInProgress && !mGetDataInProgress && !mProcessingData)
			{
				//Determine if sample browser criteria and or all files is requested
				//This method assumes only 1 file name and/or directory which is part of the monitor setup
				this.DetermineFilesToProcess(fullPath);
				mIsFileArchived = false;

				if(!mDataEvalInProgress && !mGetDataInProgress && !mProcessingData
					&& (mFileParams.IsGetAll || this.mSmplBrParam.SampleIDs.Count > 0))
				{
					//Handheld Customizations - had issue with the Unprocessed Sample count. for each file change undetectable by past behavior
					//tend to overprocess the whole thing like file is fresh before filtering applied.
					//Setting to zero so we get a more true reflection of Unprocessed samples, if this hasn't been completed for some reason.
					this.GetDataAndProcess(fullPath);
				}
				else
				{
					// Only files that had samples to process count toward the pending total.
					if(this.mSmplBrParam.SampleIDs.Count > 0 || mFileParams.IsGetAll)
						this.mUnProcessedSampleCnt++;

					// A stream file warns once pending exceeds the requested count; a
					// new-file-per-sample setup warns on the first pending file.
					if(((mMonitorFileParam.MonitorFile_Type == MonitorFileParams.MonitorFileType.Data_Stream_Mode_File) && (this.mUnProcessedSampleCnt > this.mRequestedSampleCnt)) 
						|| 
						((mMonitorFileParam.MonitorFile_Type == MonitorFileParams.MonitorFileType.New_File_Per_Sample) && this.mUnProcessedSampleCnt > 0))
					{
						mErrorOverrunCnt++;
						if(mErrorOverrunCnt < mErrorOverrunMax)
							this.SendMonitorMessage(new MonitorMsgEventArg(String.Format("Requested sample count of {1} has been exceeded and could result in a processing delay. Samples pending - {0}.\nPossible causes - \n1. Something has interupted the processing of the last Monitor set of samples, such as a request for user input, or\n2. Another long-running LabSpeed operation was started in a different Session, such as loading a large number of samples.", this.mUnProcessedSampleCnt, this.mRequestedSampleCnt)) );
					}
				}

				if(File.Exists(fullPath))
				{ 
					// mIsFileArchived is set by GetDataAndProcess, so a file already archived
					// there is not archived a second time.
					if(!mIsFileArchived && (mMonitorFileParam.MonitorFile_Type == MonitorFileParams.MonitorFileType.New_File_Per_Sample))
					{
						try
						{
							// The flag is set before archiving so a failing archive is not retried
							// for this file.
							mIsFileArchived = true;
							mFileArch.ArchiveFile(fullPath);
							if(mMonitorFileParam.IsArchive)
							{
								mFileArch.DeleteFile(fullPath);
							}
						}
						catch (BSTierException be)
						{
							mErrorOverrunCnt++;
							mDataEvalInProgress = false;
							if(mErrorOverrunCnt < mErrorOverrunMax)
								this.SendMonitorMessage( new MonitorMsgEventArg(be) );
						}
					}
				}
			}
		}

		//Evaluates the "filter by samples" LTR filter for the file
		//File can't be removed until its been evaluated for sample filter
		private void DetermineFilesToProcess(string fullPath)
		{
			// ProcessFile reads this flag; it is cleared on every exit path, including the early
			// return below.
			mDataEvalInProgress = true;
			mFileParams.FileListClear(); 
			mFileParams.SampleIDs.Clear(); 
			// Clearing the end-of-file line counts makes the read restart at line 0, so the whole
			// file is evaluated each time.
			mFileParams.EOFLineCntClear(); //start at line 0

			mFileParams.FileListAdd(fullPath);

			// Without a view or any filters, every sample in the file is taken and no filtering
			// data is read.
			if(this.mDataView == null || this.mMonBrParam.FilterList.Count == 0 )
			{
				mFileParams.IsGetAll = true;
				mDataEvalInProgress = false;
				return;
			}

			mFileParams.IsGetAll = false;

			try
			{
				//This get all data
				DataSet monDS = this.GetBrowserData();
				this.mMonTbl = monDS.Tables[mSmplTblName];
				if(this.mMonTbl != null && this.mMonTbl.Rows.Count > 0)
				{
					int idx = mMonTbl.Columns.IndexOf("LinePos");
					if(idx != -1)
					{
						//Filter on requested LTR Columns(Datascope)
						this.ApplyFilters( mSmplBrParam.SampleIDs, idx );
					}
				}

			}
			catch (BSTierException e)
			{
				mErrorOverrunCnt++;
				mDataEvalInProgress = false;
				if(mErrorOverrunCnt < mErrorOverrunMax)
					this.SendMonitorMessage( new MonitorMsgEventArg(new BSTierException("Failed getting Monitor Data", e)) );
			}
			catch (SystemException e)
			{
				mErrorOverrunCnt++;
				mDataEvalInProgress = false;
				if(mErrorOverrunCnt < mErrorOverrunMax)
					this.SendMonitorMessage( new MonitorMsgEventArg(new BSTierException("Failed getting Monitor Data", e)) ); 
			}
			finally
			{
				
				mDataEvalInProgress = false;
			}
		}

		//Retrieve the Data and Notify the User
		private void GetDataAndProcess(string fullPath)
		{
			// Both flags block ProcessFile from starting another file until this one has been
			// retrieved and delivered.
			mGetDataInProgress = true;
			mProcessingData = true;
			try
			{
				try
				{
					//Major assumptions occur here
					//1. The last client event response is completed
					//2. A failure has to handled by bypassing the file, non-processed samples sent to msg window
					//Development Note - it can be assumed that en events call exists, otherwise a "DataEvalInProgress" exception is thrown
					//if the events call is null, assume the intent is not to process and exception not thrown, or perhaps a msg to the user and .
					if(this.mDelegateNewData != null)
					{
						// A successful pass resets the message cap, so later errors are reported
						// again.
						mErrorOverrunCnt = 0;
						if(this.mIsMonitorRT == false)
						{
							lock (mGetDataLock)
							{
								// The pending count restarts because this retrieval takes all the
								// samples that were waiting.
								mUnProcessedSampleCnt = 0;
								this.GetMonitorData();
								mGetDataInProgress = false;
							}

							//archive the file(s), go to the next file
							try
							{
								mIsFileArchived = true;
								mFileArch.ArchiveFile(fullPath);
							}
							catch (BSTierException be)
							{
								mErrorOverrunCnt++;
								mDataEvalInProgress = false;
								if(mErrorOverrunCnt < mErrorOverrunMax)
									this.SendMonitorMessage( new MonitorMsgEventArg(be) );
							}

							//delete the file if needed
							this.mFileArch.DeleteFile(fullPath);

							//Only send notification if samples exist, 
							this.mSmplTbl = this.mMonDS.Tables[this.mSmplTblName];
							if(this.mSmplTbl != null)
							{
								// Pending counts are only reported when samples are batched, that
								// is for a requested count above one.
								if(this.mDelegatePendingCnt != null && this.mRequestedSampleCnt > 1)
								{
									this.mDelegatePendingCnt( new MonitorStatEventArg( this.mSmplTbl.Rows.Count));
								}

								// With a requested count of 3, delivery waits until the samples
								// table holds at least 3 rows; with 1, any row is delivered.
								if( ( this.mRequestedSampleCnt > 1 && this.mSmplTbl.Rows.Count >= this.mRequestedSampleCnt )
									|| (this.mRequestedSampleCnt == 1 && this.mSmplTbl.Rows.Count > 0) )
								{
									//send the new dataset data, a new dataset will be loaded to receive the next monitor set of data
									this.mDataSet = this.mMonDS;
									this.mMonDS = new DataSet();
									//Raise the event to the client, current dataset is passed in the arg class
									mMonitorDataEventArg.Init(MonitorAcqType.NEW, false);
									this.mDelegateNewData(mMonitorDataEventArg);
									// Cleared before the finally block so the next file event is
									// accepted immediately after the client returns.
									mProcessingData = false; //here vs the finally block, otherwise medusa re-trigger watch dog issue
								}
							}
						}
						else
						{
							// In real-time mode an empty client dataset means the client has
							// consumed the last set, so new data is read and sent; otherwise the
							// client is only told data is available.
							if(this.mDataSet.Tables.Count == 0)
							{
								//asynchronous, send in the data
								//initialize the dataset that is to receive the new data
								this.AppendId = 0;
								lock (mGetDataLock)
								{
									this.GetMonitorData();
									mGetDataInProgress = false;
								}
								//Raise the event to the client
								mMonitorDataEventArg.Init(MonitorAcqType.NEW, false);
								this.mDelegateNewData(mMonitorDataEventArg);
								mProcessingData = false; //here vs the finally block, otherwise medusa re-trigger watch dog issue
							}
							else
							{
								//less data, send the notification the new data is available (via the dataset)
								mMonitorDataEventArg.Init(MonitorAcqType.AVAILABLE, true);
								this.mDelegateNewData(mMonitorDataEventArg);
								mProcessingData = false; //here vs the finally block, otherwise medusa re-trigger watch dog issue
							}
						}
						if(this.mTest)
						{
							this.mLastProcID = mTestLastId;
						}
					}
				}
				catch (DataTierException e)
				{
					mErrorOverrunCnt++;
					if(mErrorOverrunCnt < mErrorOverrunMax)
						this.SendMonitorMessage( new MonitorMsgEventArg(new BSTierException("Failed getting Monitor Data", e)) );
				}
				catch (BSTierException e)
				{
					mErrorOverrunCnt++;
					if(mErrorOverrunCnt < mErrorOverrunMax)
						this.SendMonitorMessage( new MonitorMsgEventArg(new BSTierException("Failed getting Monitor Data", e)) );
				}
				catch (SystemException e)
				{
					mErrorOverrunCnt++;
					if(mErrorOverrunCnt < mErrorOverrunMax)
						this.SendMonitorMessage( new MonitorMsgEventArg(new BSTierException("Failed getting Monitor Data", e)) );
				}
			}
			finally
			{
				mGetDataInProgress = false;
				mProcessingData = false;
			}
		}

		protected bool GetMonitorData()
		{
			bool success = false;
			try
			{
				// mMonDS is replaced only on success; on failure it keeps its previous contents.
				mMonDS = base.GetData();
				success = true;
			}
			catch (DataTierException e)
			{
				mErrorOverrunCnt++;
				if(mErrorOverrunCnt < mErrorOverrunMax)
					this.SendMonitorMessage( new MonitorMsgEventArg(new BSTierException("Failed getting instrument Data", e)) );
			}
			catch (BSTierException e)
			{
				mErrorOverrunCnt++;
				if(mErrorOverrunCnt < mErrorOverrunMax)
					this.SendMonitorMessage( new MonitorMsgEventArg(new BSTierException("Failed getting instrument Data", e)) );
			}
			return success;
		}

		/// <summary>
		/// request new monitor data from the user interface
		/// </summary>
		public bool GetMonitorDataUI()
		{
			bool success = false;

			//apply setup params, transation setup and increment id;
			this.AppendState();
			// The append state and setup must be applied, and the id bumped, before defaults are
			// applied and data is read.
			this.AppendSetup();
			this.AppendId++;
			//apply default defaults to new dataset setup params as well as instrument specific
			this.AppendDefault();
			//set flag, enforce thread safety
			lock (mGetDataLock)
			{
				success = this.GetMonitorData();
				mGetDataInProgress = false;
			}

			return success;

		}

		/// <summary>
		/// request new data that might be pending.
		/// This call returns immediately if GetMonitorData() is in progress,
		/// work around to the possible condition of data still indicating there is data; although its been sent
		/// </summary>
		public bool GetMonitorDataPending()
		{
			bool success = false;
			// Returns false at once while a retrieval is running, so pending data is not delivered
			// half read.
			if (!mGetDataInProgress)
			{
				//successively sent multi requests 
				this.mSmplTbl = this.mMonDS.Tables[mSmplTblName];
				if (this.mSmplTbl != null && this.mSmplTbl.Rows.Count > 0)
				{
					//send the new dataset data, a new dataset will be loaded to receive the next monitor set of data
					this.mDataSet = this.mMonDS;
					this.mMonDS = new DataSet();
					//Raise the event to the client, current dataset is passed in the arg class
					mMonitorDataEventArg.Init(MonitorAcqType.NEW, false);
					// mDelegateNewData is called without a null check, so a new-data handler must
					// be set before this is used.
					this.mDelegateNewData(mMonitorDataEventArg);
					mProcessingData = false; //here vs the finally block, otherwise medusa re-trigger watch dog issue
					success = true;
				}
			}
			return success;
		}

		/// <summary>
		/// return this object to each component implementing the ISetupParams interface, such as a
		/// setup plug-in. This plug-in can contain special properties that do not exist in database managed setup or 
		/// browser params.
		/// </summary>
		/// <returns></returns>
		public override object GetDepSessionObject()
		{
			return this;
		}

		/// <summary>
		/// set the event handler method, disallow adding more events
		/// </summary>
		/// <param name="newdata"></param>
		/// <returns></returns>
		public bool SetNewDataDelegate(MonNewDataHandler newdata)
		{
			// Only the first handler is kept; later calls return false and leave it in place.
			if (this.mDelegateNewData == null)
			{
				this.mDelegateNewData = newdata;
				return true;
			}
			return false;
		}

		/// <summary>
		/// set the event handler method, disallow adding more events
		/// </summary>
		/// <param name="messageHandle"></param>
		/// <returns></returns>
		public bool SetMessageDelegate(MonMessageHandler messageHandle)
		{
			if (this.mDelegateMessage == null)
			{
				this.mDelegateMessage = messageHandle;
				return true;
			}
			return false;
		}

		/// <summary>
		/// set the event handler method, disallow adding more events
		/// </summary>
		/// <param name="cntHandler"></param>
		/// <returns></returns>
		public bool SetPendingCntDelegate(MonPendingCntHandler cntHandler)
		{
			if (this.mDelegatePendingCnt == null)
			{
				this.mDelegatePendingCnt = cntHandler;
				return true;
			}
			return false;
		}

		/// <summary>
		/// Start monitoring, return true if started.
		/// Prior to starting, Data event handlers are setup after setup is completed.
		/// After data is retrieved an event handler is called.
		/// </summary>
		public bool StartMonitoring()
		{
			try
			{
				//filewatcher monitors disposition of files, such as .lab written and 
				//read by other programs activities, such as saving to the database.

				//start monitoring a file
				mMonTbl.Clear();
				mGetDataInProgress = false;
				mDataEvalInProgress = false;
				mProcessingData = false;
				mErrorOverrunCnt = 0;
				// A fresh client dataset makes the first real-time delivery take the "new data"
				// path.
				mDataSet = new DataSet();
				mFileWatcher.EnableRaisingEvents = true;
				// Resetting the stored write time lets any file written after start be processed.
				mFileDate = DateTime.Now;
			}
			catch (DataTierException e)
			{
				if(this.mDelegateMessage != null)
					this.SendMonitorMessage( new MonitorMsgEventArg(new BSTierException("Failure starting file monitor. The Monitor file path might not exist", e)) );
			}
			finally
			{
				// The started flag mirrors the watcher, so it stays false when enabling failed.
				mIsMonitorStarted = mFileWatcher.EnableRaisingEvents;
			}
			return mFileWatcher.EnableRaisingEvents;
		}

		/// <summary>
		/// Stop monitoring, return true if stopped
		/// </summary>
		public bool StopMonitoring()
		{
			try
			{
				mFileWatcher.EnableRaisingEvents = false;
			}
			catch (IOException e)
			{
				throw new BSTierException("Failure stopping file monitor", e);
			}
			catch (Exception e)
			{
				throw new BSTierException("Failure stopping file monitor", e);
			}

			mIsMonitorStarted = false;
			//return EnableRaisingEvents
			return mFileWatcher.EnableRaisingEvents;
		}

		/// <summary>
		/// return monitor status as true (started) or false (stopped)
		/// </summary>
		/// <returns></returns>
		public bool MonitorStatus()
		{
			mIsMonitorStarted = mFileWatcher.EnableRaisingEvents;
			return mFileWatcher.EnableRaisingEvents;
		}


		/// <summary>
		/// setup the monitor; before calling StartMonitoring()
		/// param is a type MonitorMethodParams,, determines the type of monitor monitor: serial sampling stream, or multiple file type
		/// </summary>
		public void SetupMonitor(bool isMonRT, int interval, int sampleCnt, object monParams)
		{
			this.mRequestedSampleCnt = sampleCnt;
			//ideally monParams is the sample browser params, thus the sample ids contains the samples to process
			//a "get all" retrieves all the data for the data file(s), then filters are applied.

			mMonitorFileParam = monParams as MonitorFileParams;

			if(mMonitorFileParam != null)
			{
				mIsMonitorRT = isMonRT;
				mFileArch.UpdateMonitorFileParams(mMonitorFileParam);
				try
				{
					mFileWatcher.Path = mMonitorFileParam.MonitorFilePath;
					mFileWatcher.Filter = mMonitorFileParam.MonitorFileName;
					mFileWatcher.IncludeSubdirectories = mMonitorFileParam.IncludeSubDirs;
					// Only name and last-write changes raise events, matching the Renamed and
					// Changed handlers.
					mFileWatcher.NotifyFilter = NotifyFilters.FileName | NotifyFilters.LastWrite;

					// Handlers are removed before adding so repeated setup calls never attach them
					// twice.
					mFileWatcher.Renamed -= new RenamedEventHandler( FileOnRenamed );
					mFileWatcher.Changed -= new FileSystemEventHandler( FileOnChanged );
					mFileWatcher.Renamed += new RenamedEventHandler( FileOnRenamed );
					mFileWatcher.Changed += new FileSystemEventHandler( FileOnChanged );
				}
				catch (Exception e)
				{
					throw new BSTierException("Failure initializing file monitor. The file path might not exist ", e );
				}

				//manage filter list, do this after file watcher is setup
				this.mDataView = null;
				IMonitorParam monCrit = this.mSmplBrParam as IMonitorParam;
				if (monCrit.FilterList != null && monCrit.FilterList.Count > 0)
				{
					this.mDataView = new DataView();
				}
			}
		}

		public void SetupMonitor(bool isMonRT, int interval, int sampleCnt)
		{
			throw new BSTierException("Invalid SetupMonitor called for File Monitor");
		}

		/// <summary>
		/// show the Data Scope file triggering criteria  dialog in the client plug-in to set LTR filter to apply the next monitoring data
		/// </summary>
		public virtual bool SetupMonitorQuery()
		{
			bool success = false;
			BrowserSelectionDlg browserDlg = GetBrowserDlg();

			if (browserDlg != null)
			{
				browserDlg.IsMonitor = true;

				//save params if need to restore
				this.mSaveBrwParams = new MemoryStream();
				// The current parameters are saved so a cancelled dialog can restore them.
				this.mSmplBrParam.Save(mSaveBrwParams);

				//Get the filter reference
				IMonitorParam monCrt = this.mSmplBrParam as IMonitorParam;
				browserDlg.FilterList = monCrt.FilterList;

				//derive instrument datafile path and filename filter from instrumentproject, display in select files section. 
				//Open file dialog for single file if needed... combine path/filter as needed
				if (this.mProviderFile != null)
				{
					string filePath = this.mProviderFile.GetFilename; //arbitrary file located in the specific instrument project
					SelectFiles selFiles = new SelectFiles();
					if (selFiles.GetFiles(this.mFileParams, filePath) == true)
					{
						browserDlg.ShowDialog();
						//get the status, use execute query if needed
						success = browserDlg.GetStatus();
						// Parameters are restored only when the dialog did not succeed and
						// something was saved.
						if (!success && this.mSaveBrwParams != null && this.mSaveBrwParams.Length > 0)
						{
							try
							{
								this.mSaveBrwParams.Position = 0;
								this.BaseISetupParams = this.EstablishSetupParams( this.mSaveBrwParams );
							}
							catch (BSTierException e)
							{
								mErrorOverrunCnt++;
								mDataEvalInProgress = false;
								if(mErrorOverrunCnt < mErrorOverrunMax)
									this.SendMonitorMessage( new MonitorMsgEventArg(new BSTierException("Failed restoring Monitor browser parameters", e)) );
							}
							catch (SystemException e)
							{
								mErrorOverrunCnt++;
								mDataEvalInProgress = false;
								if(mErrorOverrunCnt < mErrorOverrunMax)
									this.SendMonitorMessage( new MonitorMsgEventArg(new BSTierException("Failed restoring Monitor browser parameters", e)) );
							}
							finally
							{
								if ( this.mSaveBrwParams != null )
								{
									this.mSaveBrwParams.Close();
									this.mSaveBrwParams = null;
								}
							}
						}
					}
				}

				if (this.mSaveBrwParams != null)
				{
					this.mSaveBrwParams.Close();
					this.mSaveBrwParams = null;
				}

			}
			return success;
		}
		
		/// <summary>
		/// send the message through the handler if non-null
		/// </summary>
		/// <param name="evArg"></param>
		protected void SendMonitorMessage(MonitorMsgEventArg evArg)
		{
			//notify the user
			if (this.mDelegateMessage != null)
			{
				lock (this.mMsgLock)
				{
					mDelegateMessage( evArg );
				}
			}
		}

		/// <summary>
		/// Send the appended message with the prefix time stamp and suffix contants
		/// </summary>
		/// <param name="msg"></param>
		public override void AddMonitorMessage( string msg)
		{
			this.SendMonitorMessage(new MonitorMsgEventArg(msg));
		}

		/// <summary>
		/// Send the appended message with the prefix time stamp and suffix contants
		/// </summary>
		/// <param name="msg"></param>
		public override void AddMonitorSampleStatus(string msg)
		{
			this.SendMonitorMessage(new MonitorMsgEventArg(msg, true));
		}
		#region IMonitorBrowser Members

			/// <summary>
			/// Dispose of this class and any dependent classes
			/// </summary>
			public void MonitorDispose()
			{
				//stop
				mFileWatcher.EnableRaisingEvents = false;
				//destroy
				mFileWatcher = null;
				Dispose(true);
			}

		/// <summary>
		/// Present additional custom columns in a Monitor Browser if applicable
		/// </summary>
		/// <param name="ds"></param>
		public virtual void MonitorBrowser(DataSet ds)
		{

		}

		/// <summary>
		/// If the filterlist is present but has zero items in it, delete the filter lists
		/// </summary>
		/// <param name="ds"></param>
		public virtual void MonitorSaveBrParams(DataSet ds)
		{
			IMonitorParam browserParam = this.mSmplBrParam as IMonitorParam;
			// An empty filter list is removed, while a null list is left as it is.
			if(browserParam.FilterList != null && browserParam.FilterList.Count == 0)
				browserParam.DeleteFilterList();
		}
				#endregion
	}

}
