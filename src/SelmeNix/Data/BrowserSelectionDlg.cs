/*
 * Adds a "Handle Singles" radio pair to the base browser selection dialog and maps it to
 * SampleBrowserParam.SingleType. On Load, ApplyBrowserData runs first, then InitFromBrowserParam
 * sets the radios from the parameter, and InitToBrowserParam writes the choice back before the
 * base runs. Choosing repeats puts a "Type = Average" filter in both the shared ColFilterList and
 * the grid's column filter. Choosing samples removes that filter. Both paths refresh the grid and
 * call FilterChanged.
 */
namespace SelmeNix.Data
{
	using System;
	using System.Drawing;
	using System.Windows.Forms;
	using Sherpa.SherpaBSTier;
	using Sherpa.BSTierInterface;
	using Sherpa.DataTierInterface;
	using Infragistics.Win;
	using Infragistics.Win.UltraWinGrid;

	public class BrowserSelectionDlg : Sherpa.SherpaBSTier.BrowserSelectBaseDlg
	{
		#region Declarations --

		/// <summary>
		/// Holds brParam cast to SampleBrowserParam; InitToBrowserParam writes through it, so
		/// brParam must be of that type.
		/// </summary>
		private SampleBrowserParam mSmplBrowserParam;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.RadioButton rdbSingleAsSample;
		private System.Windows.Forms.RadioButton rdbSingleAsReps;
		private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Given to the base through DefineManualSelectKey; starts as "LinePos" until the
        /// ManualSelectKey setter replaces it.
        /// </summary>
        private string mDefineManualSelectKey = "LinePos";

		#endregion
		#region Constructors --

