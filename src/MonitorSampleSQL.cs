/*
 * Builds and runs SQL against dia.ANALYSISHEADER for the sample monitor. GetLastRow finds the
 * highest AnalysisNo. GetRowCount finds the highest AnalysisNo above a starting ID that passes the
 * param's method, status and quality filters, and GetDataRowRange loads the filtered rows between
 * two IDs. Filter values from the SampleBrowserParam become quoted IN lists or OR-joined quality
 * clauses. The range query text is built once and cached, so callers must call ClearSQLStatments
 * after the filters change.
 */
using System;
using System.Data;
using System.Collections;
using System.Text;
using System.Data.SqlClient;
using System.Text.RegularExpressions;
using Sherpa.BSTierInterface;
using Topos.TPDataTier;
using Topos.ToposExceptions;

namespace EvleVo.Data
{
	public class MonitorSampleSQL : MSSQLServer, IGetDataMonitor
    {
        private string mGetDataRowRangeQuery;

		public MonitorSampleSQL(SqlConnection connection)
            : base(connection)
		{
			TableName = "Samples";
            PrimaryKey = "AnalysisNo";
        }


        /// <summary>
        /// Quotes each item and doubles embedded single quotes. For example, items a and b'c give
        /// ('a','b''c') with a trailing space. An empty list gives null so callers skip the clause.
        /// </summary>
        private string BuildManualWhereList(ArrayList list)
        {
            StringBuilder str = new StringBuilder();
            if (list.Count > 0)
            {
                str.Append("(");
                str.Append("'" + list[0].ToString().Replace("'", "''") + "'");
                for (int i = 1; i < list.Count; i++)
                {
                    str.Append(",");
                    str.Append("'" + list[i].ToString().Replace("'", "''") + "'");
                }
                str.Append(") ");
                return str.ToString();
            }

            return null;
        }

        public void ClearSQLStatments()
        {
            mGetDataRowRangeQuery = null;
        }

		public int GetLastRow(DataTable tbl, ISetupParams brParam)
		{
			int count = -1;
            SqlCommand cmd = new SqlCommand("SELECT TOP 1 S.AnalysisNo FROM dia.ANALYSISHEADER S ORDER BY S.AnalysisNo DESC", Connection);

            try
			{
				tbl.TableName = TableName;
				count = LoadDataTable(tbl, cmd);
			}
			catch(DataTierException dexcpt)
			{
				throw new DataTierException("Failed Loading Sample Data", dexcpt);
			}

            // Exactly one row with an AnalysisNo column is required. An empty table or any other
            // count throws, and the cell is unboxed directly as int.
            if (count == 1 && tbl.Rows.Count == 1 && tbl.Columns.Contains("AnalysisNo"))
            {
                return (int)tbl.Rows[0][0];
            }
 
            throw new DataTierException("Get Last Sample Row resulted in counts read - " + count);
		}
		
		public int GetRowCount(DataTable tbl, ISetupParams brParam, int fromID)
		{
			int count = -1;
            SampleBrowserParam smplParam = (SampleBrowserParam)brParam;

            StringBuilder strbldr;

			strbldr = new StringBuilder("SELECT S.AnalysisNo FROM dia.ANALYSISHEADER S");
            // Rows must have an AnalysisNo strictly greater than fromID. Type = 1 applies here and
            // in the range query but not in GetLastRow.
            strbldr.Append(" WHERE S.AnalysisNo " + "> " + fromID + " AND Type = 1");

            // Add Method Where Clause
            if (smplParam.MethodPropCount() > 0)
            {
                string methodWhere = BuildManualWhereList(smplParam.MethodList);
                if (methodWhere != null)
                {
                    strbldr.Append(" AND S.Methode IN " + methodWhere);
                }
            }

            // Add Sample Type (Status) Where Clause
            if (smplParam.SmplTypePropCount() > 0)
            {
                string statusWhere = BuildManualWhereList(smplParam.SampleTypeIdList);
                if (statusWhere != null)
                {
                    strbldr.Append(" AND S.Status IN " + statusWhere);
                }
            }

            // Add Quality and/or Qualifier Version
            if (smplParam.QualityPropCount() > 0)
            {
                // Each quality item is split on the literal ':v', and only items with exactly two
                // parts count. For example, 'A:v2' becomes (Quality = 'A' AND QualiVer = '2'),
                // while 'A' or 'A:v2:v3' is skipped.
                Regex r = new Regex(":v");
                int firstTime = 1;
                string[] fields;


                int clauseStart = strbldr.Length;
                strbldr.Append(" AND (");
                foreach (string qualItem in smplParam.QualityList)
                {
                    fields = r.Split(qualItem);
                    if (fields.Length == 2)
                    {
                        // firstTime is 1 only for the first usable item, so OR separates the later
                        // ones.
                        if (firstTime++ != 1)
                            strbldr.Append(" OR ");
                        strbldr.Append(string.Format("(Quality = '{0}' AND QualiVer = '{1}')", fields[0].Replace("'", "''"), fields[1].Replace("'", "''")));
                    }
                }

                strbldr.Append(")");
                // If no item was usable, truncating to clauseStart removes the whole ' AND ( )'
                // text, which would otherwise be invalid SQL.
                if (firstTime == 1)
                    strbldr.Length = clauseStart;
            }

            strbldr.Append(" ORDER BY S.AnalysisNo DESC");

            SqlCommand cmd = new SqlCommand(strbldr.ToString(), Connection);

			try
			{
				tbl.TableName = TableName;
				count = LoadDataTable(tbl, cmd);
			}
			catch(DataTierException dexcpt)
			{
				throw new DataTierException("Failed Loading Sample Data", dexcpt);
			}

            // The query sorts descending, so the first cell is the largest matching AnalysisNo
            // above fromID. That value is returned rather than the row count, and -1 means no
            // match.
            if (count > 0 && tbl.Rows.Count > 0 && tbl.Columns.Contains("AnalysisNo"))
            {
                return (int)tbl.Rows[0][0];
            }

			return -1;
		}
		
