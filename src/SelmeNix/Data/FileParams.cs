using System;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Reflection;
using System.Collections;

using Topos.ToposExceptions;
using Sherpa.SherpaBSTier;
using Sherpa.BSTierInterface;
using SelmeNix.Data;

namespace SelmeNix.Data
{
	/// <summary>
	/// File browser parameters.
	/// </summary>
	[Serializable]
	public class FileParams : SampleBrowserParam, ISerializable
	{
		string mFilename = null;
		string mRootPath = null;

		ArrayList mFileList = null;
		
		int mLineCnt = 0;
		int mSampleIdx = 0;
			
		private ArrayList mTypeList = null;		
		private Hashtable mEOFLineCnt = null; 

		private bool mIsXML = false;

		// ** EVENT **
		// Default Constructor
		public FileParams()
		{
			mFileList = new ArrayList();
			mTypeList = new ArrayList();			
			mEOFLineCnt = new Hashtable();
		}
		
		// ** EVENT **
		// Deserialize Constructor
		protected FileParams(SerializationInfo info, StreamingContext ctxt) : base (info, ctxt)
		{
			// The file list and what browsing found in it are kept, so a reopened session can requery;
			// so are the file, root path, line count and sample index last used.
			mFileList = (ArrayList) info.GetValue("FileList", typeof(ArrayList));
			mTypeList = (ArrayList) info.GetValue("TypeList", typeof(ArrayList));
			mEOFLineCnt = (Hashtable) info.GetValue("EOFLineCnt", typeof(Hashtable));
			mIsXML = info.GetBoolean("IsXML");
			mFilename = info.GetString("Filename");
			mRootPath = info.GetString("RootPath");
			mLineCnt = info.GetInt32("LineCnt");
			mSampleIdx = info.GetInt32("SampleIdx");
		}

		// ** Event **
		// Serialing. This function is called when instance of
		// this class is serialize.
		public override void GetObjectData(SerializationInfo info, StreamingContext ctxt) 
		{
			base.GetObjectData(info, ctxt);
			info.AddValue("FileList", mFileList);
			info.AddValue("TypeList", mTypeList);
			info.AddValue("EOFLineCnt", mEOFLineCnt);
			info.AddValue("IsXML", mIsXML);
			info.AddValue("Filename", mFilename);
			info.AddValue("RootPath", mRootPath);
			info.AddValue("LineCnt", mLineCnt);
			info.AddValue("SampleIdx", mSampleIdx);
		}
		
				
		//
		// Property Accessor
		//
		public bool IsXML
		{
			get
			{
				return mIsXML;
			}

			set
			{
				mIsXML = value;
			}
		}

		public string Filename  
		{
			get
			{
				return mFilename;
			}

			set
			{
				mFilename = value;
			}
		}

		public string RootPath  
		{
			get
			{
				return mRootPath;
			}

			set
			{
				mRootPath = value;
			}
		}

		public int LineCnt  
		{
			get
			{
				return mLineCnt;
			}

			set
			{
				mLineCnt = value;
			}
		}

		public int SampleIdx
		{
			get
			{
				return mSampleIdx;
			}

			set
			{
				mSampleIdx = value;
			}
		}
		
		public ArrayList GetFileList
		{
			get
			{
				return mFileList;
			}
		}

		public int GetFileCount 
		{
			get
			{
				return mFileList.Count;
			}
		}

		public void FileListClear()
		{
			if (mFileList != null)
			{
				mFileList.Clear();
			}

		}

		public void FileListAdd(string file)
		{
			mFileList.Add(file);
		}

		public void FileListSort()
		{
			mFileList.Sort(new FileDateSorter());
		}

		public void TypeListClear()
		{
			if (mTypeList != null)
			{
				mTypeList.Clear();
                // Slot 0 holds a placeholder so that sample types added afterwards line up with
                // sample indexes starting at 1.
                mTypeList.Add("Idx 0 Not Used");
			}
		}

		public void TypeListAdd(string sampleType)
		{
			mTypeList.Add(sampleType);
		}
		
		public void EOFLineCntClear()
		{
			if (mEOFLineCnt != null)
			{
				mEOFLineCnt.Clear();
			}
			else
			{
				mEOFLineCnt = new Hashtable();
			}
		}

		public void EOFLineCntAdd(string filename, int eofLineCnt)
		{
			// Hashtable.Add throws if the same filename is added twice; call EOFLineCntClear
			// before refilling.
			mEOFLineCnt.Add(filename, eofLineCnt);
		}
		
		public int GetEOFLineCnt(string filename)
		{
			// Returns -1 when the file has no recorded count, so callers can tell "unknown" from a
			// real count of zero.
			int ret = -1;
			object val = mEOFLineCnt[filename];
			if (val != null)
			{
				ret = (int) val;
			}

			return ret;
		}

		/// <summary>
		/// Get the next type in the type list and return the index of that item.
		/// </summary>
		public int GetNextType(out string type, int startID)
		{
			type = "";

			// Returns the entry just after startID; with startID = 0 and three entries the result
			// is index 1, and -1 once the end is reached.
			if((startID + 1) < mTypeList.Count)
			{
   			   type = mTypeList[startID + 1].ToString();
   			   return startID + 1;
			}

            return -1;
		}

