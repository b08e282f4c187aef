/*
 * Loads sample results from an XML file into a DataSet with three tables: Samples, Elements and
 * Singles. GetData first finds or creates each table and wraps it in a MakeDataTbl. It then
 * streams the file through an XmlTextReader kept in mReader and hands each non-empty SampleResults
 * element to the virtual ProcessV03SampleResults hook, sharing tables, reader and row hashtables
 * with subclasses through protected fields. Any failure is rethrown as a DataTierException, and
 * the reader and base connection are closed in every case.
 */
using System;
using System.Collections;
using System.Data;
using System.IO;
using System.Xml;
using Topos.TPDataTier;

namespace SelmeNix.Data
{
	public class SampleXMLFile : FileTxt
	{
		protected string mFilename;
		protected double mXMLVersion = double.NaN;

		protected DataTable mSplTbl;
		protected DataTable mElemTbl;
		protected DataTable mSingleTbl;

		/// <summary>
		/// Used as both seed and step for every auto-increment ID column, so generated IDs run -1,
		/// -2, -3 and so on downward.
		/// </summary>
		protected int mKeySeedIncValue = -1;
		
		protected bool mIncludePic = true;

		protected LocalTPDataTier.MakeDataTbl mSampleData;
		protected LocalTPDataTier.MakeDataTbl mElemData;
		protected LocalTPDataTier.MakeDataTbl mSingleData;

		protected LocalTPDataTier.DBField mDBField;
		protected int mSplIDOrd = -1;
		protected int mSingleNum;
		protected int mElemDefaultID;
		protected Hashtable mElemNameHash;
		protected ArrayList mSingleRows;

		protected FileParams mFileParams;
		protected string mCurrentElemName;
		protected bool mIsBrowser;


		protected Sherpa.SherpaBSTier.ElementSelect mElemSelect;
		protected Sherpa.SherpaBSTier.ElementOrder mElemOrder;
		protected bool mIsService = true;

		protected ArrayList mDisplayOrderElements;

		protected Hashtable mElemDataRows;
		protected Hashtable mSingleDataRows;


		protected XmlTextReader mReader;

		public SampleXMLFile(string connection) : base(connection)
		{
			// The three hashtables are created here so they are never null; the DataTables and
			// reader stay null until GetData runs.
			this.mElemNameHash = new Hashtable();

			mElemDataRows = new Hashtable();
			mSingleDataRows = new Hashtable();
		}

		public string SetFilename
		{
			set
			{ 
				// Both setters store the full path as the Connection that GetData opens and keep
				// only the file-name part in mFilename, so data/run1.xml leaves mFilename as
				// run1.xml.
				base.Connection = value;
				this.mFilename = Path.GetFileName(base.Connection);
			}
		}

		public string SetFilePathName
		{
			set
			{ 
				base.Connection = value;
				this.mFilename = Path.GetFileName(base.Connection);
			}
		}

		#region Data Table Build Routines

