using System;
using System.ComponentModel;

namespace Bratalin.Forms
{
	/// <summary>
	/// Editor that lets the user pick the fields associated with a field.
	/// </summary>
	public class AssociatedFieldsEditor : PopupEditUIEditor
	{
		public override object EditValue(ITypeDescriptorContext context, IServiceProvider sp, object value)
		{
			// Works only when the property grid's instance is a FormItem_Field; any other instance
			// throws an invalid cast.
			FormItem_Field fld = (FormItem_Field)context.Instance;
			using( Dialogs.dlgAssociatedFields dlg = new Bratalin.Forms.Dialogs.dlgAssociatedFields() )
				dlg.ShowDialog( fld );
			// Ignores the incoming value and returns the field's list as the dialog left it.
			return fld.AssociatedFields;
		}
	}
}
