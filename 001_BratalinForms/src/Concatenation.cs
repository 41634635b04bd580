using System.Collections.Specialized;

namespace Bratalin.Forms
{
	/// <summary>
	/// Fills a field by joining the values of the named fields; kept among the field's rules.
	/// </summary>
	public class Concatenation
	{
		#region Members

		private StringCollection m_oFieldNames = new StringCollection();

		#endregion

		#region Properties

		public StringCollection FieldNames { get{ return m_oFieldNames; } }

		#endregion
	}
}
