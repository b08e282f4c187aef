using System;
using System.Data;
using System.Collections;
using System.IO;
using Topos.TPDataTier;
using LocalTPDataTier;
using Sherpa.SherpaBSTier;
using Sherpa.DataTierInterface;
using Sherpa.BSTierInterface;

namespace SelmeNix.Data
{
	public class SampleFile : FileTxt, IGetData
	{
		public struct MakeTblParams
		{
			public string mFieldName;
			public string mFieldType;
			public bool   mAllowNull;

			public MakeTblParams(string fieldName, string fieldType, bool allowNull)
			{
				mFieldName = fieldName;
				mFieldType = fieldType;
				mAllowNull = allowNull;
			}
		}

		public class ElemInfo
		{
			public string mElemName;
			public string mUnits;
			public int mRowID;

			public ElemInfo(string elemName, string units, int rowID)
			{
				mElemName = elemName;
				mUnits = units;
				mRowID = rowID;
			}
		}
		enum SampleType {NotDefined, Single, Average, StdDev, RelStdDev};
		SampleType mSampleType;
		DataTable  mSplTbl;				// Table of sample specific data.
		DataTable  mElemTbl;			// Table of element specific data.
		DataTable  mSingleTbl;			// Table of single specific data.
		MakeDataTbl mSampleData;     	// Sample data pertaining to one sample.  This data adds a row to mSplTbl.
		MakeDataTbl mElemData;       	// Element data pertaining to one element.  This data adds a row to mElemTbl.
		MakeDataTbl mSingleData;     	// Sample data pertaining to one single.  This data adds a row to mSingleTbl.

		Hashtable mSampleNames;     	// Sample header names. These names are changed to database field names.
		FileParams mFileParams;			// Parameters for reading the file: 
										// mLineCnt     is the line count for the file.  Line count starts at 1.
										// Type;LineCnt is per sample type and line count where found in the file.

		// Element selection among spectra.
		ElementSelect  mElemSelect;		// Used when the user selects element subsets an/or element order.

		// Element display order.
		ElementOrder mElemOrder;

		// Element display order and/or selection for a Sample.
		ArrayList mDisplayOrderElements;
		Hashtable mElemDataRows;           //  ElementName, Element Data Row.
		Hashtable mSingleDataRows;         //  ElementName, Single Data Row.

		// List of current sample element names.
		ArrayList mElemName;		// Element names of the displayed spectra.

		// Unique IDs.
		int mSampleID = 1;			// SampleID, now called SplID.
		int mElemID = 1;			// ElementID, now called ElemID.

		// Member fields for mSplTbl 
		int mSplIDOrd  = -1;

		// Member fields for mElemTbl 
		int mElemIDOrd = -1;
		int mElemNameOrd = -1;
		int mElemStdDevOrd = -1;
		int mElemRelStdDevOrd = -1;

		int mSmplTokenCnt;		// Position of the first element.  The sample information is
									// in tokens 1 to mSmplTokenCnt, and the element data begins 
									// at mSmplTokenCnt +1.
		int mTypeTokenCnt;			// The token count for the type, used when reading repeated data.

		int mSingleNum;			// This number is converted into an SplID for the spectra that make up a single.

		public SampleFile(string connection)
			: base (connection)
		{
			mElemName = new ArrayList();
			mSampleNames = new Hashtable();
			// Keys must match the file's header captions exactly, including the inner spacing.
			mSampleNames.Add("Header_1", new MakeTblParams("Type", "System.String", true));
			mSampleNames.Add("Date       Time", new MakeTblParams("DateTime", "System.DateTime", true));
			mSampleNames.Add("Method_Name (Filter_Name)", new MakeTblParams("MethodName", "System.String", true));
			mSampleNames.Add("Calc_Mode", new MakeTblParams("CalcMode", "System.String", true));
			mSampleNames.Add("Sample No", new MakeTblParams("SampleName", "System.String", true));
			mSampleNames.Add("Grade", new MakeTblParams("Grade", "System.String", true));
			mSampleNames.Add("Sample Id", new MakeTblParams("SampleId", "System.String", true));
		}

		public string SetFilename
		{
			set {Connection = value;}
		}

		/// <summary>
		/// When the Samples table already exists, its columns are reused and only the SplID ordinal
		/// is read again. Ordinals from an earlier build would not match another table.
		/// </summary>
		private void BuildSamplesTbl(DataSet dataSet, bool isBrowser)
		{
			mSplTbl = dataSet.Tables["Samples"];
			if (mSplTbl == null)
			{
				mSplTbl = new DataTable("Samples");
				dataSet.Tables.Add(mSplTbl);

				mSplTbl.Columns.Add("SampleName", typeof(String));
				mSplTbl.Columns.Add("Type", typeof(String));
				mSplTbl.Columns.Add("DateTime", typeof(DateTime));
				mSplTbl.Columns.Add("MethodName", typeof(String));
				mSplTbl.Columns.Add("CalcMode", typeof(String));
				mSplTbl.Columns.Add("Filename", typeof(String));
				mSplTbl.Columns.Add("Grade", typeof(String));
				mSplTbl.Columns.Add("SampleId", typeof(String));
				if (isBrowser)
				{
					mSplTbl.Columns.Add("LinePos", typeof(int));
				}
				if (!mSplTbl.Columns.Contains("SplID"))
				{
					DataColumn col = new DataColumn("SplID", typeof(Int32));
					col.AutoIncrement = true;
					col.AutoIncrementStep = 1;
					col.AutoIncrementSeed = 1;
					mSplTbl.Columns.Add(col);
					mSplIDOrd = col.Ordinal;
				}
			}
			else
			{
				mSplIDOrd = mSplTbl.Columns["SplID"].Ordinal;
			}
			mSampleData = new MakeDataTbl(mSplTbl);
		}

