/*
 * Drives the add-in's dialogs through their controls, found by name, the way a user would, and
 * checks what the dialogs write back into FileParams or hand to the monitor. SelectFiles blocks in
 * a modal file dialog, so a timer finds that dialog by its title and fills it in or cancels it.
 * The browser tests show a BrowserSelectionDlg or MonitorBrowserDlg without blocking, switch the
 * singles radio buttons, select rows and press OK or Cancel. They then compare the count label and
 * SampleIDs. A second dialog opened on the same FileParams checks that the earlier selection comes
 * back.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Infragistics.Win.UltraWinGrid;
using SelmeNix.Data;
using Sherpa.BSTierInterface;
using Sherpa.SherpaBSTier;
using Xunit;
using static Tests.Helpers;

namespace Tests
{
	public class DialogTests
	{
		/// <summary>
		/// Keeps the last DataSet it was handed. Null means the monitor was never called, and
		/// Assert.Same can check that it got the dialog's own DataSet.
		/// </summary>
		class RecordingMonitor : IMonitorBrowser
		{
			public DataSet Handed;

			public void MonitorSaveBrParams(DataSet dataSet)
			{
				Handed = dataSet;
			}
		}

		static T Find<T>(Control form, string name) where T : Control
		{
			// Searches every descendant by Name and takes the first match. If nothing matches, the
			// empty array makes [0] throw.
			return (T)form.Controls.Find(name, true)[0];
		}

		static void Click(Control form, string name)
		{
			Find<Button>(form, name).PerformClick();
		}

		static string Selected(Form dlg)
		{
			return Find<Label>(dlg, "lblNumSelected").Text;
		}

		/// <summary>Answers the next modal file dialog as a user would, once it shows.</summary>
		static void AnswerFileDialog(Action<Form> answer)
		{
			// A WinForms Timer ticks on the UI thread, and its ticks keep arriving inside a modal
			// dialog's message loop, so the answer runs while GetFiles is still blocked. The timer
			// polls every 100 ms and stops only once a form titled "Select Multiple…" is open.
			Timer timer = new Timer();
			timer.Interval = 100;
			timer.Tick += delegate
			{
				Form dlg = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Text.StartsWith("Select Multiple"));
				if (dlg != null)
				{
					timer.Stop();
					answer(dlg);
				}
			};
			timer.Start();
		}

		static Control[] All(Control parent)
		{
			// Flattens the control tree depth-first, each parent before its children, so the file
			// dialog's combo boxes and buttons can be found without knowing their names.
			return parent.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(All(c))).ToArray();
		}

		[Fact]
		public void SelectFilesTakesSeveralFilesOldestFirstAndKeepsThemOnCancel()
		{
			string dir = Path.Combine(Path.GetTempPath(), "select-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			foreach (string name in new[] { "a.ADE", "b.ADE" })
				File.Copy(Data(name), Path.Combine(dir, name));
			// b.ADE is made a day older than a.ADE. The expected list b, a then shows the order
			// comes from write time, not from the order the names were typed.
			File.SetLastWriteTime(Path.Combine(dir, "b.ADE"), DateTime.Now.AddDays(-1));
			FileParams fileParams = new FileParams();
			SelectFiles selectFiles = new SelectFiles();
			string[] filters = null;

			AnswerFileDialog(dlg =>
			{
				// The combo texts are read before answering. Both quoted names go into the combo
				// box whose text is empty, so one Open takes two files.
				filters = All(dlg).OfType<ComboBox>().Select(c => c.Text).ToArray();
				All(dlg).OfType<ComboBox>().First(c => c.Text == "").Text = "\"a.ADE\" \"b.ADE\"";
				All(dlg).OfType<Button>().First(b => b.Text.Contains("Open")).PerformClick();
			});
			Assert.True(selectFiles.GetFiles(fileParams, Path.Combine(dir, "a.ADE"), "ADE"));
			Assert.Contains("SELMENIX Average Result Files (*.ADE) ", filters);
			// The folder's name shows among the combo texts, so the dialog opened in the folder of
			// the file passed in.
			Assert.Contains(Path.GetFileName(dir), filters);
			Assert.Equal(new object[] { Path.Combine(dir, "b.ADE"), Path.Combine(dir, "a.ADE") }, fileParams.GetFileList.ToArray());
			Assert.True(selectFiles.GetStatus());

			AnswerFileDialog(dlg =>
			{
				filters = All(dlg).OfType<ComboBox>().Select(c => c.Text).ToArray();
				All(dlg).OfType<Button>().First(b => b.Text.Contains("Cancel")).PerformClick();
			});
			// A cancelled dialog returns false and GetStatus is false. The two files from the
			// first call stay in fileParams, and the ADE filter is offered even for the ADC
			// extension.
			Assert.False(selectFiles.GetFiles(fileParams, Path.Combine(dir, "a.ADE"), "ADC"));
			Assert.Contains("SELMENIX Average Result Files (*.ADE) ", filters);
			Assert.False(selectFiles.GetStatus());
			Assert.Equal(2, fileParams.GetFileCount);
		}

		[Fact]
		public void BrowserFiltersSelectsAndWritesTheChosenKeys()
		{
			FileParams fileParams;
			DataSet browser;
			BSTier bsTier = Browse("ADE", out fileParams, out browser, "a.ADE", "b.ADE");
			using (BrowserSelectionDlg dlg = new BrowserSelectionDlg(bsTier, fileParams))
			{
				dlg.Show();
				UltraGrid grid = Find<UltraGrid>(dlg, "ultraGrid1");
				RadioButton asSample = Find<RadioButton>(dlg, "rdbSingleAsSample"), asReps = Find<RadioButton>(dlg, "rdbSingleAsReps");
				// With singles shown as samples all 10 rows are visible; singles as repeats leaves
				// 4. Clear Filters also turns the radio button back to singles as samples and
				// shows all 10 rows again.
				Assert.Equal(10, grid.Rows.VisibleRowCount);
				asReps.Checked = true;
				Assert.Equal(4, grid.Rows.VisibleRowCount);
				Click(dlg, "btnShowFilters");
				Assert.True(asSample.Checked);
				Assert.Equal(10, grid.Rows.VisibleRowCount);
				asReps.Checked = true;
				// Select All selects only visible rows, hence "4 of 4 selected".
				Click(dlg, "btnSelectAll");
				Assert.Equal("4 of 4 selected", Selected(dlg));
				Click(dlg, "btnOK");
				Assert.True(dlg.GetStatus());
			}
			Assert.Equal(SampleBrowserParam.SingleTypeEnum.SingleAsRepeat, fileParams.SingleType);
			// Only the keys of the four visible rows are written, in grid order.
			Assert.Equal(new object[] { 5, 10, 17, 19 }, fileParams.SampleIDs.ToArray());

			// A new dialog on the same fileParams comes back in repeat mode with the four keys
			// selected. After Deselect All and Cancel, SampleIDs still has four entries, because
			// only OK writes them.
			using (BrowserSelectionDlg dlg = new BrowserSelectionDlg(bsTier, fileParams))
			{
				dlg.Show();
				Assert.True(Find<RadioButton>(dlg, "rdbSingleAsReps").Checked);
				Assert.Equal("4 of 4 selected", Selected(dlg));
				Click(dlg, "btnDeselectAll");
				Assert.Equal("0 of 4 selected", Selected(dlg));
				Click(dlg, "btnCancel");
				Assert.False(dlg.GetStatus());
			}
			Assert.Equal(4, fileParams.SampleIDs.Count);
		}

		[Fact]
		public void XmlBrowserOffersAveragesAndWritesSamplesIDs()
		{
			FileParams fileParams;
			DataSet browser;
			BSTier bsTier = Browse("XML", out fileParams, out browser, "c.XML", "d.XML");
			using (BrowserSelectionDlg dlg = new BrowserSelectionDlg(bsTier, fileParams))
			{
				// Set before Show, so SamplesID is the key written on OK. The XML radio buttons
				// carry different labels from the ADE ones.
				dlg.ManualSelectKey = "SamplesID";
				dlg.Show();
				Assert.Equal("Singles and Averages", Find<RadioButton>(dlg, "rdbSingleAsSample").Text);
				RadioButton averages = Find<RadioButton>(dlg, "rdbSingleAsReps");
				Assert.Equal("Averages", averages.Text);
				averages.Checked = true;
				Click(dlg, "btnSelectAll");
				Click(dlg, "btnOK");
			}
			Assert.Equal(new object[] { 3, 5, 6 }, fileParams.SampleIDs.ToArray());
		}

		[Fact]
		public void MonitorBrowserHandsTheBrowserDataToTheHostOnOkOnly()
		{
			FileParams fileParams;
			BSTier bsTier = Connect("Monitor", "ADE", Data("a.ADE"), out fileParams);
			fileParams.FileListAdd(Data("a.ADE"));
			RecordingMonitor monitor = new RecordingMonitor();
			using (MonitorBrowserDlg dlg = new MonitorBrowserDlg(bsTier, fileParams, monitor))
			{
				dlg.Show();
				// Cancel leaves the monitor uncalled.
				Click(dlg, "btnCancel");
			}
			Assert.Null(monitor.Handed);
			using (MonitorBrowserDlg dlg = new MonitorBrowserDlg(bsTier, fileParams, monitor))
			{
				dlg.Show();
				Find<RadioButton>(dlg, "rdbSingleAsReps").Checked = true;
				Assert.Equal(2, Find<UltraGrid>(dlg, "ultraGrid1").Rows.VisibleRowCount);
				Click(dlg, "btnSelectAll");
				Click(dlg, "btnOK");
				// The monitor gets the dialog's own DataSet on OK. That DataSet still holds all 6
				// Samples rows, although only 2 were visible.
				Assert.Same(dlg.DataSetRef, monitor.Handed);
			}
			Assert.Equal(6, monitor.Handed.Tables["Samples"].Rows.Count);
		}
	}
}
