/*
 * Test helpers that drive a business tier the way the host does. Connect picks the tier by data
 * type through AddInManager, connects it to a file and takes its setup parameters. Browse then
 * lists the files and builds the browser data, and Select marks sample keys for a later
 * GetSessionData call.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using SelmeNix.Data;
using Sherpa.SherpaBSTier;
using Topos.TPDBConnection;

namespace Tests
{
	/// <summary>Drives a business tier as the host does, on the files under data/.</summary>
	static class Helpers
	{
		public static string Data(string name)
		{
			return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", name);
		}

		public static BSTier Connect(string dataType, string ext, string connection, out FileParams fileParams)
		{
			BSTier bsTier = new AddInManager().GetBSTier(new BSTierInfo(dataType));
			bsTier.Connect(new DBConFile(connection, ext));
			// The cast also holds for the Monitor tier, whose parameters are a
			// MonitorBrowserParam.
			fileParams = (FileParams)bsTier.NewSetupParams();
			return bsTier;
		}

		/// <summary>Connects, chooses the files as SelectFiles would and browses them.</summary>
		public static BSTier Browse(string ext, out FileParams fileParams, out DataSet browser, params string[] files)
		{
			// files[0] doubles as the connection, so at least one file is needed.
			BSTier bsTier = Connect("Samples File", ext, Data(files[0]), out fileParams);
			fileParams.IsXML = ext == "XML";
			foreach (string file in files)
				fileParams.FileListAdd(Data(file));
			browser = bsTier.GetBrowserData();
			return bsTier;
		}

		public static void Select(FileParams fileParams, params int[] keys)
		{
			foreach (int key in keys)
				fileParams.SampleIDs.Add(key);
		}

		public static object[] Column(DataTable table, string col)
		{
			return table.Rows.Cast<DataRow>().Select(r => r[col]).ToArray();
		}
	}
}
