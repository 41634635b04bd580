/*
 * Holds a form's descriptive record as plain properties, each backed by one private field with no
 * validation, side effects or change notification. The record covers the names of the people
 * involved, notes, a two-part internal version, several dates, and a type, state and category. The
 * ExpandableObjectConverter attribute lets a PropertyGrid or other TypeDescriptor-based editor
 * show an instance as an expandable node inside its owner. No property reads or writes another, so
 * any consistency between them, such as dates in a sensible order, is left to callers.
 */
using System;
using System.ComponentModel;

namespace Bratalin.Forms
{
    [TypeConverter(typeof(System.ComponentModel.ExpandableObjectConverter))]
    public class DocumentationSection
    {
        /// <summary>
        /// The text fields start as empty strings, so getters return "" rather than null until
        /// assigned; the setters store whatever they receive, so an explicit null reads back as
        /// null.
        /// </summary>
        private string m_sExportedBy = "";
        private string m_sCertifiedBy = "";
        private string m_sSignedOffBy = "";
        private string m_sDesignedBy = "";
        private string m_sNotes = "";
        /// <summary>
        /// The major and minor version parts are kept as text with no parsing or range check, so
        /// any string is accepted and "2" and "02" are different values here.
        /// </summary>
        private string m_sInternalVersionMajor = "";
        private string m_sInternalVersionMinor = "";
        /// <summary>
        /// Each date starts at DateTime.MinValue, which is what reading code sees for a date never
        /// set; a date explicitly set to MinValue reads back the same.
        /// </summary>
        private DateTime m_dCreatedDate = DateTime.MinValue;
        private DateTime m_dLastModifiedDate = DateTime.MinValue;
        private DateTime m_dExpirationDate = DateTime.MinValue;
        private DateTime m_dDistributionDate = DateTime.MinValue;
        /// <summary>
        /// With no initializer this holds the enum's zero value, as does m_iFormCategory below,
        /// whether or not that value is a named member.
        /// </summary>
        private EnumFormType m_iFormType;
        /// <summary>
        /// Unlike the type and category, the state is a free string, so no set of allowed values is
        /// enforced here.
        /// </summary>
        private string m_sFormState = "";
        private EnumFormCategory m_iFormCategory;

        #region Properties
        public string ExportedBy
        {
            get
            {
                return m_sExportedBy;
            }
            set
            {
                m_sExportedBy = value;
            }
        }

        public string CertifiedBy
        {
            get
            {
                return m_sCertifiedBy;
            }
            set
            {
                m_sCertifiedBy = value;
            }
        }

        public string SignedOffBy
        {
            get
            {
                return m_sSignedOffBy;
            }
            set
            {
                m_sSignedOffBy = value;
            }
        }

        public string DesignedBy
        {
            get
            {
                return m_sDesignedBy;
            }
            set
            {
                m_sDesignedBy = value;
            }
        }

        public string Notes
        {
            get
            {
                return m_sNotes;
            }
            set
            {
                m_sNotes = value;
            }
        }

        public string InternalVersionMajor
        {
            get
            {
                return m_sInternalVersionMajor;
            }
            set
            {
                m_sInternalVersionMajor = value;
            }
        }

        public string InternalVersionMinor
        {
            get
            {
                return m_sInternalVersionMinor;
            }
            set
            {
                m_sInternalVersionMinor = value;
            }
        }

        public DateTime CreatedDate
        {
            get
            {
                return m_dCreatedDate;
            }
            set
            {
                m_dCreatedDate = value;
            }
        }

        public DateTime LastModifiedDate
        {
            get
            {
                return m_dLastModifiedDate;
            }
            set
            {
                m_dLastModifiedDate = value;
            }
        }

        public DateTime ExpirationDate
        {
            get
            {
                return m_dExpirationDate;
            }
            set
            {
                m_dExpirationDate = value;
            }
        }

        public DateTime DistributionDate
        {
            get
            {
                return m_dDistributionDate;
            }
            set
            {
                m_dDistributionDate = value;
            }
        }

        public EnumFormType FormType
        {
            get
            {
                return m_iFormType;
            }
            set
            {
                m_iFormType = value;
            }
        }

        public string FormState
        {
            get
            {
                return m_sFormState;
            }
            set
            {
                m_sFormState = value;
            }
        }

        public EnumFormCategory FormCategory
        {
            get
            {
                return m_iFormCategory;
            }
            set
            {
                m_iFormCategory = value;
            }
        }
        #endregion
    }
}
