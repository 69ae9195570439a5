/*
 * Drives the Sample setup dialog through its named controls, setting and clicking them as a user
 * would, then checks the dialog's status and the tier's parameters. After OK the tests expect the
 * choices in the parameters and the dialog hidden; after Cancel, the dialog hidden and the
 * parameters unchanged. The dialog is shown without a modal loop, so each click runs its handlers
 * at once.
 */
using System;
using System.Collections;
using System.Data;
using System.Reflection;
using System.Windows.Forms;
using EvleVo.Data;
using Sherpa.BSTierInterface;
using Sherpa.SherpaBSTier;
using Xunit;

namespace EvleVo.Data.Tests
{
	/// <summary>
	/// The Sample setup dialog as BSTSample's InvokeBSTierSetup makes it, shown without a modal
	/// loop and driven through its controls (needs a display: run under xvfb-run).
	/// </summary>
	public class SetupDialogTests : IDisposable
	{
		private TestDb mDb = new TestDb();
		private BSTier mTier = TestDb.Tier("Sample");
		private SampleBrowserDlg mDlg;

		public SetupDialogTests()
		{
			// GetSetup returns the dialog, which the tests cast to SampleBrowserDlg; Show returns
			// at once, leaving the test in control.
			mDlg = (SampleBrowserDlg)mTier.GetSetup();
			mDlg.Show();
		}

		public void Dispose()
		{
			mDlg.Dispose();
			mDb.Dispose();
		}

		internal static T Find<T>(Control parent, string name) where T : Control
		{
			// With true, Controls.Find searches nested controls too; the first match is taken, and
			// a missing name throws on the index.
			return (T)parent.Controls.Find(name, true)[0];
		}

		internal static void Check(CheckedListBox list, string item)
		{
			// IndexOf gives -1 for an item not in the list, which SetItemChecked rejects.
			list.SetItemChecked(list.Items.IndexOf(item), true);
		}

		[Fact]
		public void SetupChoosesTheSamplesAndTheirElementsInOrder()
		{
			Find<TextBox>(mDlg, "txtMethods").Text = "FE-LOW, AL-STD";
			Check(Find<CheckedListBox>(mDlg, "clbSmplTypes"), "Concentration");
			Find<Button>(mDlg, "btnBrowse").PerformClick();
			// Of the FE-LOW and AL-STD samples in the window, only 4 is of type Concentration.
			Assert.Equal(4, Find<DataGridView>(mDlg, "dgSamples").Rows[0].Cells["AnalysisNo"].Value);
			Assert.Equal(1, Find<DataGridView>(mDlg, "dgSamples").Rows.Count);

			CheckedListBox elements = Find<CheckedListBox>(mDlg, "clbElements");
			Assert.Equal(3, elements.Items.Count);
			Check(elements, "Mn");
			Check(elements, "Si");
			Find<CheckBox>(mDlg, "chkApplySubset").Checked = true;
			TabControl tabs = Find<TabControl>(mDlg, "tabControl1");
			tabs.SelectedIndex = 1;
			// TabControl has no PerformClick, so the protected Control.OnClick is called by
			// reflection to raise Click as a user click would.
			typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(tabs, new object[] { EventArgs.Empty });
			ListBox order = Find<ListBox>(mDlg, "lstOrder");
			order.SelectedIndex = order.Items.IndexOf("Mn");
			Find<Button>(mDlg, "btnUp").PerformClick();
			// Two moves up put Mn ahead of Si, the order the acquisition then returns.
			Find<Button>(mDlg, "btnUp").PerformClick();
			Find<CheckBox>(mDlg, "chkApplyOrder").Checked = true;
			Find<Button>(mDlg, "btnOK").PerformClick();
			Assert.True(mDlg.GetStatus());
			Assert.False(mDlg.Visible);

			DataSet ds = mTier.Acquire(AcquisitionType.eAquireNew);
			Assert.Equal(new object[] { 4 }, TestDb.Column(ds.Tables["Samples"], "AnalysisNo").ToArray());
			Assert.Equal(new object[] { "Mn", "Si" }, TestDb.Column(ds.Tables["ElementLines"], "Element").ToArray());
		}

		[Fact]
		public void CancelKeepsTheParameters()
		{
			SampleBrowserParam param = (SampleBrowserParam)mTier.BaseISetupParams;
			Find<TextBox>(mDlg, "txtMethods").Text = "AL-STD";
			Check(Find<CheckedListBox>(mDlg, "clbSmplTypes"), "Ratio");
			Find<RadioButton>(mDlg, "rbWeeks").Checked = true;
			Find<Button>(mDlg, "btnCancel").PerformClick();

			Assert.False(mDlg.GetStatus());
			Assert.False(mDlg.Visible);
			Assert.Empty(param.MethodPropList());
			Assert.Empty(param.SmplTypePropList());
			// Nothing set in the controls reaches the parameters on Cancel; the selection type
			// stays Days.
			Assert.Equal("Days", param.RefDateTimeParams.SelectType);
		}

		[Fact]
		public void ApplySubsetWithoutElementsWarnsAndStaysOpen()
		{
			Find<Button>(mDlg, "btnBrowse").PerformClick();
			Find<CheckBox>(mDlg, "chkApplySubset").Checked = true;
			string shown = null;
			// A Windows Forms timer ticks on the UI thread even while the warning box runs its own
			// modal loop, so it can read the box's caption and close it; without it, PerformClick
			// would not return.
			Timer timer = new Timer();
			timer.Interval = 100;
			timer.Tick += delegate
			{
				// OpenForms is copied first because closing a form changes the collection.
				foreach (Form form in new ArrayList(Application.OpenForms))
				{
					if (form != mDlg)
					{
						shown = form.Text;
						form.Close();
					}
				}
			};
			timer.Start();
			Find<Button>(mDlg, "btnOK").PerformClick();
			timer.Stop();

			Assert.Equal("Warning", shown);
			// After the warning the dialog stays open and its status stays false.
			Assert.True(mDlg.Visible);
			Assert.False(mDlg.GetStatus());
		}
	}
}
