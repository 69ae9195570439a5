// Stand-in for the host framework's setup parameter classes (Sherpa.SherpaBSTier): the base of
// the add-in's query parameters with its date selection, element subset and order, refresh
// settings and monitor filters, all kept through binary serialization.
using System;
using System.Collections;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using Sherpa.BSTierInterface;

namespace Sherpa.SherpaBSTier
{
	[Serializable]
	public class BrowserSelectBaseParam : ISetupParams, ISerializable
	{
		private ArrayList mSampleIDs = new ArrayList();
		private ElementSelect mElemSelect = new ElementSelect();
		private ElementOrder mElemOrder = new ElementOrder();

		public BrowserSelectBaseParam()
		{
		}

		protected BrowserSelectBaseParam(SerializationInfo info, StreamingContext ctxt)
		{
			StartDate = info.GetDateTime("StartDate");
			EndDate = info.GetDateTime("EndDate");
			mSampleIDs = (ArrayList)info.GetValue("SampleIDs", typeof(ArrayList));
		}

		public virtual void GetObjectData(SerializationInfo info, StreamingContext ctxt)
		{
			info.AddValue("StartDate", StartDate);
			info.AddValue("EndDate", EndDate);
			info.AddValue("SampleIDs", mSampleIDs);
		}

		/// <summary>
		/// True where a derived class reads and saves the base params itself.
		/// </summary>
		protected virtual bool SkipReadSaveBaseParams()
		{
			return false;
		}

		protected void ReadBaseParams(SerializationInfo info)
		{
			mElemSelect = (ElementSelect)info.GetValue("ElementSelect", typeof(ElementSelect));
			mElemOrder = (ElementOrder)info.GetValue("ElementOrder", typeof(ElementOrder));
			RefDateTimeRefreshParams = (DateTimeParams)info.GetValue("RefreshDateTimeParams", typeof(DateTimeParams));
			IsRefreshNewSamplesState = info.GetBoolean("RefreshNewSamples");
		}

		protected void SaveBaseParams(SerializationInfo info)
		{
			info.AddValue("ElementSelect", mElemSelect);
			info.AddValue("ElementOrder", mElemOrder);
			info.AddValue("RefreshDateTimeParams", RefDateTimeRefreshParams);
			info.AddValue("RefreshNewSamples", IsRefreshNewSamplesState);
		}

		public virtual void Save(Stream stream)
		{
			new BinaryFormatter().Serialize(stream, this);
		}

		public DateTime StartDate { get; set; }
		public DateTime EndDate { get; set; }

		public ArrayList SampleIDs
		{
			get { return mSampleIDs; }
			set { mSampleIDs = value; }
		}

		/// <summary>
		/// The SQL IN list of the ids of the samples in hand, as SampleSQL builds it for the
		/// queries that follow; not saved.
		/// </summary>
		public string ManualWhereList { get; set; }

		public ElementSelect GetElemSelect
		{
			get { return mElemSelect; }
		}

		public ElementOrder GetElemOrder
		{
			get { return mElemOrder; }
		}

		/// <summary>
		/// The date window of a refresh; null where none is set.
		/// </summary>
		public DateTimeParams RefDateTimeRefreshParams { get; set; }

		/// <summary>
		/// A refresh brings the samples added since the last one rather than a date window.
		/// </summary>
		public bool IsRefreshNewSamplesState { get; set; }
	}

	/// <summary>
	/// A date selection: the last Days days, the last Weeks weeks, or the range from StartDate to
	/// EndDate, by SelectType "Days", "Weeks" or "Range".
	/// </summary>
	[Serializable]
	public class DateTimeParams
	{
		public string SelectType { get; set; }
		public int Days { get; set; }
		public int Weeks { get; set; }
		public DateTime StartDate { get; set; }
		public DateTime EndDate { get; set; }

		public DateTimeParams()
		{
			SelectType = "Days";
			Days = 1;
			Weeks = 1;
			StartDate = DateTime.Today;
			EndDate = DateTime.Today.AddDays(1);
		}

		/// <summary>
		/// Sets StartDate and EndDate from the selection; false where the range is empty.
		/// </summary>
		public bool InitStartEndDate()
		{
			if (SelectType == "Days" || SelectType == "Weeks")
			{
				EndDate = DateTime.Now;
				StartDate = EndDate.AddDays(SelectType == "Days" ? -Days : -7 * Weeks);
			}
			return StartDate <= EndDate;
		}

