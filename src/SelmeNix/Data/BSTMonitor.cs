using Sherpa.BSTierInterface;

namespace SelmeNix.Data
{
	/// <summary>
	/// Business tier of the Monitor data type: sample files chosen through the monitor browser,
	/// whose files are then archived through its FileArchive.
	/// </summary>
	public class BSTMonitor : BSTSamplesFile
	{
		FileArchive mFileArchive;

		protected override ISetupParams EstablishSetupParams()
		{
			this.mFileParams = new MonitorBrowserParam();
			this.mISetupParams = mFileParams;
			return mFileParams;
		}

		protected override BrowserSelectionDlg CreateBrowserSelectDlg()
		{
			return new MonitorBrowserDlg(this, mFileParams, MonitorBrowser);
		}

		protected override void EstablishDepSessionObjects()
		{
			mFileArchive = new FileArchive();
		}

		public override object GetDepSessionObject()
		{
			return mFileArchive;
		}
	}
}
