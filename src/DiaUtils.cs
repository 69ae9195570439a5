/*
 * Converts between sample status codes and their display names, and reshapes DataTables after they
 * are loaded. TranslateSampleType turns the Status column into a SampleType text column.
 * CreateRptValues builds a RptResults string from a flag plus a trimmed number. ResolveIdents
 * copies ident rows from the child table into columns of their parent sample row. The startRow and
 * splStartRow arguments let a caller work only on rows appended since an earlier pass.
 * BuildSampleIDList and BuildManualWhereList return null rather than an empty result when there is
 * nothing to list.
 */
using System;
using System.Collections;
using Topos.Utility;
using Topos.ToposExceptions;

namespace EvleVo.Data
{
	public class DiaUtils
	{
        
        public DiaUtils()
        {
        }

        // Sample status
        public static string SmplTypeToString(int smplType)
        {
            // Maps a status code to its display label; SmplTypeToInt is the exact inverse, so a
            // label changed in one switch must be changed in the other or round trips through
            // SampleBrowserParam break.
            switch (smplType)
            {
                case (int)Status.Gross:  
                    return "Gross Intensity";
                case (int)Status.RawIntensity: 
                    return "Intensity";
                case (int)Status.Ratio:
                    return "Ratio";
                case (int)Status.StdRatio:
                    return "Std Ratio";
                case (int)Status.CorrRatio:
                    return "Corrected Recalib Ratio";
                case (int)Status.AnaHConc:
                    return "Channel Concentration";
                case (int)Status.CorrAnaHConc:
                    return "Corrected Channel Conc";
                case (int)Status.AnaConc:
                    return "Concentration";
                case (int)Status.StdConc:
                    return "Std Concentration";
                // Codes outside the nine cases give null, which TranslateSampleType writes into
                // the cell unchanged.
                default: 
                    return null;
            }
        }
        /// <summary>
        /// Matching is exact and case-sensitive; "ratio" does not match "Ratio".
        /// </summary>
        public static int SmplTypeToInt(string smplTypeName)
        {
            switch ( smplTypeName )
            {
                case "Gross Intensity": 
                    return (int)Status.Gross;
                case "Intensity": 
                    return (int)Status.RawIntensity;
                case "Ratio": 
                    return (int)Status.Ratio;
                case "Std Ratio": 
                    return (int)Status.StdRatio;
                case "Corrected Recalib Ratio": 
                    return (int)Status.CorrRatio;
                case "Channel Concentration": 
                    return (int)Status.AnaHConc;
                case "Corrected Channel Conc": 
                    return (int)Status.CorrAnaHConc;
                case "Concentration": 
                    return (int)Status.AnaConc;
                case "Std Concentration": 
                    return (int)Status.StdConc;
                // -1 marks an unknown label; SampleBrowserParam.SmplTypePropAdd relies on it to
                // ignore such names.
                default: 
                    return -1;
            }
        }

        /// <summary>
        /// Does nothing when the DataSet has no "Samples" table.
        /// </summary>
        public void TranslateSampleType( System.Data.DataSet ds, int startRow)
        {
            if (ds.Tables.Contains("Samples"))
            {
                System.Data.DataTable tbl = ds.Tables["Samples"];
                if (tbl != null)
                {
                    TranslateSampleType(tbl, startRow);
                }
            }
        }

