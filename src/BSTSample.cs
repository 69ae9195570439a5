/*
 * Loads instrument sample data from the "dia" database into a DataSet by way of a ProviderDia and
 * its IGetData tiers, for both a sample browser list and full session data. GetData fetches
 * samples first, then optional element lines and repeats, then ident data, and relates them
 * through temporary relations that are dropped once their values are resolved.
 * BuildElemRepRelation links each repeat to its element row, numbers the repeats and stores a
 * standard deviation per element. GetRefreshData finds new samples, either by date or by the last
 * monitored row ID, and reloads them through GetData. EstablishProvider must run before
 * EstablishDataTiers, and setup parameters must be in place before any data call.
 */
using System;
using System.Data;
using Topos.ToposExceptions;
using Topos.TPDataTier;
using Topos.Utility;
using Topos.DatabaseTypes;
using Topos.TPDBConnection;
using System.Windows.Forms;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Runtime.Serialization;
using System.Collections;
using Sherpa.BSTierInterface;
using Sherpa.SherpaBSTier;
using Sherpa.DataTierInterface;

namespace EvleVo.Data
{
	// *************************************************************
	public class BSTSample : BSTier
	{
		#region Member Variables
        /// <summary>
        /// Created in EstablishProvider and returned by ProviderRef; EstablishDataTiers takes the
        /// sample, element and ident tiers from it.
        /// </summary>
        private ProviderDia  mProviderDia;
        private DiaUtils     mDiaUtils;
        /// <summary>
        /// Each of these stays null until EstablishDataTiers finds a ProviderDia.
        /// </summary>
        private IGetData     mIGetDataSample;
        private IGetData     mIGetDataElements;
        private IGetData     mIGetDataIdent;

        /// <summary>
        /// Set by either EstablishSetupParams overload and cast to SampleBrowserParam wherever it
        /// is read.
        /// </summary>
        protected ISetupParams mISetupParams;
        private InstrumentInfo mInstrumentInfo;

        /// <summary>
        /// Row counts of Samples, ElementLines and Repeats taken before an append; GetData resets
        /// them to zero and passes them as starting rows to the DiaUtils calls.
        /// </summary>
        protected int mStartingSamplesRow;
        protected int mStartingElementRow;
        protected int mStartRepeatsRow;
        
        /// <summary>
        /// Column that GetRefreshData passes to BuildSampleIDList to gather the IDs of new samples.
        /// </summary>
        protected string mIdColName = "AnalysisNo";
        /// <summary>
        /// Highest monitored row ID already seen; -1 means none has been read yet, so the next
        /// refresh in new-samples mode only primes it.
        /// </summary>
        protected int mRefreshLastID = -1;


