/*
 * Polls a monitor source on a System.Timers.Timer, gathers sample ids newer than the last
 * processed id, and once enough ids are pending fetches the full sample data and hands it to a
 * host callback. Without filters every new id is queued; with filters the new rows first get
 * sample types and identities resolved against an IDENT table, then a DataView filter picks which
 * ids to queue. The timer thread and the host's pull methods share the pending id list, the
 * in-progress flags and mLastProcID, and mGetDataLock serializes their fetches. The provider and
 * setup parameters must be established, SetupMonitor called and the delegates registered before
 * StartMonitoring enables the timer; StopMonitoring or MonitorDispose turns it off.
 */
using System;
using System.Data;
using System.Text;
using Sherpa.SherpaBSTier;
using System.Windows.Forms;
using Topos.TPDataTier;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Timers;
using System.Threading;
using System.Collections;
using System.Resources;

using Topos.ToposExceptions;
using Topos.TPDBConnection;

using Sherpa.DataTierInterface;
using Sherpa.BSTierInterface;

using System.Data.SqlClient;

namespace EvleVo.Data
{

	/// <summary>
	/// A monitor-mode sample session: the constructor turns off delete, requery, append and
	/// refresh, and all data collection is driven from timer ticks.
	/// </summary>
	public class BSTMonitor : BSTSample, IMonitor, IMonitorBrowser
	{
		#region Member Data

		/// <summary>
		/// These three data-tier interfaces are set only by EstablishDataTiers and stay null when
		/// the provider is not a ProviderDia.
		/// </summary>
		IGetDataMonitor mIGetMonitorDataSample;
		Sherpa.DataTierInterface.IGetData mIGetDataIdent;
		Topos.TPDataTier.IGenPurpose mIGen;

		protected ProviderDia mProviderDia;

		protected SampleBrowserParam mSmplBrParam = null;
		Stream mSaveBrwParams = null;
		System.Timers.Timer mMonitorDB;
		DiaUtils mDiaUtils;
		DataTable mLastTbl;
		DataTable mMonTbl;
		DataSet mDS;
		DataView mDataView;

		#region Testing
		protected bool mTest = false;
		protected int mTestLastId = -1;
		#endregion // Testing

		/// <summary>
		/// Highest monitor row id already handled; each tick asks for rows from this id up to the
		/// newest one, and -1 means nothing has been seen yet.
		/// </summary>
		protected int mLastProcID = -1;
		/// <summary>
		/// Number of pending ids that starts a data fetch; SetupMonitor forces it to 1 in real-time
		/// mode, and at 0 a fetch can start with nothing pending.
		/// </summary>
		protected int mRequestedSampleCnt = 0;
		/// <summary>
		/// Pending count at the end of the previous tick, used to notice that the queue has grown.
		/// </summary>
		protected int mLastEvalSampleCnt = 0;
		/// <summary>
		/// Errors since the last reset; messages go out only while the count is below
		/// mErrorOverrunMax, so with 5 only the first four errors are reported.
		/// </summary>
		protected int mErrorOverrunCnt = 0;
		protected int mErrorOverrunMax = 5;
		/// <summary>
		/// Plain flags that keep overlapping timer ticks, which run on pool threads, from
		/// evaluating or fetching at the same time as one already running.
		/// </summary>
		protected bool mDataEvalInProgress = false;
		protected bool mGetDataInProgress = false;
		protected bool mProcessingData = false;
		/// <summary>
		/// Held around every change to the pending id list and every fetch, so timer ticks and host
		/// calls do not interleave.
		/// </summary>
		protected object mGetDataLock;
		protected object mMsgLock;

		#region Delegates

		MonitorDataEventArg mMonitorDataEventArg;
		MonNewDataHandler mDelegateNewData = null;
		MonMessageHandler mDelegateMessage = null;
		MonPendingCntHandler mDelegatePendingCnt = null;
		#endregion // Delegates
		#endregion // Member Data