		private void BuildSamplesTbl(DataSet dataSet, bool isBrowser)
		{
			// Reuses a Samples table already in the DataSet, or creates one with its fixed
			// columns; either way mSampleData wraps the result.
			this.mSplTbl = dataSet.Tables["Samples"];
			if (mSplTbl == null)
			{
				mSplTbl = new DataTable("Samples");
				dataSet.Tables.Add(mSplTbl);

				mSplTbl.Columns.Add("SampleName", typeof(string));
				mSplTbl.Columns.Add("Type", typeof(string));
				mSplTbl.Columns.Add("CorrType", typeof(string));
				mSplTbl.Columns.Add("Origin", typeof(string));
				mSplTbl.Columns.Add("DateTime", typeof(DateTime));

				mSplTbl.Columns.Add("MethodName", typeof(string));
				mSplTbl.Columns.Add("SampleType", typeof(string));
				mSplTbl.Columns.Add("Filename", typeof(string));
				mSplTbl.Columns.Add("Base", typeof(string));
				mSplTbl.Columns.Add("GradeMode", typeof(string));
				mSplTbl.Columns.Add("Grade", typeof(string));

				mSplTbl.Columns.Add("InstrType", typeof(string));
				mSplTbl.Columns.Add("UserName", typeof(string));
				mSplTbl.Columns.Add("UserLevel", typeof(string));
				mSplTbl.Columns.Add("InstrNumber", typeof(string));
				mSplTbl.Columns.Add("Output", typeof(string));

				DataColumn datacol = new DataColumn("HasPicture", typeof(bool));
				// HasPicture defaults to false, so rows added without setting it read false rather
				// than DBNull.
				datacol.DefaultValue = false;
				mSplTbl.Columns.Add(datacol);

				if (!mSplTbl.Columns.Contains("SamplesID"))
				{
					datacol = new DataColumn("SamplesID", typeof(int));
					datacol.AutoIncrement = true;
					datacol.AutoIncrementStep = mKeySeedIncValue;
					datacol.AutoIncrementSeed = mKeySeedIncValue;
					mSplTbl.Columns.Add(datacol);
					mSplIDOrd = datacol.Ordinal;
				}
			}
			else
			{
				// For an existing table, SamplesID is switched to the same downward numbering and
				// HasPicture is added if missing, so the table gets the same HasPicture column a
				// new one has; mSplIDOrd stays -1 if there is no SamplesID column.
				DataColumn col = mSplTbl.Columns["SamplesID"];
				if (col != null)
				{
					col.AutoIncrement = true;
					col.AutoIncrementStep = mKeySeedIncValue;
					col.AutoIncrementSeed = mKeySeedIncValue;
					mSplIDOrd = col.Ordinal;
				}
				
				if (!mSplTbl.Columns.Contains("HasPicture"))
				{
					col = new DataColumn("HasPicture", typeof(bool));
					col.DefaultValue = false;
					mSplTbl.Columns.Add(col);
				}
			}

			this.mSampleData = new LocalTPDataTier.MakeDataTbl(mSplTbl, true);
		}

		private void BuildElemTbl(DataSet dataSet)
		{
			// Same find-or-create pattern for Elements; SamplesID is a plain int column here, and
			// ElementsID is the only auto-increment key.
			this.mElemTbl = dataSet.Tables["Elements"];

			if (mElemTbl == null)
			{
				mElemTbl = new DataTable("Elements");
				dataSet.Tables.Add(mElemTbl);

				mElemTbl.Columns.Add("Element", typeof(string));
				mElemTbl.Columns.Add("Q", typeof(string));
				mElemTbl.Columns.Add("C", typeof(string));
				mElemTbl.Columns.Add("Result", typeof(double));
				mElemTbl.Columns.Add("RptResult", typeof(string));
				mElemTbl.Columns.Add("Units", typeof(string));
				mElemTbl.Columns.Add("Status", typeof(string));
				mElemTbl.Columns.Add("SamplesID", typeof(int));

				DataColumn datacol = new DataColumn("ElementsID", typeof(int));
				datacol.AutoIncrement = true;
				datacol.AutoIncrementStep = mKeySeedIncValue;
				datacol.AutoIncrementSeed = mKeySeedIncValue;
				mElemTbl.Columns.Add(datacol);
			}
			else
			{
				DataColumn col = mElemTbl.Columns["ElementsID"];
				if (col != null)
				{
					col.AutoIncrement = true;
					col.AutoIncrementStep = mKeySeedIncValue;
					col.AutoIncrementSeed = mKeySeedIncValue;
				}
			}
			// mElemData gets its column list by name and .NET type name whether the table was
			// created or reused.
			this.mElemData = new LocalTPDataTier.MakeDataTbl(mElemTbl, true);
			this.mElemData.AddCol("Element", "System.String", true);
			this.mElemData.AddCol("Q", "System.String", true);
			this.mElemData.AddCol("C", "System.String", true);
			this.mElemData.AddCol("Result", "System.Double", true);
			this.mElemData.AddCol("RptResult", "System.String", true);	
			this.mElemData.AddCol("Units", "System.String", true);
			this.mElemData.AddCol("IsDeleted", "System.String", true);
			this.mElemData.AddCol("Status", "System.String", true);
			this.mElemData.AddCol("CalibrationStatus", "System.String", true);
			this.mElemData.AddCol("AcceptanceStatus", "System.String", true);
			this.mElemData.AddCol("SamplesID", "System.Int32", false);

		}

