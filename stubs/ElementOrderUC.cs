// Stand-in for the host framework's element order control (Sherpa.SherpaBSTier): the elements
// in load order with Up and Down buttons and an "Apply order" switch, edited straight into an
// ElementOrder.
using System.Windows.Forms;

namespace Sherpa.SherpaBSTier
{
	public class ElementOrderUC : UserControl
	{
		private ElementOrder mElemOrder;
		private System.Windows.Forms.CheckBox chkApplyOrder;
		private System.Windows.Forms.ListBox lstOrder;
		private System.Windows.Forms.Panel pnlButtons;
		private System.Windows.Forms.Button btnUp;
		private System.Windows.Forms.Button btnDown;

		public ElementOrderUC()
		{
			InitializeComponent();
		}

		#region Component Designer generated code
		private void InitializeComponent()
		{
			this.chkApplyOrder = new System.Windows.Forms.CheckBox();
			this.lstOrder = new System.Windows.Forms.ListBox();
			this.pnlButtons = new System.Windows.Forms.Panel();
			this.btnUp = new System.Windows.Forms.Button();
			this.btnDown = new System.Windows.Forms.Button();
			this.pnlButtons.SuspendLayout();
			this.SuspendLayout();
			// 
			// chkApplyOrder
			// 
			this.chkApplyOrder.Dock = System.Windows.Forms.DockStyle.Top;
			this.chkApplyOrder.Name = "chkApplyOrder";
			this.chkApplyOrder.Size = new System.Drawing.Size(149, 24);
			this.chkApplyOrder.TabIndex = 0;
			this.chkApplyOrder.Text = "Apply order";
			this.chkApplyOrder.CheckedChanged += new System.EventHandler(this.chkApplyOrder_CheckedChanged);
			// 
			// lstOrder
			// 
			this.lstOrder.Dock = System.Windows.Forms.DockStyle.Fill;
			this.lstOrder.Name = "lstOrder";
			this.lstOrder.TabIndex = 1;
			// 
			// pnlButtons
			// 
			this.pnlButtons.Controls.Add(this.btnUp);
			this.pnlButtons.Controls.Add(this.btnDown);
			this.pnlButtons.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.pnlButtons.Name = "pnlButtons";
			this.pnlButtons.Size = new System.Drawing.Size(149, 30);
			this.pnlButtons.TabIndex = 2;
			// 
			// btnUp
			// 
			this.btnUp.Location = new System.Drawing.Point(2, 3);
			this.btnUp.Name = "btnUp";
			this.btnUp.Size = new System.Drawing.Size(66, 23);
			this.btnUp.TabIndex = 0;
			this.btnUp.Text = "Up";
			this.btnUp.Click += new System.EventHandler(this.btnUp_Click);
			// 
			// btnDown
			// 
			this.btnDown.Location = new System.Drawing.Point(72, 3);
			this.btnDown.Name = "btnDown";
			this.btnDown.Size = new System.Drawing.Size(66, 23);
			this.btnDown.TabIndex = 1;
			this.btnDown.Text = "Down";
			this.btnDown.Click += new System.EventHandler(this.btnDown_Click);
			// 
			// ElementOrderUC
			// 
			this.Controls.Add(this.lstOrder);
			this.Controls.Add(this.pnlButtons);
			this.Controls.Add(this.chkApplyOrder);
			this.Name = "ElementOrderUC";
			this.Size = new System.Drawing.Size(149, 389);
			this.pnlButtons.ResumeLayout(false);
			this.ResumeLayout(false);
		}
		#endregion

		/// <summary>
		/// Shows the order, with the elements offered by the selection that it lacks at its end.
		/// </summary>
		public void Initialize(ElementOrder elemOrder, ElementSelect elemSelect)
		{
			mElemOrder = null;
			foreach (string element in elemSelect.Elements)
			{
				if (!elemOrder.Order.Contains(element))
				{
					elemOrder.Order.Add(element);
				}
			}
			lstOrder.Items.Clear();
			lstOrder.Items.AddRange(elemOrder.Order.ToArray());
			chkApplyOrder.Checked = elemOrder.IsApplyElemOrder;
			mElemOrder = elemOrder;
		}

		private void chkApplyOrder_CheckedChanged(object sender, System.EventArgs e)
		{
			if (mElemOrder != null)
			{
				mElemOrder.IsApplyElemOrder = chkApplyOrder.Checked;
			}
		}

		private void btnUp_Click(object sender, System.EventArgs e)
		{
			MoveSelected(-1);
		}

		private void btnDown_Click(object sender, System.EventArgs e)
		{
			MoveSelected(1);
		}

		private void MoveSelected(int step)
		{
			int from = lstOrder.SelectedIndex;
			int to = from + step;
			if (mElemOrder != null && from != -1 && to >= 0 && to < lstOrder.Items.Count)
			{
				object element = mElemOrder.Order[from];
				mElemOrder.Order.RemoveAt(from);
				mElemOrder.Order.Insert(to, element);
				lstOrder.Items.RemoveAt(from);
				lstOrder.Items.Insert(to, element);
				lstOrder.SelectedIndex = to;
			}
		}
	}
}
