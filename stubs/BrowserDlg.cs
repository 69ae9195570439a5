// Stand-in for the host framework's browser dialog base (Sherpa.SherpaBSTier): a form that
// holds the monitor filters and the browsed data set, reports whether it closed with OK, and
// lets the derived dialog write its parameters when it closes.
using System;
using System.Data;
using System.Windows.Forms;
using Sherpa.BSTierInterface;

namespace Sherpa.SherpaBSTier
{
	public class BrowserDlg : Form, IBSTierSetup
	{
		public ColFilterList FilterList { get; set; }
		public DataSet DataSetRef { get; set; }

		public bool GetStatus()
		{
			return this.DialogResult == DialogResult.OK;
		}

		protected virtual void InitDerivedBrowserParam()
		{
		}

		protected override void OnClosed(EventArgs e)
		{
			InitDerivedBrowserParam();
			base.OnClosed(e);
		}
	}
}
