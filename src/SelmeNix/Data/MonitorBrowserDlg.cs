/*
 * Provides a browser selection dialog for monitor mode. The three-argument constructor keeps the
 * monitor browser and calls the base's InitMonitorMode with null. When the base fills in the
 * browser parameters, an OK result hands the base's DataSetRef to that browser's
 * MonitorSaveBrParams.
 */
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

using Sherpa.SherpaBSTier;
using Sherpa.BSTierInterface;


namespace SelmeNix.Data
{
    /// <summary>
    /// Summary description for MonitorBrowserDlg.
    /// </summary>
    public class MonitorBrowserDlg : BrowserSelectionDlg
    {
        #region Private members

        /// <summary>
        /// Stays null when the parameterless constructor is used, and InitToBrowserParam then saves
        /// nothing.
        /// </summary>
        private Sherpa.BSTierInterface.IMonitorBrowser mIMonBrowser = null;

        private System.ComponentModel.Container components = null;   
        #endregion

        //
        // C'tor
        //
        public MonitorBrowserDlg()
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
        }   
        //
        // C'tor
        //
        public MonitorBrowserDlg(BSTier bsTier, ISetupParams smplParam, IMonitorBrowser iMonBrowser) : base(bsTier, smplParam)
        {
            mIMonBrowser = iMonBrowser;
            base.InitMonitorMode(null);
        }

        protected override void Dispose( bool disposing )
        {
            if( disposing )
            {
                if (components != null) 
                {
                    components.Dispose();
                }
            }
            // Base disposal runs last, after any designer components are released.
            base.Dispose( disposing );
        }      

        protected override void InitToBrowserParam()
        {            
            base.InitToBrowserParam();

            // The save runs only after the base step, and only for an OK result, so a cancelled
            // dialog passes nothing on.
            if (base.DialogResult == DialogResult.OK && mIMonBrowser != null)
            {
                mIMonBrowser.MonitorSaveBrParams(base.DataSetRef);
            }
        }       
        
        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(768, 478);
            this.Name = "MonitorBrowserDlg";
            this.Text = "MonitorBrowserDlg"; 
        }
        #endregion


    }
}
