/*
 * A modal dialog that edits a field's AssociatedFields as multiline text.
 * ShowDialog(FormItem_Field) loads the names into the text box, shows the dialog, and replaces the
 * collection only when the result is OK, so Cancel or closing the window leaves it untouched.
 */
using System;
using System.Windows.Forms;

namespace Bratalin.Forms.Dialogs
{
	/// <summary>
	/// Edits the names of the fields associated with a field, one name a line.
	/// </summary>
	public class dlgAssociatedFields : System.Windows.Forms.Form
	{
		#region Members

		private TextBox txtFields;
		private Button btnOK;
		private Button btnCancel;

		#endregion

		#region Constructors

		public dlgAssociatedFields()
		{
			InitializeComponent();
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Shows the field's associated fields; on OK they become the lines as entered (empty ones
		/// too, as the readers keep empty AFS columns), less a last empty line, the text box's
		/// trailing newline.
		/// </summary>
		public DialogResult ShowDialog(FormItem_Field p_oField)
		{
			// The names are copied into a string array because TextBox.Lines takes string[]; the
			// field's collection is not changed until OK.
			this.Text = "Associated Fields - " + p_oField.FieldName;
			string[] aFields = new string[p_oField.AssociatedFields.Count];
			p_oField.AssociatedFields.CopyTo(aFields, 0);
			txtFields.Lines = aFields;

			DialogResult iResult = ShowDialog();
			if (iResult == DialogResult.OK)
			{
				// Clear before AddRange so the edit replaces the old names instead of appending to
				// them.
				p_oField.AssociatedFields.Clear();
				p_oField.AssociatedFields.AddRange(txtFields.Lines);
				// Example: the text "A\r\nB\r\n" gives lines A, B and "", and the empty last one
				// is removed. With no lines iLast is -1, so the index check skips the removal.
				int iLast = p_oField.AssociatedFields.Count - 1;
				if (iLast >= 0 && p_oField.AssociatedFields[iLast].Length == 0)
					p_oField.AssociatedFields.RemoveAt(iLast);
			}
			return iResult;
		}

		#endregion

		#region Private Methods

		private void InitializeComponent()
		{
			this.txtFields = new TextBox();
			this.btnOK = new Button();
			this.btnCancel = new Button();
			this.SuspendLayout();
			//
			// txtFields
			//
			this.txtFields.Multiline = true;
			this.txtFields.AcceptsReturn = true;
			this.txtFields.ScrollBars = ScrollBars.Vertical;
			this.txtFields.Location = new System.Drawing.Point(8, 8);
			this.txtFields.Size = new System.Drawing.Size(276, 200);
			this.txtFields.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			this.txtFields.Name = "txtFields";
			//
			// btnOK
			//
			this.btnOK.Text = "OK";
			this.btnOK.DialogResult = DialogResult.OK;
			this.btnOK.Location = new System.Drawing.Point(128, 216);
			this.btnOK.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			this.btnOK.Name = "btnOK";
			//
			// btnCancel
			//
			this.btnCancel.Text = "Cancel";
			this.btnCancel.DialogResult = DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(209, 216);
			this.btnCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			this.btnCancel.Name = "btnCancel";
			//
			// dlgAssociatedFields
			//
			this.AcceptButton = this.btnOK;
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(292, 248);
			this.Controls.Add(this.txtFields);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.btnCancel);
			this.FormBorderStyle = FormBorderStyle.SizableToolWindow;
			this.MinimizeBox = false;
			this.MaximizeBox = false;
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.Name = "dlgAssociatedFields";
			this.ResumeLayout(false);
		}

		#endregion
	}
}
