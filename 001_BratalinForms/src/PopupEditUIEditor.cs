using System.ComponentModel;
using System.Drawing.Design;

namespace Bratalin.Forms
{
	/// <summary>
	/// Base of the property-grid editors that edit a value in a modal dialog.
	/// </summary>
	public class PopupEditUIEditor : UITypeEditor
	{
		/// <summary>
		/// Shows the "..." button that opens the editor's dialog.
		/// </summary>
		public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
		{
			return UITypeEditorEditStyle.Modal;
		}
	}
}
