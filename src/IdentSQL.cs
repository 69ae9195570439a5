/*
 * Loads identifier rows (AnalysisNo, IdentName, IdentValue) for a session into a DataSet,
 * optionally limited to the AnalysisNo values in the param's manual where list. GetBrowserData
 * does nothing.
 */
using System.Text;
using System.Data;
using System.Data.SqlClient;
using Topos.TPDataTier;
using Sherpa.BSTierInterface;
using Sherpa.DataTierInterface;

namespace EvleVo.Data
{
    public class IdentSQL : MSSQLServer, IGetData
    {
        public IdentSQL(SqlConnection connection) : base(connection)
        {
            TableName = "IDENT";
            PrimaryKey = "AnalysisNo";
        }

        public void GetBrowserData(DataSet dataSet, ISetupParams setupParam)
        {
        }

        public void GetSessionData(DataSet dataSet, ISetupParams brParam)
        {
            // The cast throws InvalidCastException if brParam is not a SampleBrowserParam.
            SampleBrowserParam smplParam = (SampleBrowserParam)brParam;

            string whereList = smplParam.ManualWhereList;

            StringBuilder strbldr = new StringBuilder("SELECT AnalysisNo, IdentName, IdentValue FROM dia.ANALYSISIDENT ");
            // ManualWhereList is appended as it stands after IN, so it must already be a
            // parenthesised list such as ('1','2'). When it is null, all rows are loaded.
            if (whereList != null)
            {
                strbldr.Append(" WHERE AnalysisNo IN " + whereList);
            }

            SqlCommand cmd = new SqlCommand(strbldr.ToString(), Connection);

            try
            {
                LoadDataSet(dataSet, cmd);
            }
            catch (DataTierException dexcpt)
            {
                throw new DataTierException("Failed Loading Dia Ident Data", dexcpt);
            }
        }
    }
}