		public BrowserSelectionDlg()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		public BrowserSelectionDlg( BSTier bsTier, ISetupParams brParam) : base( bsTier, brParam)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
            // Samples is the default choice until InitFromBrowserParam runs on Load; the handler
            // this fires only filters when the grid already has rows.
            rdbSingleAsSample.Checked = true;
            mSmplBrowserParam = brParam as SampleBrowserParam;
            // For XML sources only the labels change; the buttons still map to the same SingleType
            // values.
            FileParams fp = mSmplBrowserParam as FileParams;
            if (fp != null && fp.IsXML)
            {
                rdbSingleAsSample.Text = "Singles and Averages";
                rdbSingleAsReps.Text = "Averages";
            }
		}
		#endregion
		#region Dispose --

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing ) 
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		#endregion

		#region Properties --

		protected override string DefineManualSelectKey()
		{
			return mDefineManualSelectKey;
		}

		public string ManualSelectKey
		{
			set
			{
				// Sets both the local field and the base's mManualSelectKey so they stay equal;
				// the getter reads the local copy.
				mDefineManualSelectKey = value;
				mManualSelectKey = value;
			}
			get
			{
				return mDefineManualSelectKey;
			}
		}

		#endregion
		#region Privates --

		protected override void InitToBrowserParam()
		{
			// If neither button is checked, SingleType keeps its previous value; the base call
			// comes after the write.
			if (this.rdbSingleAsSample.Checked)
			{
				mSmplBrowserParam.SingleType = SampleBrowserParam.SingleTypeEnum.SingleAsSample;
			}
			else if(this.rdbSingleAsReps.Checked)
			{
				mSmplBrowserParam.SingleType = SampleBrowserParam.SingleTypeEnum.SingleAsRepeat;
			}

			base.InitToBrowserParam();
		}

		protected override void InitFromBrowserParam()
		{
			// Setting Checked raises the matching CheckedChanged handler, which reapplies or
			// clears the Type filter; any other SingleType value leaves the radios unchanged.
			if (((SampleBrowserParam)mBrowserParam).SingleType == SampleBrowserParam.SingleTypeEnum.SingleAsRepeat)
			{
				this.rdbSingleAsReps.Checked = true;
			}
			else if (((SampleBrowserParam)mBrowserParam).SingleType == SampleBrowserParam.SingleTypeEnum.SingleAsSample)
			{
				this.rdbSingleAsSample.Checked = true;
			}

			base.InitFromBrowserParam();
		}

        protected override void OnFilterCleared()
        {
            // CheckedChanged fires only on a change, so this clears the Type filter only if
            // repeats was selected.
            rdbSingleAsSample.Checked = true;
            base.OnFilterCleared();
        }
       
        private void InitializeComponent()
        {
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.rdbSingleAsSample = new System.Windows.Forms.RadioButton();
            this.rdbSingleAsReps = new System.Windows.Forms.RadioButton();
            this.panelData.SuspendLayout();
            this.pnlOptions.SuspendLayout();
            this.panelButtons.SuspendLayout();
            this.pnlSelected.SuspendLayout();
            this.pnlMain.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.ultraGrid1)).BeginInit();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // panelData
            // 
            this.panelData.Name = "panelData";
            this.panelData.Size = new System.Drawing.Size(796, 502);
            // 
            // pnlOptions
            // 
            this.pnlOptions.Controls.Add(this.groupBox1);
            this.pnlOptions.Location = new System.Drawing.Point(0, 502);
            this.pnlOptions.Name = "pnlOptions";
            this.pnlOptions.Size = new System.Drawing.Size(956, 104);
            // 
            // panelButtons
            // 
            this.panelButtons.Location = new System.Drawing.Point(0, 606);
            this.panelButtons.Name = "panelButtons";
            this.panelButtons.Size = new System.Drawing.Size(956, 64);
            // 
            // pnlSelected
            // 
            this.pnlSelected.Location = new System.Drawing.Point(0, 462);
            this.pnlSelected.Name = "pnlSelected";
            this.pnlSelected.Size = new System.Drawing.Size(796, 40);
            // 
            // pnlMain
            // 
            this.pnlMain.Name = "pnlMain";
            this.pnlMain.Size = new System.Drawing.Size(956, 502);
            // 
            // pnlTabs
            // 
            this.pnlTabs.DockPadding.Bottom = 10;
            this.pnlTabs.DockPadding.Left = 4;
            this.pnlTabs.DockPadding.Right = 4;
            this.pnlTabs.DockPadding.Top = 4;
            this.pnlTabs.Name = "pnlTabs";
            this.pnlTabs.Size = new System.Drawing.Size(160, 502);
            // 
            // ultraGrid1
            // 
            this.ultraGrid1.DisplayLayout.BorderStyle = Infragistics.Win.UIElementBorderStyle.Solid;
            this.ultraGrid1.DisplayLayout.Override.AllowRowFiltering = Infragistics.Win.DefaultableBoolean.True;
            this.ultraGrid1.DisplayLayout.Override.CellClickAction = Infragistics.Win.UltraWinGrid.CellClickAction.RowSelect;
            this.ultraGrid1.DisplayLayout.Override.RowFilterAction = Infragistics.Win.UltraWinGrid.RowFilterAction.HideFilteredOutRows;
            this.ultraGrid1.Name = "ultraGrid1";
            this.ultraGrid1.Size = new System.Drawing.Size(796, 462);
            // 
            // btnSelectAll
            // 
            this.btnSelectAll.Location = new System.Drawing.Point(548, 8);
            this.btnSelectAll.Name = "btnSelectAll";
            // 
            // btnDeselectAll
            // 
            this.btnDeselectAll.Location = new System.Drawing.Point(660, 8);
            this.btnDeselectAll.Name = "btnDeselectAll";
            // 
            // lblNumSelected
            // 
            this.lblNumSelected.Name = "lblNumSelected";
            // 
            // btnShowFilters
            // 
            this.btnShowFilters.Name = "btnShowFilters";
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.rdbSingleAsSample);
            this.groupBox1.Controls.Add(this.rdbSingleAsReps);
            this.groupBox1.Location = new System.Drawing.Point(32, 16);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(176, 72);
            this.groupBox1.TabIndex = 3;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Handle Singles";
            // 
            // rdbSingleAsSample
            // 
            this.rdbSingleAsSample.Location = new System.Drawing.Point(16, 24);
            this.rdbSingleAsSample.Name = "rdbSingleAsSample";
            this.rdbSingleAsSample.Size = new System.Drawing.Size(144, 16);
            this.rdbSingleAsSample.TabIndex = 0;
            this.rdbSingleAsSample.TabStop = true;
            this.rdbSingleAsSample.Text = "Singles as Samples";
            this.rdbSingleAsSample.CheckedChanged += new System.EventHandler(this.rdbSingleAsSample_CheckedChanged);
            // 
            // rdbSingleAsReps
            // 
            this.rdbSingleAsReps.Location = new System.Drawing.Point(16, 48);
            this.rdbSingleAsReps.Name = "rdbSingleAsReps";
            this.rdbSingleAsReps.Size = new System.Drawing.Size(144, 16);
            this.rdbSingleAsReps.TabIndex = 0;
            this.rdbSingleAsReps.Text = "Singles as Repeats";
            this.rdbSingleAsReps.CheckedChanged += new System.EventHandler(this.rdbSingleAsReps_CheckedChanged);
            // 
            // BrowserSelectionDlg
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(956, 670);
            this.Name = "BrowserSelectionDlg";
            this.Load += new System.EventHandler(this.BrowserSelectionDlg_Load);
            this.panelData.ResumeLayout(false);
            this.pnlOptions.ResumeLayout(false);
            this.panelButtons.ResumeLayout(false);
            this.pnlSelected.ResumeLayout(false);
            this.pnlMain.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.ultraGrid1)).EndInit();
            this.groupBox1.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion

		#region Events --

		/// <summary>
		/// Acts only when this button becomes checked, not when it is unchecked, and only if the
		/// grid has rows; it removes any Type filter so rows of every type show again.
		/// </summary>
		private void rdbSingleAsSample_CheckedChanged(object sender, System.EventArgs e)
		{
			//the radiobutton clicked for fixing SingleSample vs. Single type that is a repeat
			if (rdbSingleAsSample.Checked && ultraGrid1.Rows.Count > 0)
			{					
				if (mColFilterList == null)
				{
					mColFilterList = new ColFilterList();
				}

				if (mColFilterList != null)
				{
					mColFilterList.DeleteFilter("Type");
				}
				//Delete the filter if there's one in grid.
				Infragistics.Win.UltraWinGrid.ColumnFilter filter =	ultraGrid1.DisplayLayout.Bands[0].ColumnFilters["Type"];
				filter.FilterConditions.Clear();


                // In monitor mode with a data view, the base data-view filters are reinitialized
                // after the list edit.
                if (mIsMonitor && mDataView != null)
                {
                    base.InitDataViewFilters();
                }

				this.ultraGrid1.DisplayLayout.RefreshFilters();

				//Scroll into the top
				if (ultraGrid1.Rows != null && ultraGrid1.Rows.VisibleRowCount > 0)
				{
					// Index in Rows of the first row still visible after filtering, so the view
					// scrolls back to the top.
					int topLocx = ultraGrid1.Rows.GetRowAtVisibleIndex(0).Index;
					this.ultraGrid1.DisplayLayout.RowScrollRegions[0].ScrollRowIntoView(ultraGrid1.Rows[topLocx]);
				}

				FilterChanged();
			}
		}

		/// <summary>
		/// Unlike the samples handler, this one also needs mDs, and it does not scroll.
		/// </summary>
		private void rdbSingleAsReps_CheckedChanged(object sender, System.EventArgs e)
		{
			//the radiobutton clicked for fixing SingleSample vs. Single type that is a repeat
			//Filter on Average
			if (rdbSingleAsReps.Checked && mDs != null && ultraGrid1.Rows.Count > 0)
			{					
				if (mColFilterList == null)
				{
					mColFilterList = new ColFilterList();
				}

				if (mColFilterList != null)
				{
					// Deleting before adding leaves a single Type entry even when repeats is
					// chosen again.
					mColFilterList.DeleteFilter("Type");	
					mColFilterList.AddFilter("Type", "And", "=", "'Average'");
				}
				//Delete the filter if there's one in grid.
				Infragistics.Win.UltraWinGrid.ColumnFilter filter =	ultraGrid1.DisplayLayout.Bands[0].ColumnFilters["Type"];
				filter.FilterConditions.Clear();
				// The grid condition uses the bare value, while the list entry above carries it
				// quoted as "'Average'".
				filter.FilterConditions.Add(FilterComparisionOperator.Equals, "Average");

                if (mIsMonitor && mDataView != null)
                {
                    base.InitDataViewFilters();
                }
				this.ultraGrid1.DisplayLayout.RefreshFilters();

				FilterChanged();
			}
		}

		/// <summary>
		/// The radio changes made by InitFromBrowserParam trigger filtering only if the grid has
		/// rows by then.
		/// </summary>
		private void BrowserSelectionDlg_Load(object sender, System.EventArgs e)
		{
			ApplyBrowserData();
			InitFromBrowserParam();
		}


		#endregion


	}
}
