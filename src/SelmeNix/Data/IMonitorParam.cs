/*
 * Declares a contract that exposes a ColFilterList and methods to delete it or get a new one.
 */
using Sherpa.SherpaBSTier;

namespace SelmeNix.Data
{
	//---------------------------
	// IMonitorParam
	//---------------------------
	public interface IMonitorParam
	{
		ColFilterList FilterList{get;}
		//-------------------------
		void DeleteFilterList();
		ColFilterList GetNewFilterList();
	}
}
