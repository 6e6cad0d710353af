// Stand-in for the host application's framework (Sherpa.SherpaBSTier): the browser parameters
// (chosen samples, element subset and order) and the monitor's column filter list.
using System;
using System.Collections;
using System.IO;
using System.Runtime.Serialization;

namespace Sherpa.SherpaBSTier
{
	[Serializable]
	public class BrowserParam
	{
		private ArrayList mSampleIDs = new ArrayList();

		/// <summary>The chosen samples' keys (Int32 line positions), in ascending order.</summary>
		public ArrayList SampleIDs
		{
			get { return mSampleIDs; }
		}
	}

	/// <summary>The element names met by the browse, and which of them are selected.</summary>
	[Serializable]
	public class ElementSelect
	{
		private ArrayList mElements = new ArrayList();
		private ArrayList mSelected = new ArrayList();

		public bool IsApplySubsetElements { get; set; }

		public void AddElement(string element)
		{
			if (!mElements.Contains(element))
				mElements.Add(element);
		}

		/// <summary>The names met, in the order first met.</summary>
		public ArrayList GetElements()
		{
			return new ArrayList(mElements);
		}

		public void SelectElement(string element)
		{
			AddElement(element);
			if (!mSelected.Contains(element))
				mSelected.Add(element);
		}

		public ArrayList GetSelectedElements()
		{
			return new ArrayList(mSelected);
		}

		public void ClearUnSelectedElements()
		{
			mElements = GetSelectedElements();
		}
	}

	/// <summary>The display order of the elements.</summary>
	[Serializable]
	public class ElementOrder
	{
		private ArrayList mOrder = new ArrayList();

		public bool IsApplyElemOrder { get; set; }

		public void SetOrder(ICollection elements)
		{
			mOrder = new ArrayList(elements);
		}

		/// <summary>The order, kept to the selected elements when a subset is applied.</summary>
		public ArrayList GetElemOrderToApply(ElementSelect elemSelect)
		{
			ArrayList order = new ArrayList(mOrder);
			if (elemSelect.IsApplySubsetElements)
			{
				ArrayList selected = elemSelect.GetSelectedElements();
				foreach (string element in mOrder)
					if (!selected.Contains(element))
						order.Remove(element);
			}
			return order;
		}
	}

	[Serializable]
	public class BrowserSelectBaseParam : BrowserParam, ISetupParams, ISerializable
	{
		private ElementSelect mElemSelect = new ElementSelect();
		private ElementOrder mElemOrder = new ElementOrder();

		public BrowserSelectBaseParam() {}

		protected BrowserSelectBaseParam(SerializationInfo info, StreamingContext ctxt)
		{
			if (!SkipReadSaveBaseParams())
				ReadBaseParams(info);
		}

		public ElementSelect GetElemSelect
		{
			get { return mElemSelect; }
		}

		public ElementOrder GetElemOrder
		{
			get { return mElemOrder; }
		}

		public virtual void GetObjectData(SerializationInfo info, StreamingContext ctxt)
		{
			if (!SkipReadSaveBaseParams())
				SaveBaseParams(info);
		}

		/// <summary>True when a derived class reads and saves the base parameters itself.</summary>
		protected virtual bool SkipReadSaveBaseParams()
		{
			return false;
		}

		protected void ReadBaseParams(SerializationInfo info)
		{
			SampleIDs.AddRange((ArrayList)info.GetValue("SampleIDs", typeof(ArrayList)));
			mElemSelect = (ElementSelect)info.GetValue("ElementSelect", typeof(ElementSelect));
			mElemOrder = (ElementOrder)info.GetValue("ElementOrder", typeof(ElementOrder));
		}

		protected void SaveBaseParams(SerializationInfo info)
		{
			info.AddValue("SampleIDs", SampleIDs);
			info.AddValue("ElementSelect", mElemSelect);
			info.AddValue("ElementOrder", mElemOrder);
		}

		public virtual void Save(Stream stream)
		{
			new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter().Serialize(stream, this);
		}
	}

	/// <summary>Column filters of the monitor, each a column name and a condition such as "&gt; 0.9".</summary>
	[Serializable]
	public class ColFilterList
	{
		private ArrayList mColumns = new ArrayList();
		private ArrayList mConditions = new ArrayList();

		public int Count
		{
			get { return mColumns.Count; }
		}

		public void Add(string column, string condition)
		{
			mColumns.Add(column);
			mConditions.Add(condition);
		}

		/// <summary>The distinct column names, or null when the list is empty.</summary>
		public string[] FilterColNames()
		{
			if (mColumns.Count == 0)
				return null;
			ArrayList names = new ArrayList();
			foreach (string column in mColumns)
				if (!names.Contains(column))
					names.Add(column);
			return (string[])names.ToArray(typeof(string));
		}

		/// <summary>The filters as one DataView.RowFilter: "([column] condition)" joined with AND.</summary>
		public string BuildDataViewFilters()
		{
			string[] filters = new string[mColumns.Count];
			for (int i = 0; i < filters.Length; i++)
				filters[i] = string.Format("([{0}] {1})", mColumns[i], mConditions[i]);
			return string.Join(" AND ", filters);
		}
	}
}
