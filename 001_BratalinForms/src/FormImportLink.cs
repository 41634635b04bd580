/*
 * Holds one import link as a name, a link type and a field name in plain properties with no
 * validation; the ExpandableObjectConverter attribute lets property-grid style editors expand it
 * in place.
 */
using System.ComponentModel;

namespace Bratalin.Forms
{
    [TypeConverter(typeof(System.ComponentModel.ExpandableObjectConverter))]
    public class FormImportLink
    {
        private string m_sLinkName = "";
        /// <summary>
        /// The link type starts as Income rather than the enum's default value, and the name
        /// strings start empty, not null.
        /// </summary>
        private EnumImportLinkType m_iLinkType = EnumImportLinkType.Income;
        private string m_sLinkFieldName = "";

        #region Properties
        public string LinkName
        {
            get
            {
                return m_sLinkName;
            }
            set
            {
                m_sLinkName = value;
            }
        }

        public EnumImportLinkType LinkType
        {
            get
            {
                return m_iLinkType;
            }
            set
            {
                m_iLinkType = value;
            }
        }

        public string LinkFieldName
        {
            get
            {
                return m_sLinkFieldName;
            }
            set
            {
                m_sLinkFieldName = value;
            }
        }
        #endregion
    }
}
