// Stands in for the host program's sample browser dialog (Sherpa.SherpaBSTier.BrowserSelectBaseDlg):
// it lists the business tier's browser rows in the grid, lets the user filter and select them, and
// on OK writes the selected rows' keys to the browser parameters.
using System;
using System.Collections;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using Infragistics.Win.UltraWinGrid;
using Sherpa.BSTierInterface;

namespace Sherpa.SherpaBSTier
{
	public abstract class BrowserSelectBaseDlg : Form, IBSTierSetup
	{
		protected Panel panelData = new Panel();
		protected Panel pnlOptions = new Panel();
		protected Panel panelButtons = new Panel();
		protected Panel pnlSelected = new Panel();
		protected Panel pnlMain = new Panel();
		protected Panel pnlTabs = new Panel();
		protected UltraGrid ultraGrid1 = new UltraGrid();
		protected Button btnSelectAll = new Button();
		protected Button btnDeselectAll = new Button();
		protected Button btnShowFilters = new Button();
		protected Label lblNumSelected = new Label();
		Button btnOK = new Button();
		Button btnCancel = new Button();

		protected string mManualSelectKey;
		protected ColFilterList mColFilterList;
		protected bool mIsMonitor;
		protected DataView mDataView;
		protected DataSet mDs;
		protected ISetupParams mBrowserParam;
		BSTier mBSTier;

		protected BrowserSelectBaseDlg()
		{
			ultraGrid1.Dock = DockStyle.Fill;
			ultraGrid1.SelectionChanged += delegate { FilterChanged(); };
			lblNumSelected.Location = new Point(8, 12);
			lblNumSelected.AutoSize = true;
			pnlSelected.Dock = DockStyle.Bottom;
			pnlSelected.Controls.Add(lblNumSelected);
			panelData.Dock = DockStyle.Fill;
			panelData.Controls.Add(ultraGrid1);
			panelData.Controls.Add(pnlSelected);
			btnShowFilters.Text = "Clear Filters";
			btnShowFilters.Location = new Point(8, 8);
			btnShowFilters.Size = new Size(140, 24);
			btnShowFilters.Click += delegate { ClearFilters(); };
			pnlTabs.Dock = DockStyle.Right;
			pnlTabs.Controls.Add(btnShowFilters);
			pnlMain.Dock = DockStyle.Fill;
			pnlMain.Controls.Add(panelData);
			pnlMain.Controls.Add(pnlTabs);
			pnlOptions.Dock = DockStyle.Bottom;
			btnSelectAll.Text = "Select All";
			btnSelectAll.Size = new Size(100, 24);
			btnSelectAll.Click += delegate { SelectRows(true); };
			btnDeselectAll.Text = "Deselect All";
			btnDeselectAll.Size = new Size(100, 24);
			btnDeselectAll.Click += delegate { SelectRows(false); };
			btnOK.Text = "OK";
			btnOK.Name = "btnOK";
			btnOK.Location = new Point(772, 8);
			btnOK.Click += delegate { DialogResult = DialogResult.OK; InitToBrowserParam(); Close(); };
			btnCancel.Text = "Cancel";
			btnCancel.Name = "btnCancel";
			btnCancel.Location = new Point(860, 8);
			btnCancel.Click += delegate { DialogResult = DialogResult.Cancel; Close(); };
			panelButtons.Dock = DockStyle.Bottom;
			panelButtons.Controls.AddRange(new Control[] { btnSelectAll, btnDeselectAll, btnOK, btnCancel });
			Controls.Add(pnlMain);
			Controls.Add(pnlOptions);
			Controls.Add(panelButtons);
			Text = "Sample Browser";
		}

		protected BrowserSelectBaseDlg(BSTier bsTier, ISetupParams brParam) : this()
		{
			mBSTier = bsTier;
			mBrowserParam = brParam;
		}

		public DataSet DataSetRef { get { return mDs; } }

		protected abstract string DefineManualSelectKey();

		/// <summary>Fills the grid with the Samples table of the business tier's browser data.</summary>
		protected void ApplyBrowserData()
		{
			mDs = mBSTier.GetBrowserData();
			if (mIsMonitor)
			{
				mDataView = new DataView(mDs.Tables["Samples"]);
				InitDataViewFilters();
			}
			if (mManualSelectKey == null)
				mManualSelectKey = DefineManualSelectKey();
			ultraGrid1.SetDataRows(mIsMonitor ? mDataView : mDs.Tables["Samples"].DefaultView);
			FilterChanged();
		}

		protected void InitMonitorMode(ColFilterList colFilterList)
		{
			mIsMonitor = true;
			mColFilterList = colFilterList;
		}

		protected void InitDataViewFilters()
		{
			mDataView.RowFilter = mColFilterList == null ? "" : mColFilterList.GetRowFilter();
		}

		/// <summary>Updates the count of selected rows.</summary>
		protected void FilterChanged()
		{
			lblNumSelected.Text = string.Format("{0} of {1} selected", SelectedRows().Count, ultraGrid1.Rows.VisibleRowCount);
		}

		protected virtual void OnFilterCleared()
		{
			FilterChanged();
		}

		/// <summary>Writes the key column values of the selected rows, in row order, to SampleIDs.</summary>
		protected virtual void InitToBrowserParam()
		{
			ArrayList ids = ((SampleBrowserParam)mBrowserParam).SampleIDs;
			ids.Clear();
			foreach (DataRow row in SelectedRows())
				ids.Add(row[mManualSelectKey]);
		}

		/// <summary>Selects the visible rows whose keys are in SampleIDs.</summary>
		protected virtual void InitFromBrowserParam()
		{
			ArrayList ids = ((SampleBrowserParam)mBrowserParam).SampleIDs;
			foreach (DataGridViewRow row in ultraGrid1.GridRows)
				row.Selected = row.Visible && ids.Contains(((DataRow)row.Tag)[mManualSelectKey]);
			FilterChanged();
		}

		ArrayList SelectedRows()
		{
			ArrayList ret = new ArrayList();
			foreach (DataGridViewRow row in ultraGrid1.GridRows)
				if (row.Visible && row.Selected)
					ret.Add(row.Tag);
			return ret;
		}

		void SelectRows(bool selected)
		{
			foreach (DataGridViewRow row in ultraGrid1.GridRows)
				row.Selected = selected && row.Visible;
			FilterChanged();
		}

		void ClearFilters()
		{
			mColFilterList = new ColFilterList();
			ultraGrid1.DisplayLayout.Bands[0].ColumnFilters.ClearAllFilters();
			if (mIsMonitor)
				InitDataViewFilters();
			ultraGrid1.DisplayLayout.RefreshFilters();
			OnFilterCleared();
		}

		public void Execute()
		{
			ShowDialog();
		}

		public bool GetStatus()
		{
			return DialogResult == DialogResult.OK;
		}
	}
}