		/// <summary>
		/// Find this type starting from startID then work backwards. 
		/// </summary>
		public int FindType(string type, int startID)
		{	
            // Searches from startID down to 0 inclusive, so index 0 (the placeholder after
            // TypeListClear) can also match; a startID past the end returns -1 at once.
            if(startID < mTypeList.Count)
			{
				while(startID >= 0)
				{
					if(mTypeList[startID].ToString() == type)
					{
						return startID;
					}

					startID--;
				}
			}

			return -1;
		}

		/// <summary>
		/// This function assume that we are at sample 'Average', then return the index that
		/// point to the first 'single Type' before the 'Average' sample (e.g. if singleType = "GW" )
		/// </summary>
		/// <returns> Return the index of the first single type sample before the average sample. </returns>
		public int FindFirstSingle(string singleType, int startID)
		{
			// Only applies when startID points at an "Average" entry; otherwise the result is -1.
			if(startID < mTypeList.Count && mTypeList[startID].ToString() == "Average")
			{
				// startID should be at the Average. Move it one down and find the first
				// single type.
			    startID--;
				while(startID >= 0)
				{
					if(mTypeList[startID].ToString() != singleType)
					{
						// The walk stops on the first entry that differs, so the index after it
						// starts the run; with types [x, GW, GW, Average] and startID 3 the result
						// is 1.
						return startID = startID + 1; // i.e this is the first single type
					}

					startID--;
				} // while
			} // if

			// Also -1 when the run of single types reaches index 0 with no other entry before it.
			return -1;
		}

		
		/// <summary>
		/// Save the file parameters.
		/// </summary>
		public override void Save(System.IO.Stream stream) 
		{
			try
			{
				BinaryFormatter b = new BinaryFormatter();
				b.Serialize(stream, this);
			}
			catch (System.Runtime.Serialization.SerializationException SerEx)
			{
				throw new BSTierException("Failed Saving Session Query params", SerEx);
			}
			catch (System.Reflection.TargetInvocationException TIEx)
			{
				throw new BSTierException("Failed Saving Session Query params", TIEx);
			}
			catch (System.SystemException SysEx)
			{
				throw new BSTierException("Failed Saving Session Query Params", SysEx);
			}
		}   
	}

	/// <summary>
	/// Monitor Browser Parameters
	/// </summary>
	[Serializable]
	public class MonitorBrowserParam : FileParams, IMonitorParam, ISerializable
	{
		// Release 2.2 changes
		private ColFilterList mFilterList = null;		 
		private int mVersion = 1;

		#region Release 2.2 code changes


		// ** Event **
		// Default Constructor

		public MonitorBrowserParam() {}
		
		// ** Event **
		// Deserialize Constructor
		protected MonitorBrowserParam(SerializationInfo info, StreamingContext ctxt) : base (info, ctxt)
		{
			// The version number is read but not checked; a stream without this entry throws
			// SerializationException.
			info.GetInt32("MonitorBrowserVersion");
			mFilterList = (ColFilterList) info.GetValue("FilterList", typeof(ColFilterList));
		}

		// ** Event **
		// Serialing. This function is called when instance of
		// this class is serialize.
		public override void GetObjectData(SerializationInfo info, StreamingContext ctxt) 
		{
			base.GetObjectData(info, ctxt);

			info.AddValue("MonitorBrowserVersion", mVersion);
			
			// An empty filter list is stored as null and the in-memory list is dropped, so an
			// empty list never survives a save.
			if (mFilterList != null && mFilterList.Count>0)
			{
				info.AddValue("FilterList", mFilterList);	
			}
			else
			{
				mFilterList = null;
				info.AddValue("FilterList", null);
			}
		}

		public ColFilterList FilterList 
		{ 
			get
			{
				// Created on first access so callers never get null.
				if (mFilterList == null)
				{
					mFilterList = new ColFilterList();
				}

				return mFilterList;
			}
		}

		public void DeleteFilterList()
		{
			mFilterList = null;
		}

		public ColFilterList GetNewFilterList()
		{
			mFilterList = new ColFilterList();
			return mFilterList;
		}
		#endregion

							

		/// <summary>
		/// Save the Monitor Browser Parameters
		/// </summary>
		public override void Save(System.IO.Stream stream) 
		{
			try
			{
				BinaryFormatter b = new BinaryFormatter();
				b.Serialize(stream, this);
			}
			catch (System.Runtime.Serialization.SerializationException SerEx)
			{
				throw new BSTierException("Failed Saving Session Query params", SerEx);
			}
			catch (System.Reflection.TargetInvocationException TIEx)
			{
				throw new BSTierException("Failed Saving Session Query params", TIEx);
			}
			catch (System.SystemException SysEx)
			{
				throw new BSTierException("Failed Saving Session Query Params", SysEx);
			}
		}      	
	}

	/// <summary>
	/// Lets a saved parameters stream create only the types that the parameters hold.
	/// </summary>
	public class FileParamsBinder : SerializationBinder
	{
		static readonly Type[] mTypes = { typeof(FileParams), typeof(MonitorBrowserParam), typeof(ColFilterList),
			typeof(ElementSelect), typeof(ElementOrder), typeof(SampleBrowserParam.SingleTypeEnum),
			typeof(ArrayList), typeof(Hashtable) };

		public override Type BindToType(string assemblyName, string typeName)
		{
			foreach (Type type in mTypes)
			{
				if (type.FullName == typeName)
				{
					return type;
				}
			}

			throw new SerializationException("Type not allowed in Query Parameters: " + typeName);
		}
	}
}