		#endregion
		#region Constructors
		// **********************************************************
		public BSTSample()
		{
			// These flags are inherited; this tier turns deletion off and allows requery, append
			// and refresh.
			mDeleteEnabled  = false;
			mRequeryEnable  = true;
			mAppendEnable   = true;
			mRefreshEnable  = true;

            mDiaUtils = new DiaUtils();

            // Describes the database, tables and columns this tier reads; ClientName stays null
            // until GetInstrumentInfo fills it from BSTierInfoRef.
            mInstrumentInfo = new InstrumentInfo();
            mInstrumentInfo.ClientName = null;
            mInstrumentInfo.DatabaseName = "dia";
            mInstrumentInfo.SmplTableName = "Samples";
            mInstrumentInfo.SmplTableIDColName = "AnalysisNo";
            mInstrumentInfo.SmplNameColName = "SampleNo";
            mInstrumentInfo.SmplDateTimeColName = "AcquireDate";
            mInstrumentInfo.ElemTableName = "ElementLines";
            mInstrumentInfo.ElemElementColName = "Element";
		}
		#endregion
		#region Properties - Protected
		//*******************************************************
		protected override Provider ProviderRef
		{
			// EstablishDataTiers reads the provider back through this property.
			get { return mProviderDia;  }		
		}
		#endregion
		#region Methods - Private
		//*******
        private void BuildElemRepRelation(DataSet ds, DataRelation splEleRel, DataRelation splRptRel)
        {
            // Gives every repeat row the ElemID and repeat number of its element and stores each
            // element's standard deviation, using the two SmplRpts relations passed in from
            // GetData. Only a sample-type SmplRpts row that follows one or more standard-type rows
            // is handled. Sample rows with no standard row before them since the last handled
            // sample are skipped.
            DataRelation rel   = null;
            DataTable    rptTbl = null;
            DataTable    eleTbl = null;
            DataTable    repTbl = null;

            int repTypeOrd   = -1;
            int elemIDOrd    = -1;
            int elemOrd      = -1;
            int elemStdOrd   = -1;
            int repElemIDOrd = -1;
            int repElemOrd   = -1;
            int repAnaNoOrd  = -1;
            int repValOrd    = -1; 
            int repNoOrd     = -1;  
            
            DataRow[] splEleRows;
            DataRow[] sampRptRows;
            
            Int32 sampStartRow = 0;
            Boolean haveStdSample = false;
            // Maps an Element value to its ElemID for the sample now being handled; it is cleared
            // for each sample, and a duplicate Element among one sample's rows makes Add throw.
            Hashtable ht = new Hashtable() ;
            Object o;

            double dValue  = 0;
            double dSum    = 0;
            double dSqSum  = 0;
            double dStd    = 0;
            double dVar    = 0;

            
            // A table that is absent leaves its ordinals at -1, and the main pass below then does
            // not run.
            if ( ds.Tables.Contains("SmplRpts") )
            {
                rptTbl = ds.Tables["SmplRpts"];
                repTypeOrd = rptTbl.Columns.IndexOf("Type");
            }
            if ( ds.Tables.Contains("ElementLines"))
            {
                eleTbl     = ds.Tables["ElementLines"];
                // StdDeviation is added as a double column on the first call and reused on later
                // appends.
                if ( !eleTbl.Columns.Contains("StdDeviation"))
                {   elemStdOrd = eleTbl.Columns.Add("StdDeviation", typeof(double)).Ordinal;    }
                else
                {   elemStdOrd   = eleTbl.Columns.IndexOf("StdDeviation");   }
                
                elemIDOrd    = eleTbl.Columns.IndexOf("ElemID");
                elemOrd      = eleTbl.Columns.IndexOf("Element");
            }
            if ( ds.Tables.Contains("Repeats"))
            {
                repTbl   = ds.Tables["Repeats"];
                // A missing ElemID column means Repeat is missing too, so both are added together;
                // otherwise both are looked up.
                if ( !repTbl.Columns.Contains("ElemID"))
                {
                        repElemIDOrd = repTbl.Columns.Add("ElemID", typeof(System.Int32)).Ordinal;
                        repNoOrd     = repTbl.Columns.Add("Repeat", typeof(System.Int32)).Ordinal;
                }
                else
                {
                        repElemIDOrd = repTbl.Columns.IndexOf("ElemID");
                        repNoOrd     = repTbl.Columns.IndexOf("Repeat");
                }
                repElemOrd   = repTbl.Columns.IndexOf("Element");
                repAnaNoOrd = repTbl.Columns.IndexOf("AnalysisNo");
                repValOrd = repTbl.Columns.IndexOf("Results");
            }
            
            // build For sample elemId relationship
            if ( elemIDOrd != -1 && repElemIDOrd != -1 )
            {
                // Named "Repeats", this relation from ElementLines to Repeats by ElemID outlives
                // SmplRpts, and the deviation pass below needs it.
                base.AddRelation(ds, "ElementLines", "ElemID", "Repeats", "ElemID", "Repeats", false);
                rel  = ds.Relations["Repeats"];
            }
            
            // Relate Rptno 
            if ( rptTbl != null  && eleTbl != null && repTbl != null  )
            {
                // Set parent-child relationship between Samples and Repeats tables
                foreach ( DataRow row in rptTbl.Rows )
                {
                    // if got std sample in the sample list, reset the offset from zero
                    if ( !haveStdSample && (short) row[repTypeOrd] == (short)eAnaType.eAnaStd )
                    {
                        // Marks that a standard has been seen, so the next sample-type row will be
                        // processed.
                        haveStdSample = true;
                    }
                    else if ( haveStdSample && (short) row[repTypeOrd] == (short) eAnaType.eAnaSmpl )
                    {
                        // The flag is reset at once, so a second sample row in a row is skipped
                        // until another standard row turns up.
                        haveStdSample = false;
                        ht.Clear();
                        
                        // reset  sample zero point  
                        splEleRows = row.GetChildRows(splEleRel);
                        foreach ( DataRow elerow in splEleRows)
                        {
                            // Built from this sample's element lines via SmplRptsElem, which in an
                            // append also matches on the append column.
                            ht.Add(elerow[elemOrd], elerow[elemIDOrd]);
                        }
                        
                        sampRptRows = row.GetChildRows(splRptRel);
                        if (sampRptRows.Length > 0)
                        {
                            // The first repeat's AnalysisNo, less one, is the zero point: repeats
                            // with AnalysisNo 11, 12 and 13 give a start of 10 and become repeats
                            // 1, 2 and 3.
                            sampStartRow = (int) sampRptRows[0][repAnaNoOrd] - 1;
                        }
                        
                        // relate repeats to Elements 
                        foreach ( DataRow reprow in sampRptRows)
                        {
                            // Repeats whose Element has no matching element line keep their ElemID
                            // and Repeat values unchanged.
                            o = ht[reprow[repElemOrd]];
                            if( o != null)
                            {
                                reprow[repElemIDOrd] = ( int) o;
                                reprow[repNoOrd] =  (int)reprow[repAnaNoOrd] - sampStartRow;
                            }
                        }
                        
                        // calculate stdDeviation for each element
                        if ( rel != null)
                        {
                            // Runs only after ElemIDs are set, because the child rows under rel
                            // are found through those values.
                            splEleRows = row.GetChildRows(splEleRel);
                            foreach ( DataRow elerow in splEleRows)
                            {
                                dStd = 0;
                                sampRptRows = elerow.GetChildRows(rel);
                                // An element with zero or one repeat keeps dStd at 0.
                                if ( sampRptRows.Length > 1)
                                {
                                    Int32 cnt = 0;
                                    dSum = 0;
                                    dSqSum = 0;
                                    
                                    foreach( DataRow reprow in sampRptRows)
                                    {
                                        dValue  = Convert.ToDouble(reprow[repValOrd]);
                                        dSum    += dValue ; 
                                        dSqSum  += dValue * dValue;
                                        cnt++;
                                        
                                    }

                                    // Sample variance (n·Σx² − (Σx)²)/(n(n−1)); for results 2 and
                                    // 4: n=2, Σx=6, Σx²=20, so (40−36)/2 = 2.
                                    dVar = (cnt * dSqSum - (dSum * dSum)) / (cnt * (cnt -1));
                                    // Abs keeps Sqrt off a slightly negative variance from
                                    // floating-point error; for the example above dStd = √2 ≈
                                    // 1.4142.
                                    dStd = Math.Sqrt(Math.Abs(dVar));
                                }
                                // Rounded to four decimals through formatVal.
                                elerow[elemStdOrd] = formatVal(dStd,4) ;
                            }
                        } // if ( rel != null)
         
                    }// else if ( haveStdSample && (short) row[repTypeOrd] == (short) eAnaType.eAnaSmpl )
                }// loop thru rows in the SmplRpt
            }//if ( rptTbl != null  && eleTbl != null && repTbl != null = true)
        }
        
