using System;
using System.Collections;
using System.Data;
using System.IO;
using System.Threading;
using EvleVo.Data;
using Mono.Data.Sqlite;
using Sherpa.SherpaBSTier;
using Topos.TPDataTier;
using Topos.TPDBConnection;
using Xunit;

// One database setting and one display for all tests: run them one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace EvleVo.Data.Tests
{
	/// <summary>
	/// A temporary database made from sql/dia.sql, which the providers made from now on read.
	/// Samples A (FE-LOW, Concentration, Q1:v2, three repeats, AnalysisNo 4) and B (AL-STD,
	/// Std Concentration, Q2:v1, two repeats, 7) are from the last hours, C (FE-LOW, 10) from
	/// four days ago.
	/// </summary>
	public class TestDb : IDisposable
	{
		public static readonly DateTime Now = new DateTime(DateTime.Now.Ticks - DateTime.Now.Ticks % TimeSpan.TicksPerSecond);
		public readonly string File = Path.GetTempFileName();
		private int mLastNo = 0;

		public TestDb()
		{
			Execute(System.IO.File.ReadAllText("dia.sql"));
			Execute("INSERT INTO DISPLAYHEADER VALUES (@p0, @p1), (@p2, @p3)", 1, "FE-LOW", 2, "AL-STD");
			object[] details = { 1, "Si", "E", 1, 1, "Mn", "E", 2, 1, "Cr", "E", 3, 1, "Mn", "X", 9, 2, "Cu", "E", 1, 2, "Mg", "E", 2 };
			for (int i = 0; i < details.Length; i += 4)
			{
				Execute("INSERT INTO DISPLAYDETAIL VALUES (@p0, @p1, @p2, @p3)", details[i], details[i + 1], details[i + 2], details[i + 3]);
			}
			AddIdent(4, "Lot Number", "L-100");
			AddIdent(4, "Heat", "H1");
			AddSample("A-1", Now.AddHours(-2), "FE-LOW", Status.AnaConc, "Q1", new string[] { "Si", "Mn", "Cr" },
				new double[] { 0.20, 1.10, 0.05 }, new double[] { 0.22, 1.20, 0.05 }, new double[] { 0.24, 1.30, 0.05 }, new double[] { 0.22, 1.2, 0.05 });
			Execute("UPDATE ANALYSISVALUES SET CalibrationFlag = @p0, QualityFlag = @p1 WHERE AnalysisNo = @p2 AND ItemName = @p3", ">", "<", 4, "Mn");
			Execute("UPDATE ANALYSISVALUES SET QualityFlag = @p0 WHERE AnalysisNo = @p1 AND ItemName = @p2", "<", 4, "Cr");
			AddIdent(7, "Lot Number", "L-200");
			AddSample("B-1", Now.AddHours(-1), "AL-STD", Status.StdConc, "Q2", new string[] { "Cu", "Mg" },
				new double[] { 2.0, 0.5 }, new double[] { 2.2, 0.7 }, new double[] { 2.1, 0.6 });
			Execute("UPDATE ANALYSISHEADER SET QualiVer = @p0 WHERE SampleNo = @p1", "1", "B-1");
			AddSample("C-1", Now.AddDays(-4), "FE-LOW", Status.AnaConc, "Q1", new string[] { "Si", "Mn" },
				new double[] { 0.3, 1.0 }, new double[] { 0.5, 1.0 }, new double[] { 0.4, 1.0 });
			ProviderSQLServer.ConnectionString = "Data Source=" + File;
		}

		public void Dispose()
		{
			System.IO.File.Delete(File);
		}

		public int LastNo
		{
			get { return mLastNo; }
		}

		public void Execute(string sql, params object[] values)
		{
			using (SqliteConnection connection = new SqliteConnection("Data Source=" + File))
			using (SqliteCommand command = new SqliteCommand(sql, connection))
			{
				connection.Open();
				for (int i = 0; i < values.Length; i++)
				{
					command.Parameters.Add(new SqliteParameter("@p" + i, values[i]));
				}
				command.ExecuteNonQuery();
			}
		}

		public void AddIdent(int analysisNo, string name, string value)
		{
			Execute("INSERT INTO ANALYSISIDENT VALUES (@p0, @p1, @p2)", analysisNo, name, value);
		}

		/// <summary>
		/// A Type 0 header for each row of values but the last, then the sample's Type 1 header
		/// with the last; all at the same time, each header after its values. Returns the
		/// sample's AnalysisNo.
		/// </summary>
		public int AddSample(string sampleNo, DateTime when, string method, Status status, string quality, string[] elements, params double[][] values)
		{
			for (int i = 0; i < values.Length; i++)
			{
				mLastNo++;
				for (int j = 0; j < elements.Length; j++)
				{
					Execute("INSERT INTO ANALYSISVALUES VALUES (@p0, @p1, @p2, '%', 'OES1', '', '')", mLastNo, elements[j], values[i][j]);
				}
				Execute("INSERT INTO ANALYSISHEADER VALUES (@p0, @p1, @p2, @p3, @p4, 'OES1', @p5, '2', '', '', @p2, @p2, @p6)",
					mLastNo, sampleNo, when, method, (int)status, quality, i == values.Length - 1 ? 1 : 0);
			}
			return mLastNo;
		}

		/// <summary>
		/// The tier of the data type, as the host makes and establishes it.
		/// </summary>
		public static BSTier Tier(string dataType)
		{
			BSTierInfo info = new BSTierInfo();
			info.DataTypeName = dataType;
			info.AddInName = "EvleVo.Data";
			info.CompanyName = "EvleVo Lab";
			BSTier tier = new AddInManager().GetBSTier(info);
			tier.Establish(info, new DBConnection());
			return tier;
		}

		public static ArrayList Column(DataTable table, string column)
		{
			ArrayList values = new ArrayList();
			foreach (DataRow row in table.Rows)
			{
				values.Add(row[column]);
			}
			return values;
		}

		public static DataRow Row(DataTable table, string filter)
		{
			DataRow[] rows = table.Select(filter);
			Assert.Single(rows);
			return rows[0];
		}

		/// <summary>
		/// Waits up to ten seconds for the condition.
		/// </summary>
		public static void WaitFor(Func<bool> condition)
		{
			for (int i = 0; i < 100 && !condition(); i++)
			{
				Thread.Sleep(100);
			}
			Assert.True(condition());
		}
	}
}
