using System;
using System.Collections;
using Bratalin.Data;

namespace Bratalin.Forms.History
{
	public class DataField
	{
        //* The DataValue is the raw string value stored in the database
		private int m_iItemIndex = 0;
        private string m_sDataName = "";
        private string m_sDataValue = "";
        private bool m_bIsVisible;
        private DataPage m_oDataPage = null;

        /// <summary>
        /// Get/set to the DataPage object which this field lives in
        /// </summary>
        public DataPage DataPage
        {
            get { return m_oDataPage; }
            set { m_oDataPage = value; }
        }
        /// <summary>
        /// Get/set to the variable name of the data field
        /// </summary>
		public string DataName
		{
            get { return m_sDataName; }
            set { m_sDataName = value; }
		}

        /// <summary>
        /// Get/set to the instance index of this data field
        /// </summary>
        public int ItemIndex
        {
            get { return m_iItemIndex; }
            set { m_iItemIndex = value; }
        }

        /// <summary>
        /// Get/set to the raw data value of this field
        /// </summary>
        public string DataValue
		{
			get { return m_sDataValue; }
            set { m_sDataValue = value; }
		}

        /// <summary>
        /// Get/set to a flag indicating whether this field is visible.
        /// </summary>
        public bool IsVisible
        {
            get { return m_bIsVisible; }
            set { m_bIsVisible = value; }
        }

        /// <summary>
        /// Returns display text for the raw value. When p_oField is null, the field is found by
        /// DataName. An empty value or a field that can't be found gives "".
        /// </summary>
        public string GetFormattedValue(Form p_oForm, FormItem_Field p_oField)
        {
            string sValue = m_sDataValue;
            string sFormat;
			string sNewValue;
            string sTempFormat;
			FormItem_Field oField = p_oField;

			int iIndex;
            int iEndIndex;

            if (sValue == "" || sValue == null)
                return "";

            if (oField == null)
                oField = p_oForm.GetField(m_sDataName);

            //* If field wasn't found on the form, then look throughout the history
            if (oField == null && m_oDataPage != null && m_oDataPage.HistoryFile != null && m_oDataPage.HistoryFile.GlobalPage == m_oDataPage)
            {
                foreach (Form oForm in m_oDataPage.HistoryFile.Forms)
                {
                    oField = oForm.GetField(m_sDataName);
                    if (oField != null)
                        break;
                }
            }
            
            if (oField == null)
                return "";

            EnumFieldContents eType = oField.FieldContents;

            //* Any field with a percent is a date
            if (oField.FieldName.IndexOf("%") != -1 || oField.FieldName.ToUpper() == "SHORT YEAR" || oField.FieldName.ToUpper() == "CALENDAR YEAR")
                eType = EnumFieldContents.Date;

            switch (eType)
            {
                case EnumFieldContents.EnhancedNumeric:
                case EnumFieldContents.Numeric:
                    sFormat = "";

                    // Each format string is cut to the field's precision. "{0:0." is 5 characters
                    // and the comma prefix is 23, so a precision of 2 gives "{0:0.00}" or
                    // "{0:###,###,###,###,##0.00}", and 1234.5 becomes "1234.50" or "1,234.50". A
                    // precision outside 0 to 12 makes Substring throw.
                    if (p_oForm.Behavior.SuppressCommas)
                        sFormat = "{0:0.000000000000".Substring(0, oField.Precision + 5) + "}";
                    else
                        sFormat = "{0:###,###,###,###,##0.000000000000".Substring(0, oField.Precision + 23) + "}";

                    return String.Format(sFormat, Conversion.ToDouble(sValue));

                case EnumFieldContents.PlainNumeric:
                    return String.Format("{0:0.000000000000".Substring(0, oField.Precision + 5) + "}", Conversion.ToDouble(sValue));

                case EnumFieldContents.Date:
                    try
                    {
						// DateTime.Parse follows the current culture. An unparsable value falls to
						// the outer catch and is returned raw.
						DateTime dDate = DateTime.Parse(sValue);
                        iIndex = oField.FieldName.IndexOf("[");
						sNewValue = dDate.ToString("MM/dd/yyyy");
                        sTempFormat = "";							//* This is the format we will use to convert the date

                        //* Handle short year and calendar year
                        if (oField.FieldName.ToUpper() == "SHORT YEAR")
                            sTempFormat = "yy";
                        else if (oField.FieldName.ToUpper() == "CALENDAR YEAR")
                            sTempFormat = "yyyy";
                        else if (iIndex != -1)
                        {
                            iEndIndex = oField.FieldName.IndexOf("]", iIndex + 1);
                            if (iEndIndex != -1)
                            {
                                //* Load up the date format into the temp string (skip the '[' and ']' chars)
                                sTempFormat = oField.FieldName.Substring(iIndex + 1, iEndIndex - iIndex - 1).ToUpper();

                                //* Get rid of all %'s - shouldn't be any, but just in case
                                sTempFormat = sTempFormat.Replace("%", "");

                                //* Parse through the temp format string and create a string with equivalent C# time format strings
                                sFormat = "";
                                // This loop consumes sTempFormat to "" through the ref parameter.
                                // For example, "MM/DD/YYYY" becomes "MM/dd/yyyy" piece by piece.
                                while (sTempFormat != "")
                                    sFormat = sFormat + _parseNextDateValue(ref sTempFormat, dDate);

                                //* Now change the date into whatever format they have asked for
                                try
                                {
                                    sNewValue = dDate.ToString(sFormat);
                                }
                                catch
                                {
                                    // When the built format is rejected, the format text itself is
                                    // shown in place of the date.
                                    sNewValue = sFormat;
                                }
                            }
                        }

                        //* Temp format holds the custom format that should be used to change the data (no percent signs)
                        if (sTempFormat != "")
                        {
                            sNewValue = dDate.ToString(sTempFormat);
                        }

                        return sNewValue;
                    }
                    catch
                    {
                        return sValue;
                    }

                default:
                    return sValue;
            }
        }

