// Stands in for the host program's library Sherpa.SherpaBSTier: the add-in and setup interfaces,
// the browser parameters, element selection and order, column filters, claims and the business
// tier base class BSTier, which the host drives in its own order.
using System;
using System.Collections;
using System.Data;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using Sherpa.BSTierInterface;
using Topos.DatabaseTypes;
using Topos.Globals;
using Topos.TPDataTier;
using Topos.TPDBConnection;

namespace Sherpa.SherpaBSTier
{
	public interface IAddInMgr
	{
		BSTier GetBSTier(BSTierInfo bsTierInfo);
		ArrayList GetDataTypeList();
		byte[] GetWhat();
	}

	public class BSTierInfo
	{
		public BSTierInfo(string dataTypeName)
		{
			DataTypeName = dataTypeName;
		}

		public string DataTypeName { get; private set; }
	}

	public interface IBSTierSetup
	{
		void Execute();
		bool GetStatus();
	}

	/// <summary>
	/// Elements found while browsing, and the subset the user chose.
	/// </summary>
	[Serializable]
	public class ElementSelect
	{
		ArrayList mElements = new ArrayList();
		ArrayList mSelected = new ArrayList();
		public bool IsApplySubsetElements;

		public ArrayList Elements { get { return mElements; } }

		public void AddElement(string elemName)
		{
			if (!mElements.Contains(elemName))
				mElements.Add(elemName);
		}

		public void SelectElement(string elemName)
		{
			if (!mSelected.Contains(elemName))
				mSelected.Add(elemName);
		}

		/// <summary>The selected elements in the order they were found.</summary>
		public ArrayList GetSelectedElements()
		{
			ArrayList ret = new ArrayList();
			foreach (string elemName in mElements)
				if (mSelected.Contains(elemName))
					ret.Add(elemName);
			return ret;
		}

		public void ClearUnSelectedElements()
		{
			if (IsApplySubsetElements)
				mElements = GetSelectedElements();
		}
	}

	/// <summary>
	/// The element order the user set.
	/// </summary>
	[Serializable]
	public class ElementOrder
	{
		public bool IsApplyElemOrder;
		public ArrayList Order = new ArrayList();

		/// <summary>The order, less the elements left out of an applied subset.</summary>
		public ArrayList GetElemOrderToApply(ElementSelect elemSelect)
		{
			ArrayList selected = elemSelect.GetSelectedElements();
			ArrayList ret = new ArrayList();
			foreach (string elemName in Order)
				if (!elemSelect.IsApplySubsetElements || selected.Contains(elemName))
					ret.Add(elemName);
			return ret;
		}
	}

	/// <summary>
	/// Column filters of the browser, as a DataView row filter.
	/// </summary>
	[Serializable]
	public class ColFilterList
	{
		ArrayList mFilters = new ArrayList();

		public int Count { get { return mFilters.Count; } }

		public void AddFilter(string colName, string andOr, string op, string value)
		{
			mFilters.Add(new string[] { colName, andOr, op, value });
		}

		public void DeleteFilter(string colName)
		{
			for (int i = mFilters.Count - 1; i >= 0; i--)
				if (((string[])mFilters[i])[0] == colName)
					mFilters.RemoveAt(i);
		}

		public string GetRowFilter()
		{
			string ret = "";
			foreach (string[] filter in mFilters)
				ret += (ret == "" ? "" : " " + filter[1] + " ") + filter[0] + " " + filter[2] + " " + filter[3];
			return ret;
		}
	}

	/// <summary>
	/// Browser parameters: how singles are handled, the chosen keys and the element choices.
	/// </summary>
	[Serializable]
	public class SampleBrowserParam : ISetupParams, ISerializable
	{
		public enum SingleTypeEnum { SingleAsSample, SingleAsRepeat }

		public SingleTypeEnum SingleType;
		public string DefaultConnExt;
		ArrayList mSampleIDs = new ArrayList();
		ElementSelect mElemSelect = new ElementSelect();
		ElementOrder mElemOrder = new ElementOrder();

		public SampleBrowserParam() { }