        /// <summary>
        /// Rows before startRow are left alone. The SampleType column is added even when there is
        /// no Status column to fill it from, in which case it stays empty.
        /// </summary>
        public void TranslateSampleType(System.Data.DataTable splTbl, int startRow)
        {
            if (splTbl != null)
            {
                if (!splTbl.Columns.Contains("SampleType"))
                {
                    splTbl.Columns.Add("SampleType", System.Type.GetType("System.String"));
                }
                int i;
                System.Data.DataRow row;
                object val;
                int smplTypeOrdinal = splTbl.Columns.IndexOf("SampleType");
                // Once Status has been removed by an earlier call, this gives -1 and a repeat call
                // changes nothing.
                int statusOrdinal = splTbl.Columns.IndexOf("Status");
                if (smplTypeOrdinal != -1 && statusOrdinal != -1)
                {
                    for ( i = startRow;  i < splTbl.Rows.Count; i++ )
                    {
                        row = splTbl.Rows[i];
                        val = row[statusOrdinal];
                        if (val != System.DBNull.Value)
                        {
                            // The inner cast unboxes, so the Status values must be stored as
                            // Int16; any other boxed type throws InvalidCastException before the
                            // conversion to int.
                            row[smplTypeOrdinal] = SmplTypeToString((int)(short)val);
                        }
                    }
                    // Status is dropped only after every row from startRow on has been translated.
                    // Earlier rows are assumed done by a previous pass.
                    splTbl.Columns.Remove("Status");
                    // Marks every row of the table unchanged, including edits made before this
                    // call, so none of them appear as pending changes afterwards.
                    splTbl.AcceptChanges();
                }
            }
        }
        /// <summary>
        /// Fills RptResults with a flag followed by the formatted Results value. Example: CalibFlag
        /// "" with QualityFlag "X" and Results 0 gives "X0.0".
        /// </summary>
        public void CreateRptValues(System.Data.DataTable dt, int startRow)
        {
            if (dt != null)
            {
                if (!dt.Columns.Contains("RptResults"))
                {
                    dt.Columns.Add("RptResults", System.Type.GetType("System.String"));
                }
                int i;
                System.Data.DataRow row;
                double rVal;
                string val;
                string rFlag;
                string qFlag;
                int rptResOrdinal = dt.Columns.IndexOf("RptResults");
                int calFlagOrdinal = dt.Columns.IndexOf("CalibFlag");
                int qFlagOrdinal = dt.Columns.IndexOf("QualityFlag");
                // All four columns must exist; if any one is missing, no row is written, although
                // RptResults may already have been added.
                int rValOrdinal = dt.Columns.IndexOf("Results");

                if (rptResOrdinal != -1 && calFlagOrdinal != -1 && qFlagOrdinal != -1 && rValOrdinal != -1)
                {
                    for (i = startRow; i < dt.Rows.Count; i++)
                    {
                        row = dt.Rows[i];
                        // The flags are cast straight to string, so a DBNull in either flag column
                        // throws InvalidCastException, even for a row whose Results value is
                        // DBNull.
                        rFlag = (string)row[calFlagOrdinal];
                        qFlag = (string)row[qFlagOrdinal];
                        // Rows with no result keep whatever RptResults held before.
                        if (row[rValOrdinal] != System.DBNull.Value)
                        {
                            rVal = (double)row[rValOrdinal];
                            val = formatVal(rVal);
                            // A non-empty calibration flag takes priority, and the quality flag is
                            // then not used at all.
                            if (rFlag != "")
                            {
                                row[rptResOrdinal] = rFlag + val;
                            }
                            else
                            {
                                row[rptResOrdinal] = qFlag + val;
                            }
                        }
                    }
                    dt.AcceptChanges();
                }
            }
        }


