using System;
using System.Collections;
using Sherpa.SherpaBSTier;
using Topos.SherpaExceptions;

namespace EvleVo.Data
{
	/// <summary>
	/// A class which created Business Objects 
	/// </summary>
	public class AddInManager : IAddInMgr
	{
        
        /// <summary>
        /// Constructor for the class
        /// </summary>
		public AddInManager()
		{
		}

		/// <summary>
		/// Maps a data type name to its business tier. The name must match an entry from
		/// GetDataTypeList exactly; any other name throws AddInException.
		/// </summary>
		public BSTier GetBSTier( BSTierInfo bsTierInfo)
        {
            BSTier bsTier = null;

            if ( bsTierInfo.DataTypeName.CompareTo("Sample") == 0)
            {
                bsTier = new BSTSample();
            }
            else if ( bsTierInfo.DataTypeName.CompareTo("Monitor") == 0)
            {
                bsTier = new BSTMonitor();
            }
            
            else
            {
                String msg = String.Format("Data Type '{0}' could not be found in Add In '{1}' ",
                    bsTierInfo.DataTypeName, 
                    bsTierInfo.AddInName); 
                throw new AddInException(msg);
            }
            return bsTier;
        }

        /// <summary>
        /// Data types handled by the AddIn, these data types are found in the
        /// addins.xml file.
        /// </summary>
        /// <returns>returns a list of the strings of the data types handled by this AddIn</returns>
        public ArrayList GetDataTypeList()
        {
            // Must stay in step with the branches in GetBSTier.
            ArrayList dataTypeList = new ArrayList();
            dataTypeList.Add("Sample");
            dataTypeList.Add("Monitor");
            return dataTypeList;
        }
        public byte[] GetWhat()
        {
            // placeholder key
            return new byte[48];
        }
	}
}
