/*
 * Holds one report period, given by first and last dates and a quarter number, together with a
 * collection of forms and a set of data pages. Data pages are stored in a dictionary keyed by the
 * page number's string form, and each added page gets a back-reference to this object. GlobalPage
 * reads the page keyed "0".
 */
using System;
using System.Collections.Generic;

namespace Bratalin.Forms.History
{
    public class HistoryFile
    {
        private int m_iQuarterNumber;
        /// <summary>
        /// MinValue serves as the default until a caller assigns a date.
        /// </summary>
        private DateTime m_dReportFirstDate = DateTime.MinValue;
        private DateTime m_dReportLastDate = DateTime.MinValue;
        /// <summary>
        /// Keys come from PageNumber.ToString(), so page 3 is stored under "3".
        /// </summary>
        private Dictionary<string, DataPage> m_oDataPages = new Dictionary<string, DataPage>();
        private FormArray m_oForms = new FormArray();

        public HistoryFile()
        {
        }

        public DateTime ReportFirstDate
        {
            get
            {
                return this.m_dReportFirstDate;
            }
            set
            {
                this.m_dReportFirstDate = value;
            }
        }

        public DateTime ReportLastDate
        {
            get
            {
                return this.m_dReportLastDate;
            }
            set
            {
                this.m_dReportLastDate = value;
            }
        }

        public int QuarterNumber
        {
            get
            {
                return this.m_iQuarterNumber;
            }
            set
            {
                this.m_iQuarterNumber = value;
            }
        }

        /// <summary>
        /// Returns the same instance that AddForm, RemoveForm and ClearForms change.
        /// </summary>
        public FormArray Forms
        {
            get
            {
                return this.m_oForms;
            }
        }

        #region Form Page Accessor Methods

        public void AddForm(Form p_oForm)
        {
            this.m_oForms.Add(p_oForm);
        }

        public void RemoveForm(Form p_oForm)
        {
            this.m_oForms.Remove(p_oForm);
        }

        public void ClearForms()
        {
            this.m_oForms.Clear();
        }

        public void AddDataPage(DataPage p_oDataPage)
        {
            // The back-reference is set before the insert, so it stays set even when the insert
            // below throws.
            p_oDataPage.HistoryFile = this;
            // Dictionary.Add throws ArgumentException when a page with the same number is already
            // present.
            this.m_oDataPages.Add(p_oDataPage.PageNumber.ToString(), p_oDataPage);
        }


        public void RemoveDataPage(DataPage p_oDataPage)
        {
            this.m_oDataPages.Remove(p_oDataPage.PageNumber.ToString());
        }

        public void ClearDataPages()
        {
            this.m_oDataPages.Clear();
        }

        #endregion

        #region Data Page Handling

        public Dictionary<string, DataPage> DataPages
        {
            get
            {
                return this.m_oDataPages;
            }
        }

        public DataPage GlobalPage
        {
            get
            {
                // An empty set gives null. If pages exist but none is numbered 0, the indexer
                // below throws KeyNotFoundException.
                if (this.m_oDataPages.Count == 0)
                    return null;

                return this.m_oDataPages["0"];
            }
        }

        #endregion


    }
}
