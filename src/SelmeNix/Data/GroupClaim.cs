/*
 * Extends BSClaim with a public GroupClaimPersonLink field, which stays null until assigned.
 */
using Sherpa.SherpaBSTier;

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
		public GroupClaim()
		{
			// Each new instance starts with the inherited Table value "tblGroupClaim".
			Table = "tblGroupClaim";
		}
	}
}