		public BSTMonitor()
			: base()
		{
			mDeleteEnabled = false;
			mRequeryEnable = false;
			mAppendEnable = false;
			mRefreshEnable = false;
			mIsMonitorMode = true;
			mIsMonitorRT = false;
			mIsMonitorStarted = false;

			mTest = false;

			mDiaUtils = new DiaUtils();
			mLastTbl = new System.Data.DataTable();
			mMonTbl = new System.Data.DataTable();
			mDS = new System.Data.DataSet();

			mGetDataLock = new Object();
			mMsgLock = new Object();
			mMonitorDataEventArg = new MonitorDataEventArg();

			if (!mTest)
			{
				// The interval is in milliseconds; SetupMonitor replaces it, and the timer stays
				// off until StartMonitoring.
				mMonitorDB = new System.Timers.Timer(4000);
			}
			else
			{
				mMonitorDB = new System.Timers.Timer(6000);
			}
			mMonitorDB.Elapsed += new ElapsedEventHandler(OnTimedEvent);
		}
		#region Dispose

		protected void Dispose(bool disposing)
		{
			// The timer is disabled before it is closed, so no new tick starts while it is being
			// disposed.
			if (disposing && mMonitorDB != null)
			{
				mMonitorDB.Enabled = false;
				mMonitorDB.Close();
				mMonitorDB.Dispose();
			}
		}
		#endregion // Dispose

		protected override Provider ProviderRef
		{
			get
			{
				return mProviderDia;
			}
		}

		/// <summary>
		/// Builds a quoted, escaped id list like BuildWhereListStr but with a leading space and no
		/// skipping of values; ids 5 and 9 give " ('5','9') ". Returns null when the table is empty
		/// or has no such column.
		/// </summary>
		private string BuildManualWhereList(DataTable tbl, string idColName)
		{
			StringBuilder sb = null;
			if (tbl.Rows.Count > 0)
			{
				int index = tbl.Columns.IndexOf(idColName);
				if (index != -1)
				{
					foreach (DataRow row in tbl.Rows)
					{
						string analysisNo = Convert.ToString(row[index]).Replace("'", "''");
						if (sb == null)
						{
							sb = new StringBuilder();
							sb.AppendFormat(" ('{0}'", analysisNo);
						}
						else
						{
							sb.AppendFormat(",'{0}'", analysisNo);
						}
					}
					sb.Append(") ");
					return sb.ToString();
				}
			}
			return null;
		}

		/// <summary>
		/// The data-tier interfaces are fetched only when the provider is a ProviderDia; otherwise
		/// base setup is skipped and the three fields stay null.
		/// </summary>
		protected override void EstablishDataTiers()
		{
			mProviderDia = ProviderRef as ProviderDia;
			if (mProviderDia != null)
			{
				base.EstablishDataTiers();

				mIGetMonitorDataSample = mProviderDia.GetMonitorSample();
				mIGetDataIdent = mProviderDia.GetIdents();
				mIGen = mProviderDia.GetGenPurpose();
			}
		}

		protected override IBSTierSetup InvokeBSTierSetup()
		{
			return null;
		}

		protected override ISetupParams EstablishSetupParams()
		{
			MonitorBrowserParam brParams = new MonitorBrowserParam();

			// Both fields point at the same object, so the monitor-specific and the generic views
			// of the parameters always agree.
			mSmplBrParam = brParams;
			mISetupParams = brParams;

			return mISetupParams;
		}

		/// <summary>
		/// Reinstantiate the Data Monitor setup parameter object from data inside the
		/// provided stream.
		/// </summary>
		/// <param name="stream">A stream containing persisted data for the Data Monitor 
		/// setup parameter object.</param>
		/// <returns>A reinstantiated data monitor setup parameters object.</returns>
		protected override ISetupParams EstablishSetupParams(Stream stream)
		{
			MonitorBrowserParam brParams = null;
			try
			{
				// Any read failure, including a null result, comes out as a BSTierException, and
				// the current parameters are left unchanged.
				BinaryFormatter bFormatter = new BinaryFormatter();
				bFormatter.Binder = new QueryParamsBinder();
				brParams = (MonitorBrowserParam)bFormatter.Deserialize(stream);
				if (brParams == null)
				{
					throw new BSTierException("Failed reading Query Parameters");
				}
			}
			catch (SerializationException e)
			{
				throw new BSTierException("Failed reading Query Parameters", e);
			}
			catch (TargetInvocationException e)
			{
				throw new BSTierException("Failed reading Query Parameters", e);
			}
			catch (SystemException e)
			{
				throw new BSTierException("Failed reading Query Parameters", e);
			}

			if (brParams != null)
			{
				mSmplBrParam = brParams;
				mISetupParams = brParams;
			}

			return mISetupParams;
		}
		protected override void EstablishDepSessionObjects()
		{
		}

