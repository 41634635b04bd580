namespace Bratalin.Forms
{
	// The AFM readers store these as raw int casts, so the numbers below are the file's values.
	// Where the readers and the item classes name one default differently (Solid/Normal,
	// LeftJustify/Left, Transparent/None), the two names are one value.

	#region Form enums

	/// <summary>
	/// Which document a form is (DCN column 11, matched as text).
	/// </summary>
	public enum EnumFormType
	{
		None = 0,
		Federal,
		State,
		SalesTax,
		Local,
		FUTA,
		SUTA,
		NewHire,
		DirectDeposit,
		W2,
		StateSUTA
	}

	/// <summary>
	/// What a form is used for (DCN column 13).
	/// </summary>
	public enum EnumFormCategory
	{
		CalcsAndReport = 0
	}

	/// <summary>
	/// Alternate total for UI wages (DCN column 16).
	/// </summary>
	public enum EnumTotalUIWagesAlternate
	{
		None = 0
	}

	/// <summary>
	/// Certification level of a form (PGV column 20); the file's number is kept as it is.
	/// </summary>
	public enum EnumFormCertificationLevel
	{
	}

	/// <summary>
	/// Which check a form prints on (PGV column 22).
	/// </summary>
	public enum EnumCheckFormType
	{
		FirstCheck = 1
	}

	/// <summary>
	/// How payroll dates limit the input of a form (DAT column 1).
	/// </summary>
	public enum EnumPayrollDateLimiter
	{
		None = 0,
		ByDateOnly = 1
	}

	/// <summary>
	/// How AUF dates limit the input of a form (DAT column 2).
	/// </summary>
	public enum EnumAUFDateLimiter
	{
		NoLimit = 0,
		Monthly = 1
	}

	/// <summary>
	/// Source of an import link (LKS, LXI).
	/// </summary>
	public enum EnumImportLinkType
	{
		PayrollDates = 0,
		Income = 1
	}

	/// <summary>
	/// Comparison of a page rule or field rule (OPF column 3, RLZ).
	/// </summary>
	public enum EnumComparison
	{
		NotEqualTo = 0
	}

	/// <summary>
	/// Dialog shown when a page rule fires (OPF column 6).
	/// </summary>
	public enum EnumDialogType
	{
		None = 0
	}

	#endregion

	#region Item enums

	/// <summary>
	/// Pen of a line item (LNS column 2).
	/// </summary>
	public enum EnumLineType
	{
		Normal = 1,
		Solid = Normal,
		Dashed1 = 2,
		Dashed2 = 3,
		Dashed3 = 4,
		Dashed4 = 5,
		Dashed5 = 6,
		Dashed6 = 7
	}

	/// <summary>
	/// Pen of a rectangle item (BXS column 2).
	/// </summary>
	public enum EnumRectLineType
	{
		Normal = 1,
		Solid = Normal
	}

	/// <summary>
	/// Fill of a rectangle item (BXS column 3).
	/// </summary>
	public enum EnumRectFillPattern
	{
		None = 1,
		Transparent = None
	}

	/// <summary>
	/// Alignment of a text or field item (TXT column 11, FLD column 3).
	/// </summary>
	public enum EnumJustification
	{
		Left = 1,
		LeftJustify = Left,
		Center = 2,
		Right = 3
	}

	/// <summary>
	/// Kind of value a field holds (FLD column 2); it decides how a stored value is formatted.
	/// </summary>
	public enum EnumFieldContents
	{
		AsReceived = 1,
		Numeric = 2,
		EnhancedNumeric = 3,
		PlainNumeric = 4,
		Date = 5
	}

	/// <summary>
	/// How a field gets its value (FLD column 15).
	/// </summary>
	public enum EnumFieldType
	{
		Dynamic = 2
	}

	/// <summary>
	/// Group selection of a field (FLD column 17).
	/// </summary>
	public enum EnumGroupSelection
	{
		None = 0
	}

	/// <summary>
	/// Range check of a field (FLD column 29).
	/// </summary>
	public enum EnumRangeCheckType
	{
		NoCheck = 1
	}

	/// <summary>
	/// Where a field's text is cut (FLD column 42).
	/// </summary>
	public enum EnumTextBoundary
	{
		CharacterBoundary = 1
	}

	/// <summary>
	/// How a field rule's then or else value is applied (RLZ).
	/// </summary>
	public enum EnumRuleMethod
	{
		ValueConstant = 1
	}

	/// <summary>
	/// Where a form is shown; each item's HideOn flags name the modes it is hidden in.
	/// </summary>
	public enum EnumVisibilityMode
	{
		EntryScreen = 0,
		ClientPrintout = 1,
		ServerPrintout = 2
	}

	#endregion
}
