using Sherpa.SherpaDataTier;
using Sherpa.SherpaBSTier;
using Topos.ToposDataTier;
using Topos.ToposTypes;

namespace SelmeNix.Data
{
	//---------------------------
	// Claim
	//---------------------------
	public class GroupClaim : BSClaim
	{
		//---------------------------
		// Data
		//---------------------------
		public BSGroupClaimPersonLink GroupClaimPersonLink;
		/// <summary>
		/// Only the table name is set here; any other setup comes from whatever BSClaim does.
		/// </summary>
		public GroupClaim()
		{
			// The record is stored in the group claim table.
			Table = "tblGroupClaim";
		}
	}
}