		public override void EstablishProvider(DBConnection dbCon)
		{
			// A new ProviderDia is created each time; the connection argument is not passed to it.
			mProviderDia = new ProviderDia();
			if (mProviderDia == null)
			{
				throw new BSTierException("Failed to get a valid database provider");
			}
		}
		/// <summary>
		/// Returns an empty set; real sample data is read through base.GetData inside
		/// GetMonitorData instead.
		/// </summary>
		protected override DataSet GetData()
		{
			return new DataSet();
		}

		/// <summary>
		/// Appends to sampleIDs the id at sampleIdIndex of each mMonTbl row that passes the filter
		/// expression. If any filter column is missing from mMonTbl, or there are no filter
		/// columns, nothing is added this tick. Callers must have created mDataView, which
		/// SetupMonitor does only when filters exist.
		/// </summary>
		protected void ApplyFilters(System.Collections.ArrayList sampleIDs, int sampleIdIndex)
		{
			// CheckInput to see if any filters are using columns that 
			// has not been provided yet !!!
			bool process = true;
			IMonitorParam parmMon = mSmplBrParam as IMonitorParam;
			string[] filterCols = parmMon.FilterList.FilterColNames();
			if (filterCols != null)
			{
				foreach (string colName in filterCols)
				{
					if (!mMonTbl.Columns.Contains(colName))
					{
						process = false;
						break;
					}
				}

				if (process)
				{
					// The shared view is pointed at this tick's table, and the finally block
					// detaches it again, so it never holds a table that the next tick clears and
					// refills.
					mDataView.Table = mMonTbl;
					try
					{
						string filter = parmMon.FilterList.BuildDataViewFilters();
						mDataView.RowFilter = filter;
						if (mDataView.Count > 0)
						{
							for (int index = 0; index < mDataView.Count; index++)
							{
								sampleIDs.Add(mDataView[index][sampleIdIndex]);
							}
						}
					}
					catch (System.Data.EvaluateException e)
					{
						// Filter errors go into the same overrun counter as fetch errors, so a bad
						// expression is reported only a few times and not on every tick.
						mErrorOverrunCnt++;
						if (mErrorOverrunCnt < mErrorOverrunMax)
						{
							SendMonitorMessage(new MonitorMsgEventArg("Monitor Filter - Invalid Expression " + e.Message));
						}
					}
					catch (System.Data.DataException e)
					{
						mErrorOverrunCnt++;
						if (mErrorOverrunCnt < mErrorOverrunMax)
						{
							SendMonitorMessage(new MonitorMsgEventArg("Monitor Filter - " + e.Message));
						}
					}
					catch (SystemException e)
					{
						mErrorOverrunCnt++;
						if (mErrorOverrunCnt < mErrorOverrunMax)
						{
							SendMonitorMessage(new MonitorMsgEventArg("Monitor Filter - " + e.Message));
						}
					}
					finally
					{
						mDataView.RowFilter = null;
						mDataView.Table = null;
					}
				}
			}
		}

		protected virtual BrowserDlg GetBrowserDlg()
		{
			return new MonitorBrowserDlg(this, mISetupParams, this);
		}

		/// <summary>
		/// Fills tbl with the monitor rows between the two ids and returns how many it got;
		/// subclasses can override it to read rows another way.
		/// </summary>
		protected virtual int GetMonitorSamples(DataTable tbl, ISetupParams brParam, int fromID, int toID)
		{
			return mIGetMonitorDataSample.GetDataRowRange(tbl, brParam, fromID, toID);
		}

