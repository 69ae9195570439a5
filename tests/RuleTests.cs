/*
 * Checks DiaUtils' table and name rules on small in-memory tables, then checks quoting and repeat
 * handling through Sample tier acquisitions over a TestDb database. The acquisition tests cast
 * BaseISetupParams to SampleBrowserParam and change it before each Acquire, and those changes show
 * up in the results.
 */
using System;
using System.Collections;
using System.Data;
using EvleVo.Data;
using Sherpa.BSTierInterface;
using Sherpa.SherpaBSTier;
using Xunit;

namespace EvleVo.Data.Tests
{
	public class RuleTests
	{
		[Fact]
		public void RptResultsTakeTheCalibrationFlagFirstAndTrimZeros()
		{
			DataTable table = new DataTable();
			table.Columns.Add("Results", typeof(double));
			table.Columns.Add("CalibFlag", typeof(string));
			table.Columns.Add("QualityFlag", typeof(string));
			// Both flags "!" give DBNull instead of a report string.
			table.Rows.Add(9.0, "!", "!");
			table.Rows.Add(1.25, "", "<");
			// With both flags set, the expected ">2.0" carries the calibration flag, not the
			// quality flag's "<".
			table.Rows.Add(2.0, ">", "<");
			table.Rows.Add(0.0, "", "");
			table.Rows.Add(10.5, "", "");
			table.Rows.Add(DBNull.Value, "", "");
			new DiaUtils().CreateRptValues(table, 1);
			// TestDb.Column lists values in row order, so each expected entry matches one added
			// row, and a DBNull result stays DBNull.
			Assert.Equal(new object[] { DBNull.Value, "<1.25", ">2.0", "0.0", "10.5", DBNull.Value }, TestDb.Column(table, "RptResults").ToArray());

			table.Rows.Add(1.0, DBNull.Value, "");
			// A DBNull calibration flag makes the whole call throw, so flag columns must hold
			// strings, empty where there is no flag.
			Assert.Throws<InvalidCastException>(() => new DiaUtils().CreateRptValues(table, 6));
		}

		[Fact]
		public void SampleTypeNamesAndCodesMapBothWays()
		{
			for (int code = 0; code <= 8; code++)
			{
				Assert.Equal(code, DiaUtils.SmplTypeToInt(DiaUtils.SmplTypeToString(code)));
			}
			Assert.Equal("Corrected Recalib Ratio", DiaUtils.SmplTypeToString((int)Status.CorrRatio));
			// Outside codes 0 to 8 the name is null, and name lookup is case-sensitive:
			// "concentration" gives -1 though code 7 is "Concentration".
			Assert.Null(DiaUtils.SmplTypeToString(9));
			Assert.Equal(-1, DiaUtils.SmplTypeToInt("concentration"));

			SampleBrowserParam param = new SampleBrowserParam();
			param.SmplTypePropAdd("Std Ratio");
			param.SmplTypePropAdd("Unknown");
			// Only the known name adds an id; "Unknown" is dropped without error.
			Assert.Equal(new object[] { 3 }, param.SampleTypeIdList.ToArray());

			DataTable samples = new DataTable();
			samples.Columns.Add("Status", typeof(short));
			samples.Rows.Add((short)7);
			samples.Rows.Add((short)42);
			samples.Rows.Add(DBNull.Value);
			new DiaUtils().TranslateSampleType(samples, 0);
			// The short Status column is replaced by a SampleType name column; an unknown code
			// such as 42 and a null status both give DBNull.
			Assert.Equal(new object[] { "Concentration", DBNull.Value, DBNull.Value }, TestDb.Column(samples, "SampleType").ToArray());
			Assert.False(samples.Columns.Contains("Status"));
		}

		[Fact]
		public void QuotesInMethodsQualitiesAndElementsStayLiterals()
		{
			using (TestDb db = new TestDb())
			{
				// Getting exactly this sample and element back shows that each quoted value
				// reaches the query as a literal; AddSample stores quality version 2, matching the
				// ":v2" entry.
				int no = db.AddSample("Q-1", TestDb.Now, "O'NEIL", Status.AnaConc, "Q'3", new string[] { "Fe'x", "Si" },
					new double[] { 1.0, 0.1 }, new double[] { 1.0, 0.1 });
				BSTier tier = TestDb.Tier("Sample");
				SampleBrowserParam param = (SampleBrowserParam)tier.BaseISetupParams;
				param.StartDate = TestDb.Now.AddDays(-1);
				param.EndDate = TestDb.Now;
				param.MethodPropAdd("O'NEIL");
				param.QualityPropAdd("Q'3:v2");
				param.GetElemSelect.SetSelected("Fe'x", true);
				param.GetElemSelect.IsApplySubsetElements = true;

				DataSet ds = tier.Acquire(AcquisitionType.eAquireNew);
				Assert.Equal(new object[] { no }, TestDb.Column(ds.Tables["Samples"], "AnalysisNo").ToArray());
				Assert.Equal(new object[] { "Fe'x" }, TestDb.Column(ds.Tables["ElementLines"], "Element").ToArray());
			}
		}

		[Fact]
		public void OneRepeatGivesNoDeviationAndNoRepeatsDropTheTable()
		{
			using (TestDb db = new TestDb())
			{
				// Two value rows make one repeat header plus the sample header; one row makes the
				// sample header alone.
				int one = db.AddSample("R-1", TestDb.Now, "FE-LOW", Status.AnaConc, "Q1", new string[] { "Si" }, new double[] { 0.7 }, new double[] { 0.7 });
				int none = db.AddSample("R-2", TestDb.Now.AddSeconds(1), "FE-LOW", Status.AnaConc, "Q1", new string[] { "Si" }, new double[] { 0.9 });
				BSTier tier = TestDb.Tier("Sample");
				SampleBrowserParam param = (SampleBrowserParam)tier.BaseISetupParams;
				param.SampleIDs = new ArrayList(new object[] { one });

				DataSet ds = tier.Acquire(AcquisitionType.eAquireNew);
				Assert.Equal(0.0, ds.Tables["ElementLines"].Rows[0]["StdDeviation"]);
				Assert.Equal(1, ds.Tables["Repeats"].Rows[0]["Repeat"]);

				param.SampleIDs = new ArrayList(new object[] { none });
				ds = tier.Acquire(AcquisitionType.eAquireNew);
				Assert.Equal("0.9", ds.Tables["ElementLines"].Rows[0]["RptResults"]);
				// With no repeats the element still gets its report value, but no Repeats table is
				// added.
				Assert.False(ds.Tables.Contains("Repeats"));
			}
		}
	}
}
