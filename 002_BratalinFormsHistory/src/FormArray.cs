using System.Collections;

namespace Bratalin.Forms.History
{
	/// <summary>
	/// The forms of a history file, in the order they were added.
	/// </summary>
	public class FormArray : CollectionBase
	{
		#region Public Methods

		/// <summary>
		/// Adds a form and returns its index.
		/// </summary>
		public int Add(Form p_oForm)
		{
			return List.Add(p_oForm);
		}

		/// <summary>
		/// Removes the form; a form not in the list is ignored.
		/// </summary>
		public void Remove(Form p_oForm)
		{
			List.Remove(p_oForm);
		}

		#endregion
	}
}
