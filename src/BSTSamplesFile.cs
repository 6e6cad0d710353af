/*
 * Reads sample results from one or more text files the user picks and returns them as a DataSet,
 * optionally adding a per-element running average. ProviderFile holds the root file path and
 * creates the SampleFile readers. InvokeBSTierSetup lets the user pick files into mFileParams,
 * which GetBrowserData and GetData then walk, passing each file to one reader so that every file
 * lands in the same DataSet. mFileParams is shared state created by EstablishSetupParams, either
 * fresh or deserialized, and the data methods expect it to exist. EstablishProvider must run first
 * so that mProviderFile is set.
 */
using System;
using System.Data;
using System.Reflection;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using Topos.BaseTypes;
using Topos.TPDataTier;
using Topos.ToposExceptions;
using Topos.DatabaseTypes;
using Topos.TPDBConnection;
using Sherpa.SherpaBSTier;
using Sherpa.BSTierInterface;
using Sherpa.DataTierInterface;

namespace ValraRia.Data
{
	/// <summary>
	/// Summary description for BSTSamplesFile.
	/// </summary>
	public class BSTSamplesFile : BSTier
	{
		// BS Tier reference to the provider for interaction

		private ProviderFile mProviderFile;

		// ISetupParams for supplying files and other info
		protected ISetupParams mISetupParams = null;


		// Private DTier obejcts & interfaces
		private IGetData mIGetDataAnalyzer = null;	// Data is here

		// local holders of info
		protected FileParams mFileParams = null;


		public BSTSamplesFile() : base()
		{
			// mRequeryEnable and mAppendEnable are base-class flags. Both start on so the session
			// can re-run queries and add further files to existing data; the MonitorBrowser and
			// Append branches of GetData reuse mDataSet for that.
			mRequeryEnable = true;	// Automatically turn on re-query
			mAppendEnable = true;	// Automatically turn on append data
		}
		

		// Base Properties

		protected override Provider ProviderRef
		{
			// Hands the file provider to the base class as a plain Provider. It stays null until
			// EstablishProvider or SetProviderRef assigns it.
			get	{return mProviderFile;}
		}


		protected Provider SetProviderRef
		{
			// The as cast stores null when the value is not a ProviderFile, so assigning any other
			// Provider type clears the reference.
			set {mProviderFile = value as ProviderFile;}
		}


		/// <summary>
		/// Get the empty dataset to -->here<-- for retrieval.
		/// The dataset is expected to be a dataset with composite
		/// structure that contains two tables and one relations
		/// If you are just calling BuildSamplesTables(ds) then
		/// don't worry about the code details.
		/// You must implement the private GetSampleObjects method
		/// and call baseGetDataSet as returned value.
		/// 
		/// You must name your tables to a value like "Samples" & "CoElemInfo",
		/// and your relation to a name like Samples_CoElemInfo
		/// not the values here are samples, aliases, but you can choose
		/// what ever you want.
		/// Then you must do: AddRelation(ds, "Samples", "Samples_ID", "CoElemInfo", "Samples_ID", "CoElemInfo", false);
		/// Note: if you change the table names the param 2 and 3 would correspond to the 
		/// primary relation column of the parent table (table1), and 
		/// param 6 corresponds to the column in the parent table that
		/// contains the parents Relation table (set in the sample object by BuildSamplesTables).
		/// 
		/// You really need not worry about the table details,
		/// unless you wish to define non-standard columns.
		/// </summary>
		protected virtual DataSet GetDataSet		
		{	
			get
			{
				// Returns a new empty DataSet on every read, which the reader then fills with
				// tables while loading; an override can return a prebuilt structure instead.
				// GetData reads this only for Browser and Monitor requests, so each of those
				// starts from an empty set.
				return new DataSet();
			}
		}
		

		/// <summary>
		/// !!! This method overrides DBSTier and your must implement all the
		/// methods from here to the end of DBSTier.
		/// GetDatasourceTypes, ValidateServerSelection, ExtendedQueryBkupTables,
		/// BackupExtendedRelation, ApplyAnalyteCat, ClearAnalyteCat, VerifyAnalyteCat
		/// GetUniqueFactorSet, CheckCategoryTable, GetMissingCategoryTableList
		/// 
		/// You'll want to look at DBSTier for details on these also!
		///
		/// This method is overloaded.  This method is called by the
		/// provider just after it was successfully determined to
		/// have a valid connection.  This method is also called once for
		/// the DTier Manager to use by the DTier Manager.
		/// Note that session and tier objects are assigned NULL <b>ONLY</b>
		/// when called from the DTier manager.
		/// These objects are created by the DataProvider but are not
		/// initialized until this call, therefore you want to new up
		/// the object with the connection, bsTier, and sessionModel referenes
		/// all of which this class has.
		/// </summary>
		protected override void EstablishDataTiers()
		{
		}


