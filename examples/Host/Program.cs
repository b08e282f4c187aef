// Example host: does the host program's part for one data type of the add-in, from connect
// through setup to session data, and prints the tables. For "Monitor" it hands in a monitor that
// prints what it is given, and then archives and deletes the files read.
//   Host <data type> <connection file> [file extension] [archive folder]
using System;
using System.Data;
using System.IO;
using Sherpa.BSTierInterface;
using Sherpa.SherpaBSTier;
using SelmeNix.Data;
using Topos.Globals;
using Topos.TPDBConnection;

class PrintingMonitor : IMonitorBrowser
{
	public void MonitorSaveBrParams(DataSet dataSet)
	{
		Console.WriteLine("Monitor was handed the browser data: {0} Samples rows", dataSet.Tables["Samples"].Rows.Count);
	}
}

static class Program
{
	[STAThread]
	static int Main(string[] args)
	{
		AddInManager addInManager = new AddInManager();
		foreach (string dataType in addInManager.GetDataTypeList())
			Console.WriteLine("Data type: " + dataType);
		if (args.Length < 2)
		{
			Console.WriteLine("Usage: Host <data type> <connection file> [file extension] [archive folder]");
			return 1;
		}

		BSTier bsTier = addInManager.GetBSTier(new BSTierInfo(args[0]));
		if (bsTier == null)
		{
			Console.WriteLine("No such data type: " + args[0]);
			return 1;
		}
		string fileExt = args.Length > 2 ? args[2] : Path.GetExtension(args[1]).TrimStart('.');
		bsTier.MonitorBrowser = new PrintingMonitor();
		bsTier.Connect(new DBConFile(args[1], fileExt));
		bsTier.TestConnection();
		FileParams fileParams = (FileParams)bsTier.NewSetupParams();
		if (!bsTier.Setup())
		{
			Console.WriteLine("Setup cancelled");
			return 0;
		}

		DataSet dataSet = bsTier.GetSessionData(AcquisitionType.NORMAL);
		foreach (DataTable table in dataSet.Tables)
		{
			Console.WriteLine("== {0} ({1} rows)", table.TableName, table.Rows.Count);
			foreach (DataColumn col in table.Columns)
				Console.Write(col.ColumnName + "\t");
			Console.WriteLine();
			foreach (DataRow row in table.Rows)
				Console.WriteLine(string.Join("\t", row.ItemArray));
		}

		FileArchive fileArchive = bsTier.GetDepSessionObject() as FileArchive;
		if (fileArchive != null)
		{
			MonitorFileParams monitorFileParams = new MonitorFileParams();
			monitorFileParams.IsArchive = true;
			monitorFileParams.IsDeleteFile = true;
			monitorFileParams.IsApplyDate = true;
			monitorFileParams.ArchivePath = args.Length > 3 ? args[3] : Path.Combine(Path.GetDirectoryName(Path.GetFullPath(args[1])), "archive");
			monitorFileParams.ArchiveDateFormat = "_yyyyMMdd";
			monitorFileParams.ArchDateAppendLoc = MonitorFileParams.ArchDateLoc.after_filename;
			monitorFileParams.NewArchFilename_Rate = MonitorFileParams.NewArchFilenameRate.perDay;
			Directory.CreateDirectory(monitorFileParams.ArchivePath);
			fileArchive.UpdateMonitorFileParams(monitorFileParams);
			foreach (string file in fileParams.GetFileList)
			{
				fileArchive.ArchiveFile(file);
				fileArchive.DeleteFile(file);
				Console.WriteLine("Archived and deleted " + file);
			}
		}
		return 0;
	}
}