		protected SampleBrowserParam(SerializationInfo info, StreamingContext ctxt)
		{
			SingleType = (SingleTypeEnum)info.GetValue("SingleType", typeof(SingleTypeEnum));
			DefaultConnExt = info.GetString("DefaultConnExt");
			mSampleIDs = (ArrayList)info.GetValue("SampleIDs", typeof(ArrayList));
			mElemSelect = (ElementSelect)info.GetValue("ElemSelect", typeof(ElementSelect));
			mElemOrder = (ElementOrder)info.GetValue("ElemOrder", typeof(ElementOrder));
		}

		public virtual void GetObjectData(SerializationInfo info, StreamingContext ctxt)
		{
			info.AddValue("SingleType", SingleType);
			info.AddValue("DefaultConnExt", DefaultConnExt);
			info.AddValue("SampleIDs", mSampleIDs);
			info.AddValue("ElemSelect", mElemSelect);
			info.AddValue("ElemOrder", mElemOrder);
		}

		/// <summary>The selected keys, in row order.</summary>
		public ArrayList SampleIDs { get { return mSampleIDs; } }
		public ElementSelect GetElemSelect { get { return mElemSelect; } }
		public ElementOrder GetElemOrder { get { return mElemOrder; } }

		public virtual void Save(Stream stream)
		{
			new BinaryFormatter().Serialize(stream, this);
		}
	}

	public class BSClaim
	{
		public string Table;
	}

	public class BSGroupClaimPersonLink
	{
	}

	/// <summary>
	/// Business tier base class. The public calls at the end are the host's, in the host's order:
	/// Connect, NewSetupParams or OpenSetupParams, Setup, GetSessionData.
	/// </summary>
	public abstract class BSTier
	{
		protected bool mRequeryEnable;
		protected bool mAppendEnable;
		protected AcquisitionType mAcquisitionType;
		protected DataSet mDataSet;

		protected abstract Provider ProviderRef { get; }
		protected abstract void EstablishDataTiers();
		protected abstract void EstablishDepSessionObjects();
		protected abstract ISetupParams EstablishSetupParams();
		protected abstract ISetupParams EstablishSetupParams(Stream stream);
		protected abstract IBSTierSetup InvokeBSTierSetup();
		protected abstract DataSet GetData();
		public abstract DataSet GetBrowserData();
		public abstract void EstablishProvider(DBConnection dbCon);
		public abstract ProviderType[] GetProviderList();
		public abstract bool HasAddinConnectionHandler();
		public abstract void TestConnection();
		public abstract object GetDepSessionObject();

		protected void AddRelation(DataSet dataSet, string parentTbl, string parentCol, string childTbl, string childCol, string relName, bool createConstraints)
		{
			if (!dataSet.Relations.Contains(relName))
				dataSet.Relations.Add(relName, dataSet.Tables[parentTbl].Columns[parentCol], dataSet.Tables[childTbl].Columns[childCol], createConstraints);
		}

		/// <summary>The monitor that the host hands in for the monitor data type.</summary>
		public IMonitorBrowser MonitorBrowser { get; set; }

		public void Connect(DBConnection dbCon)
		{
			EstablishProvider(dbCon);
			ProviderRef.Connection = dbCon.Connection;
			EstablishDataTiers();
			EstablishDepSessionObjects();
		}

		public ISetupParams NewSetupParams()
		{
			return EstablishSetupParams();
		}

		public ISetupParams OpenSetupParams(Stream stream)
		{
			return EstablishSetupParams(stream);
		}

		/// <summary>Runs the add-in's setup; true when the user confirmed it.</summary>
		public bool Setup()
		{
			IBSTierSetup setup = InvokeBSTierSetup();
			if (setup == null)
				return false;
			setup.Execute();
			return setup.GetStatus();
		}

		/// <summary>Session data for the acquisition type, kept as the session's DataSet.</summary>
		public DataSet GetSessionData(AcquisitionType acquisitionType)
		{
			mAcquisitionType = acquisitionType;
			mDataSet = GetData();
			return mDataSet;
		}
	}
}
