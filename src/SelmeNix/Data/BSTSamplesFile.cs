/*
 * Supplies sample data to a session by reading one or more text or XML files through a file
 * provider. Setup parameters are either created fresh or deserialized from a stream, and
 * InvokeBSTierSetup then lets the user pick files. Browser and session reads loop over the chosen
 * files, point the analyzer and the shared FileParams at each file in turn, and accumulate
 * everything into one DataSet. After a session read, relations link Samples to Elements and
 * Elements to Singles, with key column names that differ between the text and XML formats.
 * EstablishProvider must run before any method that uses mProviderFile.
 */
using System;
using System.Data;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows.Forms;
using Sherpa.BSTierInterface;
using Sherpa.DataTierInterface;
using Sherpa.SherpaBSTier;
using Topos.DatabaseTypes;
using Topos.Globals;
using Topos.TPDataTier;
using Topos.TPDBConnection;
using Topos.ToposExceptions;

namespace SelmeNix.Data
{
	public class BSTSamplesFile : BSTier
	{
		ProviderFile mProviderFile;
		protected ISetupParams mISetupParams;
		protected FileParams mFileParams;
		protected string mFileExt;

		IGetData mIGetDataAnalyzer;

		/// <summary>
		/// Turns on the base class's requery and append options for this tier.
		/// </summary>
		public BSTSamplesFile()
		{
			this.mRequeryEnable = true;
			this.mAppendEnable = true;
		}

		protected override Provider ProviderRef
		{
			get 
			{ 
				return this.mProviderFile;
			}
		}

		/// <summary>
		/// The `as` cast stores null for any provider that is not a ProviderFile.
		/// </summary>
		protected Provider SetProviderRef
		{
			set 
			{ 
				this.mProviderFile = value as ProviderFile;
			}
		}

		/// <summary>
		/// Gives NORMAL and CORRELATION reads their starting DataSet; a derived class can supply a
		/// prefilled or typed one.
		/// </summary>
		protected virtual DataSet GetDataSet
		{
			get { return new DataSet(); }
		}

		protected override void EstablishDataTiers()
		{
		}

		protected override void EstablishDepSessionObjects()
		{
		}

		protected override ISetupParams EstablishSetupParams()
		{
			this.mFileParams = new FileParams();
			this.mISetupParams = mFileParams;
			return mFileParams;
		}

		/// <summary>
		/// Deserializes FileParams through a custom binder. Serialization, invocation and other
		/// system exceptions are all rethrown as BSTierException with the cause attached.
		/// </summary>
		protected override ISetupParams EstablishSetupParams(Stream stream)
		{
			try 
			{
				BinaryFormatter binFormatter = new BinaryFormatter();
				binFormatter.Binder = new FileParamsBinder();
				this.mFileParams = (FileParams)binFormatter.Deserialize(stream);
				this.mISetupParams = mFileParams;
				if (mFileParams == null)
					throw new BSTierException("Failed reading Query Parameters");
			}
			catch (System.Runtime.Serialization.SerializationException se) 
			{
				throw new BSTierException("Failed reading Query Parameters", se);
			}
			catch (System.Reflection.TargetInvocationException te) 
			{
				throw new BSTierException("Failed reading Query Parameters", te);
			}
			catch (System.SystemException e) 
			{
				throw new BSTierException("Failed reading Query Parameters", e);
			}

			return mFileParams;
		}

		/// <summary>
		/// Without a provider, returns null. If file selection fails, the SelectFiles object itself
		/// is returned as the setup step; otherwise the browser dialog is returned. For XML, the
		/// manual select key SamplesID is the same key GetData uses to relate XML samples.
		/// </summary>
		protected override IBSTierSetup InvokeBSTierSetup()
		{
			BrowserSelectionDlg browserSelectDlg = null;

			if (this.mProviderFile != null)
			{
				string strFilename = this.mProviderFile.GetFilename;

				SelectFiles selectFiles = new SelectFiles();
				if (selectFiles.GetFiles(mFileParams, strFilename, this.mFileExt))
				{
					browserSelectDlg = CreateBrowserSelectDlg();
					if (mFileParams.IsXML)
						browserSelectDlg.ManualSelectKey = "SamplesID";

					return browserSelectDlg;
				}
				else 
					return selectFiles;
			}
			else
				return null;
		}