		/// <summary>
		/// MakeDataTbl fills columns in the order they are declared, so the AddData calls in the
		/// handlers must follow Element, Units, Result, Flag, SplID.
		/// </summary>
		private void BuildElemTbl(DataSet dataSet)
		{
			mElemTbl = dataSet.Tables["Elements"];
			if (mElemTbl == null)
			{
				mElemTbl = new DataTable("Elements");
				dataSet.Tables.Add(mElemTbl);
				DataColumn col;
				col =  mElemTbl.Columns.Add("Element", typeof(String));
				mElemNameOrd = col.Ordinal;
				mElemTbl.Columns.Add("Units", typeof(String));
				mElemTbl.Columns.Add("Flag", typeof(String));
				mElemTbl.Columns.Add("Result", typeof(Double));
				col = mElemTbl.Columns.Add("StdDev", typeof(Double));
				mElemStdDevOrd = col.Ordinal;
				col = mElemTbl.Columns.Add("RelStdDev", typeof(Double));
				mElemRelStdDevOrd = col.Ordinal;
				mElemTbl.Columns.Add("SplID", typeof(Int32));
				DataColumn id = new DataColumn("ElemID", typeof(Int32));
				id.AutoIncrement = true;
				id.AutoIncrementStep = 1;
				id.AutoIncrementSeed = 1;
				mElemTbl.Columns.Add(id);
				mElemIDOrd = id.Ordinal;
			}
			else
			{
				mElemIDOrd = mElemTbl.Columns["ElemID"].Ordinal;
				mElemNameOrd = mElemTbl.Columns["Element"].Ordinal;
				mElemStdDevOrd = mElemTbl.Columns["StdDev"].Ordinal;
				mElemRelStdDevOrd = mElemTbl.Columns["RelStdDev"].Ordinal;
			}
			mElemData = new MakeDataTbl(mElemTbl);
			mElemData.AddCol("Element", "System.String", false);
			mElemData.AddCol("Units", "System.String", false);
			mElemData.AddCol("Result", "System.Double", false);
			mElemData.AddCol("Flag", "System.String", false);
			mElemData.AddCol("SplID", "System.Int32", false);
		}

		private void BuildSingleTbl(DataSet dataSet)
		{
			mSingleTbl = dataSet.Tables["Singles"];
			if (mSingleTbl == null)
			{
				mSingleTbl = new DataTable("Singles");
				dataSet.Tables.Add(mSingleTbl);
				mSingleTbl.Columns.Add("SingleNum", typeof(Int32));
				mSingleTbl.Columns.Add("Element", typeof(String));
				mSingleTbl.Columns.Add("Units", typeof(String));
				mSingleTbl.Columns.Add("Flag", typeof(String));
				mSingleTbl.Columns.Add("Result", typeof(Double));
				mSingleTbl.Columns.Add("ElemID", typeof(Int32));
				DataColumn id = new DataColumn("SingleID", typeof(Int32));
				id.AutoIncrement = true;
				id.AutoIncrementStep = 1;
				id.AutoIncrementSeed = 1;
				mSingleTbl.Columns.Add(id);
			}
			// The AddData calls for singles must follow this column order, ending with SingleNum
			// and then ElemID.
			mSingleData = new MakeDataTbl(mSingleTbl);
			mSingleData.AddCol("Element", "System.String", false);
			mSingleData.AddCol("Units", "System.String", false);
			mSingleData.AddCol("Result", "System.Double", false);
			mSingleData.AddCol("Flag", "System.String", false);
			mSingleData.AddCol("SingleNum", "System.Int32", false);
			mSingleData.AddCol("ElemID", "System.Int32", false);
		}