		#region TimerTick

		/// <summary>
		/// Runs in two phases. First, when nothing is in progress, it reads the newest monitor id
		/// and queues the ids of any newer rows. Second, once the pending count reaches
		/// mRequestedSampleCnt, it fetches the full data and tells the host. For example, with
		/// mLastProcID 10 and newest id 14, rows 10 to 14 are read, mLastProcID becomes 14, and
		/// their AnalysisNo values join the queue.
		/// </summary>
		protected void OnTimedEvent(object sender, ElapsedEventArgs args)
		{
			int monMaxID = -1;
			if (!mDataEvalInProgress && !mGetDataInProgress)
			{
				try
				{
					mDataEvalInProgress = true;
					mLastTbl.Clear();

					monMaxID = mIGetMonitorDataSample.GetLastRow(mLastTbl, mISetupParams);
					if (mTest)
					{
						// In test mode the newest id is forced one past the last, so every tick
						// looks like it has new data.
						monMaxID = mLastProcID + 1;
					}
					if (monMaxID > mLastProcID)
					{
						mMonTbl.Clear();
						int cnt = GetMonitorSamples(mMonTbl, mISetupParams, mLastProcID, monMaxID);
						// The marker moves ahead before the rows are processed, so a later failure
						// in this tick does not cause the same rows to be read again.
						mLastProcID = monMaxID;
						if (cnt > 0)
						{
							if ((mSmplBrParam != null) && (mMonTbl != null) && (mMonTbl.Rows.Count > 0))
							{
								int colAnalysisNo = mMonTbl.Columns.IndexOf("AnalysisNo");
								if (colAnalysisNo != -1)
								{
									lock (mGetDataLock)
									{
										// A null view means no filters, so every new id is queued
										// as it is.
										if (mDataView == null)
										{
											foreach (DataRow row in mMonTbl.Rows)	// only new ids
											{
												mSmplBrParam.SampleIDs.Add(row[colAnalysisNo]);
											}
										}
										else
										{
											mDiaUtils.TranslateSampleType(mMonTbl, 0);

											// The id list narrows GetSessionData to just these
											// samples; it is cleared again below so that later
											// queries are not narrowed.
											mSmplBrParam.ManualWhereList = BuildManualWhereList(mMonTbl, "AnalysisNo");
											if (mSmplBrParam.ManualWhereList != null)
											{
												mIGetDataIdent.GetSessionData(mDS, mISetupParams);
												if (mDS.Tables.Contains("IDENT"))
												{
													DataTable identTbl = mDS.Tables["IDENT"];
													if (identTbl != null)
													{
														if (identTbl.Rows.Count > 0)
														{
															// mMonTbl is briefly added to mDS and related to
															// IDENT so identities can be resolved, then taken
															// out again, also when that fails. It must leave mDS
															// before the next Clear and reuse.
															mDS.Tables.Add(mMonTbl);
															try
															{
																AddRelation(mDS, "Samples", "AnalysisNo", "IDENT", "AnalysisNo", "SamplesIdents", false);

																mDiaUtils.ResolveIdents(mDS, 0);
															}
															finally
															{
																if (mDS.Relations.Contains("SamplesIdents"))
																{
																	mDS.Relations.Remove("SamplesIdents");
																}
																mDS.Tables.Remove(mMonTbl);
															}
														}
														// IDENT is taken out even when it is empty, so the
														// next tick's GetSessionData starts from a data set
														// without it.
														mDS.Tables.Remove("IDENT");
													}
												}
												mSmplBrParam.ManualWhereList = null;
											}

											ApplyFilters(mSmplBrParam.SampleIDs, colAnalysisNo);
										}
									}
									// The pending count is sent only when batching, with more than
									// one sample requested, and only if the queue grew since the
									// last tick.
									if ((mDelegatePendingCnt != null) &&
										 (mRequestedSampleCnt > 1) &&
										 (mSmplBrParam.SampleIDs.Count > mLastEvalSampleCnt))
									{
										mDelegatePendingCnt.Invoke(new MonitorStatEventArg(mSmplBrParam.SampleIDs.Count));
									}
								}
							}
						}
					}
					mDataEvalInProgress = false;
				}
				catch (DataTierException e)
				{
					mErrorOverrunCnt++;
					mDataEvalInProgress = false;
					if (mErrorOverrunCnt < mErrorOverrunMax)
					{
						SendMonitorMessage(new MonitorMsgEventArg(new BSTierException("Failed getting Monitor Data", e)));
					}
				}
				catch (BSTierException e)
				{
					mErrorOverrunCnt++;
					mDataEvalInProgress = false;
					if (mErrorOverrunCnt < mErrorOverrunMax)
					{
						SendMonitorMessage(new MonitorMsgEventArg(new BSTierException("Failed getting Monitor Data", e)));
					}
				}
				catch (System.SystemException e)
				{
					mErrorOverrunCnt++;
					mDataEvalInProgress = false;
					if (mErrorOverrunCnt < mErrorOverrunMax)
					{
						SendMonitorMessage(new MonitorMsgEventArg(new BSTierException("Failed getting Monitor Data", e)));
					}
				}
			}

			// Needs mSmplBrParam to be set, since it is read here without a check. With 5 samples
			// requested, 5 or more pending ids start a fetch unless one is already running.
			if (!mDataEvalInProgress && !mGetDataInProgress && !mProcessingData &&
				(mSmplBrParam.SampleIDs.Count >= mRequestedSampleCnt))
			{	// Get real data
				mGetDataInProgress = true;
				mProcessingData = true;
				try
				{
					if (mDelegateNewData != null)
					{
						// The overrun counter is reset only when a host callback is present to
						// take the data.
						mErrorOverrunCnt = 0;
						if (mIsMonitorRT == false)
						{
							bool dataValid;
							lock (mGetDataLock)
							{
								// The fetch runs under the lock, so ids cannot be queued while
								// base.GetData reads them and GetMonitorData clears them.
								dataValid = GetMonitorData();
								mGetDataInProgress = false;
							}
							// A failed fetch has sent its message; the host gets no stale data.
							if (dataValid)
							{
								mMonitorDataEventArg.Init(MonitorAcqType.Final, false);
								mDelegateNewData.Invoke(mMonitorDataEventArg);
							}
							mProcessingData = false;
						}
						else
						{
							// In real-time mode only the first pass, when the data set is still
							// empty, does a full fetch starting from AppendId 0; after that each
							// pass sends an Update event with no fetch.
							if (mDataSet.Tables.Count == 0)
							{
								AppendId = 0;
								bool dataValid;
								lock (mGetDataLock)
								{
									dataValid = GetMonitorData();
									mGetDataInProgress = false;
								}
								if (dataValid)
								{
									mMonitorDataEventArg.Init(MonitorAcqType.Final, false);
									mDelegateNewData.Invoke(mMonitorDataEventArg);
								}
								mProcessingData = false;
							}
							else
							{
								mMonitorDataEventArg.Init(MonitorAcqType.Update, true);
								mDelegateNewData.Invoke(mMonitorDataEventArg);
								mProcessingData = false;
							}
						}

						if (mTest)
						{
							mLastProcID = mTestLastId;
						}
					}
				}
				catch (DataTierException e)
				{
					mErrorOverrunCnt++;
					if (mErrorOverrunCnt < mErrorOverrunMax)
					{
						SendMonitorMessage(new MonitorMsgEventArg(new BSTierException("Failed getting Monitor Data", e)));
					}
				}
				catch (BSTierException e)
				{
					mErrorOverrunCnt++;
					if (mErrorOverrunCnt < mErrorOverrunMax)
					{
						SendMonitorMessage(new MonitorMsgEventArg(new BSTierException("Failed getting Monitor Data", e)));
					}
				}
				catch (System.SystemException e)
				{
					mErrorOverrunCnt++;
					if (mErrorOverrunCnt < mErrorOverrunMax)
					{
						SendMonitorMessage(new MonitorMsgEventArg(new BSTierException("Failed getting Monitor Data", e)));
					}
				}
				finally
				{
					// Both flags are cleared even after an exception, so a failed pass cannot
					// block later ticks.
					mGetDataInProgress = false;
					mProcessingData = false;
				}
			}
			else if ((mSmplBrParam.SampleIDs.Count > mRequestedSampleCnt) &&
						(mSmplBrParam.SampleIDs.Count > mLastEvalSampleCnt))
			{
				mErrorOverrunCnt++;
				if (mErrorOverrunCnt < mErrorOverrunMax)
				{
					SendMonitorMessage(new MonitorMsgEventArg(
						string.Format("Requested sample count of {1} has been exceeded and could result in a processing delay. Samples pending - {0}." +
									"\nPossible causes - " +
									"\n1. Something has interupted the processing of the last Monitor set of samples, such as a request for user input, or" +
									"\n2. Another long-running LabSpeed operation was started in a different Session, such as loading a large number of samples.",
									mSmplBrParam.SampleIDs.Count, mRequestedSampleCnt)));
				}
			}

			// Stored for the growth checks of the next tick.
			mLastEvalSampleCnt = mSmplBrParam.SampleIDs.Count;
		}