		/// <summary>
		/// You are expected to implement this.  Don't worry about anything
		/// else.  The method is a performance thing, and we call this method
		/// once after DTier are established, and again when we need the
		/// objects.  The reason being we need to new up the object, and the
		/// alot of time new up on the "fly" isn't recommended.
		/// Note that session and tier objects are assigned NULL when called 
		/// from the DTier manager.
		/// These objects are created by the DataProvider but are not
		/// initialized until this call, therefore you want to new up
		/// the object with the connection, bsTier, and sessionModel referenes
		/// all of which this class has.
		/// </summary>
		protected override void EstablishDepSessionObjects()
		{
		}


		/// <summary>
		/// The interface to transfer data fix to the object,
		/// ---> This method is NOT to be implemented unless you have a need for this <---.
		/// You'll know if you have a need if the values are to be transferred to the
		/// UI but not StopAnalyze Data service, and the usual comunications
		/// channels aren't working.  Since most likely you will not need
		/// this, it's not in the template wizard.
		/// </summary>
		/// <returns></returns>
		protected override ISetupParams EstablishSetupParams()
		{
			// mFileParams and mISetupParams point at the same object, so changes made through
			// either are seen by the data methods.
			mFileParams = new FileParams();
			mISetupParams = mFileParams;
			return mFileParams;
		}


		/// <summary>
		/// This method receives your object stream and then
		/// packs its contents into the SetupPars object.
		/// </summary>
		/// <param name="stream">Your stream of data</param>
		protected override ISetupParams EstablishSetupParams(Stream stream)
		{
			try
			{
				// SetupParamsBinder maps each stored type name to a Type while the parameters are
				// rebuilt from the stream.
				BinaryFormatter fmtr = new BinaryFormatter();
				fmtr.Binder = new SetupParamsBinder();
				// The cast throws InvalidCastException when the stream holds some other type. That
				// is a SystemException, so it is wrapped below like every other read failure.
				mFileParams = (FileParams) fmtr.Deserialize(stream);
				mISetupParams = mFileParams;

				// A stream that deserializes to null is treated as a read failure and is not
				// returned.
				if (mFileParams == null)
					throw new BSTierException("Failed reading Query Parameters");
			}
			catch (SerializationException se)
			{
				// All three handlers use the same message, so callers always see a
				// BSTierException, with the cause kept as the inner exception.
				throw new BSTierException("Failed reading Query Parameters", se);
			}
			catch (TargetInvocationException tie)
			{
				throw new BSTierException("Failed reading Query Parameters", tie);
			}
			catch (SystemException pd)
			{
				throw new BSTierException("Failed reading Query Parameters", pd);
			}

			return mFileParams;
		}


		/// <summary>
		/// Return an interface to your setup object when called.
		/// Create the object on stack if you must, but please
		/// don't store your object on heap, follow the appendix!
		/// </summary>
		/// <returns>The form</returns>
		protected override IBSTierSetup InvokeBSTierSetup()
		{
			// No Acquisition type as this is only for Off-line

			if (mProviderFile != null)
			{
				// The provider's connection string is the root file path. SelectFiles uses its
				// extension for the filter and its folder as the starting directory.
				string tmpFile = mProviderFile.GetFilename;
				SelectFiles selFiles = new SelectFiles();
				// On OK with files, the chosen paths replace mFileParams's list and the selection
				// dialog opens over them. On cancel, the SelectFiles object itself is returned,
				// and its GetStatus reports false.
				if (selFiles.GetFiles(mFileParams, tmpFile) == true)
				{
					return new BrowserSelectionDlg(this, mFileParams);
				}
				else
					return selFiles;
			}
			// Without a provider, which means EstablishProvider has not run, there is no setup
			// object.
			return null;
		}


