/*
 * Opens the AssociatedFields editor of a field the way a property grid would, and answers its
 * modal dialog from an Application.Idle handler. On OK, the collection's contents become the typed
 * lines, with the blank line kept and no entry added for the final line break. On Cancel, the old
 * contents stay. In both cases the same StringCollection instance comes back. The class is in the
 * "Scaling" collection, so it runs one at a time with the other WinForms tests.
 */
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Drawing.Design;
using System.Linq;
using System.Windows.Forms;
using Bratalin.Forms;
using Xunit;

namespace Bratalin.Tests.Rendering
{
	[Collection("Scaling")]
	public class AssociatedFieldsEditorTests
	{
		/// <summary>What a property grid hands an editor: the object being edited.</summary>
		class Context : ITypeDescriptorContext
		{
			/// <summary>
			/// Only Instance carries data. The other members return null or do nothing.
			/// </summary>
			public Context(object instance) { Instance = instance; }
			public object Instance { get; }
			public IContainer Container => null;
			public PropertyDescriptor PropertyDescriptor => null;
			public void OnComponentChanged() { }
			public bool OnComponentChanging() => true;
			public object GetService(Type serviceType) => null;
		}

		/// <summary>Once the dialog shows, types the lines into it and presses the button.</summary>
		static void AnswerDialog(string lines, bool ok)
		{
			// Declared null first so that the lambda can unsubscribe itself by name.
			EventHandler answer = null;
			answer = (s, e) =>
			{
				var dialog = Application.OpenForms.OfType<Bratalin.Forms.Dialogs.dlgAssociatedFields>().FirstOrDefault();
				// Idle can fire before the dialog is shown, so the handler waits for a later Idle.
				if (dialog == null || !dialog.Visible) return;
				// Unsubscribed before the click, so the dialog is answered only once.
				Application.Idle -= answer;
				dialog.Controls["txtFields"].Text = lines;
				((Button)(ok ? dialog.AcceptButton : dialog.CancelButton)).PerformClick();
			};
			Application.Idle += answer;
		}

		[Theory]
		[InlineData(true, new[] { "Box 3", "", "Box 4" })]
		[InlineData(false, new[] { "Box 2" })]
		public void EditorOpensTheDialogAndReturnsTheFieldsAssociatedFields(bool ok, string[] expected)
		{
			var field = new FormItem_Field { FieldName = "Box 1" };
			field.AssociatedFields.Add("Box 2");
			PropertyDescriptor property = TypeDescriptor.GetProperties(field)["AssociatedFields"];
			var editor = (UITypeEditor)property.GetEditor(typeof(UITypeEditor));
			Assert.IsType<AssociatedFieldsEditor>(editor);
			Assert.Equal(UITypeEditorEditStyle.Modal, editor.GetEditStyle(new Context(field)));

			AnswerDialog("Box 3\r\n\r\nBox 4\r\n", ok);
			// EditValue blocks while the modal dialog runs its message loop, and inside that loop
			// the Idle handler registered above fills in the dialog and closes it.
			var result = (StringCollection)editor.EditValue(new Context(field), null, field.AssociatedFields);

			Assert.Same(field.AssociatedFields, result);
			Assert.Equal(expected, result.Cast<string>());
		}
	}
}
