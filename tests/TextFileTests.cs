/*
 * Checks the Samples File tier on the text files a.ADE and b.ADE. It covers the add-in's data
 * types, the connection test and browsing. It also covers loading selected sample lines as
 * singles-as-samples or singles-as-repeats, with element subset and order, acquisition types and
 * saved parameters. Sample keys passed to Select are the LinePos values the browser lists, and
 * TypeListLookups and MakeDataTbl are exercised directly, without a tier.
 */
using System.Data;
using System.IO;
using System.Linq;
using SelmeNix.Data;
using Sherpa.SherpaBSTier;
using Topos.DatabaseTypes;
using Topos.Globals;
using Topos.TPDataTier;
using Topos.ToposExceptions;
using LocalTPDataTier;
using Xunit;
using static Tests.Helpers;

namespace Tests
{
	public class TextFileTests
	{
		[Fact]
		public void AddInListsItsDataTypesAndMakesTheirTiers()
		{
			AddInManager addIn = new AddInManager();
			Assert.Equal(new object[] { "Samples File", "Monitor" }, addIn.GetDataTypeList().ToArray());
			Assert.IsType<BSTSamplesFile>(addIn.GetBSTier(new BSTierInfo("Samples File")));
			Assert.IsType<BSTMonitor>(addIn.GetBSTier(new BSTierInfo("Monitor")));
			// A name that is not an exact data type gives null, not an exception.
			Assert.Null(addIn.GetBSTier(new BSTierInfo("Samples")));
		}

		[Fact]
		public void ConnectionIsTestedThroughTheFileProvider()
		{
			FileParams fileParams;
			BSTier bsTier = Connect("Samples File", "ADE", Data("a.ADE"), out fileParams);
			Assert.Equal(new[] { ProviderType.TXTFILE }, bsTier.GetProviderList());
			bsTier.TestConnection();
			// Connecting to a missing file does not throw; only TestConnection reports it.
			bsTier = Connect("Samples File", "ADE", Data("missing.ADE"), out fileParams);
			Assert.Throws<BSTierException>(() => bsTier.TestConnection());
		}

		[Fact]
		public void BrowseListsEachSingleAndAverageByItsLineCountAcrossFiles()
		{
			FileParams fileParams;
			DataSet browser;
			Browse("ADE", out fileParams, out browser, "a.ADE", "b.ADE");
			DataTable samples = browser.Tables["Samples"];
			// Positions count within each file, as GetEOFLineCnt shows: a.ADE ends at 12 and b.ADE
			// at 19.
			Assert.Equal(new object[] { 3, 4, 5, 8, 9, 10, 15, 16, 17, 19 }, Column(samples, "LinePos"));
			Assert.Equal(new object[] { "Single", "Single", "Average" }, Column(samples, "Type").Take(3));
			Assert.Equal(new object[] { "a.ADE", "b.ADE" }, Column(samples, "Filename").Distinct());
			Assert.Equal("ID-S4", samples.Rows[9]["SampleId"]);
			Assert.Equal(new object[] { "Fe", "Cu", "Zn" }, fileParams.GetElemSelect.Elements.ToArray());
			Assert.Equal(12, fileParams.GetEOFLineCnt(Data("a.ADE")));
			Assert.Equal(19, fileParams.GetEOFLineCnt(Data("b.ADE")));
			// Position 18 is not a sample row; the type list shows it as StdDev.
			Assert.Equal(18, fileParams.FindType("StdDev", 18));
		}