		/// <summary>
		/// RunningAvgSplCnt and Element Info selection and unit info
		/// </summary>
		/// <param name="ds">The current dataset</param>
		protected void CalcRunningAvg(DataSet ds, int runningAvgSplCnt)
		{
			string elemSym;
			double newValue, newerValue;
			DataRow[] childElem;
			DataRelation derSmplID = null;
			// Keeps one window per element symbol, each holding runningAvgSplCnt values. GetData
			// calls this only with counts above 1.
			RunningAverageElem runningAvgs = new RunningAverageElem(runningAvgSplCnt);


			// The table names Samples and Elements and the relation name Elements are fixed here.
			// They must match what the reader and the AddRelation call in GetData produce.
			DataTable dtSample = ds.Tables["Samples"];		// Hard table
			DataTable dtElem = ds.Tables["Elements"];
			derSmplID = ds.Relations["Elements"];

			// Without an Elements table there is nothing to average.
			if (dtElem == null)
				return;

			int iElem = dtElem.Columns.IndexOf("Element");
			int iValue = dtElem.Columns.IndexOf("Result");
			int iAvg = dtElem.Columns.IndexOf("RunningAverage");
			// The RunningAverage column is created on first use as a double. Rows that never get
			// an average keep DBNull there.
			if (iAvg == -1)
			{
				DataColumn dcAvg = dtElem.Columns.Add("RunningAverage", typeof(double));
				iAvg = dcAvg.Ordinal;
			}

			// A missing relation, Samples table, Element column or Result column makes the method
			// do nothing beyond adding the column above.
			if ((derSmplID == null) || (dtSample == null) || (iElem == -1) || (iValue == -1))
				return;

			// Samples are walked in table row order, and each sample's elements form one group, so
			// the average runs across consecutive samples in load order.
			foreach(DataRow drSmpl in dtSample.Rows)
			{
				childElem = drSmpl.GetChildRows(derSmplID);
				foreach (DataRow drElem in childElem)
				{
					// Both casts unbox, so Element must hold a string and Result must hold a
					// double. DBNull or any other numeric type throws InvalidCastException.
					elemSym = (string) drElem[iElem];
					newValue = (double) drElem[iValue];

					// Example with a count of 3 and Fe results 10, 12 and 14 in three samples: the
					// first two calls return NaN and leave the cell empty, and the third writes
					// 12.
					newerValue = runningAvgs.CalcRunningAvg(elemSym, newValue);
					if (!double.IsNaN(newerValue))
						drElem[iAvg] = Math.Round(newerValue, 4);
				}
				// After each sample, elements absent from it lose their history. A gap therefore
				// restarts that element's window, and it returns NaN again until the window is
				// full.
				runningAvgs.EndGroupClean();
			}
		}


		//--------Abstract Methods contained in BSTier------------
		public override DataSet GetBrowserData()
		{
			DataSet ds;

			// Only the browse and monitor modes may ask for the browser listing. Any other mode
			// throws before any file is touched.
			if ((mAcquisitionType == AcquisitionType.Browser) ||
				(mAcquisitionType == AcquisitionType.Monitor) ||
				(mAcquisitionType == AcquisitionType.MonitorBrowser)
				)
			{
				ds = new DataSet();
				// A fresh reader is created on each call. It is bound to the provider's root path
				// and pointed at each selected file in turn below.
				mIGetDataAnalyzer = mProviderFile.GetSampleFile();
			}
			else
			{
				throw new BSTierException("Invalid or unsupported Data acquisition request for current Session");
			}

			try
			{
				SampleFile sf = mIGetDataAnalyzer as SampleFile;
				// If the reader, the parameters or the file list is missing, an empty DataSet is
				// returned rather than null.
				if ((sf != null) && (mFileParams != null) && (mFileParams.GetFileCount > 0))
				{
					// The line counter and the per-file counters are reset once before the loop,
					// so they accumulate across all selected files.
					mFileParams.LineCnt = 0;
					mFileParams.EOFLineCntClear();		// clear all
					mFileParams.HeaderLineCntClear();	// clear all

					foreach (string tmpFile in mFileParams.GetFileList)
					{
						// Both the reader and the parameters carry the current path, and the
						// reader adds each file's rows to the same ds.
						sf.SetFilename = tmpFile;
						mFileParams.Filename = tmpFile;
						// Ensure we package the filename in the ISetupParamis
						mIGetDataAnalyzer.GetBrowserData(ds, mFileParams);
					}
					// The reader is dropped once all files are read, since every call creates a
					// new one.
					mIGetDataAnalyzer = null;
				}
			}
			catch (DataTierException dte)
			{
				// Only DataTierException is translated here; any other exception from the reader
				// passes through unchanged.
				throw new BSTierException("Failed getting Browser Data", dte);
			}

			return ds;
		}


