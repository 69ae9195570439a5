/*
 * Runs the Sample and Monitor tiers against the seeded TestDb database: add-in lookup, browsing
 * under method, type, quality and date filters, full acquisition with element lines, repeats and
 * idents, appended and refreshed acquisitions, saving and loading of setup parameters, and
 * connection checks. Each test changes the shared SampleBrowserParam and then calls GetBrowserData
 * or Acquire, so a change applies only to calls after it. The eAcquireMore and new-samples refresh
 * calls work on the tier's DataSetRef. Dispose deletes the database file.
 */
using System;
using System.Collections;
using System.Data;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using EvleVo.Data;
using Sherpa.BSTierInterface;
using Sherpa.SherpaBSTier;
using Topos.SherpaExceptions;
using Topos.TPDataTier;
using Topos.ToposExceptions;
using Xunit;

namespace EvleVo.Data.Tests
{
	public class SampleJobTests : IDisposable
	{
		/// <summary>
		/// Field initializers run in declaration order, so TestDb's constructor sets the shared
		/// connection string before the tier is made, and the tier's providers read that file.
		/// </summary>
		private TestDb mDb = new TestDb();
		private BSTier mTier = TestDb.Tier("Sample");
		private SampleBrowserParam mParam;

		/// <summary>
		/// xUnit makes a new instance per test, so each test starts with a fresh database and tier.
		/// The one-day window ending at TestDb.Now covers samples 4 and 7 but not 10, which is four
		/// days old.
		/// </summary>
		public SampleJobTests()
		{
			mParam = (SampleBrowserParam)mTier.BaseISetupParams;
			mParam.StartDate = TestDb.Now.AddDays(-1);
			mParam.EndDate = TestDb.Now;
		}

		public void Dispose()
		{
			mDb.Dispose();
		}

		[Fact]
		public void AddInGivesItsDataTypesAndRefusesOthers()
		{
			AddInManager addIn = new AddInManager();
			Assert.Equal(new object[] { "Sample", "Monitor" }, addIn.GetDataTypeList().ToArray());
			Assert.IsType<BSTSample>(TestDb.Tier("Sample"));
			Assert.IsType<BSTMonitor>(TestDb.Tier("Monitor"));

			BSTierInfo info = new BSTierInfo();
			info.DataTypeName = "Samples";
			info.AddInName = "EvleVo.Data";
			AddInException ex = Assert.Throws<AddInException>(() => addIn.GetBSTier(info));
			// The lookup needs the exact data type name, so "Samples" fails; the expected message
			// ends with a space.
			Assert.Equal("Data Type 'Samples' could not be found in Add In 'EvleVo.Data' ", ex.Message);
		}

		[Fact]
		public void BrowseListsTheSamplesOfTheQuery()
		{
			DataSet ds = mTier.GetBrowserData();
			DataTable samples = ds.Tables["Samples"];
			// Only the Type 1 headers appear as samples; the Type 0 repeat headers 1 to 3 and 5 to
			// 6 do not.
			Assert.Equal(new object[] { 4, 7 }, TestDb.Column(samples, "AnalysisNo").ToArray());
			Assert.Equal(new object[] { "Concentration", "Std Concentration" }, TestDb.Column(samples, "SampleType").ToArray());
			Assert.False(samples.Columns.Contains("Status"));
			// The ident "Lot Number" shows as column Lot_Number, and each ident name becomes its
			// own column, such as Heat.
			Assert.Equal(new object[] { "L-100", "L-200" }, TestDb.Column(samples, "Lot_Number").ToArray());
			Assert.Equal("H1", samples.Rows[0]["Heat"]);
			ArrayList elements = TestDb.Column(ds.Tables["ElementLines"], "Element");
			// Browse gives no element order to rely on, so the list is sorted; it holds A's three
			// and B's two elements.
			elements.Sort();
			Assert.Equal(new object[] { "Cr", "Cu", "Mg", "Mn", "Si" }, elements.ToArray());

			mParam.MethodPropAdd("AL-STD");
			// Each filter kind narrows the browse: method AL-STD keeps 7, and type Concentration
			// keeps 4.
			Assert.Equal(new object[] { 7 }, TestDb.Column(mTier.GetBrowserData().Tables["Samples"], "AnalysisNo").ToArray());
			mParam.MethodPropClear();
			mParam.SmplTypePropAdd("Concentration");
			Assert.Equal(new object[] { 4 }, TestDb.Column(mTier.GetBrowserData().Tables["Samples"], "AnalysisNo").ToArray());
			mParam.SmplTypePropClear();
			// B's quality version was set to 1, so Q2:v1 keeps only 7, and a second entry widens
			// the match to both samples.
			mParam.QualityPropAdd("Q2:v1");
			Assert.Equal(new object[] { 7 }, TestDb.Column(mTier.GetBrowserData().Tables["Samples"], "AnalysisNo").ToArray());
			mParam.QualityPropAdd("Q1:v2");
			Assert.Equal(new object[] { 4, 7 }, TestDb.Column(mTier.GetBrowserData().Tables["Samples"], "AnalysisNo").ToArray());
			// an entry without its ":v" version is skipped, and so is the clause of only such entries
			mParam.QualityPropAdd("Q3");
			Assert.Equal(new object[] { 4, 7 }, TestDb.Column(mTier.GetBrowserData().Tables["Samples"], "AnalysisNo").ToArray());
			mParam.QualityPropClear();
			mParam.QualityPropAdd("Q2");
			// Q2 alone has no version, so no quality clause is built and both samples pass.
			Assert.Equal(new object[] { 4, 7 }, TestDb.Column(mTier.GetBrowserData().Tables["Samples"], "AnalysisNo").ToArray());

			mParam.StartDate = TestDb.Now.AddDays(-30);
			mParam.EndDate = TestDb.Now.AddDays(-10);
			DataSet none = mTier.GetBrowserData();
			Assert.Equal(0, none.Tables["Samples"].Rows.Count);
			// An empty result still returns a Samples table, but no ElementLines table.
			Assert.False(none.Tables.Contains("ElementLines"));
		}

