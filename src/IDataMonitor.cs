/*
 * Declares two contracts used by the monitor code: one for fetching sample rows by ID range and
 * clearing cached SQL, and one for owning a replaceable column filter list.
 */
using System.Data;
using Sherpa.BSTierInterface;
using Sherpa.SherpaBSTier;

namespace EvleVo.Data
{
    public interface IGetDataMonitor
    {
        int GetLastRow(DataTable tbl, ISetupParams brParam);
        int GetRowCount(DataTable tbl, ISetupParams brParam, int fromID);
        int GetDataRowRange(DataTable tbl, ISetupParams brParam, int fromID, int toID);
        void ClearSQLStatments();
    	bool RestrictConnectionErrorMsg { get; set; }
    }
	
	public interface IMonitorParam
	{
    	ColFilterList FilterList { get; }
    	void DeleteFilterList();
		ColFilterList GetNewFilterList();
	}
}
