/*
 * Drives the Monitor data type through IMonitor the way a host does, against a TestDb database
 * that each test fills while the monitor polls it. The constructor takes the tier's
 * MonitorBrowserParam and registers three delegates that record every hand-over, pending count and
 * message in synchronized lists, which the tests then await with TestDb.WaitFor. The new-data
 * delegate blocks on mHostFree after recording, so a test that resets that event plays a host
 * still busy with earlier data. Dispose sets the event before it stops and disposes the monitor,
 * then drops the database.
 */
using System;
using System.Collections;
using System.Data;
using System.Threading;
using System.Windows.Forms;
using EvleVo.Data;
using Sherpa.BSTierInterface;
using Sherpa.SherpaBSTier;
using Topos.TPDataTier;
using Xunit;

namespace EvleVo.Data.Tests
{
	/// <summary>
	/// The Monitor data type as the host drives it: one-second polls, samples added while it runs.
	/// </summary>
	public class MonitorTests : IDisposable
	{
		private TestDb mDb = new TestDb();
		/// <summary>
		/// Field initializers run in textual order, so the TestDb already exists when the tier is
		/// made.
		/// </summary>
		private BSTier mTier = TestDb.Tier("Monitor");
		private IMonitor mMonitor;
		private MonitorBrowserParam mParam;
		/// <summary>
		/// Synchronized wrappers, because the delegates add entries while the test reads Count in
		/// its wait loops.
		/// </summary>
		private ArrayList mData = ArrayList.Synchronized(new ArrayList());
		private ArrayList mPending = ArrayList.Synchronized(new ArrayList());
		private ArrayList mMessages = ArrayList.Synchronized(new ArrayList());
		/// <summary>
		/// Starts signalled, so the new-data delegate returns at once unless a test resets it.
		/// </summary>
		private ManualResetEvent mHostFree = new ManualResetEvent(true);

		public MonitorTests()
		{
			mMonitor = (IMonitor)mTier;
			mParam = (MonitorBrowserParam)mTier.BaseISetupParams;
			mMonitor.SetNewDataDelegate(delegate(MonitorDataEventArg e)
			{
				if (e.AcqType == MonitorAcqType.Update)
				{
					// An Update only announces data; GetMonitorDataUI appends it to DataSetRef, so
					// the Samples read next lists the earlier and the new analysis numbers
					// together.
					mMonitor.GetMonitorDataUI();
				}
				// Records the kind and the analysis numbers, e.g. "Final 12,15" for a hand-over of
				// samples 12 and 15.
				mData.Add(e.AcqType + " " + String.Join(",", TestDb.Column(mTier.DataSetRef.Tables["Samples"], "AnalysisNo").ToArray()));
				// WaitOne gives false after ten seconds and the delegate then returns anyway.
				mHostFree.WaitOne(10000);
			});
			mMonitor.SetMessageDelegate(delegate(MonitorMsgEventArg e) { mMessages.Add(e.Message); });
			mMonitor.SetPendingCntDelegate(delegate(MonitorStatEventArg e) { mPending.Add(e.Count); });
		}

		public void Dispose()
		{
			// Released first, so that no delegate is left waiting up to ten seconds on a reset
			// event.
			mHostFree.Set();
			mMonitor.StopMonitoring();
			mMonitor.MonitorDispose();
			mDb.Dispose();
		}

		/// <summary>
		/// A new sample with two repeats and its lot ident, the ident first.
		/// </summary>
		private int Add(Status status, int minute, string lot)
		{
			// The ident is stored before the sample, so it is already there when a poll finds that
			// sample.
			mDb.AddIdent(mDb.LastNo + 3, "Lot Number", lot);
			// The minute sets the name and the time; the last array holds the means of the two
			// repeat arrays, e.g. Si (0.30 + 0.34) / 2 = 0.32.
			return mDb.AddSample("M-" + minute, TestDb.Now.AddMinutes(minute), "FE-LOW", status, "Q1", new string[] { "Si", "Mn" },
				new double[] { 0.30, 1.4 }, new double[] { 0.34, 1.6 }, new double[] { 0.32, 1.5 });
		}

		private void Start(bool realTime, int count)
		{
			// An interval of 1 gives the one-second polls every timing in these tests counts on.
			mMonitor.SetupMonitor(realTime, 1, count);
			Assert.True(mMonitor.StartMonitoring());
		}

		[Fact]
		public void BatchHandsOverTheRequestedCountOfNewSamples()
		{
			Start(false, 2);
			Assert.True(mMonitor.MonitorStatus());
			int x = Add(Status.AnaConc, 1, "L-1");
			// Waiting here puts the two samples in separate polls, which is why the pending counts
			// run 1 then 2.
			TestDb.WaitFor(() => mPending.Count == 1);
			int y = Add(Status.AnaConc, 2, "L-2");
			TestDb.WaitFor(() => mData.Count == 1);

			Assert.Equal("Final " + x + "," + y, mData[0]);
			Assert.Equal(new object[] { 1, 2 }, mPending.ToArray());
			DataSet ds = mTier.DataSetRef;
			Assert.Equal(new object[] { "L-1", "L-2" }, TestDb.Column(ds.Tables["Samples"], "Lot_Number").ToArray());
			// 0.0283 is the sample standard deviation of the Si repeats 0.30 and 0.34, 0.04 / √2,
			// and 0.1414 that of Mn 1.4 and 1.6, 0.2 / √2; each sample gives one line per element.
			Assert.Equal(new object[] { 0.0283, 0.1414, 0.0283, 0.1414 }, TestDb.Column(ds.Tables["ElementLines"], "StdDeviation").ToArray());
			// Two samples, two elements and two repeats: 2 × 2 × 2 = 8 rows.
			Assert.Equal(8, ds.Tables["Repeats"].Rows.Count);
			Assert.False(mMonitor.StopMonitoring());
			Assert.False(mMonitor.MonitorStatus());
		}

