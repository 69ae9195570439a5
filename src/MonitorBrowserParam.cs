/*
 * Extends the sample browser params with a column filter list and custom binary serialization, so
 * both are saved and restored together. FilterList creates the list lazily, GetNewFilterList
 * replaces it and DeleteFilterList drops it. On serialization a missing or empty list is written
 * as null. Save wraps formatter failures in BSTierException.
 */
using System;
using Sherpa.SherpaBSTier;
using Topos.ToposExceptions;

namespace EvleVo.Data
{
    [Serializable()]
    public class MonitorBrowserParam : SampleBrowserParam, IMonitorParam, System.Runtime.Serialization.ISerializable
    {
        int mVersion = 1;
        ColFilterList mFilterList;

        public MonitorBrowserParam()
        {
        }

        /// <summary>
        /// Reads the version entry without keeping its value. The FilterList entry must exist,
        /// which GetObjectData always writes, and it may restore as null.
        /// </summary>
        protected MonitorBrowserParam(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext ctxt)
            : base(info, ctxt)
        {
            info.GetInt32("MonitorBrowserVersion");
            mFilterList = (ColFilterList)info.GetValue("FilterList", typeof(ColFilterList));
        }
        
        public override void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext ctxt)
        {
            base.GetObjectData(info, ctxt);

            info.AddValue("MonitorBrowserVersion", mVersion);

            // Writing an empty list also resets the field to null, so the next FilterList call
            // hands out a fresh list instead of the old empty one.
            if (mFilterList != null && mFilterList.Count > 0)
            {
                info.AddValue("FilterList", mFilterList);
            }
            else
            {
                mFilterList = null;
                info.AddValue("FilterList", null);
            }
        }

        public ColFilterList FilterList
        {
            get
            {
                if (mFilterList == null)
                {
                    mFilterList = new ColFilterList();
                }

                return mFilterList;
            }
        }

        public void DeleteFilterList()
        {
            mFilterList = null;
        }

        public ColFilterList GetNewFilterList()
        {
            // Replaces any existing list, so references obtained earlier from FilterList no longer
            // reach this object.
            return mFilterList = new ColFilterList();
        }

        public override void Save(System.IO.Stream stream)
        {
            try
            {
                System.Runtime.Serialization.Formatters.Binary.BinaryFormatter formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
                formatter.Serialize(stream, this);
            }
            catch (System.Runtime.Serialization.SerializationException serialExcpt)
            {
                throw new BSTierException("Failed Saving Session Query params", serialExcpt);
            }
            catch (System.Reflection.TargetInvocationException targetExcpt)
            {
                throw new BSTierException("Failed Saving Session Query params", targetExcpt);
            }
            catch (System.SystemException excpt)
            {
                throw new BSTierException("Failed Saving Session Query Params", excpt);
            }
        }
    }
}