		private void HandleHeader(string cleanToken, bool isBrowser)
		{
			string nxtToken;
			bool isHeader = true;
			bool isSmplHead = false;
			int cntr = 0;
			while (!IsEndOfFile && !IsEndOfLine)
			{
				if (cleanToken != null && cleanToken != "")
				{
					// Look for Header_1 at the beginning of a header and Header_2 at the end of a header.
					if (isHeader)
					{
						// Header_1 starts a new header: the sample columns and element names are
						// rebuilt, and the position of the type token is recorded for the data
						// lines.
						if(cleanToken == "Header_1")
						{
							isSmplHead = true;
							mSmplTokenCnt = 0;
							mSampleData = new MakeDataTbl(mSplTbl);
							mElemName.Clear();
							mTypeTokenCnt = CurrentToken;
						}
						else if(cleanToken == "Header_2")
						{
							isSmplHead = false;
							cntr = 0;			// token count to locate header data
							// After Header_2, the sample columns of the following line are
							// skipped, so only element names and units are collected.
							SkipToken(mSmplTokenCnt);		// The next line of tokens are the element names
							isHeader = false;	// Turn OFF sample data gathering and element collection
						}
						if (isSmplHead)
						{
							// mSmplTokenCnt counts the header tokens from Header_1 onward, and
							// this count is used to split every data line into sample and element
							// parts.
							++mSmplTokenCnt;		// bump sample token counter
							// Sample information comes before element information.
							object paramName = mSampleNames[cleanToken];
							if (paramName != null)
							{
								MakeTblParams tblParams = (MakeTblParams)paramName;
								mSampleData.AddCol(tblParams.mFieldName, tblParams.mFieldType, tblParams.mAllowNull);
							}
							else
							{
								mSampleData.AddCol(cleanToken, "System.String", true);
							}
						}
					}
					else if (isBrowser)
					{
						// Element names are first.
						if (isSmplHead)
							mElemSelect.AddElement(cleanToken);
					}
					else
					{
						// Element names, followed by element units.
						if (isSmplHead)
							mElemName.Add(new ElemInfo(cleanToken, "", -1));		// Add element name.
						else if (mElemName.Count > cntr)
						{
							ElemInfo elem = (ElemInfo)mElemName[cntr++];
							elem.mUnits = cleanToken;       // Add units to element.
						}
					}
				}
				// Get next token.
				nxtToken = GetToken();
				if (nxtToken != null && nxtToken != "")
				{
					// Add an empty column before adding elements if one exists, i.e. for single and average.
					if (isHeader && nxtToken.Length == 1)
					{
						mSampleData.AddCol("Filename", "System.String", true);
						isHeader = false;
					}
					cleanToken = nxtToken.Trim();
				}
				else
					cleanToken = null;
			}
			if (isBrowser)
			{
				// LinePos is added last, so browser rows receive the file line count after the
				// file name.
				mSampleData.AddCol("LinePos", "System.Int32", false);
			}
		}

