// Stand-in for the host framework's business tier interfaces (Sherpa.BSTierInterface): what the
// host calls on a data type, and the events a monitoring data type sends it.
using System;
using System.Data;
using System.IO;
using System.Windows.Forms;
using Topos.ToposExceptions;

namespace Sherpa.BSTierInterface
{
	public interface ISetupParams
	{
		void Save(Stream stream);
	}

	public interface IBSTierSetup
	{
		DialogResult ShowDialog();
		bool GetStatus();
	}

	public interface IMonitor
	{
		bool SetNewDataDelegate(MonNewDataHandler newdata);
		bool SetMessageDelegate(MonMessageHandler messageHandle);
		bool SetPendingCntDelegate(MonPendingCntHandler cntHandler);
		void SetupMonitor(bool isMonRT, int interval, int sampleCnt);
		bool SetupMonitorQuery();
		bool StartMonitoring();
		bool StopMonitoring();
		bool MonitorStatus();
		bool GetMonitorDataUI();
		bool GetMonitorDataPending();
		void MonitorDispose();
	}

	public interface IMonitorBrowser
	{
		void MonitorSaveBrParams(DataSet ds);
	}

	public delegate void MonNewDataHandler(MonitorDataEventArg e);
	public delegate void MonMessageHandler(MonitorMsgEventArg e);
	public delegate void MonPendingCntHandler(MonitorStatEventArg e);

	public enum MonitorAcqType
	{
		Final,
		Update
	}

	public enum AcquisitionType
	{
		eAquireNew,
		eRefresh,
		eGetLastSamples,
		eAcquireMore,
		ePrepend
	}

	/// <summary>
	/// Final: the tier's data set holds new data. Update: the host is to append it.
	/// </summary>
	public class MonitorDataEventArg : EventArgs
	{
		public MonitorAcqType AcqType { get; private set; }

		public void Init(MonitorAcqType acqType, bool append)
		{
			AcqType = acqType;
		}
	}

	public class MonitorMsgEventArg : EventArgs
	{
		public string Message { get; private set; }

		public MonitorMsgEventArg(string message)
		{
			Message = message;
		}

		public MonitorMsgEventArg(string message, bool sampleStatus) : this(message)
		{
		}

		public MonitorMsgEventArg(BSTierException exception) : this(exception.InnerException == null ? exception.Message : exception.Message + " - " + exception.InnerException.Message)
		{
		}
	}

	public class MonitorStatEventArg : EventArgs
	{
		public int Count { get; private set; }

		public MonitorStatEventArg(int count)
		{
			Count = count;
		}
	}

	public class InstrumentInfo
	{
		public string ClientName { get; set; }
		public string DatabaseName { get; set; }
		public string SmplTableName { get; set; }
		public string SmplTableIDColName { get; set; }
		public string SmplNameColName { get; set; }
		public string SmplDateTimeColName { get; set; }
		public string ElemTableName { get; set; }
		public string ElemElementColName { get; set; }
	}
}