		[Fact]
		public void SinglesAsSamplesGiveEachSelectedLineWithItsElements()
		{
			FileParams fileParams;
			DataSet browser;
			BSTier bsTier = Browse("ADE", out fileParams, out browser, "a.ADE", "b.ADE");
			// 5 and 19 are averages, 15 and 16 singles; in this default mode each selected line
			// becomes its own sample row.
			Select(fileParams, 5, 15, 16, 19);
			DataSet session = bsTier.GetSessionData(AcquisitionType.NORMAL);

			DataTable samples = session.Tables["Samples"], elements = session.Tables["Elements"];
			Assert.Equal(new object[] { "Average", "Single", "Single", "Average" }, Column(samples, "Type"));
			Assert.Equal(new object[] { "S1", "S3", "S3", "S4" }, Column(samples, "SampleName"));
			Assert.Equal(new object[] { 1.2, 0.6, 0.011, 3.1, 2.5, 0.05, 3.3, 2.7, 0.07, 4.2, 3.6, 0.001 }, Column(elements, "Result"));
			// Only two element rows carry a flag, one of them the last, Zn of S4; all others are
			// DBNull.
			Assert.Equal(new object[] { "<", "<" }, Column(elements, "Flag").Where(f => f != System.DBNull.Value));
			Assert.Equal("<", elements.Rows[11]["Flag"]);
			Assert.Equal(new object[] { "Fe", "Cu", "Zn" }, Column(elements, "Element").Take(3));
			Assert.Equal(new object[] { "%", "ppm", "ppm" }, Column(elements, "Units").Take(3));
			// No Singles table is made in this mode.
			Assert.False(session.Tables.Contains("Singles"));
			// Row 2 is the second S3 single, whose own elements are reached through the Elements
			// relation.
			Assert.Equal(new object[] { 3.3, 2.7, 0.07 }, samples.Rows[2].GetChildRows("Elements").Select(r => r["Result"]));
		}

		[Fact]
		public void SinglesAsRepeatsGoUnderTheirAverageWithItsDeviations()
		{
			FileParams fileParams;
			DataSet browser;
			BSTier bsTier = Browse("ADE", out fileParams, out browser, "a.ADE", "b.ADE");
			Select(fileParams, 5, 10, 15, 17, 19);	// 15 is a single: repeat mode passes it over.
			fileParams.SingleType = SampleBrowserParam.SingleTypeEnum.SingleAsRepeat;
			DataSet session = bsTier.GetSessionData(AcquisitionType.NORMAL);

			DataTable samples = session.Tables["Samples"], elements = session.Tables["Elements"];
			// One sample per selected average: S1 from 5, S2 from 10, S3 from 17, S4 from 19.
			Assert.Equal(new object[] { "S1", "S2", "S3", "S4" }, Column(samples, "SampleName"));
			Assert.Equal(new object[] { 1.2, 0.6, 0.011 }, samples.Rows[0].GetChildRows("Elements").Select(r => r["Result"]));
			Assert.Equal(new object[] { 0.14, 0.15, 0.0014, 0.24, 0.25, 0.0024, 0.34, 0.35, 0.0034 }, Column(elements, "StdDev").Take(9));
			// RelStdDev is checked as held, not worked out: 0.15 / 0.6 would give 25, not 23.6.
			Assert.Equal(new object[] { 11.7, 23.6, 12.9 }, Column(elements, "RelStdDev").Take(3));
			// Row 6 is Fe of S3, which has no relative deviation.
			Assert.Equal(System.DBNull.Value, elements.Rows[6]["RelStdDev"]);
			DataRow cuS1 = elements.Rows[1];
			// SingleNum counts the singles of one average from 1.
			Assert.Equal(new object[] { 1, 2 }, cuS1.GetChildRows("Singles").Select(r => r["SingleNum"]));
			Assert.Equal(new object[] { 0.5, 0.7 }, cuS1.GetChildRows("Singles").Select(r => r["Result"]));
			Assert.Equal(new object[] { 3.1, 3.3 }, elements.Rows[6].GetChildRows("Singles").Select(r => r["Result"]));
			// Row 9 is Fe of S4, which has no singles before it.
			Assert.Empty(elements.Rows[9].GetChildRows("Singles"));
			Assert.Equal("<", session.Tables["Singles"].Rows[2]["Flag"]);
		}