		[Fact]
		public void GetLoadsSamplesWithElementsRepeatsAndIdents()
		{
			DataSet ds = mTier.Acquire(AcquisitionType.eAquireNew);
			Assert.Equal(new object[] { 4, 7 }, TestDb.Column(ds.Tables["Samples"], "AnalysisNo").ToArray());
			Assert.Equal("L-100", ds.Tables["Samples"].Rows[0]["Lot_Number"]);

			DataTable elements = ds.Tables["ElementLines"];
			// Elements follow each method's display detail rows of type E, sample by sample; Mn's
			// OrderNo 2 comes from its E row, not the 9 of its X row.
			Assert.Equal(new object[] { "Si", "Mn", "Cr", "Cu", "Mg" }, TestDb.Column(elements, "Element").ToArray());
			Assert.Equal(new object[] { 1, 2, 3, 1, 2 }, TestDb.Column(elements, "OrderNo").ToArray());
			// Report values come from each sample's Type 1 header, with A's Mn and Cr flags as set
			// in TestDb's constructor.
			Assert.Equal(new object[] { "0.22", ">1.2", "<0.05", "2.1", "0.6" }, TestDb.Column(elements, "RptResults").ToArray());
			// Deviations use the repeat rows only and divide by n - 1: A's Si repeats 0.20, 0.22,
			// 0.24 have mean 0.22, squares summing to 0.0008, divided by 2 gives 0.0004, root
			// 0.02; B's Cu 2.0 and 2.2 give the root of 0.02, shown as 0.1414.
			Assert.Equal(new object[] { 0.02, 0.1, 0.0, 0.1414, 0.1414 }, TestDb.Column(elements, "StdDeviation").ToArray());

			DataRow mn = TestDb.Row(elements, "AnalysisNo = 4 AND Element = 'Mn'");
			// Repeats link to their element row by ElemID and through the relation named Repeats;
			// A's repeats are AnalysisNo 1 to 3, made before its header 4.
			DataRow[] repeats = ds.Tables["Repeats"].Select("ElemID = " + mn["ElemID"], "Repeat");
			Assert.Equal(new object[] { 1, 2, 3 }, Array.ConvertAll(repeats, r => r["AnalysisNo"]));
			Assert.Equal(new object[] { 1, 2, 3 }, Array.ConvertAll(repeats, r => r["Repeat"]));
			Assert.Equal(mn, repeats[0].GetParentRow("Repeats"));

			mParam.GetElemSelect.Elements = new ArrayList(new string[] { "Si", "Mn", "Cr", "Cu", "Mg" });
			mParam.GetElemSelect.SetSelected("Cr", true);
			mParam.GetElemSelect.SetSelected("Mg", true);
			mParam.GetElemSelect.IsApplySubsetElements = true;
			ds = mTier.Acquire(AcquisitionType.eAquireNew);
			// With the subset applied, only the selected elements are returned.
			Assert.Equal(new object[] { "Cr", "Mg" }, TestDb.Column(ds.Tables["ElementLines"], "Element").ToArray());

			mParam.GetElemSelect.IsApplySubsetElements = false;
			mParam.GetElemOrder.Order = new ArrayList(new string[] { "Mg", "Cr", "Si" });
			mParam.GetElemOrder.IsApplyElemOrder = true;
			ds = mTier.Acquire(AcquisitionType.eAquireNew);
			// The element order both sorts and limits: Mn and Cu, missing from the order list, are
			// left out, and the deviations are unchanged.
			Assert.Equal(new object[] { "Mg", "Cr", "Si" }, TestDb.Column(ds.Tables["ElementLines"], "Element").ToArray());
			Assert.Equal(0.02, TestDb.Row(ds.Tables["ElementLines"], "Element = 'Si'")["StdDeviation"]);
		}