		public void BackwardCompInit(string dateSelectType, int days, int weeks, DateTime start, DateTime end)
		{
			SelectType = dateSelectType;
			Days = days;
			Weeks = weeks;
			StartDate = start;
			EndDate = end;
		}

		public void LoadItems(SerializationInfo info)
		{
			BackwardCompInit(info.GetString("DateSelectType"), info.GetInt32("DaysSelected"), info.GetInt32("WeeksSelected"),
				info.GetDateTime("DateStart"), info.GetDateTime("DateEnd"));
		}

		public void SaveItems(SerializationInfo info)
		{
			info.AddValue("DateSelectType", SelectType);
			info.AddValue("DaysSelected", Days);
			info.AddValue("WeeksSelected", Weeks);
			info.AddValue("DateStart", StartDate);
			info.AddValue("DateEnd", EndDate);
		}
	}

	/// <summary>
	/// The elements offered and those selected; the subset applies only when switched on.
	/// </summary>
	[Serializable]
	public class ElementSelect
	{
		private ArrayList mElements = new ArrayList();
		private ArrayList mSelected = new ArrayList();

		public bool IsApplySubsetElements { get; set; }

		public ArrayList Elements
		{
			get { return mElements; }
			set { mElements = value; }
		}

		public bool IsSelected(string element)
		{
			return mSelected.Contains(element);
		}

		public void SetSelected(string element, bool selected)
		{
			mSelected.Remove(element);
			if (selected)
			{
				mSelected.Add(element);
			}
		}

		public ArrayList GetSelectedElements()
		{
			return new ArrayList(mSelected);
		}

		/// <summary>
		/// The index in Elements of the first selected element, or -1.
		/// </summary>
		public int GetFirstSelected()
		{
			for (int i = 0; i < mElements.Count; i++)
			{
				if (mSelected.Contains(mElements[i]))
				{
					return i;
				}
			}
			return -1;
		}
	}

	/// <summary>
	/// The order in which elements are loaded; it applies only when switched on.
	/// </summary>
	[Serializable]
	public class ElementOrder
	{
		private ArrayList mOrder = new ArrayList();

		public bool IsApplyElemOrder { get; set; }

		public ArrayList Order
		{
			get { return mOrder; }
			set { mOrder = value; }
		}

		/// <summary>
		/// The ordered element names, less those outside an applied subset.
		/// </summary>
		public ArrayList GetElemOrderToApply(ElementSelect elemSelect)
		{
			ArrayList elements = new ArrayList();
			foreach (string element in mOrder)
			{
				if (!elemSelect.IsApplySubsetElements || elemSelect.IsSelected(element))
				{
					elements.Add(element);
				}
			}
			return elements;
		}
	}

	[Serializable]
	public class ColFilter
	{
		public string Column;
		public string Operator;
		public string Value;
	}

	/// <summary>
	/// Monitor filters, each a column, an operator (=, &lt;&gt;, &lt;, &gt;, LIKE ...) and a value; a
	/// sample must pass them all.
	/// </summary>
	[Serializable]
	public class ColFilterList
	{
		private ArrayList mFilters = new ArrayList();

		public int Count
		{
			get { return mFilters.Count; }
		}

		public ColFilter this[int index]
		{
			get { return (ColFilter)mFilters[index]; }
		}

		public void Add(string column, string op, string value)
		{
			ColFilter filter = new ColFilter();
			filter.Column = column;
			filter.Operator = op;
			filter.Value = value;
			mFilters.Add(filter);
		}

		public void Clear()
		{
			mFilters.Clear();
		}

		/// <summary>
		/// The columns the filters read, or null where there are none.
		/// </summary>
		public string[] FilterColNames()
		{
			if (mFilters.Count == 0)
			{
				return null;
			}
			string[] names = new string[mFilters.Count];
			for (int i = 0; i < names.Length; i++)
			{
				names[i] = this[i].Column;
			}
			return names;
		}

		/// <summary>
		/// A DataView RowFilter, e.g. "[SampleType] = 'Concentration' AND [Lot_Number] LIKE 'L-1%'".
		/// </summary>
		public string BuildDataViewFilters()
		{
			StringBuilder sb = new StringBuilder();
			foreach (ColFilter filter in mFilters)
			{
				if (sb.Length > 0)
				{
					sb.Append(" AND ");
				}
				sb.AppendFormat("[{0}] {1} '{2}'", filter.Column, filter.Operator, filter.Value.Replace("'", "''"));
			}
			return sb.ToString();
		}
	}
}
