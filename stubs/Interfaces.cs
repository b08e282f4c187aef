// Stands in for the host program's libraries Sherpa.DataTierInterface and Sherpa.BSTierInterface.
using System.Data;
using System.IO;
using Sherpa.BSTierInterface;

namespace Sherpa.DataTierInterface
{
	public interface IGetData
	{
		void GetBrowserData(DataSet dataSet, ISetupParams setupParam);
		void GetSessionData(DataSet dataSet, ISetupParams setupParam);
		bool RestrictConnectionErrorMsg { get; set; }
	}

	public interface IGenPurpose
	{
		void TestConnection();
		bool RestrictConnectionErrorMsg { get; set; }
	}
}

namespace Sherpa.BSTierInterface
{
	public interface ISetupParams
	{
		void Save(Stream stream);
	}

	public interface IMonitorBrowser
	{
		void MonitorSaveBrParams(DataSet dataSet);
	}

	/// <summary>
	/// The host's archive settings for monitored files.
	/// </summary>
	public class MonitorFileParams
	{
		public enum NewArchFilenameRate { always, perHour, perDay, perWeek, perMonth }
		public enum ArchDateLoc { before_filename, after_filename }

		public bool IsArchive;
		public bool IsDeleteFile;
		public bool IsApplyDate;
		public string ArchivePath;
		public string ArchiveDateFormat;
		public NewArchFilenameRate NewArchFilename_Rate;
		public ArchDateLoc ArchDateAppendLoc;
	}
}
