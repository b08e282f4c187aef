using System;
using System.IO;

using Topos.ToposExceptions;

using Sherpa.BSTierInterface;

namespace SelmeNix.Data
{
	/// <summary>
	/// This class takes care of file archiving.
	/// </summary>
	public class FileArchive
	{
		private string mLastCreatedFileName;
		
		private DateTime mLastCreatedDateTime;
		
		private MonitorFileParams mMonitorFileParams;

		public FileArchive() 
		{
			mLastCreatedFileName = null;
			mLastCreatedDateTime = new System.DateTime(2010,1,1);
		}

		/// <summary>
		/// This does the actual work of creating and/or archiving a file.
		/// </summary>
		private void Archive(string fileToArchive)
		{
			DateTime newFileTime = DateTime.Now;
		
			// After construction or a params update there is no current file, so the first archive
			// always starts a new one.
			if (mLastCreatedFileName == null)
			{
				 // ** First Time through **
				// Create New Archive file
				SaveNewFile(fileToArchive);
				return;
			}
			else
			{
				if (mMonitorFileParams.NewArchFilename_Rate == MonitorFileParams.NewArchFilenameRate.always)
				{
					SaveNewFile(fileToArchive);
					return;
				}
				else if (mMonitorFileParams.NewArchFilename_Rate == MonitorFileParams.NewArchFilenameRate.perHour)
				{
					newFileTime = mLastCreatedDateTime.AddHours(1);
				}
				else if (mMonitorFileParams.NewArchFilename_Rate == MonitorFileParams.NewArchFilenameRate.perDay)
				{
					newFileTime = mLastCreatedDateTime.AddDays(1);
				}
				else if (mMonitorFileParams.NewArchFilename_Rate == MonitorFileParams.NewArchFilenameRate.perWeek)
				{
					newFileTime = mLastCreatedDateTime.AddDays(7);
				}
				else if (mMonitorFileParams.NewArchFilename_Rate == MonitorFileParams.NewArchFilenameRate.perMonth)
				{
					newFileTime = mLastCreatedDateTime.AddMonths(1);
				}
			
				// A rate not listed above leaves newFileTime at now, and the comparison is then
				// practically always true, so a new file is started.
				if (DateTime.Now.CompareTo(newFileTime) > 0)
				{
					SaveNewFile(fileToArchive);
					return;
				}
				else
				{
					AppendFile(fileToArchive);
				}                 
			}
		}

		/// <summary>
		/// This creates a new archive fileand copies over the text.
		/// </summary>
		private void SaveNewFile(string fileToArchive)
		{
			string archFilename = "Build Destination file problem";
			
			try
			{
				// Copy the file
				archFilename = BuildArchFilename(fileToArchive);

				if (File.Exists(archFilename) == false)
				{
					File.Copy(fileToArchive, archFilename);

					mLastCreatedFileName = archFilename;
					mLastCreatedDateTime  = DateTime.Now;
				}
				else if (mLastCreatedFileName == null)
				{
					// Store the data in last created filename if we
					// are restarting and the file already exist.
					mLastCreatedFileName = archFilename;					
					mLastCreatedDateTime = File.GetCreationTime(archFilename);

					// This will check is we can append to the filename.
					this.Archive(fileToArchive);
				}
				else
				{
					string exMess = String.Format("Archive Failure. Archive File already exist - {0}\n " +
                                                  "The DateTime filename qualifier might not be unique enough for the " +
                                                  "Create New File Frequency rate (e.g. for file DateTime format '_yyyMMdd' you need to select " +
                                                  "at least a new file frequency of 'perDay'.  New file frequency 'perHour' will fail.)", archFilename);
					throw new Topos.ToposExceptions.BSTierException(exMess);

				}
			}
			catch (System.SystemException SysEx)
			{
				string exMess = String.Format("Archive Failure. Failed archiving File - {0} to File - {1}", fileToArchive ,archFilename);
				throw new Topos.ToposExceptions.BSTierException(exMess, SysEx);
			}
		}
		
		/// <summary>
		/// This reads the text in the file we are to archive and append it to the last created file name.
		/// </summary>
		private void AppendFile(string fileToArchive)
		{
			string data = null;

			try
			{
				// Read the file
				using (StreamReader sr = new StreamReader(fileToArchive))
				{
					data = sr.ReadToEnd();
				}
			}
			catch (System.SystemException SysEx)
			{
				throw new Topos.ToposExceptions.BSTierException("Archive Failure. Failed reading file data to archive - " + fileToArchive, SysEx);
			}

			try
			{
				// Save the file
				if (data != null)
				{
					using (StreamWriter sw = File.AppendText(mLastCreatedFileName))
					{
						sw.Write(data);
					}
				}
			}
			catch(System.SystemException)
			{
				// Save a New File 
				SaveNewFile(fileToArchive);
			}
		}

		/// <summary>
		/// This builds the archive filename out of the file given, appending any specifications to the 
		/// filename as appropriate (e.g. monitor file params).
		/// </summary>
		private string BuildArchFilename(string fullFilename)
		{
			string ret = null;

			string filename = Path.GetFileNameWithoutExtension(fullFilename);
			string fileExt = Path.GetExtension(fullFilename);
			
			// The date text comes from the current time, so two archives built within one period
			// of the format get the same name, and SaveNewFile reports that clash.
			if (!mMonitorFileParams.IsApplyDate)
			{
				ret = string.Format("{0}\\{1}{2}", mMonitorFileParams.ArchivePath, filename, fileExt);
			}
			else if (mMonitorFileParams.ArchDateAppendLoc == MonitorFileParams.ArchDateLoc.before_filename)
			{
				ret = string.Format("{0}\\{1}{2}{3}",	mMonitorFileParams.ArchivePath, DateTime.Now.ToString(mMonitorFileParams.ArchiveDateFormat), filename, fileExt);
			}
			else
			{
				ret = string.Format("{0}\\{1}{2}{3}",	mMonitorFileParams.ArchivePath, filename, DateTime.Now.ToString(mMonitorFileParams.ArchiveDateFormat), fileExt);
			}

			return ret;
		}

		//
		// Call this function to update the member variable mMonitorFileParams
		//
		public void UpdateMonitorFileParams(MonitorFileParams monitorFileParams)
		{
			mMonitorFileParams = monitorFileParams;
			mLastCreatedFileName = null;
			// Resetting the last file means the next archive under the new settings starts a new
			// file.
			mLastCreatedDateTime = new System.DateTime(2010,1,1);
		}

		public void ArchiveFile(string fileToArchive)
		{
			// Does nothing until params are set and archiving is on.
			if (mMonitorFileParams != null && mMonitorFileParams.IsArchive)
			{
				Archive(fileToArchive);
			}
		}
		//
		// Call this function to delete a new file.
		//
		public void DeleteFile(string file)
		{
			// The delete only happens when the params allow it, and a missing file is skipped with
			// no error.
			if (mMonitorFileParams != null && mMonitorFileParams.IsDeleteFile)
			{						
				if ( File.Exists(file))
				{
					File.Delete(file);
				}
			}
		}
	}

}