		/// <summary>
		/// Reads the full data for the pending ids into mDataSet and returns whether it succeeded.
		/// The pending list is cleared in every case, so ids from a failed read are dropped and not
		/// retried. Exceptions other than the two caught types go to the caller, and callers hold
		/// mGetDataLock while calling it.
		/// </summary>
		protected bool GetMonitorData()
		{
			bool dataValid = false;
			try
			{
				mDataSet = base.GetData();
				dataValid = true;
			}
			catch (DataTierException e)
			{
				mErrorOverrunCnt++;
				if (mErrorOverrunCnt < mErrorOverrunMax)
				{
					SendMonitorMessage(new MonitorMsgEventArg(new BSTierException("Failed getting instrument Data", e)));
				}
			}
			catch (BSTierException e)
			{
				mErrorOverrunCnt++;
				if (mErrorOverrunCnt < mErrorOverrunMax)
				{
					SendMonitorMessage(new MonitorMsgEventArg(new BSTierException("Failed getting instrument Data", e)));
				}
			}
			finally
			{
				if (mSmplBrParam != null)
				{
					mSmplBrParam.SampleIDs.Clear();
				}
			}
			return dataValid;
		}

		/// <summary>
		/// A host-driven fetch: the append state is prepared and AppendId is raised by one before
		/// the read, so each call adds a new append step.
		/// </summary>
		public bool GetMonitorDataUI()
		{
			bool dataValid = false;
			AppendState();
			AppendSetup();
			AppendId = AppendId + 1;
			AppendDefault();
			lock (mGetDataLock)
			{
				dataValid = GetMonitorData();
				mGetDataInProgress = false;
			}
			return dataValid;
		}
		#endregion // TimerTick

