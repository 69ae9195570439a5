// Stand-in for the host framework's business tier base (Sherpa.SherpaBSTier): the add-in
// manager interface, the data type descriptor and the BSTier base class. Its public methods do
// what the host does with a data type, in the host's order: Establish, GetSetup (the host shows
// the dialog), LoadSetupParams, Acquire, DataSetRef.
using System.Collections;
using System.Data;
using System.IO;
using Sherpa.BSTierInterface;
using Topos.DatabaseTypes;
using Topos.TPDataTier;
using Topos.TPDBConnection;

namespace Sherpa.SherpaBSTier
{
	public interface IAddInMgr
	{
		BSTier GetBSTier(BSTierInfo bsTierInfo);
		ArrayList GetDataTypeList();
	}

	public class BSTierInfo
	{
		public string DataTypeName { get; set; }
		public string AddInName { get; set; }
		public string CompanyName { get; set; }
	}

	public abstract class BSTier
	{
		#region Member Variables
		protected bool mDeleteEnabled;
		protected bool mRequeryEnable;
		protected bool mAppendEnable;
		protected bool mRefreshEnable;
		protected bool mIsMonitorMode;
		protected bool mIsMonitorRT;
		protected bool mIsMonitorStarted;
		protected DataSet mDataSet;
		protected AcquisitionType mAcquisitionType = AcquisitionType.eAquireNew;
		private BSTierInfo mBSTierInfo;
		#endregion

		#region Abstract and virtual members
		protected abstract Provider ProviderRef { get; }
		protected abstract void EstablishDataTiers();
		protected abstract IBSTierSetup InvokeBSTierSetup();
		protected abstract ISetupParams EstablishSetupParams();
		protected abstract ISetupParams EstablishSetupParams(Stream stream);
		protected abstract void EstablishDepSessionObjects();
		protected abstract DataSet GetData();
		public abstract DataSet GetBrowserData();
		public abstract void EstablishProvider(DBConnection dbCon);
		public abstract ProviderType[] GetProviderList();
		public abstract InstrumentInfo GetInstrumentInfo();
		public abstract void TestConnection();

		protected virtual DataSet GetRefreshData()
		{
			return null;
		}

		public virtual object GetDepSessionObject()
		{
			return null;
		}

		public virtual void AddMonitorMessage(string msg)
		{
		}

		public virtual void AddMonitorSampleStatus(string msg)
		{
		}
		#endregion

		#region Helpers
		protected BSTierInfo BSTierInfoRef
		{
			get { return mBSTierInfo; }
		}

		/// <summary>
		/// The current setup parameters.
		/// </summary>
		public ISetupParams BaseISetupParams { get; protected set; }

		protected string AppendColName
		{
			get { return "AppendID"; }
		}

		/// <summary>
		/// The id that rows of the current append step are tagged with.
		/// </summary>
		protected int AppendId { get; set; }

		protected void AppendState()
		{
			mAcquisitionType = AcquisitionType.eAcquireMore;
		}

		/// <summary>
		/// Gives every table of the data set the append column; rows already there keep the current
		/// append id.
		/// </summary>
		protected void AppendSetup()
		{
			if (mDataSet != null)
			{
				foreach (DataTable table in mDataSet.Tables)
				{
					if (!table.Columns.Contains(AppendColName))
					{
						DataColumn column = new DataColumn(AppendColName, typeof(int));
						column.DefaultValue = AppendId;
						table.Columns.Add(column);
					}
				}
			}
		}

		/// <summary>
		/// Rows added from now on are tagged with AppendId.
		/// </summary>
		protected void AppendDefault()
		{
			if (mDataSet != null)
			{
				foreach (DataTable table in mDataSet.Tables)
				{
					if (table.Columns.Contains(AppendColName))
					{
						table.Columns[AppendColName].DefaultValue = AppendId;
					}
				}
			}
		}

		protected void AddRelation(DataSet ds, string parentTable, string parentCol, string childTable, string childCol, string relName, bool createConstraints)
		{
			if (!ds.Relations.Contains(relName))
			{
				ds.Relations.Add(relName, ds.Tables[parentTable].Columns[parentCol], ds.Tables[childTable].Columns[childCol], createConstraints);
			}
		}

		protected void AddRelation(DataSet ds, string parentTable, string[] parentCols, string childTable, string[] childCols, string relName)
		{
			if (!ds.Relations.Contains(relName))
			{
				DataColumn[] parents = new DataColumn[parentCols.Length];
				DataColumn[] children = new DataColumn[childCols.Length];
				for (int i = 0; i < parentCols.Length; i++)
				{
					parents[i] = ds.Tables[parentTable].Columns[parentCols[i]];
					children[i] = ds.Tables[childTable].Columns[childCols[i]];
				}
				ds.Relations.Add(relName, parents, children, false);
			}
		}
		#endregion

		#region Host
		public void Establish(BSTierInfo bsTierInfo, DBConnection dbCon)
		{
			mBSTierInfo = bsTierInfo;
			EstablishProvider(dbCon);
			EstablishDataTiers();
			BaseISetupParams = EstablishSetupParams();
			EstablishDepSessionObjects();
		}

		/// <summary>
		/// The setup dialog, or null where the data type has none; the host shows it and asks its
		/// status.
		/// </summary>
		public IBSTierSetup GetSetup()
		{
			return InvokeBSTierSetup();
		}

		public void LoadSetupParams(Stream stream)
		{
			BaseISetupParams = EstablishSetupParams(stream);
		}

		/// <summary>
		/// New data replaces the data set; more data is appended to it under a new append id; a
		/// refresh replaces it only when it brings data, and returns null otherwise.
		/// </summary>
		public DataSet Acquire(AcquisitionType acquisitionType)
		{
			mAcquisitionType = acquisitionType;
			if (acquisitionType == AcquisitionType.eRefresh)
			{
				DataSet refreshed = GetRefreshData();
				if (refreshed != null)
				{
					mDataSet = refreshed;
				}
				return refreshed;
			}
			if (acquisitionType == AcquisitionType.eAcquireMore)
			{
				AppendState();
				AppendSetup();
				AppendId = AppendId + 1;
				AppendDefault();
			}
			mDataSet = GetData();
			return mDataSet;
		}

		public DataSet DataSetRef
		{
			get { return mDataSet; }
		}
		#endregion
	}
}