        public string GetFormattedValue(Form p_oForm)
        {
            return GetFormattedValue(p_oForm, null);
        }

		/// <summary>
		/// Months 1-3 give quarter 1, and months 10-12 give quarter 4.
		/// </summary>
		private int _getDateQuarter(DateTime p_dDate)
		{
			int iMonth = p_dDate.Month;

			if (iMonth >= 1 && iMonth <= 3)
				return 1;
			else if (iMonth >= 4 && iMonth <= 6)
				return 2;
			else if (iMonth >= 7 && iMonth <= 9)
				return 3;
			else if (iMonth >= 10 && iMonth <= 12)
				return 4;

			return 0;
		}

		private string _parseNextDateValue(ref string r_sFormat, DateTime p_oDate)
		{
			string sPart = _getNextDatePiece(r_sFormat);
			string sResult = "";

			if (sPart != null)
			{
				switch (sPart.Length)
				{
					case 3:
						switch (sPart[0])
						{
							case 'M':
								switch (sPart)
								{
									case "MON":
										sResult = "MMM";
										break;
								}
								break;

							case 'D':
								switch (sPart)
								{
									case "DDD":
										sResult = "ddd";
										break;
								}
								break;
						}

						break;

					case 2:
						switch (sPart[0])
						{
							case 'M':
								switch (sPart)
								{
									case "MM":
										sResult = "MM";
										break;
								}
								break;

							case 'D':
								switch (sPart)
								{
									case "DD":
										sResult = "dd";
										break;
								}
								break;

							case 'Y':
								switch (sPart)
								{
									case "YY":
										sResult = "yy";
										break;
								}
								break;

							case 'Q':
								switch (sPart)
								{
									// The quarter goes in as literal digits, because digits are
									// copied unchanged by DateTime custom formats. For example,
									// "[QQ-YYYY]" on an August date gives "03-" followed by the
									// year.
									case "QQ":
										int iQuarter = _getDateQuarter(p_oDate);
										sResult = "0" +iQuarter.ToString();
										break;
								}
								break;
						}

						break;

					case 4:
						switch (sPart[0])
						{
							case 'D':
                                switch (sPart)
								{
									case "DDDD":
										sResult = "dddd";
										break;
								}

								break;

							case 'Y':
								switch (sPart)
								{
									case "YYYY":
										sResult = "yyyy";
										break;
								}
								break;
						}

						break;

					case 5:
						switch (sPart)
						{
							case "MONTH":
								sResult = "MMMM";
								break;
						}
						break;

					// The "%" keeps a piece that is the whole bracket from being read by .NET as a
					// standard format: "[D]" gives the day number, not the short date pattern.
					case 1:
						switch (sPart[0])
						{
							case 'M':
								sResult = "%M";
								break;

							case 'D':
								sResult = "%d";
								break;

							case 'Y':
								sResult = "%y";
								break;

							case 'Q':
								int iQuarter = _getDateQuarter(p_oDate);
								sResult = iQuarter.ToString();
								break;
						}

						break;
				}
			}

			// Characters that aren't date pieces, such as separators, are kept as they are.
			if (sResult == "")
				sResult = sPart;

			//* Get rid of this from the string we are parsing out
			if (r_sFormat.Length == sPart.Length)
				r_sFormat = "";
			else
				r_sFormat = r_sFormat.Substring(sPart.Length);

			return sResult;
		}