		#region MonData

		/// <summary>
		/// Lets the host flush the pending ids at once in batch mode; it does nothing in real-time
		/// mode, while a fetch is running or when the queue is empty. It expects a new-data
		/// delegate to be registered, and it resets mLastEvalSampleCnt so growth checks start again
		/// from zero.
		/// </summary>
		public bool GetMonitorDataPending()
		{
			bool dataValid = false;
			if (!mGetDataInProgress)
			{
				if ((mSmplBrParam.SampleIDs.Count > 0) && (!mIsMonitorRT))
				{
					mGetDataInProgress = true;
					mProcessingData = true;
					try
					{
						lock (mGetDataLock)
						{
							mDataSet = base.GetData();
							mGetDataInProgress = false;
						}
						mMonitorDataEventArg.Init(MonitorAcqType.Final, false);
						mDelegateNewData.Invoke(mMonitorDataEventArg);
						mProcessingData = false;
						dataValid = true;
					}
					catch (DataTierException e)
					{
						mErrorOverrunCnt++;
						if (mErrorOverrunCnt < mErrorOverrunMax)
						{
							SendMonitorMessage(new MonitorMsgEventArg(new BSTierException("Failed getting instrument Data", e)));
						}
					}
					catch (BSTierException e)
					{
						mErrorOverrunCnt++;
						if (mErrorOverrunCnt < mErrorOverrunMax)
						{
							SendMonitorMessage(new MonitorMsgEventArg(new BSTierException("Failed getting instrument Data", e)));
						}
					}
					finally
					{
						if (mSmplBrParam != null)
						{
							mSmplBrParam.SampleIDs.Clear();
							mLastEvalSampleCnt = 0;
						}
						mGetDataInProgress = false;
						mProcessingData = false;
					}
				}
			}
			return dataValid;
		}

