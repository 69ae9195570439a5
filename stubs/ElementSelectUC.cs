// Stand-in for the host framework's element selection control (Sherpa.SherpaBSTier): a check
// list of the elements offered and an "Apply subset" switch, edited straight into an
// ElementSelect.
using System.Windows.Forms;

namespace Sherpa.SherpaBSTier
{
	public class ElementSelectUC : UserControl
	{
		private ElementSelect mElemSelect;
		private System.Windows.Forms.CheckBox chkApplySubset;
		private System.Windows.Forms.CheckedListBox clbElements;

		public ElementSelectUC()
		{
			InitializeComponent();
		}

		#region Component Designer generated code
		private void InitializeComponent()
		{
			this.chkApplySubset = new System.Windows.Forms.CheckBox();
			this.clbElements = new System.Windows.Forms.CheckedListBox();
			this.SuspendLayout();
			// 
			// chkApplySubset
			// 
			this.chkApplySubset.Dock = System.Windows.Forms.DockStyle.Top;
			this.chkApplySubset.Name = "chkApplySubset";
			this.chkApplySubset.Size = new System.Drawing.Size(149, 24);
			this.chkApplySubset.TabIndex = 0;
			this.chkApplySubset.Text = "Apply subset";
			this.chkApplySubset.CheckedChanged += new System.EventHandler(this.chkApplySubset_CheckedChanged);
			// 
			// clbElements
			// 
			this.clbElements.CheckOnClick = true;
			this.clbElements.Dock = System.Windows.Forms.DockStyle.Fill;
			this.clbElements.Name = "clbElements";
			this.clbElements.TabIndex = 1;
			this.clbElements.ItemCheck += new System.Windows.Forms.ItemCheckEventHandler(this.clbElements_ItemCheck);
			// 
			// ElementSelectUC
			// 
			this.Controls.Add(this.clbElements);
			this.Controls.Add(this.chkApplySubset);
			this.Name = "ElementSelectUC";
			this.Size = new System.Drawing.Size(149, 389);
			this.ResumeLayout(false);
		}
		#endregion

		public void Initialize(ElementSelect elemSelect)
		{
			mElemSelect = null;
			clbElements.Items.Clear();
			foreach (string element in elemSelect.Elements)
			{
				clbElements.Items.Add(element, elemSelect.IsSelected(element));
			}
			chkApplySubset.Checked = elemSelect.IsApplySubsetElements;
			mElemSelect = elemSelect;
		}

		private void chkApplySubset_CheckedChanged(object sender, System.EventArgs e)
		{
			if (mElemSelect != null)
			{
				mElemSelect.IsApplySubsetElements = chkApplySubset.Checked;
			}
		}

		private void clbElements_ItemCheck(object sender, System.Windows.Forms.ItemCheckEventArgs e)
		{
			if (mElemSelect != null)
			{
				mElemSelect.SetSelected((string)clbElements.Items[e.Index], e.NewValue == CheckState.Checked);
			}
		}
	}
}
