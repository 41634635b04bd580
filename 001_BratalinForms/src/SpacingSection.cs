/*
 * Keeps a field's spacing settings as independent plain properties with no range checks, which a
 * property grid shows as child rows under the field.
 */
using System.ComponentModel;

namespace Bratalin.Forms
{
	/// <summary>
	/// Character spacing of a field, used when the field's UseCharacterSpacing is set. Expandable
	/// in a property grid.
	/// </summary>
	[TypeConverter(typeof(System.ComponentModel.ExpandableObjectConverter))]
	public class SpacingSection
	{
		#region Members

		/// <summary>
		/// Starts true, while the other flags start false and both spacings start at zero.
		/// </summary>
		private bool m_bStartFromLeft = true;
		/// <summary>
		/// Any int is kept as given, negative values included.
		/// </summary>
		private int m_iCharacterSpacing;
		private bool m_bReplaceDecimal;
		private int m_iDecimalSpacing;
		private bool m_bSpaceAllPunctuation;

		#endregion

		#region Properties

		public bool StartFromLeft { get{ return m_bStartFromLeft; } set{ m_bStartFromLeft = value; } }
		public int CharacterSpacing { get{ return m_iCharacterSpacing; } set{ m_iCharacterSpacing = value; } }
		public bool ReplaceDecimal { get{ return m_bReplaceDecimal; } set{ m_bReplaceDecimal = value; } }
		public int DecimalSpacing { get{ return m_iDecimalSpacing; } set{ m_iDecimalSpacing = value; } }
		public bool SpaceAllPunctuation { get{ return m_bSpaceAllPunctuation; } set{ m_bSpaceAllPunctuation = value; } }

		#endregion
	}
}