		[Fact]
		public void FiltersOnSampleTypeOrIdentQueueOnlyMatchingSamples()
		{
			mParam.FilterList.Add("SampleType", "=", "Concentration");
			Start(false, 1);
			Add(Status.StdConc, 1, "L-1");
			int conc = Add(Status.AnaConc, 2, "L-2");
			TestDb.WaitFor(() => mData.Count == 1);
			Assert.Equal("Final " + conc, mData[0]);
			mMonitor.StopMonitoring();

			// The filters are edited while the monitor is stopped; the next Start works with the
			// new list.
			mParam.FilterList.Clear();
			// The filter uses the DataView LIKE wildcard *, which matches L-70 and L-77 but not
			// L-80.
			mParam.FilterList.Add("Lot_Number", "LIKE", "L-7*");
			Start(false, 1);
			// an ident that cannot be stored fails its poll, and only that one
			mDb.AddIdent(mDb.LastNo + 3, "CreateDate", "unknown");
			Add(Status.StdConc, 3, "L-70");
			// The failure of that poll reaches the host only as a message.
			TestDb.WaitFor(() => mMessages.Count == 1);
			int lot = Add(Status.StdConc, 4, "L-77");
			Add(Status.StdConc, 5, "L-80");
			TestDb.WaitFor(() => mData.Count == 2);
			// Leaves time for at least one more poll, so a late hand-over of L-70 or L-80 would
			// show in mData.
			Thread.Sleep(1500);
			Assert.Equal(new object[] { "Final " + conc, "Final " + lot }, mData.ToArray());
		}

		[Fact]
		public void AFailedFetchHandsOverNoData()
		{
			Start(false, 1);
			int x = Add(Status.AnaConc, 1, "L-1");
			TestDb.WaitFor(() => mData.Count == 1);
			// With the values table renamed, fetching the data of the next sample fails.
			mDb.Execute("ALTER TABLE ANALYSISVALUES RENAME TO VALUES_OFF");
			mDb.AddSample("M-2", TestDb.Now.AddMinutes(2), "FE-LOW", Status.AnaConc, "Q1", new string[0], new double[0]);
			TestDb.WaitFor(() => mMessages.Count == 1);
			// Leaves time for any data the failed poll might still hand over.
			Thread.Sleep(500);
			Assert.StartsWith("Failed getting instrument Data", (string)mMessages[0]);
			Assert.Equal(new object[] { "Final " + x }, mData.ToArray());
		}

		[Fact]
		public void RealTimeSendsTheFirstAsFinalAndAppendsTheRest()
		{
			Start(true, 5);
			int x = Add(Status.AnaConc, 1, "L-1");
			TestDb.WaitFor(() => mData.Count == 1);
			int y = Add(Status.AnaConc, 2, "L-2");
			TestDb.WaitFor(() => mData.Count == 2);

			Assert.Equal(new object[] { "Final " + x, "Update " + x + "," + y }, mData.ToArray());
			// The first sample carries AppendID 0 and the appended one 1; ElementLines repeats
			// that for each of the two elements.
			Assert.Equal(new object[] { 0, 1 }, TestDb.Column(mTier.DataSetRef.Tables["Samples"], "AppendID").ToArray());
			Assert.Equal(new object[] { 0, 0, 1, 1 }, TestDb.Column(mTier.DataSetRef.Tables["ElementLines"], "AppendID").ToArray());
			// In real time no pending count is reported.
			Assert.Empty(mPending);
		}

		[Fact]
		public void PendingFlushesTheQueueBeforeTheCountIsReached()
		{
			Start(false, 5);
			int x = Add(Status.AnaConc, 1, "L-1");
			TestDb.WaitFor(() => mPending.Count == 1);
			// The queue is handed over within this call, so mData already holds it when the call
			// returns.
			Assert.True(mMonitor.GetMonitorDataPending());
			Assert.Equal(new object[] { "Final " + x }, mData.ToArray());
			// With the queue empty, a second request returns false.
			Assert.False(mMonitor.GetMonitorDataPending());

			int y = Add(Status.AnaConc, 2, "L-2");
			TestDb.WaitFor(() => mPending.Count == 2);
			// After the flush the pending count starts again from 1.
			Assert.Equal(new object[] { 1, 1 }, mPending.ToArray());
			Assert.True(mMonitor.GetMonitorDataPending());
			Assert.Equal(new object[] { "Final " + x, "Final " + y }, mData.ToArray());
		}