		[Fact]
		public void ElementSubsetAndOrderApplyOnLoad()
		{
			FileParams fileParams;
			DataSet browser;
			BSTier bsTier = Browse("ADE", out fileParams, out browser, "a.ADE", "b.ADE");
			Select(fileParams, 5, 19);
			ElementSelect elemSelect = fileParams.GetElemSelect;
			elemSelect.IsApplySubsetElements = true;
			// Selection order does not matter; elements keep the file order Fe, Zn until an
			// element order is applied.
			elemSelect.SelectElement("Zn");
			elemSelect.SelectElement("Fe");
			DataSet session = bsTier.GetSessionData(AcquisitionType.NORMAL);
			Assert.Equal(new object[] { "Fe", "Zn", "Fe", "Zn" }, Column(session.Tables["Elements"], "Element"));

			fileParams.GetElemOrder.IsApplyElemOrder = true;
			fileParams.GetElemOrder.Order.AddRange(new[] { "Zn", "Cu", "Fe" });
			fileParams.SingleType = SampleBrowserParam.SingleTypeEnum.SingleAsRepeat;
			session = bsTier.GetSessionData(AcquisitionType.NORMAL);
			// The order Zn, Cu, Fe applies to the two selected elements, and to the Singles rows
			// too.
			Assert.Equal(new object[] { "Zn", "Fe", "Zn", "Fe" }, Column(session.Tables["Elements"], "Element"));
			Assert.Equal(new object[] { "Zn", "Fe", "Zn", "Fe" }, Column(session.Tables["Singles"], "Element"));
			// The first two results are Zn, then Fe, of S1.
			Assert.Equal(new object[] { 0.011, 1.2 }, session.Tables["Elements"].Rows.Cast<DataRow>().Take(2).Select(r => r["Result"]));
		}

		[Fact]
		public void AcquisitionTypesLoadAddToOrAreRefused()
		{
			FileParams fileParams;
			DataSet browser;
			BSTier bsTier = Browse("ADE", out fileParams, out browser, "a.ADE");
			Select(fileParams, 5);
			// OPENFILE needs an existing session, and the cast value 9 is refused as well.
			Assert.Throws<BSTierException>(() => bsTier.GetSessionData(AcquisitionType.OPENFILE));
			Assert.Throws<BSTierException>(() => bsTier.GetSessionData((AcquisitionType)9));

			DataSet session = bsTier.GetSessionData(AcquisitionType.NORMAL);
			Assert.Same(session, bsTier.GetSessionData(AcquisitionType.OPENFILE));
			// Selecting 5 gives one row per load, so two rows means OPENFILE added the selection
			// again into the same set.
			Assert.Equal(2, session.Tables["Samples"].Rows.Count);
			// Once a session exists, browsing is refused.
			Assert.Throws<BSTierException>(() => bsTier.GetBrowserData());

			fileParams.GetElemSelect.IsApplySubsetElements = true;
			fileParams.GetElemSelect.SelectElement("Cu");
			Assert.Same(session, bsTier.GetSessionData(AcquisitionType.ANALYSIS));
			Assert.Equal(new object[] { "Cu" }, fileParams.GetElemSelect.Elements.ToArray());
			// CORRELATION builds a new DataSet instead.
			Assert.NotSame(session, bsTier.GetSessionData(AcquisitionType.CORRELATION));
		}

		[Fact]
		public void SavedParamsReopenAndRequery()
		{
			FileParams fileParams;
			DataSet browser;
			BSTier bsTier = Browse("ADE", out fileParams, out browser, "a.ADE", "b.ADE");
			Select(fileParams, 10, 17);
			fileParams.SingleType = SampleBrowserParam.SingleTypeEnum.SingleAsRepeat;
			MemoryStream stream = new MemoryStream();
			fileParams.Save(stream);

			bsTier = Connect("Samples File", "ADE", Data("a.ADE"), out fileParams);
			stream.Position = 0;
			// The saved parameters replace those of the new connection: file and line count are
			// b.ADE's, not a.ADE's.
			FileParams reopened = (FileParams)bsTier.OpenSetupParams(stream);
			Assert.Equal(new object[] { Data("b.ADE"), 19 }, new object[] { reopened.Filename, reopened.LineCnt });
			DataSet session = bsTier.GetSessionData(AcquisitionType.NORMAL);
			Assert.Equal(new object[] { "S2", "S3" }, Column(session.Tables["Samples"], "SampleName"));
			// S3 has the two singles 15 and 16 with three elements each, 6 rows, so the other 6
			// belong to S2.
			Assert.Equal(12, session.Tables["Singles"].Rows.Count);
			// Bytes that are not saved parameters are refused with a BSTierException.
			Assert.Throws<BSTierException>(() => bsTier.OpenSetupParams(new MemoryStream(new byte[] { 1, 2, 3 })));

			// A type that the parameters don't hold is refused, not created.
			reopened.GetFileList.Add(new System.Version(1, 0));
			stream = new MemoryStream();
			reopened.Save(stream);
			stream.Position = 0;
			Assert.Throws<BSTierException>(() => bsTier.OpenSetupParams(stream));
		}