		protected virtual BrowserSelectionDlg CreateBrowserSelectDlg()
		{
			return new BrowserSelectionDlg(this, mFileParams);
		}

		/// <summary>
		/// Only NORMAL, CORRELATION and ANALYSIS are accepted. If there are no files or the
		/// analyzer has the wrong type, an empty DataSet is returned.
		/// </summary>
		public override DataSet GetBrowserData()
		{
			DataSet dataSet = null;

			if ((base.mAcquisitionType == AcquisitionType.NORMAL) || 
				(base.mAcquisitionType == AcquisitionType.CORRELATION) || 
				(base.mAcquisitionType == AcquisitionType.ANALYSIS))
			{
				dataSet = new DataSet();
				mIGetDataAnalyzer = mProviderFile.GetSampleFile();
			}
			else
			{
				throw new BSTierException("Invalid or unsupported Data acquisition request for current Session");
			}

			try
			{
				if (!mFileParams.IsXML)
				{
					mIGetDataAnalyzer = mProviderFile.GetSampleFile();
					SampleFile sampleFile = mIGetDataAnalyzer as SampleFile;

					if ((sampleFile != null) && (mFileParams.GetFileCount > 0))
					{
						// Line, type and end-of-file counters are reset once per batch, so they
						// accumulate across all files in the list.
						mFileParams.LineCnt = 0;
						mFileParams.TypeListClear();
						mFileParams.EOFLineCntClear();

						foreach(string strFilename in mFileParams.GetFileList)
						{
							sampleFile.SetFilename = strFilename;
							mFileParams.Filename = strFilename;
							// Every file adds its data to the same DataSet, and Filename is
							// updated first so the analyzer sees the current file.
							mIGetDataAnalyzer.GetBrowserData(dataSet, mFileParams);
						}
						mIGetDataAnalyzer = null;
					}
				}
				else
				{
					mIGetDataAnalyzer = mProviderFile.GetSampleXMLFile();
					SampleXMLFile sampleXMLFile = mIGetDataAnalyzer as SampleXMLFile;

					if ((sampleXMLFile != null) && (mFileParams.GetFileCount > 0))
					{
						mFileParams.LineCnt = 0;
						mFileParams.TypeListClear();
						mFileParams.EOFLineCntClear();

						foreach(string strFilename in mFileParams.GetFileList)
						{
							sampleXMLFile.SetFilename = strFilename;
							mFileParams.Filename = strFilename;
							mIGetDataAnalyzer.GetBrowserData(dataSet, mFileParams);
						}
						mIGetDataAnalyzer = null;
					}
				}
			}
			catch (DataTierException e)
			{
				throw new BSTierException("Failed getting Browser Data", e);
			}

			return dataSet;
		}

