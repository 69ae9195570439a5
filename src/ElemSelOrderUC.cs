/*
 * Hosts an element selection control and an element ordering control on two bottom-aligned tabs,
 * and ties both to one shared BrowserSelectBaseParam. Initialize stores that param. It must run
 * before ValidateElemSubset or a click on the Order tab, since both read it. Clicking the tab
 * control while the Order tab is selected re-initializes the ordering control from the param's
 * order and selection data, so it reflects selections made on the first tab.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using Sherpa.SherpaBSTier;

namespace EvleVo.Data
{
	public class ElemSelOrderUC : System.Windows.Forms.UserControl
	{
		/// <summary> 
		/// Erforderliche Designervariable.
		/// </summary>
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.TabControl tabControl1;
		private System.Windows.Forms.TabPage tabElemSelect;
		private System.Windows.Forms.TabPage tabOrder;
		private Sherpa.SherpaBSTier.ElementOrderUC elementOrderUC1;
		private Sherpa.SherpaBSTier.ElementSelectUC elementSelectUC1;
        /// <summary>
        /// Shared by validation and the Order tab handler; it is null until Initialize is called.
        /// </summary>
        private BrowserSelectBaseParam mParam; 

		#region Component Designer generated code
		/// <summary> 
		/// Bereinigen der verwendeten Ressourcen.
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

		/// <summary> 
		/// Erforderliche Methode für die Designerunterstützung. 
		/// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
		/// </summary>
		private void InitializeComponent()
		{
			this.tabControl1 = new System.Windows.Forms.TabControl();
			this.tabElemSelect = new System.Windows.Forms.TabPage();
			this.elementSelectUC1 = new Sherpa.SherpaBSTier.ElementSelectUC();
			this.tabOrder = new System.Windows.Forms.TabPage();
			this.elementOrderUC1 = new Sherpa.SherpaBSTier.ElementOrderUC();
			this.tabControl1.SuspendLayout();
			this.tabElemSelect.SuspendLayout();
			this.tabOrder.SuspendLayout();
			this.SuspendLayout();
			// 
			// tabControl1
			// 
			this.tabControl1.Alignment = System.Windows.Forms.TabAlignment.Bottom;
			this.tabControl1.Controls.Add(this.tabElemSelect);
			this.tabControl1.Controls.Add(this.tabOrder);
			this.tabControl1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tabControl1.Location = new System.Drawing.Point(0, 0);
			this.tabControl1.Name = "tabControl1";
			this.tabControl1.SelectedIndex = 0;
			this.tabControl1.Size = new System.Drawing.Size(157, 415);
			this.tabControl1.TabIndex = 11;
			this.tabControl1.Click += new System.EventHandler(this.tabControl1_Click);
			// 
			// tabElemSelect
			// 
			this.tabElemSelect.Controls.Add(this.elementSelectUC1);
			this.tabElemSelect.Location = new System.Drawing.Point(4, 4);
			this.tabElemSelect.Name = "tabElemSelect";
			this.tabElemSelect.Size = new System.Drawing.Size(149, 389);
			this.tabElemSelect.TabIndex = 0;
			this.tabElemSelect.Text = "Select Elem";
			// 
			// elementSelectUC1
			// 
			this.elementSelectUC1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.elementSelectUC1.Location = new System.Drawing.Point(0, 0);
			this.elementSelectUC1.Name = "elementSelectUC1";
			this.elementSelectUC1.Size = new System.Drawing.Size(149, 389);
			this.elementSelectUC1.TabIndex = 0;
			// 
			// tabOrder
			// 
			this.tabOrder.Controls.Add(this.elementOrderUC1);
			this.tabOrder.Location = new System.Drawing.Point(4, 4);
			this.tabOrder.Name = "tabOrder";
			this.tabOrder.Size = new System.Drawing.Size(149, 389);
			this.tabOrder.TabIndex = 1;
			this.tabOrder.Text = "Order Elem";
			this.tabOrder.Visible = false;
			// 
			// elementOrderUC1
			// 
			this.elementOrderUC1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.elementOrderUC1.Location = new System.Drawing.Point(0, 0);
			this.elementOrderUC1.Name = "elementOrderUC1";
			this.elementOrderUC1.Size = new System.Drawing.Size(149, 389);
			this.elementOrderUC1.TabIndex = 0;
			// 
			// ElemSelOrderUC
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.tabControl1);
			this.Name = "ElemSelOrderUC";
			this.Size = new System.Drawing.Size(157, 415);
			this.tabControl1.ResumeLayout(false);
			this.tabElemSelect.ResumeLayout(false);
			this.tabOrder.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		public ElemSelOrderUC()
		{
			// Dieser Aufruf ist für den Windows Form-Designer erforderlich.
			InitializeComponent();
		}

        public void Initialize(BrowserSelectBaseParam param)
        {
            mParam = param;
        }

		public ElementSelectUC GetElemSelectUC
		{
			get{ return elementSelectUC1; }
		}

		public ElementOrderUC GetElemOrderUC
		{
			get{ return elementOrderUC1; }
		}

        /// <summary>
        /// Returns false and shows a warning box only when subset mode is on and GetFirstSelected
        /// reports -1, meaning nothing is selected. In every other case it returns true without
        /// prompting.
        /// </summary>
        public bool ValidateElemSubset()
        {
            bool retVal = true;
            if (mParam.GetElemSelect.IsApplySubsetElements &&
                mParam.GetElemSelect.GetFirstSelected() == -1)
            {
                string msg = "No elements are currently selected.  Please select at least one element before continuing.";
                System.Windows.Forms.MessageBox.Show(msg, "Warning", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
                retVal = false;
            }

            return retVal;
        }

        private void tabControl1_Click(object sender, System.EventArgs e)
        {
            if (tabControl1.SelectedTab == tabOrder)
            {
                elementOrderUC1.Initialize(mParam.GetElemOrder, mParam.GetElemSelect);
            }
        }
	}
}