		public int GetDataRowRange(DataTable tbl, ISetupParams brParam, int fromID, int toID)
		{
			int count = -1;

            // Filters are read only when building the cache, so later brParam changes take effect
            // only after ClearSQLStatments.
            if (mGetDataRowRangeQuery == null)
            {
                SampleBrowserParam smplParam = (SampleBrowserParam)brParam;

                StringBuilder strbldr = new StringBuilder("SELECT ");

                strbldr.Append(" AnalysisNo, SampleNo, DIADateTime AS [AcquireDate], Methode AS [Method], ");
                strbldr.Append(" Status, Instr, Quality, QualiVer, QualiChk, QualiOk, CreateDa AS [CreateDate], ModDate");
                strbldr.Append(" FROM dia.ANALYSISHEADER S");
                // The range excludes fromID and includes toID. For example, 100 and 150 load the
                // AnalysisNo values 101 through 150 that pass the filters, in ascending order.
                strbldr.Append(" WHERE S.AnalysisNo > @FromID AND S.AnalysisNo <= @ToID AND Type = 1");

                // Add Method Where Clause
                if (smplParam.MethodPropCount() > 0)
                {
                    string methodWhere = BuildManualWhereList(smplParam.MethodList);
                    if (methodWhere != null)
                    {
                        strbldr.Append(" AND S.Methode IN " + methodWhere);
                    }
                }

                // Add Sample Type (Status) Where Clause
                if (smplParam.SmplTypePropCount() > 0)
                {
                    string statusWhere = BuildManualWhereList(smplParam.SampleTypeIdList);
                    if (statusWhere != null)
                    {
                        strbldr.Append(" AND S.Status IN " + statusWhere);
                    }
                }

                // Add Quality and/or Qualifier Version
                if (smplParam.QualityPropCount() > 0)
                {
                    Regex r = new Regex(":v");
                    int firstTime = 1;
                    string[] fields;


                    int clauseStart = strbldr.Length;
                    strbldr.Append(" AND (");
                    foreach (string qualItem in smplParam.QualityList)
                    {
                        fields = r.Split(qualItem);
                        if (fields.Length == 2)
                        {
                            if (firstTime++ != 1)
                                strbldr.Append(" OR ");
                            strbldr.Append(string.Format("(Quality = '{0}' AND QualiVer = '{1}')", fields[0].Replace("'", "''"), fields[1].Replace("'", "''")));
                        }
                    }

                    strbldr.Append(")");
                    if (firstTime == 1)
                        strbldr.Length = clauseStart;
                }

                strbldr.Append(" ORDER BY S.AnalysisNo");

                mGetDataRowRangeQuery = strbldr.ToString();
            }

            SqlCommand cmd = new SqlCommand(mGetDataRowRangeQuery, Connection);
            // Fresh parameters are bound on each call, which is what lets the cached text be
            // reused for different ranges.
            cmd.Parameters.Add("@FromID", SqlDbType.Int).Value = fromID;
            cmd.Parameters.Add("@ToID", SqlDbType.Int).Value = toID;

			try
			{
				tbl.TableName = TableName;
				count = LoadDataTable(tbl, cmd);
			}
			catch(DataTierException dexcpt)
			{
				throw new DataTierException("Failed Loading Sample Data", dexcpt);
			}

			// The value from LoadDataTable is returned unchanged. Failures surface as a wrapped
			// DataTierException rather than as a return value.
			return count;
		}
	}
}
