/*
 * Lets the user pick several result files in an OpenFileDialog and stores their sorted paths in a
 * FileParams. The extension argument chooses between a single XML filter and the two ADE/ADC
 * filters. The outcome is kept for IBSTierSetup.GetStatus, while Execute does nothing.
 */
using System;
using System.Windows.Forms;
using Sherpa.BSTierInterface;
using Sherpa.SherpaBSTier;
using System.IO;

namespace SelmeNix.Data 
{
	public class SelectFiles: Sherpa.SherpaBSTier.IBSTierSetup
	{
        /// <summary>
        /// Result of the last GetFiles call; false before any call.
        /// </summary>
        bool mStatus = false;

		#region Constructors
		public SelectFiles()
		{
		}
		#endregion
		#region Publics --

        public bool GetFiles(FileParams fileParams, string rootFilename, string fileConnExt)
        {
            bool retVal = false;

            fileParams.IsXML = false;
            // The "XML" match ignores case. For any other extension, a DefaultConnExt left by an
            // earlier pick overrides the argument. For example, an earlier pick of .ADC files
            // preselects the Line filter.
            if (fileConnExt.ToUpper() == "XML")
            {
                fileParams.IsXML = true;
            }
            else if (fileParams.DefaultConnExt != null)
            { 
                fileConnExt = fileParams.DefaultConnExt;
            }

            OpenFileDialog dlg = new OpenFileDialog();
            dlg.Multiselect = true;

            if (!fileParams.IsXML)
            {
                dlg.Filter = String.Format("SELMENIX Average Result Files (*.{0}) | *.{0}|SELMENIX Line Result Files (*.{1}) | *.{1}", "ADE", "ADC");
                // Only an exact, upper-case "ADE" gives the Average filter's branch; anything else
                // gives index 2.
                dlg.FilterIndex = fileConnExt == "ADE" ? 0 : 2;
            }
            else
            {
                dlg.Filter = String.Format("SELMENIX Result Files (*{0}) | *{0}", fileConnExt);
            }
            // Falls back to C:\ when the folder of rootFilename does not exist.
            if (Directory.Exists(Path.GetDirectoryName(rootFilename)))
            {
                dlg.InitialDirectory = Path.GetDirectoryName(rootFilename);
            }
            else
            {
                dlg.InitialDirectory = @"C:\";
            }
            dlg.Title = @"Select Multiple SELMENIX Average or Line Result Files";

            // The list is replaced only when OK returns at least one name. Cancel leaves the list
            // untouched and returns false.
            if (dlg.ShowDialog() == DialogResult.OK)
            {
                if (dlg.FileNames.Length > 0)
                {
                    fileParams.FileListClear();
                    string[] files = dlg.FileNames; // get the selected files
                    foreach (string fileFull in files)
                    {
                        fileParams.FileListAdd(fileFull);// save in a list of FileInfo
                    }
                    fileParams.FileListSort();
                    // The first file after sorting sets the default extension, without its
                    // leading dot, e.g. "ADE", as the filter choice above compares it.
                    fileParams.DefaultConnExt = Path.GetExtension((string)fileParams.GetFileList[0]).TrimStart('.');

                    retVal = true;
                }
            }
            else
            {
                retVal = false;
            }

            // Kept so GetStatus reports this outcome.
            mStatus = retVal; 
            return retVal;
        }

        #endregion

        #region IBSTierSetup Members

        public void Execute()
        {
        }

        public bool GetStatus()
        {
            return mStatus;
        }

        #endregion

    }
}
