/*
 * Holds a form's page dimensions, PPIX and PPIY values and a forms-per-page count as plain
 * properties with no validation; the ExpandableObjectConverter attribute lets property-grid style
 * editors expand it in place.
 */
using System.ComponentModel;

namespace Bratalin.Forms
{
    [TypeConverter(typeof(System.ComponentModel.ExpandableObjectConverter))]
    public class PhysicalCharacteristicsSection
    {
        /// <summary>
        /// Width, height, PPIX and PPIY start at 0 until set.
        /// </summary>
        private double m_nPageWidth;
        private double m_nPageHeight;
        private int m_iPPIX;
        private int m_iPPIY;
        /// <summary>
        /// FormsPerPage starts at 1, so an unset section describes one form per page; the setter
        /// accepts any int, including 0 or negative values.
        /// </summary>
        private int m_iFormsPerPage = 1;

        #region Properties
        public double PageWidth
        {
            get
            {
                return m_nPageWidth;
            }
            set
            {
                m_nPageWidth = value;
            }
        }

        public double PageHeight
        {
            get
            {
                return m_nPageHeight;
            }
            set
            {
                m_nPageHeight = value;
            }
        }

        public int PPIX
        {
            get
            {
                return m_iPPIX;
            }
            set
            {
                m_iPPIX = value;
            }
        }

        public int PPIY
        {
            get
            {
                return m_iPPIY;
            }
            set
            {
                m_iPPIY = value;
            }
        }

        public int FormsPerPage
        {
            get
            {
                return m_iFormsPerPage;
            }
            set
            {
                m_iFormsPerPage = value;
            }
        }
        #endregion
    }
}