		private void HandleDataRepeats(string cleanToken)
		{
			string nxtToken;
			int cntr = 0;
			ElemInfo elem;
			DataRow elemRow;

			while (!IsEndOfFile && !IsEndOfLine)
			{
				if (cleanToken != null)
				{
					// Tokens up to mSmplTokenCnt belong to the sample header columns. Only the
					// type column decides how the rest of the line is read.
					if (CurrentToken <= mSmplTokenCnt)
					{
						if (CurrentToken == mTypeTokenCnt)
						{
							if (cleanToken == "Single")
							{
								mSampleType = SampleType.Single;
								// Does not use the sample table because singles do not need to be in samples.
								// Only the Element and Single tables are used.
								SkipToken(mSmplTokenCnt -1);        // Skip information in the Single and Single_Accuracy columns.
								// mSingleNum counts singles under the current header. It is reset
								// to zero when an Average line or a new header is read.
								++mSingleNum;                       // Single number is an integer counter for multiple singles.
							}
							else if (cleanToken == "Average")
							{
								mSampleType = SampleType.Average;
								mSingleNum = 0;
								// A sample record is started only for averages. The sample columns
								// on the same line are then added below, token by token.
								mSampleData.NewRecord();         // Create a new sample record for averages only.
							}
							else if (cleanToken == "StdDev")
							{
								mSampleType = SampleType.StdDev;
								SkipToken(mSmplTokenCnt -1);        // Skip the sample info columns on these lines.
							}
							else if (cleanToken == "RelStdDev")
							{
								mSampleType = SampleType.RelStdDev;
								SkipToken(mSmplTokenCnt -1);        // Skip the sample info columns on these lines.
							}
						}

						// Add to the data table if an Average. ... because this happens for all averages, not just the first.
						if (mSampleType == SampleType.Average)
							mSampleData.AddData(cleanToken);
						
					}

					// New singles do not need to be in the samples table because singles do
					// not need to be in samples.
					if (CurrentToken == mSmplTokenCnt)
					{
						// Without the SplID and ElemID ordinals, IDs cannot be read back from the
						// tables, so the line is left unparsed.
						if (mSplIDOrd == -1 || mElemIDOrd == -1)
							break;
						
						cntr = 0;				// Set element counter to zero, and start adding elements.

						// Record the mSampleID for 'Averages' for adding to Element entries.
						if (mSampleType == SampleType.Average)
						{
							// A fresh table per average keeps StdDev and RelStdDev lines matched
							// to the most recent average only.
							mElemDataRows = new Hashtable();
							mSampleData.AddData(Path.GetFileName(Connection));
							mSampleData.NewRecordEnd();
							// The newest row in the sample table is the one just ended. Its
							// auto-increment SplID becomes the reference stored in each element
							// row.
							mSampleID = (int)mSplTbl.Rows[mSplTbl.Rows.Count - 1][mSplIDOrd];
						}
						else if (mSampleType == SampleType.Single && mElemOrder.IsApplyElemOrder)
						{
							mSingleDataRows = new Hashtable();
						}
					}
					// Add element and element related data, either averages or singles.
					if (CurrentToken > mSmplTokenCnt && cntr < mElemName.Count)
					{
						if (mSampleType == SampleType.Average)
						{
							mElemData.NewRecord();		// Create a new data row for element.
							elem = (ElemInfo)mElemName[cntr];
							// Each averaged element gets the ID it is expected to receive from the
							// auto-increment ElemID column: the sample's starting ID plus its
							// position, e.g. start 41 and the third element gives 43. Single rows
							// store the same value as their ElemID, so singles only line up with
							// averages while every element row of an average is added in order.
							elem.mRowID = mElemID + cntr;       // Save the ID range (start - end IDs) for the sample to delete if the sample is changed.
							++cntr;
							mElemData.AddData(elem.mElemName);		// Add the element name.
							mElemData.AddData(elem.mUnits);			// Add the element units.
							mElemData.AddData(cleanToken.Replace(',', '.'));			// Add the value.
							nxtToken = GetToken();					// Is a flag of "<>" present.
							if (nxtToken != null)
							{
								// The token after each value is read as a flag. When it is empty,
								// the Flag column is skipped.
								cleanToken = nxtToken.Trim().Replace(',', '.');
							}
							else
							cleanToken = "";
							if (cleanToken != "")
							{
								mElemData.AddData(cleanToken);		// Add the flag.
							}
							else
								mElemData.SkipCol();				// No flag.
							// Use the mSampleID as the Sample reference for all elements.
							mElemData.AddData(mSampleID);	// Add the sample reference ID.
							// When a display order applies, rows are only collected here and added
							// to the table later in display order. Adding them now would fix the
							// file order instead.
							if (mElemOrder.IsApplyElemOrder)
							{
								// Hashtable.Add throws on a duplicate key, so an element name that
								// appears twice in one header fails the whole read when rows are
								// collected by name.
								mElemDataRows.Add(elem.mElemName, mElemData.GetRow);
							}
							else if (mElemSelect.IsApplySubsetElements)
							{
								if (mDisplayOrderElements.Contains(elem.mElemName))
								{
									mElemDataRows.Add(elem.mElemName, mElemData.GetRow);
									mElemData.NewRecordEnd();
								}
							}
							else
							{
								mElemDataRows.Add(elem.mElemName, mElemData.GetRow);
								mElemData.NewRecordEnd();
							}
						}
						else if (mSampleType == SampleType.Single)
						{
							mSingleData.NewRecord();		// Create a new data row for element.
							elem = (ElemInfo)mElemName[cntr];
							int elemRowID = mElemID + cntr;
							++cntr;
							mSingleData.AddData(elem.mElemName);	// Add the element name.
							mSingleData.AddData(elem.mUnits);		// Add the element units.
							mSingleData.AddData(cleanToken.Replace(',', '.'));		// Add the value.
							nxtToken = GetToken();				// Is a flag of "<>" present.
							if (nxtToken != null)
							{
								cleanToken = nxtToken.Trim().Replace(',', '.');
							}
							else
							cleanToken = "";
							if (cleanToken != "")
							{
								mSingleData.AddData(cleanToken);		// Add the flag.
							}
							else
								mSingleData.SkipCol();				// No flag.
							mSingleData.AddData(mSingleNum);	// Add the single.
							mSingleData.AddData(elemRowID);	// Add the element ID.
							if (mElemOrder.IsApplyElemOrder)
							{
								mSingleDataRows.Add(elem.mElemName, mSingleData.GetRow);
							}
							else if (mElemSelect.IsApplySubsetElements)
							{
								if (mDisplayOrderElements.Contains(elem.mElemName))
								{
									mSingleData.NewRecordEnd();
								}
							}
							else
							{
							mSingleData.NewRecordEnd();
							}
						}
						else if (mSampleType == SampleType.StdDev || mSampleType == SampleType.RelStdDev)
						{
							elem = (ElemInfo)mElemName[cntr];
							++cntr;
							elemRow = null;

							// A deviation value is attached only to an element that has a
							// collected row for the current average. Elements that were filtered
							// out still use up a token so the later columns stay aligned.
							object obj = mElemDataRows[elem.mElemName];
							if (obj != null)
							{
								elemRow = (DataRow)obj;
								cleanToken = cleanToken.Replace(',', '.');	// The value; its flag token is passed over.
								nxtToken = GetToken();
								if (cleanToken != "" && elemRow != null)
								{
									if (mSampleType == SampleType.StdDev)
										elemRow[mElemStdDevOrd] = cleanToken;
									else
										elemRow[mElemRelStdDevOrd] = cleanToken;
								}
							}
							else
							{
								nxtToken = GetToken();
							}
						}
					}
				}				
				// Get next token.
				nxtToken = GetToken();
				if (nxtToken != null && nxtToken != "")
				{
					cleanToken = nxtToken.Trim();
				}
				else
					cleanToken = null;
			}
			// Collected rows are flushed in display order once the whole line is read. Rows not in
			// the display list are never added.
			if (mElemOrder.IsApplyElemOrder)
			{
				if (mSampleType == SampleType.Single)
				{
					AddDisplayElementRows(mSingleDataRows, mSingleTbl);
				}
				else if (mSampleType == SampleType.Average)
				{
					AddDisplayElementRows(mElemDataRows, mElemTbl);
				}
			}
			// After an average, the next starting element ID is one past the ElemID of the last
			// row built. With element IDs 41 to 52 just written, the next average starts at 53.
			if (mSampleType == SampleType.Average)
			{
				elemRow = mElemData.GetRow;
				if (elemRow != null)
				{
					mElemID = (int)elemRow[mElemIDOrd];
				}
				++mElemID;
			}
				
		}


