/*
 * Loads analysis header rows for the sample browser from dia.ANALYSISHEADER into the DataSet.
 * GetBrowserData filters by date range, method, status and quality/version. It then stores the
 * analysis ids it found and a quoted list of them back into SampleBrowserParam. GetSessionData
 * uses those stored ids to reload the exact analyses, and calls GetBrowserData only when there are
 * none. Date values are passed as SQL parameters. Text values are quoted with embedded quotes
 * doubled, and id lists are made numeric through BuildIdList.
 */
using System;
using System.Text;
using System.Collections;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Data;
using System.Data.SqlClient;
using Sherpa.DataTierInterface;
using Sherpa.BSTierInterface;
using Sherpa.SherpaBSTier;
using Topos.ToposExceptions;
using Topos.TPDataTier;

namespace EvleVo.Data
{
    public class SampleSQL : MSSQLServer, IGetData
    {
        /// <summary>
        /// Constuctor for the class
        /// </summary>
        /// <param name="connection">Sql connection</param>
        public SampleSQL( SqlConnection connection ) : 
            base(connection) 
        {
            this.TableName = "Samples";
            this.PrimaryKey = "AnalysisNo";
        }
        /// <summary>
        /// Builds a quoted IN list. Example: "M1" and "O'K" give "('M1','O''K') ". An empty list
        /// gives null, and callers then add no clause.
        /// </summary>
        private string BuildManualWhereList(ArrayList list)
        {
            StringBuilder where = new StringBuilder();
            if (list.Count > 0)
            {
                //init the array
                where.Append("(");
                where.Append("'" + list[0].ToString().Replace("'", "''") + "'");
                for (int i=1; i < list.Count; i++)
                {
                    where.Append(",");
                    where.Append("'" + list[i].ToString().Replace("'", "''") + "'");
                }
                where.Append(") ");
                return where.ToString();
            }
            return null;
        }

        private static string BuildIdList(IList ids)
        {
            // With no ids, "IN (NULL)" matches nothing, so the query returns no rows instead of
            // failing.
            if (ids.Count == 0)
            {
                return "(NULL) ";
            }
            StringBuilder list = new StringBuilder("(");
            for (int i = 0; i < ids.Count; i++)
            {
                if (i > 0)
                {
                    list.Append(",");
                }
                list.Append(Convert.ToInt64(ids[i], CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture));
            }
            list.Append(") ");
            return list.ToString();
        }

        /// <summary>
        /// Loads exactly the listed analyses, with no date or type filter, sorted by AnalysisNo.
        /// </summary>
        private void GetSessionDataManual( DataSet dataSet, SampleBrowserParam smplBrwParam)
        {
            StringBuilder sb = new StringBuilder("SELECT ");
            sb.Append(" AnalysisNo, SampleNo, DIADateTime AS [AcquireDate], Methode AS [Method], ");
            sb.Append(" Status, Instr, Quality, QualiVer, QualiChk, QualiOk, CreateDa AS [CreateDate], ModDate");
            sb.Append(" FROM dia.ANALYSISHEADER S");
            sb.Append(" WHERE S.AnalysisNo IN " + BuildIdList(smplBrwParam.SampleIDs));
            sb.Append(" ORDER BY S.AnalysisNo");
            SqlCommand selectCommand = new SqlCommand( sb.ToString(), this.Connection);
            try
            {
                base.LoadDataSet( dataSet, selectCommand );
            }
            catch (DataTierException ex)
            {
                throw new DataTierException("Failed Loading Sample Data", ex);
            }
        }

