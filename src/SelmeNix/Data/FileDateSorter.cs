using System;
using System.IO;
using System.Collections;

using Sherpa.SherpaBSTier;
using Sherpa.BSTierInterface;
using Topos.ToposExceptions;

namespace SelmeNix.Data
{
	/// <summary>
	/// This class is use for comparing Date in a sorted list.
	/// </summary>
	public class FileDateSorter:IComparer
	{
		/// <summary>
		/// Orders file paths by last write time, oldest first; a path that does not exist gets a
		/// fixed default time from File.GetLastWriteTime and sorts first.
		/// </summary>
		int IComparer.Compare(object x, object y)
		{
			// Compare the LastWriteTime
			string xSt = (string) x;
			string ySt = (string) y;

			DateTime xTime = File.GetLastWriteTime(xSt);
			DateTime yTime = File.GetLastWriteTime(ySt);

            return xTime.CompareTo(yTime);
		}
	}


    /// <summary>
    /// Add-in manager that creates the business tiers of this module.
    /// </summary>
    public class AddInManager : Sherpa.SherpaBSTier.IAddInMgr
    {
        public AddInManager()
        {
        }

        //
        // Return the BSTier object that was requested for the data type
        // named in bsTierInfo.
        //
        public BSTier GetBSTier(BSTierInfo bsTierInfo)
        {
            BSTier ret = null;

            // The names here must match the list from GetDataTypeList exactly; a name not in that
            // list returns null.
            if (bsTierInfo.DataTypeName.CompareTo("Samples File") == 0)
            {
                ret = new BSTSamplesFile(); 
            }           
            else if(bsTierInfo.DataTypeName.CompareTo("Monitor") == 0)
            {
                ret = new BSTMonitor();
            }
            
            return ret;
        }                   

        public ArrayList GetDataTypeList()
        {
            // The host shows these names and passes them back to GetBSTier, so the two lists must
            // stay in step.
            ArrayList ret = new ArrayList();

            ret.Add("Samples File");
            ret.Add("Monitor");
            
            return ret;
        }       
       
        public byte[] GetWhat()
        {
            byte[] what = {0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 
			 				  0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 
							  0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 
							  0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 
							  0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 
							  0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 
							  0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 
							  0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00};

            return what;
        }
    }
}