        //************************************************************
        protected void ResolveAppendID(DataTable smplTbl, DataTable rptTbl, DataTable smplRptTbl)
        {
            // Reads the append ID from the last Samples row and, when it is not -1, gives SmplRpts
            // and Repeats a non-null Int32 column of that name with the ID as its default. GetData
            // can then relate those tables on composite keys that keep rows from different appends
            // apart.
            int     appID = -1;

            if (smplTbl.Columns.Contains(base.AppendColName)) 
            {
                int lastRow = smplTbl.Rows.Count - 1;
                // Samples must hold at least one row here, since an empty table gives index -1.
                appID = (int) smplTbl.Rows[lastRow][base.AppendColName];
            
                if (appID != -1)
                {
                    // The column is added only once, so a later append keeps the default from the
                    // first append.
                    if (!smplRptTbl.Columns.Contains(base.AppendColName))
                    {
                        // add to smplRpt,  
                        DataColumn col = new DataColumn();
                        col.DataType = System.Type.GetType("System.Int32");
                        col.AllowDBNull = false;
                        col.ColumnName = base.AppendColName;
                        col.DefaultValue = appID;
                        smplRptTbl.Columns.Add(col);
                    }
                    
                    if (!rptTbl.Columns.Contains(base.AppendColName))
                    {
                        // add to rptTbl appID
                        DataColumn col = new DataColumn();
                        col.DataType = System.Type.GetType("System.Int32");
                        col.AllowDBNull = false;
                        col.ColumnName = base.AppendColName;
                        col.DefaultValue = appID;
                        rptTbl.Columns.Add(col);
                    }
                    
                }
            }
        }
        
