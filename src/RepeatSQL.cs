/*
 * Loads the analysis values that share an acquisition time with the listed analyses, together with
 * the header's acquire date, so that repeat measurements of the same moment appear together.
 * GetSessionData simply delegates to GetSessionDataManual, and GetBrowserData loads nothing.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using Topos.TPDataTier;
using Sherpa.DataTierInterface;
using Sherpa.BSTierInterface;
using System.Text;

namespace EvleVo.Data
{
    public class RepeatSQL : MSSQLServer, IGetData
    {
        public RepeatSQL(SqlConnection connection)
            : base(connection)
        {
            this.TableName = "Repeats";
            this.PrimaryKey = "AnalysisNo";
        }

        #region IGetData Members

        public void GetSessionDataManual(DataSet dataSet, ISetupParams brParam)
        {
            SampleBrowserParam setupBrowserParam = (SampleBrowserParam)brParam;
            string manualWhereList = setupBrowserParam.ManualWhereList;
            StringBuilder strQuery = new StringBuilder("SELECT SV.AnalysisNo, S.DIADateTime AS [AcquireDate], ItemName AS [Element], ItemValue AS [Results], ");
            strQuery.Append(" Dimension AS [Units], Instrument, CalibrationFlag AS [CalibFlag], QualityFlag ");
            strQuery.Append(" FROM dia.ANALYSISVALUES SV");
            // The INNER JOIN drops values whose analysis number has no header row.
            strQuery.Append(" INNER JOIN dia.ANALYSISHEADER S ON SV.AnalysisNo = S.AnalysisNo ");

            // With no analysis list there is no WHERE clause, and values from all analyses with a
            // header are loaded.
            if (manualWhereList != null)
            {
                // Matching is by DIADateTime, not analysis number. For example, if listed analysis
                // 5 shares its time with analysis 9, the values of both are returned.
                strQuery.Append(" WHERE S.DIADateTime IN (SELECT DIADateTime FROM dia.ANALYSISHEADER ");
                strQuery.Append(" WHERE AnalysisNo IN " + manualWhereList + ")");
                // This condition is outside the subquery's closing parenthesis, so it filters the
                // outer rows.
                strQuery.Append(" AND Type = 0 ");
            }

            // Sorting by analysis number keeps each analysis's values together.
            strQuery.Append(" ORDER BY SV.AnalysisNo");
            SqlCommand loadData = new SqlCommand(strQuery.ToString(), Connection);
            loadData.Parameters.Add("@StartDate", SqlDbType.DateTime, 8).Value = setupBrowserParam.StartDate;
            loadData.Parameters.Add("@EndDate", SqlDbType.DateTime, 8).Value = setupBrowserParam.EndDate;

            try
            {
                LoadDataSet(dataSet, loadData);
            }
            catch (DataTierException e)
            {
                throw new DataTierException("Failed Loading Elements Data", e);
            }
        }

        public void GetSessionData(DataSet dataSet, ISetupParams brParam)
        {
            GetSessionDataManual(dataSet, brParam);
        }

        public void GetBrowserData(DataSet dataSet, ISetupParams brParam)
        {
            //Doesn't use this.
        }

        public bool ValidateData(int RecordId)
        {
            // This returns false for any RecordId.
            return false;
        }
        #endregion
    }
}