		private void HandleDataAsSamples(string cleanToken, bool isBrowser)
		{
			string nxtToken;
			int cntr = 0;
			mSampleData.NewRecord();
			while (!IsEndOfFile && !IsEndOfLine)
			{
				if (cleanToken != null)
				{
					// If CurrentToken is <= mSmplTokenCnt, then it is part of a sample.
					if (CurrentToken <= mSmplTokenCnt)
					{
						mSampleData.AddData(cleanToken);
					}
					// If CurrentToken is mSmplTokenCnt, it is the final token in the sample description.
					if (CurrentToken == mSmplTokenCnt)
					{
						// Record the mSampleID for adding to Element entries.
						mSampleData.AddData(Path.GetFileName(Connection));
						if (isBrowser)
						{
							// In browse mode, the line count is saved so the sample can be found
							// again on import. Element data is not read, so the loop stops here.
							mSampleData.AddData(mFileParams.LineCnt);
							mSampleData.NewRecordEnd();
							mSampleID = (int)mSplTbl.Rows[mSplTbl.Rows.Count - 1][mSplIDOrd];
							break;
						}
						else if (mSplIDOrd != -1 && mElemIDOrd != -1)
						{
							cntr = 0;				// Set element counter to zero, and start adding elements.
							mSampleData.NewRecordEnd();
							mSampleID = (int)mSplTbl.Rows[mSplTbl.Rows.Count - 1][mSplIDOrd];
							// With a display order, element rows are collected by name and added
							// after the line is read.
							if (mElemOrder.IsApplyElemOrder)
							{
								mElemDataRows = new Hashtable();
							}
						}
					}
					// If CurrentToken is > mSmplTokenCnt, then it is element data.
					if (CurrentToken > mSmplTokenCnt && cntr < mElemName.Count)
					{
						ElemInfo elem = (ElemInfo)mElemName[cntr++];
						mElemData.NewRecord();
						mElemData.AddData(elem.mElemName);
						mElemData.AddData(elem.mUnits);
						mElemData.AddData(cleanToken.Replace(',', '.'));
						nxtToken = GetToken();
						if (nxtToken != null)
						{
							cleanToken = nxtToken.Trim().Replace(',', '.');
						}
						else
							cleanToken = "";
						if (cleanToken != "")
						{
							mElemData.AddData(cleanToken);
						}
						else
							mElemData.SkipCol();
						// Use the mSampleID as the Sample reference for all elements.
						mElemData.AddData(mSampleID);
						if (mElemOrder.IsApplyElemOrder)
						{
							mElemDataRows.Add(elem.mElemName, mElemData.GetRow);
						}
						else if (mElemSelect.IsApplySubsetElements)
						{
							if (mDisplayOrderElements.Contains(elem.mElemName))
							{
								mElemData.NewRecordEnd();
							}
						}
						else
						{
							mElemData.NewRecordEnd();
						}
					} // End of elemnt data
				}
				// Get next token.
				nxtToken = GetToken();
				if (nxtToken != null && nxtToken != "")
				{
					cleanToken = nxtToken.Trim();
				}
				else
					cleanToken = null;
			}
			if (!isBrowser && mElemOrder.IsApplyElemOrder)
			{
				AddDisplayElementRows(mElemDataRows, mElemTbl);
			}
		}

