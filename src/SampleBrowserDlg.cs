/*
 * Edits a SampleBrowserParam through a setup dialog. The constructor that takes a tier and
 * parameters copies them into the controls. Browse writes the controls back into the parameters,
 * asks the tier for browser data, fills the sample grid and the element list from it and keeps the
 * data set in DataSetRef. OK closes only when the element selection control accepts its subset.
 * Cancel just closes, but anything an earlier Browse wrote stays in the parameters. On an OK
 * result, InitDerivedBrowserParam writes the controls once more and rebuilds FilterList from the
 * filter grid.
 */
using System;
using System.Collections;
using System.Data;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using Sherpa.SherpaBSTier;
using Sherpa.BSTierInterface;
using Topos.ToposExceptions;

namespace EvleVo.Data
{
	/// <summary>
	/// The setup dialog of the Sample data type: the dates, methods, qualities and sample types of
	/// the query, a browse of the samples found, and the subset and order of their elements.
	/// Browse and OK write the controls into the SampleBrowserParam; Cancel leaves it alone.
	/// </summary>
	public class SampleBrowserDlg : BrowserDlg
	{
		private BSTier mBSTier;
		private SampleBrowserParam mParam;
		/// <summary>
		/// The label shows these lines numbered from 1; RemoveWizardInstruct uses the same numbers,
		/// so removing one renumbers the lines after it.
		/// </summary>
		private ArrayList mWizardInstructs = new ArrayList(new string[] {
			"Choose the dates, methods, qualities and sample types of the query.",
			"Press Browse to list the samples found and their elements.",
			"The samples listed are the samples that are loaded.",
			"Choose the elements and their order on the right, then press OK." });
		private System.ComponentModel.Container components = null;
		private System.Windows.Forms.Label lblInstruct;
		private System.Windows.Forms.GroupBox grpDates;
		private System.Windows.Forms.RadioButton rbDays;
		private System.Windows.Forms.NumericUpDown nudDays;
		private System.Windows.Forms.RadioButton rbWeeks;
		private System.Windows.Forms.NumericUpDown nudWeeks;
		private System.Windows.Forms.RadioButton rbRange;
		private System.Windows.Forms.DateTimePicker dtpStart;
		private System.Windows.Forms.DateTimePicker dtpEnd;
		private System.Windows.Forms.Label lblMethods;
		private System.Windows.Forms.TextBox txtMethods;
		private System.Windows.Forms.Label lblQualities;
		private System.Windows.Forms.TextBox txtQualities;
		private System.Windows.Forms.Label lblSmplTypes;
		private System.Windows.Forms.CheckedListBox clbSmplTypes;
		private System.Windows.Forms.CheckBox chkGetElements;
		private System.Windows.Forms.Button btnBrowse;
		private System.Windows.Forms.DataGridView dgSamples;
		private System.Windows.Forms.GroupBox grpFilters;
		private System.Windows.Forms.DataGridView dgFilters;
		private System.Windows.Forms.DataGridViewTextBoxColumn colFilterColumn;
		private System.Windows.Forms.DataGridViewTextBoxColumn colFilterOperator;
		private System.Windows.Forms.DataGridViewTextBoxColumn colFilterValue;
		private EvleVo.Data.ElemSelOrderUC elemSelOrderUC1;
		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.Button btnCancel;

		/// <summary>
		/// Builds the controls and instructions only; the tier and parameters stay null and the
		/// controls keep their designer values.
		/// </summary>
		public SampleBrowserDlg()
		{
			InitializeComponent();
			ShowWizardInstruct();
		}

