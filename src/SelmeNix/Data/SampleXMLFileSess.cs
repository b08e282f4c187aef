/*
 * Reads sample XML result files for the data tier by setting reader fields from a FileParams and
 * then calling the inherited GetData to fill the given DataSet. Browser mode excludes pictures.
 * Session mode can also fix which elements are shown and in what order.
 */
using System.Data;

namespace SelmeNix.Data
{
    #region SampleXMLFileSess Class

    public class SampleXMLFileSess : SampleXMLV03File, Sherpa.DataTierInterface.IGetData
    {
        #region Constructors

        public SampleXMLFileSess(string connection)
            : base(connection)
        {
            // Keys increase by 1 and the reader runs as a non-service.
            mKeySeedIncValue = 1;
            mIsService = false;
        }

        #endregion
        #region Public Methods

        public void GetBrowserData(DataSet dataSet, Sherpa.BSTierInterface.ISetupParams setupParam)
        {
            mIncludePic = false;
            this.mIsBrowser = true;
            // setupParam must be a FileParams; otherwise the as-cast yields null and the next line
            // dereferences it.
            mFileParams = setupParam as FileParams;
            mElemSelect = mFileParams.GetElemSelect;
            mElemOrder = mFileParams.GetElemOrder;
            GetData(dataSet);
        }

        public void GetSessionData(DataSet dataSet, Sherpa.BSTierInterface.ISetupParams setupParam)
        {
            // mIncludePic is not set here, so it keeps any earlier value, such as false after
            // GetBrowserData.
            mFileParams = setupParam as FileParams;
            this.mIsBrowser = false;
            mElemSelect = mFileParams.GetElemSelect;
            mElemOrder = mFileParams.GetElemOrder;
            // Element order wins over a subset selection. If neither applies,
            // mDisplayOrderElements keeps its previous value. Each ordered call starts with fresh
            // hashtables.
            if (mElemOrder.IsApplyElemOrder)
            {
                mElemDataRows = new System.Collections.Hashtable(); // holds wavelength data rows
                mSingleDataRows = new System.Collections.Hashtable(); // intensity data rows

                mDisplayOrderElements = mElemOrder.GetElemOrderToApply(mElemSelect);
            }
            else if (mElemSelect.IsApplySubsetElements)
            {
                mDisplayOrderElements = mElemSelect.GetSelectedElements();
            }

            GetData(dataSet);
        }

        #endregion

    }
    #endregion
}
