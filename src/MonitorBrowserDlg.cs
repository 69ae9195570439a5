/*
 * Specializes the sample browser dialog for monitor mode. When the user confirms with OK, it
 * passes the dialog's data set to the supplied IMonitorBrowser through MonitorSaveBrParams.
 */
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using Sherpa.SherpaBSTier;
using Sherpa.BSTierInterface;
using Topos.ToposExceptions;

namespace EvleVo.Data
{
	public class MonitorBrowserDlg : SampleBrowserDlg
	{
		private IMonitorBrowser mIMonBrowser;
		private System.ComponentModel.Container components = null;

		public MonitorBrowserDlg()
		{
			InitializeComponent();
		}

		public MonitorBrowserDlg(BSTier bsTier, ISetupParams smplParam, IMonitorBrowser iMonBrowser)
			: base(bsTier, smplParam)
		{
            mIMonBrowser = iMonBrowser;
            InitMonitorMode(null);

            RemoveWizardInstruct(3);
        }

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
					components.Dispose();
			}
			base.Dispose( disposing );
        }

        protected override void InitDerivedBrowserParam()
        {
            base.InitDerivedBrowserParam();

            // Runs after the base initialization. Nothing is passed on when no IMonitorBrowser was
            // given, as with the parameterless constructor, or when the result is anything other
            // than OK.
            if (this.DialogResult == DialogResult.OK && mIMonBrowser != null)
            {
                mIMonBrowser.MonitorSaveBrParams(DataSetRef);
            }
        }

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			// 
			// MonitorBrowserDlg
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(768, 478);
			this.Name = "MonitorBrowserDlg";
			this.Text = "MonitorBrowserDlg";
		}
		#endregion
    }
}