		public SampleBrowserDlg(BSTier bsTier, ISetupParams smplParam)
		{
			InitializeComponent();
			ShowWizardInstruct();

			mBSTier = bsTier;
			// A cast, so any ISetupParams that is not a SampleBrowserParam throws
			// InvalidCastException here.
			mParam = (SampleBrowserParam)smplParam;
			InitControls();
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

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.lblInstruct = new System.Windows.Forms.Label();
			this.grpDates = new System.Windows.Forms.GroupBox();
			this.rbDays = new System.Windows.Forms.RadioButton();
			this.nudDays = new System.Windows.Forms.NumericUpDown();
			this.rbWeeks = new System.Windows.Forms.RadioButton();
			this.nudWeeks = new System.Windows.Forms.NumericUpDown();
			this.rbRange = new System.Windows.Forms.RadioButton();
			this.dtpStart = new System.Windows.Forms.DateTimePicker();
			this.dtpEnd = new System.Windows.Forms.DateTimePicker();
			this.lblMethods = new System.Windows.Forms.Label();
			this.txtMethods = new System.Windows.Forms.TextBox();
			this.lblQualities = new System.Windows.Forms.Label();
			this.txtQualities = new System.Windows.Forms.TextBox();
			this.lblSmplTypes = new System.Windows.Forms.Label();
			this.clbSmplTypes = new System.Windows.Forms.CheckedListBox();
			this.chkGetElements = new System.Windows.Forms.CheckBox();
			this.btnBrowse = new System.Windows.Forms.Button();
			this.dgSamples = new System.Windows.Forms.DataGridView();
			this.grpFilters = new System.Windows.Forms.GroupBox();
			this.dgFilters = new System.Windows.Forms.DataGridView();
			this.colFilterColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.colFilterOperator = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.colFilterValue = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.elemSelOrderUC1 = new EvleVo.Data.ElemSelOrderUC();
			this.btnOK = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.grpDates.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.nudDays)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.nudWeeks)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.dgSamples)).BeginInit();
			this.grpFilters.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.dgFilters)).BeginInit();
			this.SuspendLayout();
			// 
			// lblInstruct
			// 
			this.lblInstruct.Location = new System.Drawing.Point(8, 8);
			this.lblInstruct.Name = "lblInstruct";
			this.lblInstruct.Size = new System.Drawing.Size(752, 56);
			this.lblInstruct.TabIndex = 0;
			// 
			// grpDates
			// 
			this.grpDates.Controls.Add(this.rbDays);
			this.grpDates.Controls.Add(this.nudDays);
			this.grpDates.Controls.Add(this.rbWeeks);
			this.grpDates.Controls.Add(this.nudWeeks);
			this.grpDates.Controls.Add(this.rbRange);
			this.grpDates.Controls.Add(this.dtpStart);
			this.grpDates.Controls.Add(this.dtpEnd);
			this.grpDates.Location = new System.Drawing.Point(8, 68);
			this.grpDates.Name = "grpDates";
			this.grpDates.Size = new System.Drawing.Size(256, 116);
			this.grpDates.TabIndex = 1;
			this.grpDates.TabStop = false;
			this.grpDates.Text = "Dates";
			// 
			// rbDays
			// 
			this.rbDays.Location = new System.Drawing.Point(8, 18);
			this.rbDays.Name = "rbDays";
			this.rbDays.Size = new System.Drawing.Size(104, 20);
			this.rbDays.TabIndex = 0;
			this.rbDays.Text = "Last days";
			// 
			// nudDays
			// 
			this.nudDays.Location = new System.Drawing.Point(120, 18);
			this.nudDays.Maximum = new decimal(new int[] {3650, 0, 0, 0});
			this.nudDays.Minimum = new decimal(new int[] {1, 0, 0, 0});
			this.nudDays.Name = "nudDays";
			this.nudDays.Size = new System.Drawing.Size(60, 20);
			this.nudDays.TabIndex = 1;
			this.nudDays.Value = new decimal(new int[] {1, 0, 0, 0});
			// 
			// rbWeeks
			// 
			this.rbWeeks.Location = new System.Drawing.Point(8, 42);
			this.rbWeeks.Name = "rbWeeks";
			this.rbWeeks.Size = new System.Drawing.Size(104, 20);
			this.rbWeeks.TabIndex = 2;
			this.rbWeeks.Text = "Last weeks";
			// 
			// nudWeeks
			// 
			this.nudWeeks.Location = new System.Drawing.Point(120, 42);
			this.nudWeeks.Maximum = new decimal(new int[] {520, 0, 0, 0});
			this.nudWeeks.Minimum = new decimal(new int[] {1, 0, 0, 0});
			this.nudWeeks.Name = "nudWeeks";
			this.nudWeeks.Size = new System.Drawing.Size(60, 20);
			this.nudWeeks.TabIndex = 3;
			this.nudWeeks.Value = new decimal(new int[] {1, 0, 0, 0});
			// 
			// rbRange
			// 
			this.rbRange.Location = new System.Drawing.Point(8, 66);
			this.rbRange.Name = "rbRange";
			this.rbRange.Size = new System.Drawing.Size(104, 20);
			this.rbRange.TabIndex = 4;
			this.rbRange.Text = "From - to";
			// 
			// dtpStart
			// 
			this.dtpStart.CustomFormat = "yyyy-MM-dd HH:mm";
			this.dtpStart.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
			this.dtpStart.Location = new System.Drawing.Point(8, 88);
			this.dtpStart.Name = "dtpStart";
			this.dtpStart.Size = new System.Drawing.Size(118, 20);
			this.dtpStart.TabIndex = 5;
			// 
			// dtpEnd
			// 
			this.dtpEnd.CustomFormat = "yyyy-MM-dd HH:mm";
			this.dtpEnd.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
			this.dtpEnd.Location = new System.Drawing.Point(130, 88);
			this.dtpEnd.Name = "dtpEnd";
			this.dtpEnd.Size = new System.Drawing.Size(118, 20);
			this.dtpEnd.TabIndex = 6;
			// 
			// lblMethods
			// 
			this.lblMethods.Location = new System.Drawing.Point(8, 194);
			this.lblMethods.Name = "lblMethods";
			this.lblMethods.Size = new System.Drawing.Size(72, 16);
			this.lblMethods.TabIndex = 2;
			this.lblMethods.Text = "Methods:";
			// 
			// txtMethods
			// 
			this.txtMethods.Location = new System.Drawing.Point(80, 190);
			this.txtMethods.Name = "txtMethods";
			this.txtMethods.Size = new System.Drawing.Size(184, 20);
			this.txtMethods.TabIndex = 3;
			// 
			// lblQualities
			// 
			this.lblQualities.Location = new System.Drawing.Point(8, 218);
			this.lblQualities.Name = "lblQualities";
			this.lblQualities.Size = new System.Drawing.Size(72, 16);
			this.lblQualities.TabIndex = 4;
			this.lblQualities.Text = "Qualities:";
			// 
			// txtQualities
			// 
			this.txtQualities.Location = new System.Drawing.Point(80, 214);
			this.txtQualities.Name = "txtQualities";
			this.txtQualities.Size = new System.Drawing.Size(184, 20);
			this.txtQualities.TabIndex = 5;
			// 
			// lblSmplTypes
			// 
			this.lblSmplTypes.Location = new System.Drawing.Point(8, 240);
			this.lblSmplTypes.Name = "lblSmplTypes";
			this.lblSmplTypes.Size = new System.Drawing.Size(256, 16);
			this.lblSmplTypes.TabIndex = 6;
			this.lblSmplTypes.Text = "Sample types:";
			// 
			// clbSmplTypes
			// 
			this.clbSmplTypes.CheckOnClick = true;
			this.clbSmplTypes.Location = new System.Drawing.Point(8, 256);
			this.clbSmplTypes.Name = "clbSmplTypes";
			this.clbSmplTypes.Size = new System.Drawing.Size(256, 139);
			this.clbSmplTypes.TabIndex = 7;
			// 
			// chkGetElements
			// 
			this.chkGetElements.Location = new System.Drawing.Point(8, 402);
			this.chkGetElements.Name = "chkGetElements";
			this.chkGetElements.Size = new System.Drawing.Size(120, 24);
			this.chkGetElements.TabIndex = 8;
			this.chkGetElements.Text = "Get elements";
			// 
			// btnBrowse
			// 
			this.btnBrowse.Location = new System.Drawing.Point(189, 402);
			this.btnBrowse.Name = "btnBrowse";
			this.btnBrowse.Size = new System.Drawing.Size(75, 23);
			this.btnBrowse.TabIndex = 9;
			this.btnBrowse.Text = "Browse";
			this.btnBrowse.Click += new System.EventHandler(this.btnBrowse_Click);
			// 
			// dgSamples
			// 
			this.dgSamples.AllowUserToAddRows = false;
			this.dgSamples.AllowUserToDeleteRows = false;
			this.dgSamples.Location = new System.Drawing.Point(272, 68);
			this.dgSamples.Name = "dgSamples";
			this.dgSamples.ReadOnly = true;
			this.dgSamples.Size = new System.Drawing.Size(324, 240);
			this.dgSamples.TabIndex = 10;
			// 
			// grpFilters
			// 
			this.grpFilters.Controls.Add(this.dgFilters);
			this.grpFilters.Location = new System.Drawing.Point(272, 316);
			this.grpFilters.Name = "grpFilters";
			this.grpFilters.Size = new System.Drawing.Size(324, 164);
			this.grpFilters.TabIndex = 11;
			this.grpFilters.TabStop = false;
			this.grpFilters.Text = "Monitor filters";
			this.grpFilters.Visible = false;
			// 
			// dgFilters
			// 
			this.dgFilters.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
				this.colFilterColumn,
				this.colFilterOperator,
				this.colFilterValue});
			this.dgFilters.Dock = System.Windows.Forms.DockStyle.Fill;
			this.dgFilters.Name = "dgFilters";
			this.dgFilters.TabIndex = 0;
			// 
			// colFilterColumn
			// 
			this.colFilterColumn.HeaderText = "Column";
			this.colFilterColumn.Name = "colFilterColumn";
			// 
			// colFilterOperator
			// 
			this.colFilterOperator.HeaderText = "Operator";
			this.colFilterOperator.Name = "colFilterOperator";
			this.colFilterOperator.Width = 60;
			// 
			// colFilterValue
			// 
			this.colFilterValue.HeaderText = "Value";
			this.colFilterValue.Name = "colFilterValue";
			// 
			// elemSelOrderUC1
			// 
			this.elemSelOrderUC1.Location = new System.Drawing.Point(603, 68);
			this.elemSelOrderUC1.Name = "elemSelOrderUC1";
			this.elemSelOrderUC1.Size = new System.Drawing.Size(157, 415);
			this.elemSelOrderUC1.TabIndex = 12;
			// 
			// btnOK
			// 
			this.btnOK.Location = new System.Drawing.Point(604, 489);
			this.btnOK.Name = "btnOK";
			this.btnOK.Size = new System.Drawing.Size(75, 23);
			this.btnOK.TabIndex = 13;
			this.btnOK.Text = "OK";
			this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
			// 
			// btnCancel
			// 
			this.btnCancel.Location = new System.Drawing.Point(685, 489);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(75, 23);
			this.btnCancel.TabIndex = 14;
			this.btnCancel.Text = "Cancel";
			this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
			// 
			// SampleBrowserDlg
			// 
			this.AcceptButton = this.btnOK;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(768, 520);
			this.Controls.Add(this.lblInstruct);
			this.Controls.Add(this.grpDates);
			this.Controls.Add(this.lblMethods);
			this.Controls.Add(this.txtMethods);
			this.Controls.Add(this.lblQualities);
			this.Controls.Add(this.txtQualities);
			this.Controls.Add(this.lblSmplTypes);
			this.Controls.Add(this.clbSmplTypes);
			this.Controls.Add(this.chkGetElements);
			this.Controls.Add(this.btnBrowse);
			this.Controls.Add(this.dgSamples);
			this.Controls.Add(this.grpFilters);
			this.Controls.Add(this.elemSelOrderUC1);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.btnCancel);
			this.Name = "SampleBrowserDlg";
			this.Text = "Sample Query";
			this.Load += new System.EventHandler(this.SampleBrowserDlg_Load);
			this.grpDates.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.nudDays)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.nudWeeks)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.dgSamples)).EndInit();
			this.grpFilters.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.dgFilters)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion

		#region Methods - Public
		/// <summary>
		/// Shows the monitor filters for editing.
		/// </summary>
		public void InitMonitorMode(ColFilterList filterList)
		{
			grpFilters.Visible = true;
		}

		/// <summary>
		/// Removes instruction line n, counted from 1; the lines after it move up.
		/// </summary>
		public void RemoveWizardInstruct(int n)
		{
			// With n counted from 1, RemoveWizardInstruct(1) removes index 0; an n outside 1 to
			// Count makes ArrayList throw ArgumentOutOfRangeException.
			mWizardInstructs.RemoveAt(n - 1);
			ShowWizardInstruct();
		}
		#endregion

		#region Methods - Protected
		/// <summary>
		/// On OK, writes the controls and the monitor filters into the parameters.
		/// </summary>
		protected override void InitDerivedBrowserParam()
		{
			// Only an OK result writes anything; any other result leaves the parameters as they
			// are.
			if (this.DialogResult == DialogResult.OK)
			{
				SaveControls();
				if (FilterList != null)
				{
					// Commits the cell still being edited, so a value typed but not yet left is
					// included.
					dgFilters.EndEdit();
					FilterList.Clear();
					foreach (DataGridViewRow row in dgFilters.Rows)
					{
						// Skips the grid's blank new row and rows with no column; an empty
						// operator or value becomes an empty string through Convert.ToString.
						if (!row.IsNewRow && row.Cells[0].Value != null)
						{
							FilterList.Add(Convert.ToString(row.Cells[0].Value), Convert.ToString(row.Cells[1].Value), Convert.ToString(row.Cells[2].Value));
						}
					}
				}
			}
		}
		#endregion

		#region Methods - Private
		private void ShowWizardInstruct()
		{
			string text = "";
			for (int i = 0; i < mWizardInstructs.Count; i++)
			{
				// For example, two lines A and B give "1. A\n2. B\n".
				text += String.Format("{0}. {1}\n", i + 1, mWizardInstructs[i]);
			}
			lblInstruct.Text = text;
		}

		private void InitControls()
		{
			DateTimeParams dateParams = mParam.RefDateTimeParams;
			// At most one of these is true; a SelectType other than the three leaves all
			// unchecked, and SaveControls then writes "Days".
			rbDays.Checked = dateParams.SelectType == "Days";
			rbWeeks.Checked = dateParams.SelectType == "Weeks";
			rbRange.Checked = dateParams.SelectType == "Range";
			// NumericUpDown throws if the stored value is outside its range, 1 to 3650 days or 1
			// to 520 weeks.
			nudDays.Value = dateParams.Days;
			nudWeeks.Value = dateParams.Weeks;
			dtpStart.Value = dateParams.StartDate;
			dtpEnd.Value = dateParams.EndDate;

			txtMethods.Text = String.Join(", ", mParam.MethodPropList());
			txtQualities.Text = String.Join(", ", mParam.QualityPropList());
			string[] smplTypes = mParam.SmplTypePropList();
			// Lists all nine statuses from Gross to StdConc by DiaUtils name, each checked when
			// the saved list already holds that name.
			for (int typeId = (int)Status.Gross; typeId <= (int)Status.StdConc; typeId++)
			{
				string typeName = DiaUtils.SmplTypeToString(typeId);
				clbSmplTypes.Items.Add(typeName, Array.IndexOf(smplTypes, typeName) != -1);
			}
			chkGetElements.Checked = mParam.GetElements;
			InitElements();
		}

		private void InitElements()
		{
			elemSelOrderUC1.Initialize(mParam);
			elemSelOrderUC1.GetElemSelectUC.Initialize(mParam.GetElemSelect);
		}

		/// <summary>
		/// Writes the controls into the parameters and sets the query dates from the selection.
		/// </summary>
		private void SaveControls()
		{
			DateTimeParams dateParams = mParam.RefDateTimeParams;
			// Weeks is tested before Range, and Days is the fallback when neither is checked.
			dateParams.SelectType = rbWeeks.Checked ? "Weeks" : (rbRange.Checked ? "Range" : "Days");
			dateParams.Days = (int)nudDays.Value;
			dateParams.Weeks = (int)nudWeeks.Value;
			dateParams.StartDate = dtpStart.Value;
			dateParams.EndDate = dtpEnd.Value;

			// Each list is cleared before it is refilled, so entries deleted from a text box are
			// dropped.
			mParam.MethodPropClear();
			foreach (string method in SplitList(txtMethods.Text))
			{
				mParam.MethodPropAdd(method);
			}
			mParam.QualityPropClear();
			foreach (string quality in SplitList(txtQualities.Text))
			{
				mParam.QualityPropAdd(quality);
			}
			mParam.SmplTypePropClear();
			foreach (string typeName in clbSmplTypes.CheckedItems)
			{
				mParam.SmplTypePropAdd(typeName);
			}
			mParam.GetElements = chkGetElements.Checked;
			mParam.InitStartEndDates();
		}

		/// <summary>
		/// The comma separated entries of a text box, trimmed, without empty ones.
		/// </summary>
		private static ArrayList SplitList(string text)
		{
			ArrayList items = new ArrayList();
			// For example, " A, ,B " gives A and B; the blank middle entry is left out.
			foreach (string item in text.Split(','))
			{
				if (item.Trim().Length > 0)
				{
					items.Add(item.Trim());
				}
			}
			return items;
		}

		private void SampleBrowserDlg_Load(object sender, System.EventArgs e)
		{
			// Clearing first keeps a second Load from adding the filters twice.
			dgFilters.Rows.Clear();
			if (FilterList != null)
			{
				for (int i = 0; i < FilterList.Count; i++)
				{
					dgFilters.Rows.Add(FilterList[i].Column, FilterList[i].Operator, FilterList[i].Value);
				}
			}
		}

		private void btnBrowse_Click(object sender, System.EventArgs e)
		{
			// The controls are written first so the query uses what is on screen.
			SaveControls();
			try
			{
				DataSet ds = mBSTier.GetBrowserData();
				dgSamples.DataSource = ds.Tables["Samples"];

				ArrayList elements = new ArrayList();
				// Without an ElementLines table the element list is set to empty.
				if (ds.Tables.Contains("ElementLines"))
				{
					foreach (DataRow row in ds.Tables["ElementLines"].Rows)
					{
						elements.Add(row["Element"]);
					}
				}
				mParam.GetElemSelect.Elements = elements;
				InitElements();
				DataSetRef = ds;
			}
			catch (BSTierException ex)
			{
				// The error is shown and the dialog stays open; DataSetRef is left unchanged.
				MessageBox.Show(ex.Message, "Browse", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		private void btnOK_Click(object sender, System.EventArgs e)
		{
			// When the subset is not valid, the dialog stays open with no result set.
			if (elemSelOrderUC1.ValidateElemSubset())
			{
				this.DialogResult = DialogResult.OK;
				this.Close();
			}
		}

		private void btnCancel_Click(object sender, System.EventArgs e)
		{
			// With a Cancel result, InitDerivedBrowserParam writes nothing.
			this.DialogResult = DialogResult.Cancel;
			this.Close();
		}
		#endregion
	}
}