        /// <summary>
        /// Same approach as SQLSampleRepeats.GetAllSamples, but the inner query only uses chosen
        /// analyses with Type = 0 as time anchors. Without a ManualWhereList every header row is
        /// returned.
        /// </summary>
        public void GetRepeatSamples(DataSet dataSet, ISetupParams brParam)
        {
            SampleBrowserParam smplBrwParam = (SampleBrowserParam)brParam;
            String whereList = smplBrwParam.ManualWhereList;
            
            StringBuilder sb = new StringBuilder("SELECT ");
            sb.Append(" AnalysisNo, SampleNo, DIADateTime AS [AcquireDate] ");
            sb.Append(" FROM dia.ANALYSISHEADER S");
            if (whereList != null)
            {
                sb.Append(" WHERE S.DIADateTime IN (SELECT DIADateTime FROM dia.ANALYSISHEADER ");
                sb.Append(" WHERE AnalysisNo IN " + BuildIdList(smplBrwParam.SampleIDs) + " AND Type = 0)");
            }
            sb.Append(" ORDER BY S.AnalysisNo");
            SqlCommand selectCommand = new SqlCommand( sb.ToString(), this.Connection);
            selectCommand.Parameters.Add("@StartDate",  SqlDbType.DateTime, 8).Value = smplBrwParam.StartDate;
            selectCommand.Parameters.Add("@EndDate",  SqlDbType.DateTime, 8).Value = smplBrwParam.EndDate;
            
            try
            {
                base.LoadDataSet( dataSet, selectCommand );
            }
            catch (DataTierException ex)
            {
                throw new DataTierException("Failed Loading Elements Data", ex);
            }
        }
        /// <summary>
        /// Reads from the database all the Samples
        /// </summary>
        /// <param name="dataSet">Dataset</param>
        public void GetBrowserData( DataSet dataSet, ISetupParams brParam)
        {
            // Holds the value LoadDataSet returns, which is treated as a row count below.
            int rCount = -1;
            StringBuilder sb;
            SampleBrowserParam smplBrwParam = (SampleBrowserParam)brParam;
            sb = new StringBuilder("SELECT ");
            sb.Append(" S.AnalysisNo, SampleNo, DIADateTime AS [AcquireDate], Methode AS [Method], ");
            sb.Append(" Status, Instr, Quality, QualiVer, QualiChk, QualiOk ");
            sb.Append(" FROM dia.ANALYSISHEADER S");
            // Only analyses with Type = 1 inside the inclusive date range are browsed.
            sb.Append(" WHERE S.DIADateTime >= @StartDate and S.DIADateTime <= @EndDate and Type = 1 ");
            if (smplBrwParam.MethodPropCount() > 0)
            {
                String whereList = BuildManualWhereList(smplBrwParam.MethodList);
                if (whereList != null)
                {
                    sb.Append(" AND S.Methode IN " + whereList);
                }
            }

            if (smplBrwParam.SmplTypePropCount() > 0)
            {
                // Status codes are quoted as text here, for example ('3','5').
                String whereList = BuildManualWhereList(smplBrwParam.SampleTypeIdList);
                if (whereList != null)
                {
                    sb.Append(" AND S.Status IN " + whereList);
                }
            }
            // Each quality entry has the form name, ":v", version. For example "Q1:v2" becomes
            // (Quality = 'Q1' AND QualiVer = '2'). Entries that do not split into exactly two
            // parts are skipped, and with none left there is no quality clause.
            if (smplBrwParam.QualityPropCount() > 0)
            {
                Regex regex = new Regex(":v");
                int j = 1;
                // Remembers where " AND (" starts, so the whole clause can be cut off again if no
                // entry was usable.
                int clauseStart = sb.Length;
                sb.Append(" AND (");
                foreach (string qualityVersion in smplBrwParam.QualityList)
                {
                    String[] qualityVers = regex.Split(qualityVersion);
                    if (qualityVers.Length == 2)
                    {
                        // j counts the entries written, so " OR " goes before every one but the first.
                        if (j++ != 1)
                        {
                            sb.Append(" OR ");
                        }
                        sb.Append(String.Format("(Quality = '{0}' AND QualiVer = '{1}')", qualityVers[0].Replace("'", "''"), qualityVers[1].Replace("'", "''"))); 
                    }
                    
                }
                sb.Append(")");
                if (j == 1)
                {
                    // Shortening the builder removes both " AND (" and ")", which avoids the
                    // invalid text " AND ()".
                    sb.Length = clauseStart;
                }

            }
            sb.Append(" ORDER BY S.AnalysisNo");
            SqlCommand selectCommand = new SqlCommand( sb.ToString(), this.Connection);
            selectCommand.Parameters.Add("@StartDate",  SqlDbType.DateTime, 8).Value = smplBrwParam.StartDate;
            selectCommand.Parameters.Add("@EndDate",  SqlDbType.DateTime, 8).Value = smplBrwParam.EndDate;
            
            try
            {
                rCount = base.LoadDataSet( dataSet, selectCommand );
                // The ids are cleared even when no rows come back; ManualWhereList is then left as
                // it was.
                smplBrwParam.SampleIDs.Clear();
                if (rCount > 0 && dataSet.Tables.Contains("Samples"))
                {
                    DataTable splTbl = dataSet.Tables["Samples"];
                    if (splTbl != null)
                    {
                        int saIdx = splTbl.Columns.IndexOf("AnalysisNo");
                        if (saIdx != -1)
                        {
                            foreach (DataRow row in splTbl.Rows)
                            {
                                smplBrwParam.SampleIDs.Add(row[saIdx]);
                            }
                            smplBrwParam.ManualWhereList = null;
                            // The found ids as a quoted list; a non-null value here is what makes
                            // SQLSampleRepeats.GetSessionData run its query.
                            smplBrwParam.ManualWhereList = BuildManualWhereList(smplBrwParam.SampleIDs);
                        }
                    }
                }
                
            }
            catch (DataTierException ex)
            {
                throw new DataTierException("Failed Loading Sample Data", ex);
            }
        }

        /// <summary>
        /// Reads from the database all the Samples
        /// </summary>
        /// <param name="dataSet">Dataset</param>
        public void GetSessionData( DataSet dataSet, ISetupParams brParam)
        {
            SampleBrowserParam smplBrwParam = (SampleBrowserParam)brParam;
            // Once a browse has filled SampleIDs, later calls reload exactly those analyses,
            // replacing ManualWhereList with an unquoted numeric list, and do not apply the
            // filters again.
            if (smplBrwParam.SampleIDs.Count > 0)
            {
                //init the array
                smplBrwParam.ManualWhereList = BuildIdList(smplBrwParam.SampleIDs);
                GetSessionDataManual(dataSet, smplBrwParam);
            }
            else
            {
                // With no ids yet, a full browse runs, and it fills SampleIDs for the next call.
                this.GetBrowserData(dataSet, brParam);
            }
        }
        
        /// <summary>
        /// Required by the IGetData interface but not applicable
        /// </summary>
        /// <param name="RecordId">Not applicable</param>
        /// <returns>Not applicable</returns>
        public bool ValidateData(int RecordId)
        {
            // Always false; no record is checked.
            return false;
        }

    }

}