		private void BuildSingleTbl(DataSet dataSet)
		{
			// Singles follows the same pattern, with SingleNum, SamplesID and ElementsID as plain
			// int columns and SinglesID as the only auto-increment key.
			this.mSingleTbl = dataSet.Tables["Singles"];

			if (mSingleTbl == null)
			{
				mSingleTbl = new DataTable("Singles");
				dataSet.Tables.Add(mSingleTbl);

				mSingleTbl.Columns.Add("SingleNum", typeof(int));
				mSingleTbl.Columns.Add("Element", typeof(string));
				mSingleTbl.Columns.Add("Q", typeof(string));
				mSingleTbl.Columns.Add("C", typeof(string));
				mSingleTbl.Columns.Add("Result", typeof(double));
				mSingleTbl.Columns.Add("RptResult", typeof(string));
				mSingleTbl.Columns.Add("SamplesID", typeof(int));
				mSingleTbl.Columns.Add("ElementsID", typeof(int));

				DataColumn datacol = new DataColumn("SinglesID", typeof(int));
				datacol.AutoIncrement = true;
				datacol.AutoIncrementStep = mKeySeedIncValue;
				datacol.AutoIncrementSeed = mKeySeedIncValue;
				mSingleTbl.Columns.Add(datacol);
			}
			else
			{
				DataColumn col = mSingleTbl.Columns["SinglesID"];
				if (col != null)
				{
					col.AutoIncrement = true;
					col.AutoIncrementStep = mKeySeedIncValue;
					col.AutoIncrementSeed = mKeySeedIncValue;
				}
			}
			this.mSingleData = new LocalTPDataTier.MakeDataTbl(mSingleTbl, true);
			this.mSingleData.AddCol("SingleNum", "System.Int32", false);
			this.mSingleData.AddCol("Element", "System.String", true);
			this.mSingleData.AddCol("Q", "System.String", true);	
			this.mSingleData.AddCol("C", "System.String", true);	
			this.mSingleData.AddCol("Result", "System.Double", false);
			this.mSingleData.AddCol("RptResult", "System.String", true);	
			this.mSingleData.AddCol("SamplesID", "System.Int32", false);
			this.mSingleData.AddCol("ElementsID", "System.Int32", false);
		}

		#endregion

		private string GetNextStartElem()
		{
			// Advances mReader to the next start tag that has content and returns its name;
			// self-closing tags are skipped, and an empty string means the end of the document was
			// reached.
			while (mReader.Read())
			{
				if ((mReader.IsStartElement()) && (!mReader.IsEmptyElement))
				{
					return mReader.Name;
				}
			}

			return "";
		}

		protected virtual bool ProcessV03SampleResults(bool isBrowser)
		{
			// This base version returns false, which makes GetData stop scanning after the first
			// SampleResults element; an override that returns true lets the scan continue.
			return false;
		}

		#region Data Get Routines

