/*
 * Loads the analyses that share an acquisition time with analyses already chosen in the sample
 * browser. It reuses the id list that SampleSQL.GetBrowserData stores in SampleBrowserParam.
 * GetSessionData is the entry point. It runs the query only when ManualWhereList is set, which is
 * what SampleSQL leaves behind after a browse that found rows. The table name and key set in the
 * constructor are handed to the MSSQLServer base, which does the loading.
 */
using System;
using System.Text;
using System.Collections;
using System.Globalization;
using System.Data;
using System.Data.SqlClient;
using Sherpa.DataTierInterface;
using Sherpa.BSTierInterface;
using Topos.ToposExceptions;
using Topos.TPDataTier;

namespace EvleVo.Data
{
    public class SQLSampleRepeats : MSSQLServer, IGetData
    {
        /// <summary>
        /// Constuctor for the class
        /// </summary>
        /// <param name="connection">Sql connection</param>
        public SQLSampleRepeats( SqlConnection connection ) : 
            base(connection) 
        {
            this.TableName = "SmplRpts";
            this.PrimaryKey = "AnalysisNo";
        }
        /// <summary>
        /// Turns the ids into a numeric IN list. Example: 3 and 17 give "(3,17) ". Each id goes
        /// through Convert.ToInt64, so a value that is not an integer throws instead of reaching
        /// the SQL text.
        /// </summary>
        private static string BuildIdList(IList ids)
        {
            // "IN (NULL)" matches no rows, so an empty id list gives an empty result rather than a
            // syntax error.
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

        public void GetAllSamples(DataSet dataSet, ISetupParams brParam)
        {
            // Throws InvalidCastException unless the parameter object is a SampleBrowserParam.
            SampleBrowserParam smplBrwParam = (SampleBrowserParam)brParam;
            string whereList = smplBrwParam.ManualWhereList;
            
            StringBuilder sb = new StringBuilder("SELECT ");
            sb.Append(" AnalysisNo, SampleNo, DIADateTime AS [AcquireDate], Type ");
            sb.Append(" FROM dia.ANALYSISHEADER S");
            if (whereList != null)
            {
                // Selects every analysis whose DIADateTime equals that of any listed analysis, so
                // repeats taken at the same moment come back along with the chosen ones.
                sb.Append(" WHERE S.DIADateTime IN (SELECT DIADateTime FROM dia.ANALYSISHEADER ");
                sb.Append(" WHERE AnalysisNo IN " + BuildIdList(smplBrwParam.SampleIDs) + ")");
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
        /// Intentionally empty: this provider loads data only through GetSessionData.
        /// </summary>
        public void GetBrowserData(DataSet dataSet, ISetupParams brParam)
        {
        }


        /// <summary>
        /// Reads from the database all the Samples
        /// </summary>
        /// <param name="dataSet">Dataset</param>
        public void GetSessionData( DataSet dataSet, ISetupParams brParam)
        {
            SampleBrowserParam smplBrwParam = (SampleBrowserParam)brParam;
            
            // Without a ManualWhereList no query runs, and the DataSet is left untouched.
            if (smplBrwParam.ManualWhereList != null)
            {
                GetAllSamples(dataSet, smplBrwParam);
            }
            
        }
        
        
        /// <summary>
        /// Required by the IGetData interface but not applicable
        /// </summary>
        /// <param name="RecordId">Not applicable</param>
        /// <returns>Not applicable</returns>
        public bool ValidateData(int RecordId)
        {
            return false;
        }

    }

}
