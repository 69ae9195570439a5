using System.Data.SqlClient;
using Topos.TPDataTier;
using Sherpa.DataTierInterface;


namespace EvleVo.Data
{
    /// <summary>
    /// Hands out one data-tier object per data type. Each object is bound to this provider's
    /// connection and carries the provider's setting for restricting connection error messages.
    /// </summary>
    public class ProviderDia : ProviderSQLServer, ITopos
    {
        // Strong-references to each of the data-providers
        private IGetData iGetData;

        /// <summary>
        /// Default constructor
        /// </summary>
        public ProviderDia()
        {
        }

        /// <summary>
        /// Provides an instance of the data provider for Samples
        /// </summary>
        /// <returns>Instance of the Data Provider for Samples</returns>
        public IGetData GetSample()
        {
            // Do not return reference to interface if
            //    no connection 
            if( this.Connection != null )
            {
                // A new provider is built on every call. The field keeps only the most recently
                // returned object, so a caller that needs its object later must hold its own
                // reference.
                iGetData = new SampleSQL( this.Connection );

                // Indicates appropriate level of encryption
                iGetData.RestrictConnectionErrorMsg = this.IsCriticalEncryption;

                return iGetData; // Return the reference in the interface
            }
            else  // No connection
            {
                // Callers must check for null. A missing connection yields null rather than an
                // exception.
                return null;
            }
        }

        /// <summary>
        /// Provides an instance of the data provider for Sample Repeats
        /// </summary>
        /// <returns>Instance of the Data Provider for Sample Repeats</returns>
        public IGetData GetSampleRepeats()
        {
            // Do not return reference to interface if
            //    no connection 
            if( this.Connection != null )
            {
                // Same pattern as GetSample: a fresh object on each call, and it replaces the one
                // held in the field.
                iGetData = new SQLSampleRepeats( this.Connection );

                // Indicates appropriate level of encryption
                iGetData.RestrictConnectionErrorMsg = this.IsCriticalEncryption;

                return iGetData; // Return the reference in the interface
            }
            else  // No connection
            {
                return null;
            }
        }
        
        /// <summary>
        /// Provides an instance of the data provider for Elements
        /// </summary>
        /// <returns>Instance of the Data Provider for Elements</returns>
        public IGetData GetElements()
        {
            // Do not return reference to interface if
            //    no connection 
            if( this.Connection != null )
            {
                // The field is overwritten here too, so the provider from an earlier Get call is
                // no longer held by it.
                iGetData = new ElementSQL( Connection );
                // Indicates appropriate level of encryption
                iGetData.RestrictConnectionErrorMsg = this.IsCriticalEncryption;

                return iGetData; // Return the reference in the interface
            }
            else  // No connection
            {
                return null;
            }
        }

        /// <summary>
        /// Provides an instance of the data provider for Repeats
        /// </summary>
        /// <returns>Instance of the Data Provider for Repeats</returns>
        public IGetData GetRepeats()
        {
            // Do not return reference to interface if
            //    no connection 
            if( this.Connection != null )
            {
                // A fresh RepeatSQL is made per call and shares this provider's connection.
                iGetData = new RepeatSQL( Connection );
                // Indicates appropriate level of encryption
                iGetData.RestrictConnectionErrorMsg = this.IsCriticalEncryption;

                return iGetData; // Return the reference in the interface
            }
            else  // No connection
            {
                return null;
            }
        }

        /// <summary>
        /// Provides an instance of the data provider for Idents
        /// </summary>
        /// <returns>Instance of the Data Provider for Idents</returns>
        public IGetData GetIdents()
        {
            // Do not return reference to interface if
            //    no connection 
            if( this.Connection != null )
            {
                // A fresh IdentSQL is made per call and shares this provider's connection.
                iGetData = new IdentSQL( Connection );
                // Indicates appropriate level of encryption
                iGetData.RestrictConnectionErrorMsg = this.IsCriticalEncryption;

                return iGetData; // Return the reference in the interface
            }
            else  // No connection
            {
                return null;
            }
        }

        /// <summary>
        /// Provides an instance of the data provider for Monitor Sample
        /// </summary>
        /// <returns>Instance of the Data Provider for Monitor Sample</returns>
        public IGetDataMonitor GetMonitorSample()
        {
            // Do not return reference to interface if
            //    no connection 
            if( this.Connection != null )
            {
                // The monitor provider has its own interface type, so it goes into a local and the
                // shared field is left unchanged.
                IGetDataMonitor iGetMonData = new MonitorSampleSQL( Connection );
                // Indicates appropriate level of encryption
                iGetMonData.RestrictConnectionErrorMsg = this.IsCriticalEncryption;

                return iGetMonData; // Return the reference in the interface
            }
            else  // No connection
            {
                return null;
            }
        }

        /// <summary>
        /// Provides an instance of the data provider for 21 CFR
        /// </summary>
        /// <returns>Instance of the Data Provider for 21 CFR</returns>
        public ICFR21 Get21CFR()
        {
            // Always returns null, whether or not a connection exists.
            return null;
        }

        public IJournal GetJournal()
        {
            // Always returns null, whether or not a connection exists.
            return null;
        }

        public IUser GetUser()
        {
            // Always returns null, whether or not a connection exists.
            return null;
        }

        public IGenPurpose GetGenPurpose()
        {
            // Do not return reference to interface if
            //    no connection 
            if( this.Connection != null )
            {
                IGenPurpose iGenPurpose = new GenPurposeSQL( Connection );
                // Indicates appropriate level of encryption
                iGenPurpose.RestrictConnectionErrorMsg = this.IsCriticalEncryption;

                return iGenPurpose; // Return the reference in the interface
            }
            else  // No connection
            {
                return null;
            }

        }
        
    }
}
