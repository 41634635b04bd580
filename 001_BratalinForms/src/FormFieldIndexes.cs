/*
 * Defines named integer constants numbered 1 through 78, whose letter suffixes follow
 * spreadsheet-column order: A to Z, then AA to AZ, then BA to BZ.
 */
namespace Bratalin.Forms
{
	/// <summary>
	/// Being abstract with only constants, the class is never instantiated; members are read as
	/// FormFieldIndexes.FIELD_A and so on. Because they are const, their values are copied into
	/// calling code at compile time, so a changed value takes effect in other assemblies only when
	/// they are rebuilt.
	/// </summary>
	public abstract class FormFieldIndexes
	{
		/// <summary>
		/// Numbering is 1-based; no constant here equals 0.
		/// </summary>
		public const int FIELD_A = 1;
		public const int FIELD_B = 2;
		public const int FIELD_C = 3;
		public const int FIELD_D = 4;
		public const int FIELD_E = 5;
		public const int FIELD_F = 6;
		public const int FIELD_G = 7;
		public const int FIELD_H = 8;
		public const int FIELD_I = 9;
		public const int FIELD_J = 10;
		public const int FIELD_K = 11;
		public const int FIELD_L = 12;
		public const int FIELD_M = 13;
		public const int FIELD_N = 14;
		public const int FIELD_O = 15;
		public const int FIELD_P = 16;
		public const int FIELD_Q = 17;
		public const int FIELD_R = 18;
		public const int FIELD_S = 19;
		public const int FIELD_T = 20;
		public const int FIELD_U = 21;
		public const int FIELD_V = 22;
		public const int FIELD_W = 23;
		public const int FIELD_X = 24;
		public const int FIELD_Y = 25;
		public const int FIELD_Z = 26;
		/// <summary>
		/// For two-letter suffixes the value is 26 times the first letter's position plus the
		/// second letter's position: AA is 26*1+1 = 27, and AC is 26+3 = 29.
		/// </summary>
		public const int FIELD_AA = 27;
		public const int FIELD_AB = 28;
		public const int FIELD_AC = 29;
		public const int FIELD_AD = 30;
		public const int FIELD_AE = 31;
		public const int FIELD_AF = 32;
		public const int FIELD_AG = 33;
		public const int FIELD_AH = 34;
		public const int FIELD_AI = 35;
		public const int FIELD_AJ = 36;
		public const int FIELD_AK = 37;
		public const int FIELD_AL = 38;
		public const int FIELD_AM = 39;
		public const int FIELD_AN = 40;
		public const int FIELD_AO = 41;
		public const int FIELD_AP = 42;
		public const int FIELD_AQ = 43;
		public const int FIELD_AR = 44;
		public const int FIELD_AS = 45;
		public const int FIELD_AT = 46;
		public const int FIELD_AU = 47;
		public const int FIELD_AV = 48;
		public const int FIELD_AW = 49;
		public const int FIELD_AX = 50;
		public const int FIELD_AY = 51;
		public const int FIELD_AZ = 52;
		/// <summary>
		/// BA is 26*2+1 = 53.
		/// </summary>
		public const int FIELD_BA = 53;
		public const int FIELD_BB = 54;
		public const int FIELD_BC = 55;
		public const int FIELD_BD = 56;
		public const int FIELD_BE = 57;
		public const int FIELD_BF = 58;
		public const int FIELD_BG = 59;
		public const int FIELD_BH = 60;
		public const int FIELD_BI = 61;
		public const int FIELD_BJ = 62;
		public const int FIELD_BK = 63;
		public const int FIELD_BL = 64;
		public const int FIELD_BM = 65;
		public const int FIELD_BN = 66;
		public const int FIELD_BO = 67;
		public const int FIELD_BP = 68;
		public const int FIELD_BQ = 69;
		public const int FIELD_BR = 70;
		public const int FIELD_BS = 71;
		public const int FIELD_BT = 72;
		public const int FIELD_BU = 73;
		public const int FIELD_BV = 74;
		public const int FIELD_BW = 75;
		public const int FIELD_BX = 76;
		public const int FIELD_BY = 77;
		/// <summary>
		/// BZ is 26*2+26 = 78, the highest value defined.
		/// </summary>
		public const int FIELD_BZ = 78;
	}
}