		public override object GetDepSessionObject()
		{
			// really just a space holder to adhere to Abstract base
			return this;
		}

		#endregion // MonData

		#region BSTierMonitorInterface
		/// <summary>
		/// Only the first registration is kept; a later call returns false and leaves the first
		/// delegate in place, as do the other two Set methods.
		/// </summary>
		public bool SetNewDataDelegate(Sherpa.BSTierInterface.MonNewDataHandler newdata)
		{
			if (mDelegateNewData == null)
			{
				mDelegateNewData = newdata;
				return true;
			}
			else
			{
				return false;
			}
		}

		public bool SetMessageDelegate(MonMessageHandler messageHandle)
		{
			if (mDelegateMessage == null)
			{
				mDelegateMessage = messageHandle;
				return true;
			}
			else
			{
				return false;
			}
		}

		public bool SetPendingCntDelegate(MonPendingCntHandler cntHandler)
		{
			if (mDelegatePendingCnt == null)
			{
				mDelegatePendingCnt = cntHandler;
				return true;
			}
			else
			{
				return false;
			}
		}

		/// <summary>
		/// Does nothing unless the data tiers exist. After the connection test it resets all flags
		/// and counters and sets mLastProcID to the current newest id, so rows that already exist
		/// are not reported. A failed test sends a message and leaves the timer off. The return
		/// value and mIsMonitorStarted both follow the timer's enabled state.
		/// </summary>
		public bool StartMonitoring()
		{
			try
			{
				if (mIGen != null)
				{
					mIGen.TestConnection();
					mMonTbl.Clear();

					mGetDataInProgress = false;
					mDataEvalInProgress = false;
					mProcessingData = false;
					mErrorOverrunCnt = 0;
					mLastEvalSampleCnt = 0;
					mDataSet = new DataSet();

					mIGetMonitorDataSample.ClearSQLStatments();

					// mMonTbl is used only as a scratch table here; the first tick clears it
					// before use.
					int maxMonitorId = mIGetMonitorDataSample.GetLastRow(mMonTbl, mISetupParams);
					// A result of -1 keeps the previous marker in place.
					if (maxMonitorId != -1)
					{
						mLastProcID = maxMonitorId;
					}
					if (mTest)
					{
						mLastProcID = mTestLastId;
					}

					if (mSmplBrParam != null)
					{
						mSmplBrParam.SampleIDs.Clear();
					}

					mMonitorDB.Enabled = true;
				}
			}
			catch (DataTierException e)
			{
				if (mDelegateMessage != null)
				{
					SendMonitorMessage(new MonitorMsgEventArg(new BSTierException("Database Test Connection failure, Make sure SQL Server is running and there are no network problems", e)));
				}
			}
			finally
			{
				mIsMonitorStarted = mMonitorDB.Enabled;
			}
			return mMonitorDB.Enabled;
		}

		public bool StopMonitoring()
		{
			// A tick that is already running is not stopped; only further ticks are prevented.
			mMonitorDB.Enabled = false;
			mIsMonitorStarted = false;

			return mMonitorDB.Enabled;
		}

		public bool MonitorStatus()
		{
			mIsMonitorStarted = mMonitorDB.Enabled;
			return mMonitorDB.Enabled;
		}