		[Fact]
		public void ABusyHostHearsThatTheCountIsExceeded()
		{
			// The first hand-over now keeps the delegate blocked, so y and z queue up meanwhile.
			mHostFree.Reset();
			Start(false, 1);
			Add(Status.AnaConc, 1, "L-1");
			TestDb.WaitFor(() => mData.Count == 1);
			int y = Add(Status.AnaConc, 2, "L-2");
			int z = Add(Status.AnaConc, 3, "L-3");
			TestDb.WaitFor(() => mMessages.Count == 1);
			Assert.StartsWith("Requested sample count of 1 has been exceeded and could result in a processing delay. Samples pending - 2.", (string)mMessages[0]);

			mHostFree.Set();
			TestDb.WaitFor(() => mData.Count == 2);
			// Once the host is free, both queued samples come in a single Final hand-over.
			Assert.Equal("Final " + y + "," + z, mData[1]);
		}

		/// <summary>
		/// Runs the action on the monitor dialog once SetupMonitorQuery shows it.
		/// </summary>
		private void OnDialog(Action<Form> action)
		{
			// A WinForms timer ticks through the message loop of the modal dialog, so the action
			// runs on the dialog's thread while SetupMonitorQuery is still waiting.
			System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
			timer.Interval = 100;
			timer.Tick += delegate
			{
				// A copy, because the action may close the form and change OpenForms during the
				// loop.
				foreach (Form form in new ArrayList(Application.OpenForms))
				{
					if (form is MonitorBrowserDlg && form.Visible)
					{
						// Stopped before the action, so each dialog gets it only once.
						timer.Stop();
						action(form);
					}
				}
			};
			timer.Start();
		}

		[Fact]
		public void SetupQueryKeepsEditsOnOkAndRestoresOnCancel()
		{
			mParam.FilterList.Add("Heat", "=", "H1");
			mParam.MethodPropAdd("FE-LOW");
			OnDialog(delegate(Form dlg)
			{
				SetupDialogTests.Find<TextBox>(dlg, "txtMethods").Text = "AL-STD";
				SetupDialogTests.Find<DataGridView>(dlg, "dgFilters").Rows.Clear();
				SetupDialogTests.Find<Button>(dlg, "btnBrowse").PerformClick();
				SetupDialogTests.Find<Button>(dlg, "btnCancel").PerformClick();
			});
			Assert.False(mMonitor.SetupMonitorQuery());
			// Read again from the tier rather than through mParam.
			MonitorBrowserParam restored = (MonitorBrowserParam)mTier.BaseISetupParams;
			Assert.Equal(new string[] { "FE-LOW" }, restored.MethodPropList());
			Assert.Equal("[Heat] = 'H1'", restored.FilterList.BuildDataViewFilters());

			OnDialog(delegate(Form dlg)
			{
				SetupDialogTests.Find<TextBox>(dlg, "txtMethods").Text = "AL-STD";
				SetupDialogTests.Find<DataGridView>(dlg, "dgFilters").Rows.Add("SampleType", "<>", "Ratio");
				SetupDialogTests.Find<Button>(dlg, "btnOK").PerformClick();
			});
			Assert.True(mMonitor.SetupMonitorQuery());
			// OK keeps the same params object; only its content changes.
			Assert.Same(restored, mTier.BaseISetupParams);
			Assert.Equal(new string[] { "AL-STD" }, restored.MethodPropList());
			Assert.Equal("[Heat] = 'H1' AND [SampleType] <> 'Ratio'", restored.FilterList.BuildDataViewFilters());

			ColFilterList filters = restored.FilterList;
			OnDialog(delegate(Form dlg)
			{
				SetupDialogTests.Find<DataGridView>(dlg, "dgFilters").Rows.Clear();
				SetupDialogTests.Find<Button>(dlg, "btnOK").PerformClick();
			});
			Assert.True(mMonitor.SetupMonitorQuery());
			// OK replaces FilterList with a new list built from the grid, so an empty grid leaves
			// no filters.
			Assert.NotSame(filters, restored.FilterList);
			Assert.Equal(0, restored.FilterList.Count);
		}

		[Fact]
		public void AMissingDatabaseStopsTheStartWithAMessage()
		{
			// ConnectionString is read when a provider is made, so it must be set before this tier
			// is created; the stub data tier then fails because the file does not exist.
			ProviderSQLServer.ConnectionString = "Data Source=" + mDb.File + ".missing";
			BSTier tier = TestDb.Tier("Monitor");
			IMonitor monitor = (IMonitor)tier;
			monitor.SetMessageDelegate(delegate(MonitorMsgEventArg e) { mMessages.Add(e.Message); });
			monitor.SetupMonitor(false, 1, 1);

			Assert.False(monitor.StartMonitoring());
			Assert.StartsWith("Database Test Connection failure", (string)mMessages[0]);
			Assert.False(monitor.MonitorStatus());
			Assert.False(monitor.StopMonitoring());
			// Dispose cleans up only mMonitor, so this tier is disposed here.
			monitor.MonitorDispose();
		}
	}
}