		public void AddDisplayElementRows(Hashtable dataRowsHash, DataTable tbl)
		{
			object elemRow;
			// The loop stops once every collected row is added. Names in the display list with no
			// row are skipped.
			int hashCnt = dataRowsHash.Count;
			int addedCnt = 0;
			foreach (string elemName in mDisplayOrderElements)
			{
				elemRow = dataRowsHash[elemName];
				if (elemRow != null)
				{
					// The rows were built against this table but not yet added, so the order of
					// these calls becomes their order in the table.
					tbl.Rows.Add((DataRow)elemRow);
					addedCnt++;
					if (addedCnt == hashCnt) break;
				}
			}
		}
		/// <summary>
		/// Opens a single file and writes a table of sample, element, and error data for use with a dataSet.
		/// </summary>
		/// <param name="dataSet">A DataSet object for adding sample, element, and error data tables..</param>
		public void GetBrowserData(DataSet dataSet, ISetupParams setupParam)
		{
			mFileParams = setupParam as FileParams;
			mElemSelect = mFileParams.GetElemSelect;
			mElemOrder = mFileParams.GetElemOrder;

			bool isBrowser = true;		// Build a table for only Sherpa.

			try
			{
				Open();
				BuildSamplesTbl(dataSet, isBrowser);
				while(!IsEndOfFile)
				{
					string lin = GetLine();
					if (lin != null && lin != "")
					{
						++mFileParams.LineCnt;
						Tokenize("[\t]");
						string nxtTkn = GetToken();
						// Lines with five or fewer tokens are not treated as sample or header
						// lines.
						if (nxtTkn != null && nxtTkn != "" && TokenCnt > 5)
						{
							string cleanTkn = nxtTkn.Trim();
							// Every counted line records its type, so that later imports can
							// locate headers and singles by line count.
							mFileParams.TypeListAdd(cleanTkn);
							if(cleanTkn == "Header_1")
							{
								HandleHeader(cleanTkn, isBrowser);
							}
							else if (cleanTkn != "Header_2" && cleanTkn != "StdDev" && cleanTkn != "RelStdDev")
							{
								HandleDataAsSamples(cleanTkn, isBrowser);
							}
						}
					}
				}
				// The final line count is stored per file so that imports can stop at the end of
				// the browsed data.
				mFileParams.EOFLineCntAdd(Connection, mFileParams.LineCnt);
			}
			catch (DataTierEndOfFile ex)
			{
				string message;
				if (Tokens != null && Tokens.Length > 0 && !IsEndOfFile && !IsEndOfLine)
				{
					message = string.Format(" File parsing error: File - {0} \n " +
						"Line - '{1}' and Token Count - '{2}', Token - '{3}' ",
						Connection, LineNum, CurrentToken, GetToken(CurrentToken - 1));
				}
				else
				{
					message = string.Format(" File parsing error: File - {0}", Connection);
				}
				throw new DataTierException(message, "Possible Cause: File doesn't exist, Attempt to parse incorrect file or file format has been modified ", ex);
			}
			catch (DataTierEndOfLine ex)
			{
				string message;
				if (Tokens != null && Tokens.Length > 0 && !IsEndOfFile && !IsEndOfLine)
				{
					message = string.Format(" File parsing error: File - {0} \n " +
						"Line - '{1}' and Token Count - '{2}', Token - '{3}' ",
						Connection, LineNum, CurrentToken, GetToken(CurrentToken - 1));
				}
				else
				{
					message = string.Format(" File parsing error: File - {0}", Connection);
				}
				throw new DataTierException(message, "Possible Cause: File doesn't exist, Attempt to parse incorrect file or file format has been modified ", ex);
			}
			catch (DataTierException ex)
			{
				string message;
				if (Tokens != null && Tokens.Length > 0 && !IsEndOfFile && !IsEndOfLine)
				{
					message = string.Format(" File parsing error: File - {0} \n " +
						"Line - '{1}' and Token Count - '{2}', Token - '{3}' ",
						Connection, LineNum, CurrentToken, GetToken(CurrentToken - 1));
				}
				else
				{
					message = string.Format(" File parsing error: File - {0}", Connection);
				}
				throw new DataTierException(message, "Possible Cause: File doesn't exist, Attempt to parse incorrect file or file format has been modified ", ex);
			}
			catch (Exception ex)
			{
				string message;
				if (Tokens != null && Tokens.Length > 0 && !IsEndOfFile && !IsEndOfLine)
				{
					message = string.Format(" File parsing error: File - {0} \n " +
						"Line - '{1}' and Token Count - '{2}', Token - '{3}' ",
						Connection, LineNum, CurrentToken, GetToken(CurrentToken - 1));
				}
				else
				{
					message = string.Format(" File parsing error: File - {0}", Connection);
				}
				throw new DataTierException(message, "Possible Cause: File doesn't exist, Attempt to parse incorrect file or file format has been modified ", ex);
			}
			finally
			{
				Close();
			}
		}

