using System.Collections;
using System.Xml;
using Sherpa.SherpaBSTier;

namespace SelmeNix.Data
{
	/// <summary>
	/// Reads the SampleResults elements of an XML result file: one per measurement (an Average or a
	/// Single, singles before their average), with children named like the Samples columns and one
	/// Element child per element, whose children are named like the Elements columns.
	/// </summary>
	public class SampleXMLV03File : SampleXMLFile
	{
		public SampleXMLV03File(string connection) : base(connection)
		{
			mSingleRows = new ArrayList();
		}

		/// <summary>
		/// Each measurement is counted in FileParams.LineCnt, and that count is its SamplesID key.
		/// The browser gets a Samples row for every measurement; a session only for the selected
		/// keys, with their Elements rows, and in repeat mode an average's singles in Singles.
		/// </summary>
		protected override bool ProcessV03SampleResults(bool isBrowser)
		{
			XmlDocument doc = new XmlDocument();
			using (XmlReader subtree = mReader.ReadSubtree())
			{
				doc.Load(subtree);
			}
			XmlElement sample = doc.DocumentElement;
			string type = sample["Type"] == null ? "" : sample["Type"].InnerText;
			mFileParams.LineCnt++;
			mFileParams.TypeListAdd(type);

			if (!mIsBrowser && mFileParams.SingleType == SampleBrowserParam.SingleTypeEnum.SingleAsRepeat && type == "Single")
			{
				// Kept until their average comes.
				mSingleRows.Add(sample);
				return true;
			}
			ArrayList singles = mSingleRows;
			mSingleRows = new ArrayList();
			if (!mIsBrowser && !mFileParams.SampleIDs.Contains(mFileParams.LineCnt))
				return true;

			mSampleData.NewRecord();
			foreach (XmlNode node in sample.ChildNodes)
			{
				if (node.Name == "Element")
				{
					if (mIsBrowser)
						mElemSelect.AddElement(node["Element"].InnerText);
				}
				else if (node.Name != "Picture" || mIncludePic)
				{
					mSampleData.AddData(mSampleData.FindAddCol(node.Name, "System.String", true), node.InnerText);
					if (node.Name == "Picture")
						mSampleData.AddData(mSampleData.FindAddCol("HasPicture", "System.Boolean", false), true);
				}
			}
			mSampleData.AddData(mSampleData.FindAddCol("Filename", "System.String", true), mFilename);
			mSampleData.AddData(mSampleData.FindAddCol("SamplesID", "System.Int32", false), mFileParams.LineCnt);
			mSampleData.NewRecordEnd();

			if (!mIsBrowser)
			{
				mElemNameHash = new Hashtable();
				AddElementRows(sample, mElemData, mElemTbl, 0);
				for (int i = 0; i < singles.Count; i++)
					AddElementRows((XmlElement)singles[i], mSingleData, mSingleTbl, i + 1);
			}
			return true;
		}

		/// <summary>
		/// Adds a row per Element of the measurement to the Elements table, or with singleNum > 0 to
		/// the Singles table, linked to the average's Elements row of the same element name. The
		/// element subset and order apply as in the text reader.
		/// </summary>
		private void AddElementRows(XmlElement sample, LocalTPDataTier.MakeDataTbl data, System.Data.DataTable tbl, int singleNum)
		{
			Hashtable dataRows = new Hashtable();
			foreach (XmlNode node in sample.ChildNodes)
			{
				if (node.Name != "Element")
					continue;
				string elemName = node["Element"].InnerText;
				if (singleNum > 0 && mElemNameHash[elemName] == null)
					continue;
				data.NewRecord();
				foreach (XmlNode col in node.ChildNodes)
					data.AddData(data.FindAddCol(col.Name, "System.String", true), col.InnerText);
				data.AddData("SamplesID", mFileParams.LineCnt);
				if (singleNum > 0)
				{
					data.AddData("SingleNum", singleNum);
					data.AddData("ElementsID", mElemNameHash[elemName]);
				}
				else
					mElemNameHash[elemName] = data.GetRow["ElementsID"];

				if (mElemOrder.IsApplyElemOrder)
					dataRows[elemName] = data.GetRow;
				else if (!mElemSelect.IsApplySubsetElements || mDisplayOrderElements.Contains(elemName))
					data.NewRecordEnd();
			}
			if (mElemOrder.IsApplyElemOrder)
				AddDisplayElementRows(dataRows, tbl);
		}
	}
}