		[Fact]
		public void TypeListLookups()
		{
			FileParams fileParams = new FileParams();
			// Clearing first leaves exactly the six types added, at positions 1 to 6.
			fileParams.TypeListClear();
			foreach (string type in new[] { "Header_1", "Header_2", "Single", "Single", "Average", "StdDev" })
				fileParams.TypeListAdd(type);
			// FindType looks back from the position given: from 5 it finds Header_1 at 1.
			Assert.Equal(1, fileParams.FindType("Header_1", 5));
			// A position past the sixth gives -1, as does a type not in the list.
			Assert.Equal(-1, fileParams.FindType("Header_1", 7));
			Assert.Equal(-1, fileParams.FindType("RelStdDev", 6));
			// From the Average at 5, FindFirstSingle walks back over the run of singles to 3;
			// starting on the single at 4 gives -1.
			Assert.Equal(3, fileParams.FindFirstSingle("Single", 5));
			Assert.Equal(-1, fileParams.FindFirstSingle("Single", 4));
			string type2;
			// GetNextType returns the position after the one given, with its type; after the last
			// there is none.
			Assert.Equal(2, fileParams.GetNextType(out type2, 1));
			Assert.Equal("Header_2", type2);
			Assert.Equal(-1, fileParams.GetNextType(out type2, 6));
		}

		[Fact]
		public void MakeDataTblFillsInColumnOrderOrByName()
		{
			DataTable table = new DataTable("T");
			MakeDataTbl sequential = new MakeDataTbl(table);
			sequential.AddCol("Name", "System.String", true);
			sequential.AddCol("Flag", "System.String", true);
			sequential.AddCol("Value", "System.Double", true);
			sequential.NewRecord();
			sequential.AddData("Fe");
			// SkipCol moves past Flag without a value, leaving DBNull.
			sequential.SkipCol();
			sequential.AddData(1.5);
			// All three columns are filled, so a fourth value is refused.
			Assert.Throws<DataTierException>(() => sequential.AddData("past the last column"));
			sequential.NewRecordEnd();
			sequential.NewRecord();
			// An empty record adds no row, as the Single check shows.
			sequential.NewRecordEnd();
			Assert.Equal(new object[] { "Fe", System.DBNull.Value, 1.5 }, table.Rows.Cast<DataRow>().Single().ItemArray);
			Assert.Throws<DataTierException>(() => sequential.AddCol(null, "System.String", true));
			// FindAddCol is refused on a table made without the by-name flag.
			Assert.Throws<DataTierException>(() => sequential.FindAddCol("Name", "System.String", true));

			MakeDataTbl byName = new MakeDataTbl(table, true);
			byName.NewRecord();
			// The name is trimmed and its inner space becomes an underscore, giving Sample_No.
			byName.AddData(byName.FindAddCol(" Sample No ", "System.String", true), "S1");
			// The string 2.5 is converted for the Double column.
			byName.AddData(byName.FindAddCol("Value", "System.Double", true), "2.5");
			byName.NewRecordEnd();
			Assert.Equal("S1", table.Rows[1]["Sample_No"]);
			Assert.Equal(2.5, table.Rows[1]["Value"]);
			// A name with no column is refused.
			Assert.Throws<DataTierException>(() => byName.AddData("Missing", "x"));
		}
	}
}
