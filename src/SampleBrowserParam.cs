/*
 * Holds the sample browser's query settings: method names, quality/version entries, status codes,
 * a date-time selection and element options. It is also saved as a binary-serialized, versioned
 * object. The SQL classes read its lists to build WHERE clauses, and SampleSQL writes the found
 * analysis ids and ManualWhereList back into it. Deserialization reads the version first and picks
 * the date-time format from it. GetObjectData writes the base params last so that older readers
 * still work.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Collections;
using System.Text;
using System.Reflection;
using System.Data;
using Topos.Utility;
using Sherpa.DataTierInterface;
using Topos.TPDataTier;
using Topos.ToposExceptions;
using Sherpa.BSTierInterface;
using Sherpa.SherpaBSTier;

namespace EvleVo.Data
{
    [Serializable]
    public class SampleBrowserParam : BrowserSelectBaseParam, ISerializable
    {
        
        
        /// <summary>
        /// Entries are expected in the form name:vversion; SampleSQL.GetBrowserData splits them at
        /// ":v".
        /// </summary>
        private ArrayList mQualityNames = null;
        /// <summary>
        /// Holds status codes as boxed ints, not names; SmplTypePropAdd converts names on the way
        /// in.
        /// </summary>
        private ArrayList mSampleTypeIds = null;
        private ArrayList mMethodNames = null;
        private DateTimeParams mDateTimeParams = null;
        /// <summary>
        /// Not serialized; after loading it is null until InitElementWhereList runs.
        /// </summary>
        private string mElementWhereList = null;
        private bool mIsElemSubElemOrderDirty = false; 
                                           
        /// <summary>
        /// Written as "SampleBrowserVersion". Version 1 data uses the older date fields, and only
        /// version 3 and later carry base params written by this class.
        /// </summary>
        private int mVersion = 3; // update this when it changes. you cannot remove members to this class
        /// <summary>
        /// Not serialized. C# runs field initializers in the deserializing constructor too, so a
        /// loaded object always starts with true here.
        /// </summary>
        private bool mGetElements = true;

        public SampleBrowserParam()
        {
            mDateTimeParams = new DateTimeParams();
            mQualityNames = new ArrayList();
            mSampleTypeIds = new ArrayList();
            mMethodNames = new ArrayList();
        }
		
        /// <summary>
        /// Streams written by any version must stay readable, so keys are never renamed and older
        /// branches are never removed.
        /// </summary>
        protected SampleBrowserParam(SerializationInfo info, StreamingContext ctxt) : base (info, ctxt)
        {
            int version = (int)info.GetValue("SampleBrowserVersion", typeof(int));

            mMethodNames = (ArrayList)info.GetValue("MethodNames", typeof(ArrayList));
            mQualityNames = (ArrayList)info.GetValue("QualityNames", typeof(ArrayList));
            // The key reads "SampleStyleIds" while the field holds type ids; the key must stay as
            // it is to read existing data.
            mSampleTypeIds = (ArrayList)info.GetValue("SampleStyleIds", typeof(ArrayList));
            mDateTimeParams = new DateTimeParams();
            
            // put the backwardCompatibility first
            if (version == 1)
            {
                string dateSelectType = info.GetString("DateSelectType");
                int daysSelected = info.GetInt32("DaysSelected");
                int weeksSelected = info.GetInt32("WeeksSelected");
                // Version 1 kept only the selection type and counts, so the date-time object is
                // rebuilt from those plus the base start and end dates.
                mDateTimeParams.BackwardCompInit(dateSelectType, daysSelected, weeksSelected, base.StartDate, base.EndDate);
            }
            else
            {
                // do normal day time inifialization
                mDateTimeParams.LoadItems(info);
            }

            // Base params come from this class only in version 3 and later; older data lacks them
            // and the base defaults stay.
            if (version >= 3)
            {
                base.ReadBaseParams(info);
            }
        }
		
        /// <summary>
        /// Keys written here must match those read in the deserializing constructor exactly.
        /// </summary>
        public override void GetObjectData(SerializationInfo info, StreamingContext ctxt)
        {
            base.GetObjectData (info, ctxt);
			
            info.AddValue("SampleBrowserVersion", mVersion);
            info.AddValue("MethodNames", mMethodNames);
            info.AddValue("QualityNames", mQualityNames);
            info.AddValue("SampleStyleIds", mSampleTypeIds);

            // The date-time items go after the version so a reader knows the version before it
            // reads them.
            mDateTimeParams.SaveItems(info);
            // Must be last thing added
            // has to be last to be backward compatible.
            base.SaveBaseParams(info);
        }
        /// <summary>
        /// Returns true because this class reads and writes the base params itself, through
        /// ReadBaseParams and SaveBaseParams.
        /// </summary>
        protected override bool SkipReadSaveBaseParams()
        {
            return true;
        }

        public DateTimeParams RefDateTimeParams
        {
            get
            {
                return mDateTimeParams;
            }
        }

        /// <summary>
        /// Lets the date-time selection compute its range first, then copies it into the StartDate
        /// and EndDate that the SQL parameters use.
        /// </summary>
        public void InitStartEndDates()
        {
            mDateTimeParams.InitStartEndDate();
            this.StartDate = mDateTimeParams.StartDate;
            this.EndDate = mDateTimeParams.EndDate;
        }

        public void InitRefreshStartEndDates()
        {
            // The dates are copied only when refresh params exist and InitStartEndDate returns
            // true; otherwise the current range is kept.
            if (base.RefDateTimeRefreshParams != null &&
                base.RefDateTimeRefreshParams.InitStartEndDate() == true)
            {
                this.StartDate = base.RefDateTimeRefreshParams.StartDate;
                this.EndDate = base.RefDateTimeRefreshParams.EndDate;
            }
        }

        /// <summary>
        /// specifies whether to get Element data while getting sample data
        /// </summary>
        public bool GetElements
        {
            get { return mGetElements; }
            set { mGetElements = value; }
        }


        public ArrayList QualityList
        {
            get { return mQualityNames; }
            set { mQualityNames = value; }
        }
        public ArrayList SampleTypeIdList
        {
            get { return mSampleTypeIds; }
            set { mSampleTypeIds = value; }
        }

        public ArrayList MethodList
        {
            get { return mMethodNames; }
            set { mMethodNames = value; }
        }

        public int SmplTypePropCount()
        {
            int count = 0;
            if (mSampleTypeIds != null)
            {
                    count = mSampleTypeIds.Count;
            }
            return count;
        }
        public void SmplTypePropClear()
        {
            // Unlike the count method, this does not check for null, so it throws if the list was
            // set to null through SampleTypeIdList.
            mSampleTypeIds.Clear();
        }
        public void SmplTypePropAdd(string typename)
        {
            // Unknown names give -1 and are skipped without error, so the list may end up shorter
            // than the names passed in.
            int typeId = DiaUtils.SmplTypeToInt(typename);
            if (typeId != -1)
            {
                mSampleTypeIds.Add(typeId);
            }
        }
        public string[] SmplTypePropList()
        {
            string[] smplTypeNames = new string[mSampleTypeIds.Count];      

            int i = 0;
            // Each entry is unboxed as int, so an entry of another type added through
            // SampleTypeIdList throws InvalidCastException. Codes without a label become null
            // strings.
            foreach (int typeId in mSampleTypeIds)
            {
                smplTypeNames[i++] = DiaUtils.SmplTypeToString(typeId);
            }
            return smplTypeNames;
        }

        public int[] SmplTypePropIDList()
        {
            int[] smplTypeIDs = new int[mSampleTypeIds.Count];      

            int i = 0;
            foreach (int typeId in mSampleTypeIds)
            {
                smplTypeIDs[i++] = typeId;
            }
            return smplTypeIDs;
        }
        

        /// <summary>
        /// Method/Presets
        /// </summary>
        /// <returns>count of the Method/Presets</returns>
        public int MethodPropCount()
        {
            int count = 0;
            if (mMethodNames != null)
            {
                count = mMethodNames.Count;
            }
            return count;
        }
        public void MethodPropClear()
        {
            mMethodNames.Clear();
        }
        public void MethodPropAdd(string method)
        {
            mMethodNames.Add(method);
        }
        public string[] MethodPropList()
        {
            string[] methodNames = new string[mMethodNames.Count];      

            int i = 0;
            foreach (string methodName in mMethodNames)
            {
                methodNames[i++] = methodName;
            }
            return methodNames;
        }

        public int QualityPropCount()
        {
            int count = 0;
            if (mQualityNames != null)
            {
                count = mQualityNames.Count;
            }
            return count;
        }
        public void QualityPropClear()
        {
            mQualityNames.Clear();
        }
        public void QualityPropAdd(string quality)
        {
            mQualityNames.Add(quality);
        }
        public string[] QualityPropList()
        {
            string[] qualityNames = new string[mQualityNames.Count];      

            int i = 0;
            foreach (string qualityName in mQualityNames)
            {
                qualityNames[i++] = qualityName;
            }
            return qualityNames;
        }
        
        /// <summary>
        ///  AnalysisIDs or SampleIDs
        /// </summary>
        /// <returns>Number of Analysis or Sample Ids</returns>
        public int SmplIDPropCount()
        {
            int count = 0;
            if (mSampleTypeIds != null)
            {
                // Returns the number of entries in the base SampleIDs list.
                count = this.SampleIDs.Count;
            }
            return count;
        }

        public int[] SmplIDPropIDList()
        {
            int[] sampleIDs = new int[this.SampleIDs.Count];      

            int i = 0;
            // Every entry in SampleIDs must be a boxed Int32; other numeric types throw
            // InvalidCastException when unboxed here.
            foreach (int anaId in this.SampleIDs)
            {
                sampleIDs[i++] = anaId;
            }
            return sampleIDs;
        }
        #region Element Logic

        public bool IsElemSubElemOrderDirty 
        {
            get
            {
                return mIsElemSubElemOrderDirty;
            }
            set
            {
                mIsElemSubElemOrderDirty = value;
            }
        }


        
        
        public string ElementWhereList
        {
            get { return mElementWhereList;}
            set { mElementWhereList = value;}
        }

        /// <summary>
        /// Rebuilds the element filter from the base element selection each time it is called; it
        /// should be called again after the selection changes.
        /// </summary>
        public void InitElementWhereList()
        {
            ElementSelect elemSubElemSelect = base.GetElemSelect;

            ArrayList elemList = null;
            if( elemSubElemSelect != null &&
                elemSubElemSelect.IsApplySubsetElements )
            {
                elemList = elemSubElemSelect.GetSelectedElements();
            }

            // Cleared first, so when no subset of elements is applied the filter is null, not left
            // over from an earlier call.
            mElementWhereList = null;
            if (elemList != null)
            {
                mElementWhereList = AddInUtils.BuildWhereListStr(elemList);
            }
        }


        /// <summary>
        ///  Used to write serialized param object
        /// </summary>
        /// <param name="stream">
        ///     Handle where to write serialized param object
        /// </param>
        public override void Save(Stream stream)
        {
            // BinaryFormatter calls GetObjectData, so everything listed there is written,
            // including base params and date-time items.
            try
            {
                // Create a formatter
                BinaryFormatter bFormatter = new BinaryFormatter();

                // Write the actual instance
                bFormatter.Serialize(stream, this);
            }
            catch (SerializationException ser)
            {
                throw new BSTierException("Failed Saving Session Query params", ser);
            }
            catch (TargetInvocationException tie)
            {
                throw new BSTierException("Failed Saving Session Query params", tie);
            }
            catch (SystemException se)
            {
                // SerializationException is a SystemException, so the specific catches above must
                // stay before this one.
                throw new BSTierException("Failed Saving Session Query Params", se);
            }

        }

        #endregion
        
    }


}