        /// <summary>
        /// For each sample row from splStartRow on, copies every IdentValue of its child rows under
        /// relation "SamplesIdents" into the sample column named by IdentName. Missing columns are
        /// created as strings.
        /// </summary>
        public void ResolveIdents(System.Data.DataSet ds, int splStartRow)
        {
            // Caches ident name to column ordinal for this call only, so each distinct name is
            // resolved or added once.
            System.Collections.Hashtable colLookUp = new Hashtable();
            System.Data.DataRow[] childRows;
            System.Data.DataRow splRow;
            System.Data.DataRelation rel = null;
            System.Data.DataTable splTbl = null;
            System.Data.DataTable identTbl = null;
            int nameCOrd = -1;
            int valCOrd = -1;
            if (ds.Relations.Contains("SamplesIdents"))
            {
                rel = ds.Relations["SamplesIdents"];
            }
            if (ds.Tables.Contains("Samples"))
            {
                splTbl = ds.Tables["Samples"];
            }
            if (ds.Tables.Contains("IDENT"))
            {
                identTbl = ds.Tables["IDENT"];
                nameCOrd = identTbl.Columns.IndexOf("IdentName");
                valCOrd = identTbl.Columns.IndexOf("IdentValue");
            }
            // Nothing happens unless the relation, the Samples table and both ident columns are
            // present.
            if (splTbl != null && rel != null && nameCOrd != -1 && valCOrd != -1)
            {
                string origColName;
                int colOrd;
                for (int i = splStartRow; i < splTbl.Rows.Count; i++)
                {
                    splRow = splTbl.Rows[i];
                    childRows = splRow.GetChildRows(rel);
                    foreach (System.Data.DataRow idRow in childRows)
                    {
                        //Get SampleColumn that matches. 
                        origColName = (string)idRow[nameCOrd];
                        // Example: an ident named "Lot No" is stored under the column "Lot_No".
                        colOrd = GetSplColOrdinal(origColName, splTbl, colLookUp);
                        // Set the value
                        if (colOrd != -1)
                        {
                            // If two ident rows of one sample map to the same column, the later
                            // row's value remains.
                            splRow[colOrd] = idRow[valCOrd];
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Returns the Samples column ordinal for an ident name, creating a string column when none
        /// exists. The result is cached under the original name, with spaces still in it.
        /// </summary>
        private int GetSplColOrdinal(string idtOrgName, System.Data.DataTable splTbl, System.Collections.Hashtable colOrdinalLookUp)
        {
            int aOrd = -1;
            object cOrd = colOrdinalLookUp[idtOrgName];
            if (cOrd != null)
            {
                aOrd = (int)cOrd;
            }
            else
            {
                // Only spaces are replaced; every other character is kept as it is in the column
                // name.
                string spaceLess = idtOrgName.Replace(" ", "_");
                aOrd = splTbl.Columns.IndexOf(spaceLess);
                if (aOrd != -1)
                {
                    colOrdinalLookUp.Add(idtOrgName, aOrd);
                }
                else
                {
                    try
                    {
                        // Adding a column changes the schema of the whole table, so every row
                        // gains the column, not only those being resolved.
                        splTbl.Columns.Add(spaceLess, System.Type.GetType("System.String"));
                        aOrd = splTbl.Columns.IndexOf(spaceLess);
                        if (aOrd != -1)
                        {
                            colOrdinalLookUp.Add(idtOrgName, aOrd);
                        }
                    }
                    catch (System.Data.DuplicateNameException ex)
                    {
                        // DuplicateNameException is a SystemException, so its catch must come
                        // before the general one below or the compiler rejects it as unreachable.
                        throw new BSTierException("Duplictate column name. Tried to add Column name - " + spaceLess, ex);
                    }
                    catch (System.SystemException ex)
                    {
                        throw new BSTierException("Error while trying to add Column name - " + spaceLess, ex);
                    }
                }
            }
            return aOrd;
        }
        /// <summary>
        /// Zero becomes "0.0". Any other value goes through Utils.FormatDouble with argument 4,
        /// then loses trailing zeros.
        /// </summary>
        private string formatVal(double val)
        {
            string convStr;

            if (val == 0)
            {
                convStr = "0.0";
            }
            else
            {
                convStr = Utils.FormatDouble(val, 4);
                // remove trailling zeros of mantissa is 0
                int dot = convStr.IndexOf(".");
                // Trimming only happens when the string has a decimal point, so a result such as
                // "1200" keeps its zeros.
                if ( dot != -1 )
                {
                    // The loop runs three times, so at most three zeros are cut. If FormatDouble
                    // gave "1.2500", the result is "1.25". For "2.0000" it is "2.0", and the
                    // single zero after the point stays.
                    for (int i = 1; i < 4; i++)
                    {
                        if (convStr.EndsWith("0") == false)
                        {
                            break;
                        }
                        else
                        {
                            convStr = convStr.Remove(convStr.Length-1,1);
                        }
                    }
                }

            }
            return convStr;
        }

        /// <summary>
        /// Collects every row's value from idColName in row order, duplicates included. An empty
        /// table or an unknown column gives null, not an empty list.
        /// </summary>
        public ArrayList BuildSampleIDList(System.Data.DataTable tbl, string idColName)
        {
            ArrayList sampleIDs = new ArrayList();
            int colOrd = -1;
            if (tbl.Rows.Count > 0)
            {
                colOrd = tbl.Columns.IndexOf(idColName);
                if (colOrd != -1)
                {
                    foreach (System.Data.DataRow row in tbl.Rows)
                    {
                        sampleIDs.Add(row[colOrd]);
                    }
                }
            }
            if (sampleIDs.Count > 0)
            {
                return sampleIDs;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Builds an SQL IN list of quoted values with embedded quotes doubled. Two rows "A1" and
        /// "B'2" give " ('A1','B''2') ".
        /// </summary>
        public string BuildManualWhereList(System.Data.DataTable tbl, string idColName)
        {
            System.Text.StringBuilder where = null;
            int colOrd = -1;
            if (tbl.Rows.Count > 0)
            {
                colOrd = tbl.Columns.IndexOf(idColName);
                if (colOrd != -1)
                {
                    // The first row opens the bracket and every later row adds a leading comma, so
                    // no separator has to be trimmed.
                    foreach (System.Data.DataRow row in tbl.Rows)
                    {
                        if (where == null)
                        {
                            where = new System.Text.StringBuilder();
                            where.AppendFormat(" ('{0}'", row[colOrd].ToString().Replace("'", "''"));
                        }
                        else
                        {
                            where.AppendFormat(",'{0}'", row[colOrd].ToString().Replace("'", "''"));
                        }
                    }
                    where.Append(") ");
                    return where.ToString();
                }
            }
            // Returned for an empty table or an unknown column, so the caller must handle null
            // rather than an empty string.
            return null;
        }


	}
}
