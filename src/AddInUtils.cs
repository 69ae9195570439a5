/*
 * Turns values into the parenthesized, comma-separated lists used in SQL IN clauses, or gathers
 * one DataTable column into an ArrayList. Each method returns null rather than an empty result, so
 * callers must test for null before adding the text to a query.
 */
using System;
using System.Collections;
using System.Data;
using System.Text;

using Topos.TPDataTier;

using Sherpa.DataTierInterface;
using Sherpa.BSTierInterface;

using System.Runtime.Serialization.Formatters.Binary;
using System.Timers;
using System.Data.SqlClient;

namespace EvleVo.Data
{
	public class AddInUtils
	{
		public AddInUtils()
		{
		}
		/// <summary>
		/// Values are written in their ToString form without quotes, so this suits numeric ids; a
		/// list holding 3 and 7 gives "(3,7) " with a trailing space.
		/// </summary>
		public static string BuildWhereList(ArrayList list)
		{
			StringBuilder sb = new StringBuilder();
			if (list.Count > 0)
			{
				sb.Append("(");
				sb.AppendFormat("{0}", list[0]);
				for (int i = 1; i < list.Count; i++)
				{
					sb.AppendFormat(",{0}", list[i]);
				}
				sb.Append(") ");
				return sb.ToString();
			}
			return null;
		}
		/// <summary>
		/// Each value is quoted and its single quotes doubled, so a'b becomes 'a''b'; the list x,
		/// a'b gives "('x','a''b') ".
		/// </summary>
		public static string BuildWhereListStr(ArrayList list)
		{
			StringBuilder sb = new StringBuilder();
			if (list.Count > 0)
			{
				sb.Append("(");
				sb.AppendFormat("'{0}'", Convert.ToString(list[0]).Replace("'", "''"));
				for (int i = 1; i < list.Count; i++)
				{
					sb.AppendFormat(",'{0}'", Convert.ToString(list[i]).Replace("'", "''"));
				}
				sb.Append(") ");
				return sb.ToString();
			}
			return null;
		}

		public static string BuildWhereListTbl(DataTable tbl, string idColName)
		{
			StringBuilder sb = null;
			if (tbl.Rows.Count > 0)
			{
				int index = tbl.Columns.IndexOf(idColName);
				if (index != -1)
				{
					int analysisNo;
					foreach (DataRow row in tbl.Rows)
					{
						// The column must hold boxed ints or the cast throws; zero ids are
						// skipped, so a table holding only zeros returns null.
						analysisNo = (int)row[index];
						if (analysisNo != 0)
						{
							if (sb == null)
							{
								sb = new StringBuilder();
								sb.AppendFormat(" ({0}", analysisNo);
							}
							else
							{
								sb.AppendFormat(",{0}", analysisNo);
							}
						}
					}
					if (sb != null)
					{
						sb.Append(") ");
						return sb.ToString();
					}
				}
			}
			return null;
		}
		/// <summary>
		/// Returns null when the table is empty, the column is missing or no rows were added.
		/// </summary>
		public static ArrayList BuildSampleIDList(DataTable tbl, string idColName)
		{
			ArrayList sampleIDs = new ArrayList();

			int index = -1;
			if (tbl.Rows.Count > 0)
			{
				index = tbl.Columns.IndexOf(idColName);
				if (index != -1)
				{
					foreach (DataRow row in tbl.Rows)
					{
						sampleIDs.Add(row[index]);
					}
				}
			}
			if (sampleIDs.Count > 0)
			{
				return sampleIDs;
			}
			return null;
		}
	}
}