		public void GetSessionData(DataSet dataSet, ISetupParams setupParam)
		{
			bool isBrowser = false;		// Build a table from dataSet, for importing and recalculating.

			mFileParams = setupParam as FileParams;
			mElemSelect = mFileParams.GetElemSelect;
			mElemOrder = mFileParams.GetElemOrder;

			// The display order takes precedence over a plain element subset. When neither
			// applies, mDisplayOrderElements is left as it was.
			if (mElemOrder.IsApplyElemOrder)
			{
				mDisplayOrderElements = mElemOrder.GetElemOrderToApply(mElemSelect);
			}
			else if (mElemSelect.IsApplySubsetElements)
			{
				mDisplayOrderElements = mElemSelect.GetSelectedElements();
			}
			string lin;
			// Import resumes at the saved sample index. The index is written back in finally, so a
			// failed read keeps its position.
			int nxtSmplIdx = mFileParams.SampleIdx;
			int lastHdr = -1, nxtHdr = -1;
			int nxtSmplID;
			int nxtSglID = -1;

			try
			{
				Open();
				BuildSamplesTbl(dataSet, isBrowser);
				BuildElemTbl(dataSet);
				if (mFileParams.SingleType == SampleBrowserParam.SingleTypeEnum.SingleAsRepeat)
				{
					BuildSingleTbl(dataSet);
				}
				int endOfFileLine = mFileParams.GetEOFLineCnt(Connection);
				lin = GetLine();
				while(!IsEndOfFile && nxtSmplIdx < mFileParams.SampleIDs.Count)
				{
					// Only non-empty lines are counted, as in the other readers.
					if (lin != null && lin != "")
					{
						++mFileParams.LineCnt;
						nxtSmplID = (int)mFileParams.SampleIDs[nxtSmplIdx];
						// Check for end of data curated by user.
						if (nxtSmplID > endOfFileLine && endOfFileLine != -1)
						{
							mFileParams.LineCnt = endOfFileLine;
							break;
						}
						if (mFileParams.SingleType == SampleBrowserParam.SingleTypeEnum.SingleAsRepeat)
						{
							// In repeat mode, samples without a following single are skipped.
							nxtSglID = mFileParams.FindFirstSingle("Single", nxtSmplID);
							if (nxtSglID == -1)
							{
								nxtSmplIdx++;
								--mFileParams.LineCnt;		// The line stays current and is counted again.
								continue;
							}
						}
						// Find the next header beyond or if nxtSglID != -1.
						if (nxtSglID == -1)
						{
							nxtHdr = mFileParams.FindType("Header_1", nxtSmplID);
						}
						else
						{
							nxtHdr = mFileParams.FindType("Header_1", nxtSglID);
						}
						if (nxtHdr == -1)
						{
							throw new DataTierException(string.Format("File parsing error: File - '{0}' \n " +
									"The header could not be found for sample at line - '{1}'",
									Connection, nxtSmplID));
						}
						// Compare the next header with the last header.  Write it if they differ.
						if (lastHdr != nxtHdr)
						{
							lastHdr = nxtHdr;
							FindHeader(nxtHdr);
						}
						if (!IsEndOfFile)
						{
							if (mFileParams.SingleType == SampleBrowserParam.SingleTypeEnum.SingleAsSample)
							{
								FindSingleAsSampleLine(nxtSmplID);
							}
							else
							{
								FindSingleAsRepeatLines(nxtSmplID, nxtSglID);
							}
							++nxtSmplIdx;

							if (!IsEndOfFile)
							{
								lin = GetLine();
							}
						}
					}
					else
						lin = GetLine();
				}
			}
			catch (DataTierEndOfFile ex)
			{
				string message;
				if (Tokens != null && Tokens.Length > 0 && !IsEndOfFile && !IsEndOfLine)
				{
					message = string.Format(" File parsing error: File - {0} \n " +
						"Line - '{1}' and Token Count - '{2}', Token - '{3}' ",
						Connection, LineNum, CurrentToken, GetToken(CurrentToken - 1));
				}
				else
				{
					message = string.Format(" File parsing error: File - {0}", Connection);
				}
				throw new DataTierException(message, "Possible Cause: File doesn't exist, Attempt to parse incorrect file or file format has been modified ", ex);
			}
			catch (DataTierEndOfLine ex)
			{
				string message;
				if (Tokens != null && Tokens.Length > 0 && !IsEndOfFile && !IsEndOfLine)
				{
					message = string.Format(" File parsing error: File - {0} \n " +
						"Line - '{1}' and Token Count - '{2}', Token - '{3}' ",
						Connection, LineNum, CurrentToken, GetToken(CurrentToken - 1));
				}
				else
				{
					message = string.Format(" File parsing error: File - {0}", Connection);
				}
				throw new DataTierException(message, "Possible Cause: File doesn't exist, Attempt to parse incorrect file or file format has been modified ", ex);
			}
			catch (DataTierException ex)
			{
				string message;
				if (Tokens != null && Tokens.Length > 0 && !IsEndOfFile && !IsEndOfLine)
				{
					message = string.Format(" File parsing error: File - {0} \n " +
						"Line - '{1}' and Token Count - '{2}', Token - '{3}' ",
						Connection, LineNum, CurrentToken, GetToken(CurrentToken - 1));
				}
				else
				{
					message = string.Format(" File parsing error: File - {0}", Connection);
				}
				throw new DataTierException(message, "Possible Cause: File doesn't exist, Attempt to parse incorrect file or file format has been modified ", ex);
			}
			catch (Exception ex)
			{
				string message;
				if (Tokens != null && Tokens.Length > 0 && !IsEndOfFile && !IsEndOfLine)
				{
					message = string.Format(" File parsing error: File - {0} \n " +
						"Line - '{1}' and Token Count - '{2}', Token - '{3}' ",
						Connection, LineNum, CurrentToken, GetToken(CurrentToken - 1));
				}
				else
				{
					message = string.Format(" File parsing error: File - {0}", Connection);
				}
				throw new DataTierException(message, "Possible Cause: File doesn't exist, Attempt to parse incorrect file or file format has been modified ", ex);
			}
			finally
			{
				mFileParams.SampleIdx = nxtSmplIdx;
				Close();
			}
		}

