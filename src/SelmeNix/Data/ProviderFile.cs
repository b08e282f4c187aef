/*
 * Hands out data-access objects for the file named by the inherited Connection string, each built
 * on that same path and given the inherited IsCriticalEncryption flag as its
 * RestrictConnectionErrorMsg setting.
 */
using Sherpa.DataTierInterface;
using Topos.TPDataTier;
using Topos.TPDBConnection;

namespace SelmeNix.Data
{
	public class ProviderFile : ProviderFileTxt
	{
		public ProviderFile()
		{
		}

		public string GetFilename
		{
			get 
			{
				return base.Connection;
			}
		}

		public IGetData GetSampleFile()
		{
			// With no Connection set, each factory returns null instead of an object, so callers
			// must check the result.
			if (base.Connection != null)
			{
				IGetData iGetData = new SampleFile(base.Connection);
				iGetData.RestrictConnectionErrorMsg = base.IsCriticalEncryption;
				return iGetData;
			}
			else
				return null;
		}

		public IGetData GetSampleXMLFile()
		{
			if (base.Connection != null)
			{
				IGetData iGetData = new SampleXMLFileSess(base.Connection);
				iGetData.RestrictConnectionErrorMsg = base.IsCriticalEncryption;
				return iGetData;
			}
			else
				return null;
		}

		public IGenPurpose GetGenPurpose()
		{
			if (base.Connection != null)
			{
				IGenPurpose iGenPurpose = new GenPurposeTxtFile(base.Connection);
				iGenPurpose.RestrictConnectionErrorMsg = base.IsCriticalEncryption; 
				return iGenPurpose;
			}
			else
				return null;
		}
	}
}
