/*
 * Holds input settings for a form as plain properties with no validation: a payroll date limiter,
 * an AUF date limiter and four flags for the kinds of periodic data required. The
 * ExpandableObjectConverter attribute lets property-grid style editors expand it in place within
 * its owner.
 */
using System.ComponentModel;

namespace Bratalin.Forms
{
    [TypeConverter(typeof(System.ComponentModel.ExpandableObjectConverter))]
    public class InputSection
    {
        /// <summary>
        /// Payroll limiting starts at None and the AUF limiter starts at Monthly; nothing here ties
        /// either limiter to the Requires flags below.
        /// </summary>
        private EnumPayrollDateLimiter m_iPayrollDateLimiter = EnumPayrollDateLimiter.None;
        private EnumAUFDateLimiter m_iAUFDateLimiter = EnumAUFDateLimiter.Monthly;
        /// <summary>
        /// The four flags start false and are independent, so any combination can be stored,
        /// including several at once or none.
        /// </summary>
        private bool m_bRequiresQuarterlyData;
        private bool m_bRequiresMonthlyData;
        private bool m_bRequiresDailyData;
        private bool m_bRequiresMixedAnnualData;

        #region Properties
        public EnumPayrollDateLimiter PayrollDateLimiter
        {
            get
            {
                return m_iPayrollDateLimiter;
            }
            set
            {
                m_iPayrollDateLimiter = value;
            }
        }

        public EnumAUFDateLimiter AUFDateLimiter
        {
            get
            {
                return m_iAUFDateLimiter;
            }
            set
            {
                m_iAUFDateLimiter = value;
            }
        }

        public bool RequiresQuarterlyData
        {
            get
            {
                return m_bRequiresQuarterlyData;
            }
            set
            {
                m_bRequiresQuarterlyData = value;
            }
        }

        public bool RequiresMonthlyData
        {
            get
            {
                return m_bRequiresMonthlyData;
            }
            set
            {
                m_bRequiresMonthlyData = value;
            }
        }

        public bool RequiresDailyData
        {
            get
            {
                return m_bRequiresDailyData;
            }
            set
            {
                m_bRequiresDailyData = value;
            }
        }

        public bool RequiresMixedAnnualData
        {
            get
            {
                return m_bRequiresMixedAnnualData;
            }
            set
            {
                m_bRequiresMixedAnnualData = value;
            }
        }
        #endregion
    }
}