		public void GetData(DataSet dataSet)
		{
			bool isBrowser = false;

			try
			{				
				// Tables are built before the reader opens, so the hook finds mSplTbl, mElemTbl,
				// mSingleTbl and their wrappers ready in the fields.
				BuildSamplesTbl(dataSet, true);
				BuildElemTbl(dataSet);
				BuildSingleTbl(dataSet);

				this.mReader = new XmlTextReader(base.Connection);
				mReader.WhitespaceHandling = WhitespaceHandling.None;
				bool OKtoContinue = true;
	
				// Read is evaluated before OKtoContinue is tested, so one more node is consumed
				// after the hook returns false; the loop also ends at end of file.
				while (mReader.Read() && OKtoContinue) 
				{
					if ((mReader.IsStartElement()) && (!mReader.IsEmptyElement) && (mReader.Name == "SampleResults"))
					{
						OKtoContinue = ProcessV03SampleResults(isBrowser);
					}
				}
			} 
			catch (DataTierEndOfFile e)
			{
				// Every catch does the same thing: it rewraps the error as a DataTierException.
				// When a reader exists, the message carries the reader's current line number, node
				// name and value, pointing to where parsing stopped.
				if (mReader == null)
					throw new DataTierException("File parsing error", "Possible Cause: Attempt to parse incorrect file or file format has been modified ", e);
				else
					throw new DataTierException(string.Format("File parsing error. Line - '{0}' Name - '{1}' Value - '{2}' ", mReader.LineNumber, mReader.Name, mReader.Value), "Possible Cause: Attempt to parse incorrect file or file format has been modified ", e);
			}
			catch (DataTierEndOfLine e)
			{
				if (mReader == null)
					throw new DataTierException("File parsing error", "Possible Cause: Attempt to parse incorrect file or file format has been modified ", e);
				else
					throw new DataTierException(string.Format("File parsing error. Line - '{0}' Name - '{1}' Value - '{2}' ", mReader.LineNumber, mReader.Name, mReader.Value), "Possible Cause: Attempt to parse incorrect file or file format has been modified ", e);
			}
			catch (DataTierException e)
			{
				if (mReader == null)
					throw new DataTierException("File parsing error", "Possible Cause: Attempt to parse incorrect file or file format has been modified ", e);
				else
					throw new DataTierException(string.Format("File parsing error. Line - '{0}' Name - '{1}' Value - '{2}' ", mReader.LineNumber, mReader.Name, mReader.Value), "Possible Cause: Attempt to parse incorrect file or file format has been modified ", e);
			}
			catch (Exception e)
			{
				if (mReader == null)
					throw new DataTierException("File parsing error", "Possible Cause: Attempt to parse incorrect file or file format has been modified ", e);
				else
					throw new DataTierException(string.Format("File parsing error. Line - '{0}' Name - '{1}' Value - '{2}' ", mReader.LineNumber, mReader.Name, mReader.Value), "Possible Cause: Attempt to parse incorrect file or file format has been modified ", e);
			}
			finally
			{
				// Runs on success and failure alike, closing the XML reader and then the base
				// connection.
				if (mReader != null)
					mReader.Close();

				base.Close();
			}
		}

		#endregion

		/// <summary>
		/// Adds the rows stored in dataRowsHash to tbl in the order of mDisplayOrderElements and
		/// skips names with no entry. Each row must belong to tbl and must not already be in it, or
		/// Rows.Add throws. Hash entries whose names are missing from mDisplayOrderElements are
		/// never added.
		/// </summary>
		public void AddDisplayElementRows(Hashtable dataRowsHash, DataTable tbl)
		{
			object dataRowObj;
			int elmIdx, totalElemCnt;
			
			totalElemCnt = dataRowsHash.Count;
			elmIdx = 0;

			foreach (string elemName in mDisplayOrderElements)
			{
				dataRowObj = dataRowsHash[elemName];
				if (dataRowObj != null)
				{
					tbl.Rows.Add((DataRow)dataRowObj);
					elmIdx++;
					// Stops once as many rows as the hash holds have been added: with 2 entries
					// and 10 names in the order list, the loop ends at the second match instead of
					// scanning all 10.
					if (elmIdx == totalElemCnt) 
						break;
				}
			}
		}
	}
}
