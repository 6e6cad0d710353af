// Stand-in for the host application's framework (Sherpa.BSTierInterface, Sherpa.BaseSetupTier):
// the monitor interfaces a monitoring data type implements for the host, its event arguments
// and handlers, and the monitor's file settings.
using System;
using System.Data;

namespace Sherpa.BSTierInterface
{
	public enum MonitorType { DATAFILE }
	public enum MonitorAcqType { NEW, AVAILABLE }

	public delegate void MonNewDataHandler(MonitorDataEventArg e);
	public delegate void MonMessageHandler(MonitorMsgEventArg e);
	public delegate void MonPendingCntHandler(MonitorStatEventArg e);

	public interface IMonitor
	{
		MonitorType GetMonitorType { get; }
		bool SetNewDataDelegate(MonNewDataHandler newdata);
		bool SetMessageDelegate(MonMessageHandler messageHandle);
		bool SetPendingCntDelegate(MonPendingCntHandler cntHandler);
		void SetupMonitor(bool isMonRT, int interval, int sampleCnt, object monParams);
		void SetupMonitor(bool isMonRT, int interval, int sampleCnt);
		bool StartMonitoring();
		bool StopMonitoring();
		bool MonitorStatus();
		bool GetMonitorDataUI();
	}

	public interface IMonitorBrowser
	{
		void MonitorDispose();
		void MonitorBrowser(DataSet ds);
		void MonitorSaveBrParams(DataSet ds);
	}

	public class MonitorDataEventArg : EventArgs
	{
		public MonitorAcqType AcqType { get; private set; }

		/// <summary>Set when the data waits in the tier for the host to fetch (AVAILABLE).</summary>
		public bool IsDataPending { get; private set; }

		public void Init(MonitorAcqType acqType, bool isDataPending)
		{
			AcqType = acqType;
			IsDataPending = isDataPending;
		}
	}

	public class MonitorMsgEventArg : EventArgs
	{
		public MonitorMsgEventArg(string message) : this(message, false) {}

		public MonitorMsgEventArg(string message, bool isSampleStatus)
		{
			Message = message;
			IsSampleStatus = isSampleStatus;
		}

		/// <summary>The exception's message followed by those of its inner exceptions.</summary>
		public MonitorMsgEventArg(Exception e) : this(e.Message)
		{
			for (Exception inner = e.InnerException; inner != null; inner = inner.InnerException)
				Message += "\n" + inner.Message;
		}

		public string Message { get; private set; }
		public bool IsSampleStatus { get; private set; }
	}

	public class MonitorStatEventArg : EventArgs
	{
		public MonitorStatEventArg(int pendingCount)
		{
			PendingCount = pendingCount;
		}

		public int PendingCount { get; private set; }
	}

	/// <summary>The monitor's settings: the watched folder and files, archive and delete.</summary>
	public class MonitorFileParams
	{
		public enum MonitorFileType { Data_Stream_Mode_File, New_File_Per_Sample }
		public enum ArchDateLoc { BeforeFileName, AfterFileName }
		public enum NewArchFilenameRate { NoRate, PerHour, PerDay, PerWeek, PerMonth }

		public MonitorFileType MonitorFile_Type { get; set; }
		public string MonitorFilePath { get; set; }
		public string MonitorFileName { get; set; }
		public bool IncludeSubDirs { get; set; }
		public bool IsArchive { get; set; }
		public bool IsDeleteFile { get; set; }
		public string ArchivePath { get; set; }
		public bool IsApplyDate { get; set; }
		public ArchDateLoc ArchDateAppendLoc { get; set; }
		public string ArchiveDateFormat { get; set; }
		public NewArchFilenameRate NewArchFilename_Rate { get; set; }
	}
}

namespace Sherpa.BaseSetupTier
{
	public interface IMonitorAdvanced
	{
		bool SetupMonitorQuery();
		bool GetMonitorDataPending();
		object GetAddInProperties();
	}
}