        //************************************************************
        private double formatVal(double val, Int32 numdecs)
        {
            // Zero is returned as is; any other value goes through Utils.FormatDouble with numdecs
            // and is converted back to double.
            if (val != 0 )
            { 
                val = Convert.ToDouble(Utils.FormatDouble(val, numdecs));
            }
            return val;
        }
		#endregion
        #region Methods - Protected 
        //***************************************************
        protected override void EstablishDataTiers()
		{
			// ProviderRef returns mProviderDia here, so this keeps the provider created by
			// EstablishProvider; if it is null, the data tier fields stay null.
			mProviderDia = ProviderRef as ProviderDia;

			if (mProviderDia != null)
			{
                // Tiers for samples, elements and idents are fetched once here; repeats, sample
                // repeats and the monitor are fetched from the provider at each use.
                mIGetDataSample   = mProviderDia.GetSample();
                mIGetDataElements = mProviderDia.GetElements();
                mIGetDataIdent    = mProviderDia.GetIdents();
			}
		}
		// *************************************************************
		protected override IBSTierSetup InvokeBSTierSetup()
		{
			// The setup dialog is given this tier and the current parameters.
			return new SampleBrowserDlg(this, mISetupParams);
		}
        //***************************************************
		protected override ISetupParams EstablishSetupParams()
		{
			// Starts with a fresh default parameter set and keeps it as the current one.
			mISetupParams = new SampleBrowserParam();
          
			return mISetupParams;
        }
        protected override ISetupParams EstablishSetupParams(System.IO.Stream stream)
        {
            SampleBrowserParam sp;
            try 
            {
                // QueryParamsBinder controls which types the stream may resolve to while it is
                // deserialized.
                BinaryFormatter binaryFormatter = new BinaryFormatter();
                binaryFormatter.Binder = new QueryParamsBinder();
               
                 // A stream holding some other type fails this cast with an InvalidCastException,
                 // which the SystemException handler wraps.
                 sp = (SampleBrowserParam) binaryFormatter.Deserialize (stream);
                
                // A null result is reported like a read error rather than kept as parameters.
                if (sp == null)
                {
                    throw new BSTierException("Failed reading Query Parameters");
                }
            }
            catch (SerializationException ex)
            {
                throw new BSTierException("Failed reading Query Parameters", ex);
            }
            catch (System.Reflection.TargetInvocationException ex)
            {
                throw new BSTierException("Failed reading Query Parameters", ex);
            }
            catch (SystemException ex)
            {
                // Any other SystemException not caught above is also reported as the same
                // BSTierException, with the cause kept as the inner exception.
                throw new BSTierException("Failed reading Query Parameters", ex);
            }
		    if (sp != null)
			{
                mISetupParams = sp;
			}
            
			return mISetupParams;
		}
        // *************************************************************
        protected override void EstablishDepSessionObjects()
        {
        }
        //********************************************************************	
		protected override DataSet GetData()
		{
			// Zero starting rows mean the DiaUtils calls start from the top of a new DataSet.
			mStartingSamplesRow = 0;
			mStartingElementRow = 0;
			mStartRepeatsRow = 0;

			DataSet ds;
            bool bAppendState = false;
			// New, refresh and last-sample requests build a new DataSet; more and prepend reuse
			// mDataSet; any other type throws.
			if (mAcquisitionType == AcquisitionType.eAquireNew || mAcquisitionType == AcquisitionType.eRefresh ||mAcquisitionType == AcquisitionType.eGetLastSamples)
			{
				ds = new DataSet();
			}
			else if (mAcquisitionType == AcquisitionType.eAcquireMore || mAcquisitionType == AcquisitionType.ePrepend)
			{
				// An append with no earlier DataSet cannot continue and throws.
				if (mDataSet != null)
				{
					bAppendState = true;
					ds = mDataSet;

					if (ds.Tables.Contains("Samples"))
						mStartingSamplesRow = ds.Tables["Samples"].Rows.Count;
					if (ds.Tables.Contains("ElementLines"))
						mStartingElementRow = ds.Tables["ElementLines"].Rows.Count;
					if (ds.Tables.Contains("Repeats"))
						mStartRepeatsRow = ds.Tables["Repeats"].Rows.Count;
				}
				else
				{
					// need to return false, but cannot show SetUp from within
					// this function
					throw new BSTierException("Invalid or unsupported Data acquisition request for current Session");
				}
			}
			else
			{
				// need to return false, but cannot show SetUp from within
				// this function
				throw new BSTierException("Invalid or unsupported Data acquisition request for current Session");
			}

            try
            {
                // The cast throws if the setup parameters are not a SampleBrowserParam, and that
                // is wrapped below.
                SampleBrowserParam sp = ( SampleBrowserParam) mISetupParams;
                // Acquire Samples - must be the first one to retreive data
                mIGetDataSample.GetSessionData(ds, mISetupParams);

                // Runs right after samples load, so its starting row points at the first sample
                // added by this call.
                mDiaUtils.TranslateSampleType(ds, mStartingSamplesRow);

                if (sp.GetElements)
                {
                    // Acquire Elements
                    if ( !ds.Tables.Contains("ElementLines"))
                    {
                        // On the first load, ElementLines is made with an auto-increment ElemID
                        // column before the elements tier fills it, and BuildElemRepRelation later
                        // reads that column.
                        ds.Tables.Add("ElementLines");
                        DataColumn parentColumn =
                            new DataColumn("ElemID", System.Type.GetType("System.String") );
                        parentColumn.AutoIncrement = true;
                        parentColumn.AutoIncrementStep = 1;
                        parentColumn.AutoIncrementSeed = 1;
                        ds.Tables["ElementLines"].Columns.Add(parentColumn);
                    }
                    mIGetDataElements.GetSessionData(ds, mISetupParams);

                    // translate types  - setting rpt starting value
                    if ( ds.Tables.Contains("ElementLines"))
                    {
                        // The element starting row is captured before this call, so appended rows
                        // begin after the existing ones.
                        mDiaUtils.CreateRptValues(ds.Tables["ElementLines"], mStartingElementRow);
                        // Named "ElementLines", this relation from Samples by AnalysisNo stays in
                        // the returned DataSet.
                        base.AddRelation(ds, "Samples", "AnalysisNo", "ElementLines", "AnalysisNo", "ElementLines", false);
                    }
                }

                // get repeats
                if (sp.GetElements)
                {
                    // Repeats are read only when elements were requested, since they are tied to
                    // element lines.
                    IGetData repeats = mProviderDia.GetRepeats();
                    repeats.GetSessionData(ds, mISetupParams);

                    if ( ds.Tables.Contains("Repeats"))
                    {
                        DataTable repTbl = ds.Tables["Repeats"];
                        // Only when this call added repeat rows are sample repeats fetched and
                        // relations built; an append that added none leaves the table as is.
                        if ( repTbl.Rows.Count > mStartRepeatsRow )
                        {
                            mDiaUtils.CreateRptValues(ds.Tables["Repeats"], mStartRepeatsRow);

                            // SmplRpts is a helper table used only to link samples to repeats; it
                            // is removed below once the links are resolved.
                            IGetData sampReps = mProviderDia.GetSampleRepeats();
                            sampReps.GetSessionData(ds, mISetupParams);

                            if ( ds.Tables.Contains("SmplRpts"))
                            {
                                // setup relations
                                if ( !bAppendState)
                                {
                                    // A first load relates SmplRpts to ElementLines by AnalysisNo
                                    // and to Repeats by AcquireDate.
                                    base.AddRelation(ds, "SmplRpts", "AnalysisNo", "ElementLines", "AnalysisNo", "SmplRptsElem", false);
                                    base.AddRelation(ds, "SmplRpts", "AcquireDate", "Repeats","AcquireDate", "SmplRptsReps", false);
                                }
                                else
                                {
                                    // An append first needs the append column on SmplRpts and
                                    // Repeats for the composite keys below.
                                    ResolveAppendID( ds.Tables["Samples"], ds.Tables["Repeats"], ds.Tables["SmplRpts"]);

                                    // Adding the append column to each key keeps rows from earlier
                                    // loads that share an AnalysisNo or AcquireDate out of the
                                    // match.
                                    string[] cols = {"AnalysisNo", base.AppendColName};
                                    base.AddRelation(ds, "SmplRpts", cols, "ElementLines", cols, "SmplRptsElem");
                           
                                    string[] cols2 = { "AcquireDate",  base.AppendColName};
                                    base.AddRelation(ds, "SmplRpts", cols2, "Repeats", cols2, "SmplRptsReps");
                                }
                         
                                // IndexOf gives -1 when a relation is absent, and then SmplRpts
                                // stays in the DataSet.
                                Int32 indexEleCol = ds.Relations.IndexOf("SmplRptsElem");
                                Int32 indexReptCol = ds.Relations.IndexOf("SmplRptsReps");

                                if ( indexEleCol != -1 && indexReptCol != -1 )
                                {
                                    // relate rpt with Elements
                                    BuildElemRepRelation(ds, ds.Relations[indexEleCol], ds.Relations[indexReptCol]);
                                    // get rid of parent
                                    ds.Relations.Remove("SmplRptsElem");
                                    // Relations must go before their table, since a DataTable
                                    // cannot be removed while a relation still uses it.
                                    ds.Relations.Remove("SmplRptsReps");
                                    ds.Tables.Remove("SmplRpts");
                                }
                            } // if ( ds.Tables.Contains("SmplRpts"))
                        }
                        else if ( repTbl.Rows.Count == 0)
                        {
                            // An empty Repeats table is dropped from the DataSet.
                            ds.Tables.Remove(repTbl);
                        }
                    }
                }

                 // Acquire Ident info
                mIGetDataIdent.GetSessionData(ds, mISetupParams);
                // IDENT is only a source: once ResolveIdents has used it through the temporary
                // relation, both are removed, even when the table is empty.
                if (ds.Tables.Contains("IDENT"))
                {
                    DataTable tmpTable = ds.Tables["IDENT"];
                    if (tmpTable.Rows.Count > 0)
                    {
                        // The relation exists only so ResolveIdents can reach ident rows from
                        // samples.
                        base.AddRelation(ds, "Samples", "AnalysisNo", "IDENT", "AnalysisNo", "SamplesIdents", false);

                        mDiaUtils.ResolveIdents(ds, 0);
                        ds.Relations.Remove("SamplesIdents");
                    }
                    ds.Tables.Remove(tmpTable);
                }

                // Marks every loaded and computed value as unchanged.
                ds.AcceptChanges();

                // In new-samples refresh mode, the highest monitored row ID is stored so
                // GetRefreshData fetches only rows after it; last-sample requests leave it alone.
                if (sp.IsRefreshNewSamplesState )
                {
                   //Acquire recent sample for refresh new data 
                    // not reciving  data for Autoref and Last samples
                    // the refresh ID is set for Manual refresh
                    if (mAcquisitionType  != AcquisitionType.eGetLastSamples)
                    {
                        DataTable dt = new DataTable();
                        IGetDataMonitor monitor = mProviderDia.GetMonitorSample();
                        mRefreshLastID = monitor.GetLastRow(dt,mISetupParams);
                    }
                }
            } 
            catch (DataTierException ex)
            {
                // Every failure, a BSTierException raised inside included, comes out as a
                // BSTierException with this message and the cause as its inner exception.
                throw new BSTierException("Failed getting Session Data", ex);
            }
            catch (BSTierException ex)
            {
                throw new BSTierException("Failed getting Session Data", ex);
            }
            catch (Exception ex)
            {
                throw new BSTierException("Failed getting Session Data", ex);
            }
            return ds;
		}
		#endregion
        #region Methods - Public
        //**********************************************
        public override DataSet GetBrowserData()
        {
            // Builds a new DataSet for the sample list and never touches mDataSet.
            DataSet myDataSet = new DataSet();
            DataTable tmpTable = null;
            try
            {
                
                // Samples are loaded first; type translation, ident resolution and element loading
                // work on that table.
                mIGetDataSample.GetBrowserData(myDataSet, mISetupParams);

                SampleBrowserParam sp = ( SampleBrowserParam) mISetupParams;
               
                // Starting row 0 because this DataSet is always new.
                mDiaUtils.TranslateSampleType(myDataSet,0);
                
                tmpTable = myDataSet.Tables["Samples"];
                // do ident only when some Samples found, 
                if (tmpTable != null && tmpTable.Rows.Count > 0)
                {
                    // Idents are fetched only when samples were found, and they are resolved and
                    // dropped in the same way as in GetData.
                    mIGetDataIdent.GetSessionData(myDataSet, mISetupParams);
                    if (myDataSet.Tables.Contains("IDENT"))
                    {
                        DataTable identTable = myDataSet.Tables["IDENT"];
                        if (identTable.Rows.Count > 0)
                        {
                            base.AddRelation(myDataSet, "Samples", "AnalysisNo", "IDENT", "AnalysisNo", "SamplesIdents", false);

                            mDiaUtils.ResolveIdents(myDataSet, 0);
                            myDataSet.Relations.Remove("SamplesIdents");
                        }
                        myDataSet.Tables.Remove(identTable);
                    }
                }
                else
                {   
                    // With no samples found, the manual filter list is cleared on the shared
                    // parameters.
                    sp.ManualWhereList = null;
                }
                
                // Element browser data is loaded whether or not any samples were found.
                mIGetDataElements.GetBrowserData(myDataSet, mISetupParams);
            }
            catch (DataTierException ex)
            {
                // Only DataTierException is wrapped here; any other exception passes up unchanged.
                throw new BSTierException("Failed getting Browser Data", ex);
            }
            return myDataSet;
        }
        //******************************************
        protected override DataSet GetRefreshData()
        {
            // Stays null, or holds no rows, when nothing new is found, and the method then returns
            // null.
            DataTable newSampTable = null;
            IGetDataMonitor monitor = mProviderDia.GetMonitorSample();

            // Without setup parameters there is nothing to query, so null is returned.
            if (mISetupParams != null)
            {
                SampleBrowserParam sp = ( SampleBrowserParam) mISetupParams;
                // Get recent samples
                if (!( sp.IsRefreshNewSamplesState) )
                {
                    // Date mode: the refresh date range is reset and the browser query run again,
                    // and its Samples table counts as the new samples.
                    sp.InitRefreshStartEndDates();
                    
                    DataSet ds = GetBrowserData();
                    newSampTable  = ds.Tables["Samples"];
                }
                else
                {
                    // The first refresh in ID mode only records the current last row ID and
                    // returns null, so samples that already exist are never treated as new.
                    if (mRefreshLastID == -1)
                    {
                        DataTable dt = new DataTable();
                        mRefreshLastID =  monitor.GetLastRow(dt,mISetupParams);
                        // Null tells the caller that no data was loaded.
                        return null;
                    }
                    newSampTable = new DataTable();
                    DataTable dtMax = new DataTable();
                    // Rows between the stored ID and this maximum are the new ones; for a stored
                    // ID of 120 and a maximum of 125, that range is read.
                    int maxID = monitor.GetLastRow(dtMax,mISetupParams);
                    if(maxID > mRefreshLastID)
                    {
                        // The stored ID moves ahead only when the range returned rows, so an empty
                        // read is tried again next time.
                        int numRows = monitor.GetDataRowRange(newSampTable, mISetupParams, mRefreshLastID, maxID);
                        if (numRows > 0)
                        {
                             // Moving to maxID keeps the next refresh from reading these rows
                             // again.
                             mRefreshLastID = maxID;
                        }
                    }
                }    
                         
                // got more samples - rebuild the worklist and then  call Session
                if (newSampTable != null && newSampTable.Rows.Count > 0)
                {
                    // The new sample IDs become the worklist that GetData then loads, under
                    // whatever acquisition type is set.
                    sp.SampleIDs = mDiaUtils.BuildSampleIDList(newSampTable, mIdColName );
                    if ( sp.SampleIDs != null && sp.SampleIDs.Count > 0)
                    	return GetData();
                }
            }//if (mISetupParams != null)
            return null;
        }
        //***************************************************
		public override void EstablishProvider(DBConnection dbCon)
		{
			// note dbCon is unused
			mProviderDia = new ProviderDia();
			if (mProviderDia == null)
			{
				throw new BSTierException("Failed to get a valid database provider");
			}
		}
		//**********************************************
		public override ProviderType[] GetProviderList()
		{
			// Only the MS Access provider type is offered.
			ProviderType [] myProviderArray = new ProviderType[1];
			myProviderArray[0] = ProviderType.eMsAccess;

			return myProviderArray;
		}
        //**********************************************
        public override InstrumentInfo GetInstrumentInfo()
        {
            // The client name is filled in at each call from the base tier info, so the shared
            // InstrumentInfo object is updated in place.
            mInstrumentInfo.ClientName = base.BSTierInfoRef.CompanyName;
            return mInstrumentInfo;
        }
        //********************************
        public override void TestConnection()
        {
            // Throws if EstablishProvider has not run, since mProviderDia is still null then.
            IGenPurpose  genPurpose = mProviderDia.GetGenPurpose();
            
            try
            {
                // A DataTierException is rethrown as a BSTierException that carries only its
                // message, with no inner exception.
                genPurpose.TestConnection();
            }
            catch(DataTierException ex)
            {   throw new BSTierException(ex.Message);  }
        }
		#endregion
	}
}
