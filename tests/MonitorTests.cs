/*
 * Checks the Monitor tier and its FileArchive, which copies a monitored file into an archive
 * folder. Each test instance gets its own temp folder. Monitored writes r1.ADE there, and Archive
 * sets up a fresh FileArchive through UpdateMonitorFileParams. The tests check how the date stamp,
 * its place and the rate decide whether an archive file is appended to or newly made.
 */
using System;
using System.Data;
using System.IO;
using System.Threading;
using SelmeNix.Data;
using Sherpa.BSTierInterface;
using Sherpa.SherpaBSTier;
using Topos.ToposExceptions;
using Xunit;
using static Tests.Helpers;
using Rate = Sherpa.BSTierInterface.MonitorFileParams.NewArchFilenameRate;
using Loc = Sherpa.BSTierInterface.MonitorFileParams.ArchDateLoc;

namespace Tests
{
	public class MonitorTests
	{
		/// <summary>
		/// xUnit builds a new instance per test, so each test gets a distinct folder.
		/// </summary>
		readonly string mDir = Path.Combine(Path.GetTempPath(), "monitor-" + Guid.NewGuid().ToString("N"));

		string Monitored(string text)
		{
			Directory.CreateDirectory(Path.Combine(mDir, "archive"));
			string file = Path.Combine(mDir, "r1.ADE");
			File.WriteAllText(file, text);
			return file;
		}

		FileArchive Archive(Rate rate, bool applyDate, string dateFormat = "_yyyyMMdd", Loc loc = Loc.after_filename)
		{
			MonitorFileParams monitorFileParams = new MonitorFileParams();
			monitorFileParams.IsArchive = true;
			monitorFileParams.ArchivePath = Path.Combine(mDir, "archive");
			monitorFileParams.IsApplyDate = applyDate;
			monitorFileParams.ArchiveDateFormat = dateFormat;
			monitorFileParams.ArchDateAppendLoc = loc;
			monitorFileParams.NewArchFilename_Rate = rate;
			FileArchive fileArchive = new FileArchive();
			fileArchive.UpdateMonitorFileParams(monitorFileParams);
			return fileArchive;
		}

		string Archived(string name)
		{
			return File.ReadAllText(Path.Combine(mDir, "archive", name));
		}

		[Fact]
		public void MonitorTierKeepsFilterListsAndGivesItsFileArchive()
		{
			FileParams fileParams;
			BSTier bsTier = Connect("Monitor", "ADE", Data("a.ADE"), out fileParams);
			Assert.IsType<FileArchive>(bsTier.GetDepSessionObject());
			MonitorBrowserParam param = Assert.IsType<MonitorBrowserParam>(fileParams);
			param.FilterList.AddFilter("Type", "And", "=", "'Average'");
			MemoryStream stream = new MemoryStream();
			param.Save(stream);
			stream.Position = 0;
			MonitorBrowserParam reopened = (MonitorBrowserParam)bsTier.OpenSetupParams(stream);
			// The leading And of the only filter is dropped from the row filter.
			Assert.Equal("Type = 'Average'", reopened.FilterList.GetRowFilter());

			ColFilterList empty = reopened.GetNewFilterList();
			Assert.Same(empty, reopened.FilterList);
			stream = new MemoryStream();
			reopened.Save(stream);
			// Saving swaps a new list into FilterList, so the list from GetNewFilterList is no
			// longer the one held; what was saved was still empty.
			Assert.NotSame(empty, reopened.FilterList);
			stream.Position = 0;
			Assert.Equal(0, ((MonitorBrowserParam)bsTier.OpenSetupParams(stream)).FilterList.Count);
			reopened.FilterList.AddFilter("Type", "And", "=", "'Single'");
			reopened.DeleteFilterList();
			Assert.Equal(0, reopened.FilterList.Count);
		}

		[Fact]
		public void ArchivesAppendWithinTheRateAndStartNewFilesOtherwise()
		{
			string file = Monitored("one\n");
			string date = DateTime.Now.ToString("_yyyyMMdd");
			FileArchive fileArchive = Archive(Rate.perDay, true);
			fileArchive.ArchiveFile(file);
			Assert.Equal("one\n", Archived("r1" + date + ".ADE"));
			File.WriteAllText(file, "two\n");
			fileArchive.ArchiveFile(file);
			Assert.Equal("one\ntwo\n", Archived("r1" + date + ".ADE"));

			// Restarted: the archive file found is appended to.
			Archive(Rate.perHour, true).ArchiveFile(file);
			Assert.Equal("one\ntwo\ntwo\n", Archived("r1" + date + ".ADE"));

			fileArchive = Archive(Rate.always, true, "yyyyMMddHHmmssfff_", Loc.before_filename);
			fileArchive.ArchiveFile(file);
			// The pause puts the two calls in different milliseconds, so the two stamped names
			// differ.
			Thread.Sleep(20);
			fileArchive.ArchiveFile(file);
			Assert.Equal(2, Directory.GetFiles(Path.Combine(mDir, "archive"), "*_r1.ADE").Length);

			fileArchive = Archive(Rate.always, true, "yyyyMMdd_", Loc.before_filename);
			fileArchive.ArchiveFile(file);
			Assert.Equal("two\n", Archived(DateTime.Now.ToString("yyyyMMdd_") + "r1.ADE"));
			// With a day-only stamp and rate always, the second call makes the same name again and
			// is refused.
			Assert.Throws<BSTierException>(() => fileArchive.ArchiveFile(file));
		}

		[Fact]
		public void NothingIsArchivedOrDeletedUnlessSwitchedOn()
		{
			string file = Monitored("one\n");
			FileArchive fileArchive = Archive(Rate.perMonth, false);
			// IsDeleteFile is off here, so the file stays.
			fileArchive.DeleteFile(file);
			Assert.True(File.Exists(file));
			fileArchive.ArchiveFile(file);
			// IsApplyDate is off, so the archive keeps the plain name.
			Assert.Equal("one\n", Archived("r1.ADE"));

			MonitorFileParams monitorFileParams = new MonitorFileParams();
			monitorFileParams.IsDeleteFile = true;
			fileArchive.UpdateMonitorFileParams(monitorFileParams);
			fileArchive.ArchiveFile(file);
			// The new parameters leave IsArchive at its default, so nothing is appended; an append
			// would have doubled the text.
			Assert.Equal("one\n", Archived("r1.ADE"));
			fileArchive.DeleteFile(file);
			Assert.False(File.Exists(file));
		}
	}
}
