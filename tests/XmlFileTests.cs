/*
 * Checks the Samples File tier on the XML files c.XML and d.XML, where sample keys are the
 * SamplesID values numbered across both files. It covers browsing and loading singles and
 * averages. It also covers singles as repeats under their average, element subset and order, and
 * the errors raised for broken files.
 */
using System.Data;
using System.IO;
using System.Linq;
using SelmeNix.Data;
using Sherpa.SherpaBSTier;
using Topos.Globals;
using Topos.ToposExceptions;
using Xunit;
using static Tests.Helpers;

namespace Tests
{
	public class XmlFileTests
	{
		[Fact]
		public void BrowseCountsMeasurementsAcrossFilesWithoutPictures()
		{
			FileParams fileParams;
			DataSet browser;
			Browse("XML", out fileParams, out browser, "c.XML", "d.XML");
			DataTable samples = browser.Tables["Samples"];
			// IDs run on across the two files; ID 4 comes from d.XML.
			Assert.Equal(new object[] { 1, 2, 3, 4, 5, 6 }, Column(samples, "SamplesID"));
			Assert.Equal(new object[] { "Single", "Single", "Average", "Single", "Average", "Average" }, Column(samples, "Type"));
			// The browser reports no pictures, even for ID 3, which has one once loaded.
			Assert.Equal(new object[] { false }, Column(samples, "HasPicture").Distinct());
			Assert.Equal("d.XML", samples.Rows[3]["Filename"]);
			Assert.Equal(new object[] { "Fe", "Cu", "Zn" }, fileParams.GetElemSelect.Elements.ToArray());
			Assert.Equal(5, fileParams.FindType("Average", 5));
		}

		[Fact]
		public void SinglesAndAveragesLoadTheSelectedMeasurements()
		{
			FileParams fileParams;
			DataSet browser;
			BSTier bsTier = Browse("XML", out fileParams, out browser, "c.XML", "d.XML");
			Select(fileParams, 1, 3, 5);
			DataSet session = bsTier.GetSessionData(AcquisitionType.NORMAL);
			DataTable samples = session.Tables["Samples"], elements = session.Tables["Elements"];
			Assert.Equal(new object[] { 1, 3, 5 }, Column(samples, "SamplesID"));
			Assert.Equal(new object[] { false, true, false }, Column(samples, "HasPicture"));
			Assert.Equal(new object[] { 1.2, 0.6, 0.02 }, samples.Rows[1].GetChildRows("Elements").Select(r => r["Result"]));
			Assert.Equal(new object[] { "Fe", "1.1", "%", "OK" }, new[] { "Element", "RptResult", "Units", "Status" }.Select(c => elements.Rows[0][c]));
			// Three samples with three elements each give 9 rows, and the Singles table is present
			// but empty in this mode.
			Assert.Equal(9, elements.Rows.Count);
			Assert.Empty(session.Tables["Singles"].Rows);
		}

		[Fact]
		public void AveragesCarryTheirSinglesByElement()
		{
			FileParams fileParams;
			DataSet browser;
			BSTier bsTier = Browse("XML", out fileParams, out browser, "c.XML", "d.XML");
			Select(fileParams, 3, 5, 6);
			fileParams.SingleType = SampleBrowserParam.SingleTypeEnum.SingleAsRepeat;
			DataSet session = bsTier.GetSessionData(AcquisitionType.NORMAL);
			DataTable elements = session.Tables["Elements"];
			Assert.Equal(new object[] { 3, 5, 6 }, Column(session.Tables["Samples"], "SamplesID"));
			// Rows 0 to 2 are Fe, Cu and Zn of ID 3, whose two singles are numbered 1 and 2.
			Assert.Equal(new object[] { 1, 2 }, elements.Rows[0].GetChildRows("Singles").Select(r => r["SingleNum"]));
			Assert.Equal(new object[] { 0.01, 0.03 }, elements.Rows[2].GetChildRows("Singles").Select(r => r["Result"]));
			// Row 4 is Cu of ID 5, whose only single is ID 4.
			Assert.Equal(new object[] { 1.5 }, elements.Rows[4].GetChildRows("Singles").Select(r => r["Result"]));
			// ID 6 follows an average, so it has no singles.
			Assert.Empty(elements.Rows[6].GetChildRows("Singles"));
		}

		[Fact]
		public void ElementSubsetAndOrderApply()
		{
			FileParams fileParams;
			DataSet browser;
			BSTier bsTier = Browse("XML", out fileParams, out browser, "c.XML", "d.XML");
			Select(fileParams, 3, 5);
			fileParams.SingleType = SampleBrowserParam.SingleTypeEnum.SingleAsRepeat;
			fileParams.GetElemSelect.IsApplySubsetElements = true;
			fileParams.GetElemSelect.SelectElement("Fe");
			fileParams.GetElemSelect.SelectElement("Zn");
			DataSet session = bsTier.GetSessionData(AcquisitionType.NORMAL);
			Assert.Equal(new object[] { "Fe", "Zn", "Fe", "Zn" }, Column(session.Tables["Elements"], "Element"));

			fileParams.GetElemOrder.IsApplyElemOrder = true;
			fileParams.GetElemOrder.Order.AddRange(new[] { "Zn", "Cu", "Fe" });
			session = bsTier.GetSessionData(AcquisitionType.NORMAL);
			Assert.Equal(new object[] { "Zn", "Fe", "Zn", "Fe" }, Column(session.Tables["Elements"], "Element"));
			// ID 3 has two singles and ID 5 one, each with the two kept elements: 4 + 2 = 6 rows,
			// all in the applied order.
			Assert.Equal(new object[] { "Zn", "Fe", "Zn", "Fe", "Zn", "Fe" }, Column(session.Tables["Singles"], "Element"));
		}

		[Fact]
		public void BrokenFilesNameTheLine()
		{
			string notXml = Path.Combine(Path.GetTempPath(), "notxml.XML");
			// The fourth text line closes a tag never opened, and the inner message names that
			// line.
			File.WriteAllText(notXml, "<Results>\n<SampleResults>\n<Type>Average</Type>\n</Result>");
			FileParams fileParams;
			BSTier bsTier = Connect("Samples File", "XML", notXml, out fileParams);
			fileParams.IsXML = true;
			fileParams.FileListAdd(notXml);
			BSTierException e = Assert.Throws<BSTierException>(() => bsTier.GetBrowserData());
			Assert.Contains("Line - '4'", e.InnerException.Message);

			// The file list still holds this path, so loading ID 3 rereads the rewritten file,
			// where one result is no longer a number.
			File.WriteAllText(notXml, File.ReadAllText(Data("d.XML")).Replace("<Result>3.4</Result>", "<Result>high</Result>"));
			Select(fileParams, 3);
			e = Assert.Throws<BSTierException>(() => bsTier.GetSessionData(AcquisitionType.NORMAL));
			Assert.Contains("File parsing error. Line", e.InnerException.Message);
		}
	}
}
