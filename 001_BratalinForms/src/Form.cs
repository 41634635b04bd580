using System.Collections;

namespace Bratalin.Forms
{
	/// <summary>
	/// A form definition: its documentation and page settings, its behaviour, the rules that lead
	/// to the next form, and the items (lines, rectangles, text and fields) placed on it.
	/// </summary>
	public class Form
	{
		#region Members

		private string m_sFormVersion = "";
		private string m_sFormName = "";
		private string m_sFormTitle = "";
		private string m_sHelpText = "";
		/// <summary>
		/// The form validation identifier (EVI); stored as read.
		/// </summary>
		private string m_sFormSignature = "";
		private string m_sPreviousPage = "";
		private bool m_bIsMultiForm;
		private bool m_bIsPublicForm = true;
		private DocumentationSection m_oDocumentation = new DocumentationSection();
		private PhysicalCharacteristicsSection m_oPhysicalCharacteristics = new PhysicalCharacteristicsSection();
		private MultiFormSection m_oMultiForm = new MultiFormSection();
		private FormBehaviorSection m_oBehavior = new FormBehaviorSection();
		private VirtualCharacteristicsSection m_oVirtualCharacteristics = new VirtualCharacteristicsSection();
		/// <summary>
		/// PageRule entries, in the order they were read.
		/// </summary>
		private ArrayList m_oPageRules = new ArrayList();
		private FormItemArray m_oFormItems = new FormItemArray();

		#endregion

		#region Properties

		public string FormVersion { get{ return m_sFormVersion; } set{ m_sFormVersion = value; } }
		public string FormName { get{ return m_sFormName; } set{ m_sFormName = value; } }
		public string FormTitle { get{ return m_sFormTitle; } set{ m_sFormTitle = value; } }
		public string HelpText { get{ return m_sHelpText; } set{ m_sHelpText = value; } }
		public string FormSignature { get{ return m_sFormSignature; } set{ m_sFormSignature = value; } }
		public string PreviousPage { get{ return m_sPreviousPage; } set{ m_sPreviousPage = value; } }
		public bool IsMultiForm { get{ return m_bIsMultiForm; } set{ m_bIsMultiForm = value; } }
		public bool IsPublicForm { get{ return m_bIsPublicForm; } set{ m_bIsPublicForm = value; } }

		public DocumentationSection Documentation { get{ return m_oDocumentation; } }
		public PhysicalCharacteristicsSection PhysicalCharacteristics { get{ return m_oPhysicalCharacteristics; } }
		public MultiFormSection MultiForm { get{ return m_oMultiForm; } }
		public FormBehaviorSection Behavior { get{ return m_oBehavior; } }
		public VirtualCharacteristicsSection VirtualCharacteristics { get{ return m_oVirtualCharacteristics; } }
		public ArrayList PageRules { get{ return m_oPageRules; } }

		/// <summary>
		/// Gets the items placed on the form, in the order they were added.
		/// </summary>
		public FormItemArray FormItems { get{ return m_oFormItems; } }

		#endregion

		#region Public Methods

		/// <summary>
		/// Adds an item to the form.
		/// </summary>
		public void AddFormItem(FormItemBase p_oItem)
		{
			m_oFormItems.Add(p_oItem);
		}

		/// <summary>
		/// Returns the first field with the given name (compared exactly), or null when the form
		/// has none.
		/// </summary>
		public FormItem_Field GetField(string p_sFieldName)
		{
			foreach(FormItemBase oItem in m_oFormItems)
			{
				FormItem_Field oField = oItem as FormItem_Field;

				if(oField != null && oField.FieldName == p_sFieldName)
					return oField;
			}

			return null;
		}

		#endregion
	}
}