		/// <summary>
		/// Used to find a header at the correct line number.
		/// </summary>
		/// <param name="headerID">The line number to find.</param>
		public void FindHeader(int headerID)
		{
			bool isBrowser = false;
			string lin;
			string nxtTkn, cleanTkn;
			string hdrTyp = "Header_1";

			while (!IsEndOfFile)
			{
				// Pass the line we are searching for.
				if (mFileParams.LineCnt > headerID)
				{
					throw new DataTierException(string.Format("File parsing error: File - '{0}' \n " +
							"The header could not be found at line - '{1}'",
							Connection, LineNum));
				}
				// Find matching search ID.
				if (mFileParams.LineCnt == headerID)
				{
					Tokenize("[\t]");
					nxtTkn = GetToken();
					if (nxtTkn != null && nxtTkn != "" && TokenCnt > 5)
					{
						cleanTkn = nxtTkn.Trim();
						if(cleanTkn == hdrTyp)
						{
							HandleHeader(cleanTkn, isBrowser);
							mSingleNum = 0;
							// After Header_1, the next recorded type is examined. When it is
							// Header_2, the loop continues to that line so its units are also
							// read.
							headerID = mFileParams.GetNextType(out hdrTyp, headerID);
							if (headerID == -1) break;
							if(hdrTyp != "Header_2")
							{
								break;
							}
						}
						else
						{
							throw new DataTierException(string.Format("File parsing error: File - '{0}' \n " +
									"The header was not found at line - '{1}'",
									Connection, LineNum));
						}
					}
				}					
				lin = GetLine();
				if (lin != null && lin != "")
				{
					++mFileParams.LineCnt;
				}
			}
		}

		/// <summary>
		/// Used to find the first entry for a line number sample, or for a single.
		/// </summary>
		/// <param name="nextSmplID">The sample line number to find.</param>
		public void FindSingleAsSampleLine(int nextSmplID)
		{
			bool isBrowser = false;

			while(!IsEndOfFile)
			{
				string lin;
				// Find matching search ID.
				if (mFileParams.LineCnt == nextSmplID)
				{
					Tokenize("[\t]");
					string nxtTkn = GetToken();
					if (nxtTkn != null && nxtTkn != "" && TokenCnt > 5)
					{
						string cleanTkn = nxtTkn.Trim();
						if(cleanTkn != "Header_1" && cleanTkn != "Header_2")
						{
							HandleDataAsSamples(cleanTkn, isBrowser);
							break;
						}
						else
						{
							throw new DataTierException(string.Format("File parsing error: File - '{0}' \n " +
									"found a header at line - '{1}' when a Average or Single sample type was expected",
									Connection, LineNum));
						}
					}
				}
				lin = GetLine();
				if (lin != null && lin != "")
				{
					++mFileParams.LineCnt;
				}
			}
		}


		/// <summary>
		/// Used to find single entries that are now to be treated as a repeated average ('Single', 'StdDev', 'RelStdDev', 'Single', ...).
		/// </summary>
		/// <param name="nextSmplID">Ending line number, in this case the next header mark, to end finding repeated entries.</param>
		/// <param name="firstSingleID">Starting line number to process repeated entries.</param>
		public void FindSingleAsRepeatLines(int nextSmplID, int firstSingleID)
		{
			while(!IsEndOfFile)
			{
				// Find matching search ID.
				if (mFileParams.LineCnt >= firstSingleID && mFileParams.LineCnt <= nextSmplID)
				{
					Tokenize("[\t]");
					string nxtTkn = GetToken();
					if (nxtTkn != null && nxtTkn != "" && TokenCnt > 5)
					{
						string cleanTkn = nxtTkn.Trim();
						if(cleanTkn != "Header_1" && cleanTkn != "Header_2")
						{
							HandleDataRepeats(cleanTkn);
						}
						else
						{
							throw new DataTierException(string.Format("File parsing error: File - '{0}' \n " +
									"found a header at line - '{1}' when a Average or Single sample type was expected",
									Connection, LineNum));
						}
						if (mFileParams.LineCnt == nextSmplID)
						{
							string hdrTyp;
							nextSmplID = mFileParams.GetNextType(out hdrTyp, nextSmplID);
							if (nextSmplID == -1) break;
							// The run ends at the first line that is not a deviation line.
							if(hdrTyp != "StdDev" && hdrTyp != "RelStdDev")
							{
								break;
							}
						}
					}
				}
				string lin = GetLine();
				if (lin != null && lin != "")
				{
					++mFileParams.LineCnt;
				}
			}
		} // End FindSingle
	}
}
