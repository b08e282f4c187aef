// Stands in for the grid library (Infragistics.Win, Infragistics.Win.UltraWinGrid): an UltraGrid
// that is a DataGridView underneath, with the column filters and rows that the browser uses.
using System.Collections;
using System.Data;
using System.Windows.Forms;

namespace Infragistics.Win
{
	public enum UIElementBorderStyle { Default, None, Solid }
	public enum DefaultableBoolean { Default, True, False }
}

namespace Infragistics.Win.UltraWinGrid
{
	public enum CellClickAction { Default, RowSelect }
	public enum RowFilterAction { Default, HideFilteredOutRows }
	public enum FilterComparisionOperator { Equals }

	public class UltraGrid : DataGridView
	{
		public UltraGrid()
		{
			DisplayLayout = new UltraGridLayout(this);
			Rows = new RowsCollection(this);
			SelectionMode = DataGridViewSelectionMode.FullRowSelect;
			ReadOnly = true;
			AllowUserToAddRows = false;
			AllowUserToDeleteRows = false;
			RowHeadersVisible = false;
		}

		public UltraGridLayout DisplayLayout { get; private set; }
		public new RowsCollection Rows { get; private set; }
		internal DataGridViewRowCollection GridRows { get { return base.Rows; } }

		/// <summary>Lists the rows of the view; each grid row keeps its DataRow in Tag.</summary>
		public void SetDataRows(DataView view)
		{
			Columns.Clear();
			foreach (DataColumn col in view.Table.Columns)
				Columns.Add(col.ColumnName, col.ColumnName);
			foreach (DataRowView rowView in view)
				base.Rows[base.Rows.Add(rowView.Row.ItemArray)].Tag = rowView.Row;
			ApplyFilters();
		}

		/// <summary>Hides (and deselects) the rows that fail a column filter condition.</summary>
		internal void ApplyFilters()
		{
			CurrentCell = null;
			foreach (DataGridViewRow row in base.Rows)
			{
				bool visible = true;
				foreach (DictionaryEntry entry in DisplayLayout.Bands[0].ColumnFilters.Filters)
					foreach (object value in ((ColumnFilter)entry.Value).FilterConditions)
						if (Columns.Contains((string)entry.Key) && !Equals(row.Cells[(string)entry.Key].Value.ToString(), value.ToString()))
							visible = false;
				row.Visible = visible;
				if (!visible)
					row.Selected = false;
			}
		}
	}

	public class UltraGridLayout
	{
		UltraGrid mGrid;

		public UltraGridLayout(UltraGrid grid)
		{
			mGrid = grid;
			Bands = new UltraGridBand[] { new UltraGridBand() };
			RowScrollRegions = new RowScrollRegion[] { new RowScrollRegion(grid) };
		}

		/// <summary>
		/// Only stored here and never drawn. In Infragistics the border style changes how the grid
		/// is painted.
		/// </summary>
		public UIElementBorderStyle BorderStyle { get; set; }
		public UltraGridOverride Override { get; } = new UltraGridOverride();
		public UltraGridBand[] Bands { get; private set; }
		public RowScrollRegion[] RowScrollRegions { get; private set; }

		public void RefreshFilters()
		{
			mGrid.ApplyFilters();
		}
	}

	/// <summary>
	/// These settings are only stored and change nothing in this stub. In Infragistics they govern
	/// whether users can filter rows, what a cell click selects, and whether filtered-out rows are
	/// hidden.
	/// </summary>
	public class UltraGridOverride
	{
		public DefaultableBoolean AllowRowFiltering { get; set; }
		public CellClickAction CellClickAction { get; set; }
		public RowFilterAction RowFilterAction { get; set; }
	}

	public class UltraGridBand
	{
		public ColumnFiltersCollection ColumnFilters { get; } = new ColumnFiltersCollection();
	}

	public class ColumnFiltersCollection
	{
		internal Hashtable Filters = new Hashtable();

		public ColumnFilter this[string colName]
		{
			get
			{
				if (Filters[colName] == null)
					Filters[colName] = new ColumnFilter();
				return (ColumnFilter)Filters[colName];
			}
		}

		public void ClearAllFilters()
		{
			Filters.Clear();
		}
	}

	public class ColumnFilter
	{
		public FilterConditionsCollection FilterConditions { get; } = new FilterConditionsCollection();
	}

	/// <summary>Values a cell must equal.</summary>
	public class FilterConditionsCollection : ArrayList
	{
		/// <summary>
		/// The operator is ignored, so every condition becomes a string-equality test in
		/// ApplyFilters. In Infragistics the FilterComparisionOperator passed to Add decides how
		/// the cell is compared.
		/// </summary>
		public void Add(FilterComparisionOperator op, object value)
		{
			base.Add(value);
		}
	}

	public class UltraGridRow
	{
		public UltraGridRow(int index)
		{
			Index = index;
		}

		public int Index { get; private set; }
	}

	public class RowsCollection
	{
		UltraGrid mGrid;

		public RowsCollection(UltraGrid grid)
		{
			mGrid = grid;
		}

		public int Count { get { return mGrid.GridRows.Count; } }
		public int VisibleRowCount { get { return mGrid.GridRows.GetRowCount(DataGridViewElementStates.Visible); } }
		public UltraGridRow this[int index] { get { return new UltraGridRow(index); } }

		public UltraGridRow GetRowAtVisibleIndex(int visibleIndex)
		{
			foreach (DataGridViewRow row in mGrid.GridRows)
				if (row.Visible && visibleIndex-- == 0)
					return new UltraGridRow(row.Index);
			return null;
		}
	}

	public class RowScrollRegion
	{
		UltraGrid mGrid;

		public RowScrollRegion(UltraGrid grid)
		{
			mGrid = grid;
		}

		public void ScrollRowIntoView(UltraGridRow row)
		{
			if (mGrid.IsHandleCreated)
				mGrid.FirstDisplayedScrollingRowIndex = row.Index;
		}
	}
}