		/// <summary>
		///  This is the primary method for the tier.
		///  This method calls the DTier objects to obtain the data
		///  based upon the current expected settings.  When successful,
		///  GetData returns a mDataSet that contains the resultant data.
		///  The RaiseDataAvailable method should be called only within the
		///  GetData method AFTER the mDataSet is available.
		/// </summary>
		/// <returns>Success or failure</returns>
		protected override DataSet GetData()
		{
			DataSet ds;

			// Browser and Monitor start from GetDataSet, which is a new set. MonitorBrowser and
			// Append add to the DataSet kept from the previous request, and they are rejected if
			// there is none yet.
			if ((mAcquisitionType == AcquisitionType.Browser) ||
				(mAcquisitionType == AcquisitionType.Monitor)
				)
			{
				ds = GetDataSet;
				mIGetDataAnalyzer = mProviderFile.GetSampleFile();
			}
			else if (((mAcquisitionType == AcquisitionType.MonitorBrowser) ||
					  (mAcquisitionType == AcquisitionType.Append)
					  ) && (mDataSet != null))
			{
				ds = mDataSet;
				mIGetDataAnalyzer = mProviderFile.GetSampleFile();
			}
			else
			{
				throw new BSTierException("Invalid or unsupported Data acquisition request for current Session");
			}

			// Present the master list in unselected mode
			// Otherwise, we pick up the remote data
			if ((mAcquisitionType == AcquisitionType.Monitor) ||
				(mAcquisitionType == AcquisitionType.MonitorBrowser))
			{
				// This reads mFileParams before the null test below, so in the monitor modes the
				// parameters must already exist.
				mFileParams.GetElemSelect.ClearUnSelectedElements();
			}

			try
			{
				SampleFile sf = mIGetDataAnalyzer as SampleFile;
				// If the reader, the parameters or the file list is missing, the else branch
				// returns null, whereas GetBrowserData returns an empty set in that case.
				if ((sf != null) && (mFileParams != null) && (mFileParams.GetFileCount > 0))
				{
					// LineCnt and SampleIdx restart at zero on every request, including Append,
					// and then carry across the files in the loop.
					mFileParams.LineCnt = 0;		// reset count
					mFileParams.SampleIdx = 0;

					foreach (string tmpFile in mFileParams.GetFileList)
					{
						sf.SetFilename = tmpFile;
						mFileParams.Filename = tmpFile;
						// Ensure we package the filename in the ISetupParamis
						mIGetDataAnalyzer.GetSessionData(ds, mFileParams);
					}
					mIGetDataAnalyzer = null;

					// Relate the samples
					AddRelation(ds, "Samples", "SplID", "Elements", "SplID", "Elements", false);

					// A count of 1 would only copy each value. Averaging therefore runs only when
					// it is enabled with at least two samples, which also keeps RunningAverage
					// from being given an empty window.
					if ((mFileParams.RunningAvgEnable) && (mFileParams.RunningAvgSplCnt > 1))
					{
						CalcRunningAvg(ds, mFileParams.RunningAvgSplCnt);
					}
				}
				else
					ds = null;
			}
			catch (DataTierException dte)
			{
				throw new BSTierException("Failed getting Session Data", dte);
			}

			return ds;
		}

		public override void EstablishProvider(DBConnection dbCon)
		{
			// dbCon is not read. A new ProviderFile replaces any earlier one, and its Connection
			// is the path the reader factories use.
			mProviderFile = new ProviderFile();

			if (mProviderFile == null)
				throw new BSTierException("Failed to get a valid file provider");

			//--The opening of a connection must be atomic, so that 
			//  testing a connection doesn't leave one open nor does
			//  opening in a new session actually need to test the connection
			//  because it's know to be good.
		}

		public override ProviderType[] GetProviderList()
		{
			ProviderType[] dbTypes = new ProviderType[1];
			// This tier offers exactly one provider type, TXT.
			dbTypes[0] = ProviderType.TXT;	// Generic .Net provider
			return dbTypes;
		}


		/// <summary>
		/// The framework assumes the provider can return a reference
		/// to a IDbConnection instance, it assumes the API connection
		/// is held here and returns the instance via GetDBConnection.
		/// We have to fall back on knowing the provider and if it needed
		/// the base as IDbConnection and instead of using this mPublish
		/// chain, be recoded to know about it's public instance.
		/// </summary>
		/// <returns>Yes or No</returns>
		public override bool HasAddinConnectionHandler()
		{
			// Always false: this tier has no add-in connection object.
			return false;
		}

		public override void TestConnection()
		{
			// Hitting the file is the test
			IGenPurpose fileAccess = mProviderFile.GetGenPurpose();
			//--We could just execute the count statement and see if the
			//  the exception thrown
			//  This method will close the object after it opens it.
			try
			{
				fileAccess.TestConnection();
			}
			catch (DataTierException dte)
			{
				// Opening the file through a generic text accessor is the whole test. A data tier
				// failure becomes a BSTierException that carries only the message, so the inner
				// exception and its stack are not kept.
				throw new BSTierException (dte.Message);
			}
		}

		public override object GetDepSessionObject()
		{
			// The file tier has no dependent session object, so callers always get null.
			return null;
		}
	}
}