		/// <summary>
		/// The interval is given in seconds, so 5 becomes 5000 ms. The DataView exists only when
		/// the current parameters hold filters, and that choice sends each tick down the filter
		/// path or the plain path.
		/// </summary>
		public void SetupMonitor(bool isMonRT, int interval, int sampleCnt)
		{
			mMonitorDB.Interval = (interval * 1000.0);
			mIsMonitorRT = isMonRT;
			mRequestedSampleCnt = sampleCnt;
			if (isMonRT)
			{
				mRequestedSampleCnt = 1;
			}
			mDataView = null;
			IMonitorParam dmp = mSmplBrParam as IMonitorParam;
			if ((dmp.FilterList != null) && (dmp.FilterList.Count > 0))
			{
				mDataView = new DataView();
			}
		}

		/// <summary>
		/// The parameters are saved to a memory stream before the dialog opens; if the dialog
		/// returns false they are read back and restored. The stream is closed and released either
		/// way.
		/// </summary>
		public virtual bool SetupMonitorQuery()
		{
			bool status = false;
			BrowserDlg brDlg = GetBrowserDlg();
			if (brDlg != null)
			{
				mSaveBrwParams = new MemoryStream();
				mSmplBrParam.Save(mSaveBrwParams);
				IMonitorParam parmMon = mSmplBrParam as IMonitorParam;
				brDlg.FilterList = parmMon.FilterList;
				brDlg.ShowDialog();
				status = brDlg.GetStatus();
				if (!status)
				{
					if ((mSaveBrwParams != null) && (mSaveBrwParams.Length > 0))
					{
						try
						{
							mSaveBrwParams.Position = 0;
							BaseISetupParams = EstablishSetupParams(mSaveBrwParams);
						}
						catch (BSTierException e)
						{
							mErrorOverrunCnt++;
							mDataEvalInProgress = false;
							if (mErrorOverrunCnt < mErrorOverrunMax)
							{
								SendMonitorMessage(new MonitorMsgEventArg(new BSTierException("Failed restoring Monitor browser parameters", e)));
							}
						}
						catch (SystemException e)
						{
							mErrorOverrunCnt++;
							mDataEvalInProgress = false;
							if (mErrorOverrunCnt < mErrorOverrunMax)
							{
								SendMonitorMessage(new MonitorMsgEventArg(new BSTierException("Failed restoring Monitor browser parameters", e)));
							}
						}
						finally
						{
							if (mSaveBrwParams != null)
							{
								mSaveBrwParams.Close();
								mSaveBrwParams = null;
							}
						}
					}
				}
				if (mSaveBrwParams != null)
				{
					mSaveBrwParams.Close();
					mSaveBrwParams = null;
				}
			}
			return status;
		}

		/// <summary>
		/// Does nothing when no handler is registered; the lock keeps timer-thread and caller
		/// messages from running the handler at the same time.
		/// </summary>
		protected void SendMonitorMessage(MonitorMsgEventArg evArg)
		{
			if (mDelegateMessage != null)
			{
				lock (mMsgLock)
				{
					mDelegateMessage.Invoke(evArg);
				}
			}
		}


		public override void AddMonitorMessage(string msg)
		{
			SendMonitorMessage(new MonitorMsgEventArg(msg));
		}
		public override void AddMonitorSampleStatus(string msg)
		{
			SendMonitorMessage(new MonitorMsgEventArg(msg, true));
		}

		public void MonitorDispose()
		{
			Dispose(true);
		}

		#endregion // BSTierMonitorInterface

		#region BSTierMonitorBrowserInterface

		public virtual void MonitorBrowser(DataSet ds)
		{
		}

		/// <summary>
		/// An existing but empty filter list is deleted; a null or non-empty list is left as it is.
		/// </summary>
		public virtual void MonitorSaveBrParams(DataSet ds)
		{
			IMonitorParam parmMon = mSmplBrParam as IMonitorParam;
			if ((parmMon.FilterList != null) && (parmMon.FilterList.Count == 0))
			{
				parmMon.DeleteFilterList();
			}
		}

		#endregion // BSTierMonitorBrowserInterface

	}
}