		[Fact]
		public void MoreAppendsASecondSetUnderANewAppendId()
		{
			// A start and end equal to A's time select only sample 4 for the first acquisition.
			mParam.StartDate = TestDb.Now.AddHours(-2);
			mParam.EndDate = TestDb.Now.AddHours(-2);
			mTier.Acquire(AcquisitionType.eAquireNew);
			mParam.SampleIDs = new ArrayList(new object[] { 7 });
			DataSet ds = mTier.Acquire(AcquisitionType.eAcquireMore);

			// eAcquireMore adds to the tier's existing DataSet instead of returning a new one.
			Assert.Same(ds, mTier.DataSetRef);
			Assert.Equal(new object[] { 4, 7 }, TestDb.Column(ds.Tables["Samples"], "AnalysisNo").ToArray());
			// Rows of the first set get AppendID 0 and those of the appended set get 1, in
			// samples, element lines and repeats alike.
			Assert.Equal(new object[] { 0, 1 }, TestDb.Column(ds.Tables["Samples"], "AppendID").ToArray());
			DataTable elements = ds.Tables["ElementLines"];
			Assert.Equal(new object[] { 0, 0, 0, 1, 1 }, TestDb.Column(elements, "AppendID").ToArray());
			Assert.Equal(new object[] { 0.02, 0.1, 0.0, 0.1414, 0.1414 }, TestDb.Column(elements, "StdDeviation").ToArray());
			DataRow cu = TestDb.Row(elements, "Element = 'Cu'");
			DataRow[] repeats = ds.Tables["Repeats"].Select("ElemID = " + cu["ElemID"], "Repeat");
			// B's repeats are AnalysisNo 5 and 6, numbered 1 and 2 within the sample.
			Assert.Equal(new object[] { 5, 6 }, Array.ConvertAll(repeats, r => r["AnalysisNo"]));
			Assert.Equal(new object[] { 1, 2 }, Array.ConvertAll(repeats, r => r["Repeat"]));
			Assert.Equal(new object[] { 1, 1 }, Array.ConvertAll(repeats, r => r["AppendID"]));
		}

		[Fact]
		public void RefreshBringsTheDateWindowOrTheNewSamples()
		{
			mParam.RefDateTimeRefreshParams = new DateTimeParams();
			mParam.RefDateTimeRefreshParams.Weeks = 1;
			mParam.RefDateTimeRefreshParams.SelectType = "Weeks";
			DataSet ds = mTier.Acquire(AcquisitionType.eRefresh);
			// A one-week refresh window reaches past C, four days old, so all three samples come.
			Assert.Equal(new object[] { 4, 7, 10 }, TestDb.Column(ds.Tables["Samples"], "AnalysisNo").ToArray());

			mParam.IsRefreshNewSamplesState = true;
			// In new-samples mode, a refresh with nothing new returns null.
			Assert.Null(mTier.Acquire(AcquisitionType.eRefresh));
			// D's repeats 0.3 and 0.5 give a deviation of 0.1414; the trailing 0.4 row becomes its
			// sample header.
			int d = mDb.AddSample("D-1", TestDb.Now, "FE-LOW", Status.AnaConc, "Q1", new string[] { "Si" }, new double[] { 0.3 }, new double[] { 0.5 }, new double[] { 0.4 });
			ds = mTier.Acquire(AcquisitionType.eRefresh);
			Assert.Same(ds, mTier.DataSetRef);
			// The refresh brings only D, into the tier's DataSetRef, and a later refresh with
			// nothing new returns null and leaves that DataSet in place.
			Assert.Equal(new object[] { d }, TestDb.Column(ds.Tables["Samples"], "AnalysisNo").ToArray());
			Assert.Equal(0.1414, ds.Tables["ElementLines"].Rows[0]["StdDeviation"]);
			Assert.Null(mTier.Acquire(AcquisitionType.eRefresh));
			Assert.Same(ds, mTier.DataSetRef);
		}