		/// <summary>
		/// p_sFormat must not be empty, because Substring(0, 1) would throw. The caller's loop
		/// guard ensures this.
		/// </summary>
		private string _getNextDatePiece(string p_sFormat)
		{
			// Longer pieces are tested before their prefixes so that "MONTH" is not read as "MON"
			// or "M", and "DDDD" is not read as "DD". Any other character comes back alone and is
			// passed through unchanged.
			if (p_sFormat.StartsWith("MONTH"))
				return "MONTH";
			else if (p_sFormat.StartsWith("MON"))
				return "MON";
			else if (p_sFormat.StartsWith("MM"))
				return "MM";
			else if (p_sFormat.StartsWith("M"))
				return "M";
			else if (p_sFormat.StartsWith("DDDD"))
				return "DDDD";
			else if (p_sFormat.StartsWith("DDD"))
				return "DDD";
			else if (p_sFormat.StartsWith("DD"))
				return "DD";
			else if (p_sFormat.StartsWith("D"))
				return "D";
			else if (p_sFormat.StartsWith("YYYY"))
				return "YYYY";
			else if (p_sFormat.StartsWith("YY"))
				return "YY";
			else if (p_sFormat.StartsWith("Y"))
				return "Y";
			else if (p_sFormat.StartsWith("QQ"))
				return "QQ";
			else if (p_sFormat.StartsWith("Q"))
				return "Q";
			else
                return p_sFormat.Substring(0, 1);
		}
	}

    [Serializable]
    public struct stringDataFieldEntry
    {
        private string _key;
        private DataField _value;

        // The current Key property.  When the Key property is written to, if the
        // provided value is null, a ArgumentNullException is thrown.
        public stringDataFieldEntry(string key,DataField value ) {
            if (key == null) {
                throw new ArgumentNullException("key");
            }
            _key = key;
            _value = value;
        }
        
        
        public string Key {
            get { return _key; }
            set {
                if (value == null) {
                    throw new ArgumentNullException("value");
                }
                _key=value;
            }
        }

        // The current Value property.  When the Value property is written to, no additional
        // parameter validation is performed.
        public DataField Value
        {
            get { return _value; }
            set { _value = value; }
        }

        // Allows an implicit cast from a DictionaryEntry
        public static implicit operator stringDataFieldEntry(DictionaryEntry entry ) {
            // Null entries are skipped, which leaves Key null and bypasses the setter check. A
            // non-string key throws InvalidCastException.
            stringDataFieldEntry retval = new stringDataFieldEntry();
            if (entry.Key != null)
                retval.Key = (string)entry.Key;

            if (entry.Value != null)
                retval.Value = (DataField)entry.Value;

            return retval;
        }


        // Allows an implicit cast into a DictionaryEntry.
        public static implicit operator DictionaryEntry(stringDataFieldEntry pair) {
            DictionaryEntry DE = new DictionaryEntry();

            if (pair.Key != null)
                DE.Key = pair.Key;

            DE.Value = pair.Value;

            return DE;
        }
    }
}
