// Stand-in for the host application's framework (Sherpa.SherpaBSTier): the business tier base
// that add-in data types derive from, with the session calls the host makes on it.
using System.Collections;
using System.Data;
using System.IO;
using Topos.BaseTypes;
using Topos.DatabaseTypes;
using Topos.TPDataTier;
using Topos.TPDBConnection;

namespace Sherpa.SherpaBSTier
{
	public class BSTierInfo
	{
		public BSTierInfo(string dataTypeName)
		{
			DataTypeName = dataTypeName;
		}

		public string DataTypeName { get; private set; }
	}

	public interface IAddInMgr
	{
		BSTier GetBSTier(BSTierInfo bsTierInfo);
		ArrayList GetDataTypeList();
	}

	/// <summary>A session's query parameters.</summary>
	public interface ISetupParams
	{
		void Save(Stream stream);
	}

	/// <summary>A setup step (dialog) that the tier hands to the host.</summary>
	public interface IBSTierSetup
	{
		void Execute();
		bool GetStatus();
	}

	public abstract class BSTier
	{
		protected AcquisitionType mAcquisitionType = AcquisitionType.Browser;
		protected DataSet mDataSet = null;
		protected bool mDeleteEnabled = false;
		protected bool mRequeryEnable = false;
		protected bool mAppendEnable = false;
		protected bool mRefreshEnable = false;
		protected bool mIsMonitorMode = false;
		protected bool mIsMonitorRT = false;
		protected bool mIsMonitorStarted = false;

		protected abstract Provider ProviderRef { get; }
		protected abstract void EstablishDataTiers();
		protected abstract void EstablishDepSessionObjects();
		protected abstract ISetupParams EstablishSetupParams();
		protected abstract ISetupParams EstablishSetupParams(Stream stream);
		protected abstract IBSTierSetup InvokeBSTierSetup();
		protected abstract DataSet GetData();
		public abstract DataSet GetBrowserData();
		public abstract void EstablishProvider(DBConnection dbCon);
		public abstract ProviderType[] GetProviderList();
		public abstract bool HasAddinConnectionHandler();
		public abstract void TestConnection();
		public abstract object GetDepSessionObject();
		public virtual void AddMonitorMessage(string msg) {}
		public virtual void AddMonitorSampleStatus(string msg) {}

		public AcquisitionType AcquisitionType
		{
			get { return mAcquisitionType; }
			set { mAcquisitionType = value; }
		}

		/// <summary>The current DataSet: the last one retrieved.</summary>
		public DataSet DataSetRef
		{
			get { return mDataSet; }
		}

		public ISetupParams BaseISetupParams { get; protected set; }

		/// <summary>Number of the data set being appended.</summary>
		protected int AppendId { get; set; }

		/// <summary>
		/// Opens a session on the connection: provider, data tiers, setup parameters (new, or read
		/// from the saved stream when one is given), then the dependent objects.
		/// </summary>
		public void OpenSession(DBConnection dbCon, Stream savedParams)
		{
			EstablishProvider(dbCon);
			ProviderRef.Connection = dbCon.Connection;
			EstablishDataTiers();
			BaseISetupParams = (savedParams == null) ? EstablishSetupParams() : EstablishSetupParams(savedParams);
			EstablishDepSessionObjects();
		}

		/// <summary>Runs the tier's setup; false when it has none or it did not succeed.</summary>
		public bool RunSetup()
		{
			IBSTierSetup setup = InvokeBSTierSetup();
			if (setup == null)
				return false;
			setup.Execute();
			return setup.GetStatus();
		}

		/// <summary>Gets the data and keeps it as the current DataSet.</summary>
		public DataSet RetrieveData()
		{
			mDataSet = GetData();
			return mDataSet;
		}

		/// <summary>The next GetData appends to the current DataSet.</summary>
		protected void AppendState()
		{
			mAcquisitionType = AcquisitionType.Append;
		}

		// The host's own bookkeeping for an appended set (its transaction and defaults) has no
		// part in this stand-in.
		protected void AppendSetup() {}
		protected void AppendDefault() {}

		/// <summary>Adds the named relation between the two tables unless the DataSet holds it.</summary>
		protected void AddRelation(DataSet ds, string parentTable, string parentColumn, string childTable,
			string childColumn, string relationName, bool createConstraints)
		{
			if (!ds.Relations.Contains(relationName))
				ds.Relations.Add(relationName, ds.Tables[parentTable].Columns[parentColumn],
					ds.Tables[childTable].Columns[childColumn], createConstraints);
		}
	}
}