		/// <summary>
		/// NORMAL and CORRELATION start from GetDataSet. ANALYSIS and OPENFILE reuse the session's
		/// existing mDataSet and throw if there is none.
		/// </summary>
		protected override DataSet GetData()
		{
			DataSet dataSet = null;

			if ((base.mAcquisitionType == AcquisitionType.NORMAL) || 
				(base.mAcquisitionType == AcquisitionType.CORRELATION))
			{
				dataSet = GetDataSet;
				mIGetDataAnalyzer = mProviderFile.GetSampleFile();
			}

			else if ((base.mAcquisitionType == AcquisitionType.ANALYSIS) || 
				(base.mAcquisitionType == AcquisitionType.OPENFILE))
			{
				if (this.mDataSet != null)
				{
					dataSet = mDataSet;
					mIGetDataAnalyzer = mProviderFile.GetSampleFile();
				}
				else
					throw new BSTierException("Invalid or unsupported Data acquisition request for current Session");
			}
			else
			{
				throw new BSTierException("Invalid or unsupported Data acquisition request for current Session");
			}

			// Elements the user left unselected are removed before reading, so only selected ones
			// are loaded.
			if ((base.mAcquisitionType == AcquisitionType.CORRELATION) || 
				(base.mAcquisitionType == AcquisitionType.ANALYSIS))
				mFileParams.GetElemSelect.ClearUnSelectedElements();

			try
			{
				if (!mFileParams.IsXML)
				{
					mIGetDataAnalyzer = mProviderFile.GetSampleFile();
					SampleFile sampleFile = mIGetDataAnalyzer as SampleFile;
				
					if ((sampleFile != null) && (mFileParams.GetFileCount > 0))
					{
						// The text path resets the line count and sample index; the XML path below
						// resets the line count, type list and end-of-file counts.
						mFileParams.LineCnt = 0;
						mFileParams.SampleIdx = 0;

						foreach(string strFilename in mFileParams.GetFileList)
						{
							sampleFile.SetFilename = strFilename;
							mFileParams.Filename = strFilename;
							mIGetDataAnalyzer.GetSessionData(dataSet, mFileParams);
						}
						mIGetDataAnalyzer = null;

						if (dataSet.Tables.Contains("Samples") && dataSet.Tables.Contains("Elements"))
						{
							// Text files key samples by SplID and elements by ElemID; the Singles
							// relation is added only when the Samples to Elements link exists.
							base.AddRelation(dataSet, "Samples", "SplID", "Elements", "SplID", "Elements", false);

							if (dataSet.Tables.Contains("Singles"))
								base.AddRelation(dataSet, "Elements", "ElemID", "Singles", "ElemID", "Singles", false);
						}
					}
					else
					{
						// A null DataSet, rather than an empty one, signals that no files were
						// read.
						dataSet = null;
					}
				}
				else
				{
					mIGetDataAnalyzer = mProviderFile.GetSampleXMLFile();
					SampleXMLFile sampleXMLFile = mIGetDataAnalyzer as SampleXMLFile;
				
					if ((sampleXMLFile != null) && (mFileParams.GetFileCount > 0))
					{
						mFileParams.LineCnt = 0;
						mFileParams.TypeListClear();
						mFileParams.EOFLineCntClear();

						foreach(string strFilename in mFileParams.GetFileList)
						{
							sampleXMLFile.SetFilename = strFilename;
							mFileParams.Filename = strFilename;
							mIGetDataAnalyzer.GetSessionData(dataSet, mFileParams);
						}
						mIGetDataAnalyzer = null;

						if (dataSet.Tables.Contains("Samples") && dataSet.Tables.Contains("Elements"))
						{
							base.AddRelation(dataSet, "Samples", "SamplesID", "Elements", "SamplesID", "Elements", false);

							if (dataSet.Tables.Contains("Singles"))
								base.AddRelation(dataSet, "Elements", "ElementsID", "Singles", "ElementsID", "Singles", false);
						}
					}
					else
					{
						dataSet = null;
					}
				}
			}
			catch (DataTierException e)
			{
				throw new BSTierException("Failed getting Session Data", e);
			}

			return dataSet;
		}

		/// <summary>
		/// The connection must be a DBConFile, because FileExtension is read directly from the cast
		/// result; the extension later filters file selection.
		/// </summary>
		public override void EstablishProvider(DBConnection dbCon)
		{
			DBConFile dbConFile = dbCon as DBConFile;
			this.mFileExt = dbConFile.FileExtension;

			mProviderFile = new ProviderFile();

			if (mProviderFile == null)
				throw new BSTierException("Failed to get a valid file provider");
		}

		/// <summary>
		/// Offers only the text file provider type.
		/// </summary>
		public override ProviderType[] GetProviderList()
		{
			ProviderType[] arrProviderType = new ProviderType[1];
			arrProviderType[0] = ProviderType.TXTFILE;
			return arrProviderType;
		}

		public override bool HasAddinConnectionHandler()
		{
			return false;
		}

		/// <summary>
		/// Rewraps provider failures using only the message; the original exception is not
		/// attached.
		/// </summary>
		public override void TestConnection()
		{
			IGenPurpose iGenPurpose = mProviderFile.GetGenPurpose();

			try
			{
				iGenPurpose.TestConnection();
			}
			catch (DataTierException e)
			{
				throw new BSTierException(e.Message);
			}
		}

		public override object GetDepSessionObject()
		{
			return null; 
		}
	}
}