		[Fact]
		public void SetupParametersAreSavedAndReadBack()
		{
			mParam.MethodPropAdd("FE-LOW");
			mParam.SmplTypePropAdd("Concentration");
			mParam.QualityPropAdd("Q1:v2");
			mParam.RefDateTimeParams.SelectType = "Weeks";
			mParam.RefDateTimeParams.Weeks = 3;
			mParam.GetElemSelect.Elements = new ArrayList(new string[] { "Si", "Mn" });
			mParam.GetElemSelect.SetSelected("Mn", true);
			mParam.GetElemOrder.Order = new ArrayList(new string[] { "Mn", "Si" });
			mParam.IsRefreshNewSamplesState = true;
			// Browsing with these filters leaves SampleIDs holding 4, the only match, and Save
			// writes that list with the filters.
			mTier.GetBrowserData();
			MemoryStream stream = new MemoryStream();
			mParam.Save(stream);

			BSTier tier = TestDb.Tier("Sample");
			stream.Position = 0;
			tier.LoadSetupParams(stream);
			SampleBrowserParam read = (SampleBrowserParam)tier.BaseISetupParams;
			// Loading replaces the tier's parameter object instead of filling the old one.
			Assert.NotSame(mParam, read);
			Assert.Equal(new string[] { "FE-LOW" }, read.MethodPropList());
			Assert.Equal(new string[] { "Concentration" }, read.SmplTypePropList());
			Assert.Equal(new string[] { "Q1:v2" }, read.QualityPropList());
			Assert.Equal("Weeks", read.RefDateTimeParams.SelectType);
			Assert.Equal(3, read.RefDateTimeParams.Weeks);
			Assert.Equal(mParam.StartDate, read.StartDate);
			Assert.Equal(new object[] { 4 }, read.SampleIDs.ToArray());
			// Index 1 is Mn within the Elements list Si, Mn.
			Assert.Equal(1, read.GetElemSelect.GetFirstSelected());
			Assert.Equal(new object[] { "Mn", "Si" }, read.GetElemOrder.Order.ToArray());
			Assert.True(read.IsRefreshNewSamplesState);

			BSTier monitor = TestDb.Tier("Monitor");
			MonitorBrowserParam monParam = (MonitorBrowserParam)monitor.BaseISetupParams;
			monParam.FilterList.Add("Lot_Number", "LIKE", "L-1%");
			monParam.MethodPropAdd("AL-STD");
			stream = new MemoryStream();
			monParam.Save(stream);
			stream.Position = 0;
			monitor.LoadSetupParams(stream);
			monParam = (MonitorBrowserParam)monitor.BaseISetupParams;
			// A filter entry is rebuilt as a bracketed column, its operator and a quoted value.
			Assert.Equal("[Lot_Number] LIKE 'L-1%'", monParam.FilterList.BuildDataViewFilters());
			Assert.Equal(new string[] { "AL-STD" }, monParam.MethodPropList());

			// Bytes that hold no serialized parameters and a stream cut in half both fail as
			// BSTierException.
			Assert.Throws<BSTierException>(() => tier.LoadSetupParams(new MemoryStream(new byte[] { 0, 1, 2, 3 })));
			stream.SetLength(stream.Length / 2);
			stream.Position = 0;
			Assert.Throws<BSTierException>(() => monitor.LoadSetupParams(stream));

			// a stream of any other type is refused before that type is built
			stream = new MemoryStream();
			new BinaryFormatter().Serialize(stream, new NotAParameter());
			stream.Position = 0;
			Assert.Throws<BSTierException>(() => tier.LoadSetupParams(stream));
			stream.Position = 0;
			Assert.Throws<BSTierException>(() => monitor.LoadSetupParams(stream));
			Assert.False(NotAParameter.Built);
		}

		/// <summary>
		/// Its deserialization constructor sets the static Built, so Built staying false shows that
		/// loading did not construct it.
		/// </summary>
		[Serializable]
		private class NotAParameter : ISerializable
		{
			public static bool Built;

			public NotAParameter()
			{
			}

			protected NotAParameter(SerializationInfo info, StreamingContext context)
			{
				Built = true;
			}

			public void GetObjectData(SerializationInfo info, StreamingContext context)
			{
			}
		}

		[Fact]
		public void InstrumentInfoAndConnection()
		{
			InstrumentInfo info = mTier.GetInstrumentInfo();
			// ClientName is the CompanyName that TestDb.Tier put into the tier info.
			Assert.Equal("EvleVo Lab", info.ClientName);
			mTier.TestConnection();

			string missing = mDb.File + ".missing";
			// The connection string is a shared static, so pointing it at a file that does not
			// exist affects tiers made from here on; the last line sets it back to this test's
			// file.
			ProviderSQLServer.ConnectionString = "Data Source=" + missing;
			BSTier tier = TestDb.Tier("Sample");
			Assert.Throws<BSTierException>(() => tier.TestConnection());
			ProviderSQLServer.ConnectionString = "Data Source=" + mDb.File;
		}
	}
}
