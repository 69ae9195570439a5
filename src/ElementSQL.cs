/*
 * Loads element results for a list of analysis numbers into a DataSet, joining each value to its
 * analysis header and display layout so that rows carry an order ID and display position.
 * GetSessionData picks one of two paths, depending on whether an element order is applied. One
 * path runs a single query, optionally limited to an element list. The other runs one
 * parameterised query per element, in the order supplied by the setup parameters. GetBrowserData
 * loads the distinct element names for the same analyses, and DataTierExceptions from loading are
 * rethrown with a context message.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.ComponentModel;
using System.Collections;
using Topos.TPDataTier;
using Sherpa.DataTierInterface;
using Sherpa.BSTierInterface;
using System.Text;

namespace EvleVo.Data
{
    public class ElementSQL : MSSQLServer, IGetData
    {
        public ElementSQL(SqlConnection connection)
            : base(connection)
        {
            // The table name is reused in the error message raised when session loading fails.
            this.TableName = "ElementLines";
            this.PrimaryKey = "AnalysisNo";
        }

        #region IGetData Members

        public void GetSessionData(DataSet dataSet, ISetupParams brParam)
        {
            SampleBrowserParam setupBrowserParam = (SampleBrowserParam)brParam;

            // With an element order, rows are loaded element by element in that order; otherwise
            // one query returns every selected element at once.
            if (setupBrowserParam.GetElemOrder.IsApplyElemOrder)
                GetSessionDataSubsetElementOrder(dataSet, brParam);
            else
                GetSessionDataSubsetElement(dataSet, brParam);
        }

        /// <summary>
        /// Get Session Data for element subset
        /// </summary>
        /// <param name="dataSet"></param>
        /// <param name="brParam"></param>
        void GetSessionDataSubsetElement(DataSet dataSet, ISetupParams brParam)
        {
            SampleBrowserParam setupBrowserParam = (SampleBrowserParam)brParam;

            // This runs before ManualWhereList and ElementWhereList are read below.
            setupBrowserParam.InitElementWhereList();
            string manualWhereList = setupBrowserParam.ManualWhereList;
            StringBuilder strQuery = new StringBuilder("SELECT AV.AnalysisNo, AV.ItemName AS [Element], ItemValue AS [Results], ");
            strQuery.Append(" AV.Dimension AS [Units], Instrument, CalibrationFlag AS [CalibFlag], QualityFlag, DH.DisplayNo AS [OrderID], DD.LfdNummer AS [OrderNo]");
            strQuery.Append(" FROM dia.ANALYSISVALUES AV");
            // LEFT JOINs keep every analysis value even when no header, display header or display
            // detail matches; OrderID and OrderNo then come back NULL.
            strQuery.Append(" LEFT JOIN dia.ANALYSISHEADER AH ON AV.AnalysisNo = AH.AnalysisNo");
            strQuery.Append(" LEFT JOIN dia.DISPLAYHEADER DH ON AH.Methode = DH.DisplayName");
            // Typ = 'E' sits in the join condition rather than in WHERE, so values without an 'E'
            // detail row are still returned, just with a NULL OrderNo.
            strQuery.Append(" LEFT JOIN dia.DISPLAYDETAIL DD ON AV.ItemName = DD.ItemName AND DH.DisplayNo = DD.DisplayNo AND DD.Typ = 'E'");
            // The list is appended as text after IN, so it must already be a parenthesised list
            // such as "(1, 2, 3)".
            strQuery.Append(" WHERE AV.AnalysisNo IN " + manualWhereList);

            // When there is no element list, all elements of the listed analyses are returned.
            if (setupBrowserParam.ElementWhereList != null)
                strQuery.Append(" AND AV.ItemName IN " + setupBrowserParam.ElementWhereList);

            // Within each analysis, elements follow display order; rows with a NULL OrderNo sort
            // first under SQL Server's ascending ordering.
            strQuery.Append(" ORDER BY AV.AnalysisNo, DD.LfdNummer");

            SqlCommand loadData = new SqlCommand(strQuery.ToString(), Connection);

            try
            {
                LoadDataSet(dataSet, loadData);
            }
            catch (DataTierException e)
            {
                throw new DataTierException("Failed Loading Data from " + TableName, e);
            }
        }

        /// <summary>
        /// Get Session Data for element order
        /// </summary>
        /// <param name="dataSet"></param>
        /// <param name="brParam"></param>
        void GetSessionDataSubsetElementOrder(DataSet dataSet, ISetupParams brParam)
        {
            SampleBrowserParam setupBrowserParam = (SampleBrowserParam)brParam;
            StringBuilder strQuery = new StringBuilder("SELECT AV.AnalysisNo, AV.ItemName AS [Element], ItemValue AS [Results], ");
            strQuery.Append(" AV.Dimension AS [Units], Instrument, CalibrationFlag AS [CalibFlag], QualityFlag, DH.DisplayNo AS [OrderID], DD.LfdNummer AS [OrderNo]");
            strQuery.Append(" FROM dia.ANALYSISVALUES AV");
            strQuery.Append(" LEFT JOIN dia.ANALYSISHEADER AH ON AV.AnalysisNo = AH.AnalysisNo");
            strQuery.Append(" LEFT JOIN dia.DISPLAYHEADER DH ON AH.Methode = DH.DisplayName");
            strQuery.Append(" LEFT JOIN dia.DISPLAYDETAIL DD ON AV.ItemName = DD.ItemName AND DH.DisplayNo = DD.DisplayNo AND DD.Typ = 'E'");
            strQuery.Append(" WHERE AV.AnalysisNo IN " + setupBrowserParam.ManualWhereList);
            // The element is a parameter so that one command can be reused for every element in
            // the loop.
            strQuery.Append(" AND AV.ItemName = @ItemName");
            strQuery.Append(" ORDER BY AV.AnalysisNo, DD.LfdNummer");

            SqlCommand loadData = new SqlCommand(strQuery.ToString(), Connection);
            // The parameter is added once; only its Value changes per iteration.
            SqlParameter itemParam = loadData.Parameters.Add("@ItemName", SqlDbType.NVarChar);

            try
            {
                // This is inside the try, so a DataTierException raised while building the order
                // list is wrapped as well.
                ArrayList arrElem = setupBrowserParam.GetElemOrder.GetElemOrderToApply(setupBrowserParam.GetElemSelect);

                foreach (string item in arrElem)
                {
                    // A null entry is sent as DBNull, and under the default ANSI_NULLS setting "=
                    // NULL" matches no rows, so that pass loads nothing.
                    itemParam.Value = (object)item ?? DBNull.Value;
                    // The same command runs once per element, in the sequence of arrElem.
                    LoadDataSet(dataSet, loadData);
                }
            }
            catch (DataTierException e)
            {
                throw new DataTierException("Failed Loading Data from " + TableName, e);
            }


        }

        public void GetBrowserData(DataSet dataSet, ISetupParams brParam)
        {
            SampleBrowserParam setupBrowserParam = (SampleBrowserParam)brParam;
   
            setupBrowserParam.InitElementWhereList();
            string manualWhereList = setupBrowserParam.ManualWhereList;
            string strQuery = "";

            // Without an analysis list no query runs, and the dataSet is left as passed in.
            if (manualWhereList != null)
            {
                // DISTINCT yields each element name once across all listed analyses.
                strQuery = "SELECT DISTINCT ItemName AS [Element] FROM dia.ANALYSISVALUES  WHERE AnalysisNo IN " + manualWhereList;
                SqlCommand loadData = new SqlCommand(strQuery, Connection);

                try
                {
                    LoadDataSet(dataSet, loadData);
                }
                catch (DataTierException e)
                {
                    throw new DataTierException("Failed Loading Elements Data", e);
                }
            }
        }

        public bool ValidateData(int RecordId)
        {
            // This returns false for any RecordId.
            return false;
        }
        #endregion
    }
}
