/*
 * Validates W-2 SSA uploads and applies only when the transport holds a w-2_ssa form. Run loads
 * the transport and first groups every W-2_SSA row into one W2 per employee. It checks company
 * fields and the EIN once, then runs the wage, required-field, conditional and Indiana locality
 * checks on each W2. Finally it compares summed W-2 amounts with the W-3_SSA form. Every check
 * adds its errors to the one ExecutionResult passed by ref.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using Bratalin.Validator.Execution;
using Bratalin.Validator.TransportProviders;

namespace Bratalin.Validator.Supplemental.FY2024
{
	/// <summary>
	/// W2SupplementaryValidator
	/// </summary>
	public class W2SupplementaryValidator : SupplementaryValidator
	{
		/// <summary>
		/// These nested delegates hide System.Func and System.Action inside this class. The lambdas
		/// below are typed with them, and they have the same shape as the system ones.
		/// </summary>
		public delegate R Func<T, out R>(T t);
		public delegate void Action<T, T2>(T t, T2 t2);
		public delegate void Action<T, T2, T3>(T t, T2 t2, T3 t3);
		public override ExecutionResult Run(TransportProvider trans, OutputBase output)
		{
			var ret = new ExecutionResult();
			ret.NoMapping = false;
			ret.NoTransport = false;
			var transport = trans.Load();

			var forms = transport.Forms;
			// Grouping comes before any check, so each rule sees one W2 per employee. That W2
			// holds the state, local and 12/14 column values merged from that employee's rows.
			var w2s = _coolateW2s(forms, ref ret);
			bool companyDone = false;
			bool hasEmpCount = (transport.Header?.SelectSingleNode("//xd[@n='IN_EMPCOUNT']") != null || transport.Header?.SelectSingleNode("//ExtendedData[contains(ExtendedName,'IN_EMPCOUNT')]") != null);

			//Required Field tests
			foreach (W2 w2 in w2s)
			{
				// Every W2 shares the same company dictionary when a company row exists, so
				// company fields and EIN are checked only on the first W2. With no W2s neither
				// check runs.
				if (!companyDone)
				{
					ValidateCompanyDataRequiredFieldsNotEmpty(w2, ref ret);
					ValidateCompanyEinMatches(w2, transport.Ein, ref ret);
					companyDone = true;
				}

				ValidateWagesGreaterThanWithheld(w2, ref ret);
				ValidateEmployeeDataRequiredFieldsNotEmpty(w2, ref ret);

				//Conditional tests
				ValidateEmployeeConditionalRules(w2, ref ret);
				ValidateLocalForIndiana(w2, ref ret);
			}

			// This runs once, after the loop, because it compares totals taken over all W2s.
			ValidateCrossFormRules(w2s, forms, ref ret);
			return ret;
		}

		/// <summary>
		/// Each W-2 amount summed over all W2s must equal the same-named column in the first
		/// W-3_SSA row. Example: Federal Wages of 1000.00 and 500 total 1500.00, so a W-3 value of
		/// 1500 passes and 1400 adds "1500.00 != 1400".
		/// </summary>
		private void ValidateCrossFormRules(List<W2> w2s, Form[] forms, ref ExecutionResult ret)
		{
			// Lambdas cannot capture a ref parameter, so the closures work on this local copy.
			var tmp = ret;

			// Null or whitespace-only text counts as missing and is summed as 0. Any other text
			// must parse with the currency style, or decimal.Parse throws.
			Func<string, decimal?> _getNum = (str) =>
			{
				if (str == null) return null;
				if (String.IsNullOrEmpty(str.Trim())) return null;

				return decimal.Parse(str, NumberStyles.Currency);
			};

			Action<string, string> checker = (summer, compare) =>
			{
				decimal total = 0;


				foreach (W2 w2 in w2s)
				{
					// The four state and local names are not read from Values. They are summed
					// over the StateBox and LocalBox lists built in _coolateW2s.
					if (summer == "State Wages")
					{
						decimal t = 0;
						foreach (StateBox sb in w2.States)
						{
							t += _getNum(sb.StateWages) ?? 0; ;
						}
						total += t;
					}
					else if (summer == "State Withheld")
					{
						decimal t = 0;
						foreach (StateBox sb in w2.States)
						{
							t += _getNum(sb.StateWithheld) ?? 0;
						}
						total += t;

					}
					else if (summer == "Local Wages")
					{
						decimal t = 0;
						foreach (LocalBox sb in w2.Locals)
						{
							t += _getNum(sb.LocalWages) ?? 0;
						}
						total += t;
					}
					else if (summer == "Local Withheld")
					{
						decimal t = 0;
						foreach (LocalBox sb in w2.Locals)
						{
							t += _getNum(sb.LocalWithheld) ?? 0;
						}
						total += t;
					}
					else
					{
						total += _getNum(w2.Values[summer]) ?? 0;
					}
				}

				// The W-3 is the first form named w-3_ssa, ignoring case. It is looked up again on
				// each checker call.
				Form w3 = null;
				foreach (Form f in forms)
				{
					if (f.Name.Equals("w-3_ssa", StringComparison.InvariantCultureIgnoreCase))
					{
						w3 = f;
						break;
					}
				}

				// Only the first W-3 row is read; a missing or empty W-3 is reported once before
				// these comparisons run.
				decimal secondTotal = _getNum(w3.Rows[0][compare].Value) ?? 0;

				// This is exact decimal equality: 1500.00 equals 1500, but a one-cent difference
				// is reported.
				if (secondTotal != total)
					ValidationHelper.AddError(ref tmp, total.ToString() + " != " + secondTotal.ToString(), "ERRORMESSAGE", compare + " from W-3_SSA.xml must equal total of all " + summer + " on W-2_SSA.xml", "", -1, true);
			};


			if (!ValidationHelper.VerifyW3IsPresent(ref ret, forms)) return;

			checker("Federal Wages", "Federal Wages");	//FA000025
			checker("SS Wages", "SS Wages");			//FA000023
			checker("Medi Wages", "Medi Wages");		//FA000024
			checker("Federal Withheld", "Federal Withheld");	//FA000035
			checker("SS Withheld", "SS Withheld");		//ABU51.84-1( c )( 4 ) ABU51.84-2( c ) ETW23.121-2 ETW59.1 ETW59.2
			checker("SS Tips", "SS Tips");
			checker("Dependent Care Benefits", "Dependent Care Benefits");
			checker("Nonqualified Plans", "Nonqualified Plans");	//FA000029
			checker("State Wages", "State Wages");			//FA000027 & FA000028
			checker("State Withheld", "State Withheld");		//FA000031 & FA000034
			checker("Local Wages", "Local Wages");				//FA000029 & FA000029
			checker("Local Withheld", "Local Withheld");		//FA000033 & FA000033
			checker("Medi Withheld", "Medi Withheld");			//ABU51.84-1( b )( 1 ) ABU51.84-2( b )  FA000034  ABU51.85-1 ABU51.85-2
		}

		// W-2 
		private void ValidateCompanyDataRequiredFieldsNotEmpty(W2 w2, ref ExecutionResult exe)
		{
			var tmp = exe;
			// Each blank company field adds its own error, tagged with the SSN and row index of
			// the W2 checked, which is the first one Run passes.
			Action<string, string> _cchk = (_field, ProperField) =>
			{
				if (ValidationHelper.Empty(w2.CompanyValues, _field))
					ValidationHelper.AddError(ref tmp, string.Empty, "Company " + ProperField + " cannot be blank.", _field + " Required field", w2.Ssn, w2.EmpIndex, false);
			};

			_cchk("ein", "EIN (Employer Identification Number)");
			_cchk("cname", "Name");
			_cchk("caddress1", "Address");
			_cchk("ccity", "City");
			_cchk("cstate", "State");
			_cchk("czip[xxxxx00000]", "Zip Code");
		}
		/// <summary>
		/// Dashes are removed from both EINs before comparing, so 12-3456789 matches 123456789. A
		/// null transport EIN skips the check, and a mismatch adds one error with employee index 0.
		/// </summary>
		private void ValidateCompanyEinMatches(W2 w2, string rein, ref ExecutionResult exe)
		{
			if (rein == null) return;
			string ein = rein.Replace("-", "");

			// Without an EIN column the blank EIN is already reported, so there is nothing to compare.
			if (!w2.CompanyValues.ContainsKey("EIN")) return;
			string w2Ein = w2.CompanyValues["EIN"].Replace("-", "");

			if (w2Ein == ein) return;
			ValidationHelper.AddError(ref exe, "RealEIN=" + ein + " W2Ein=" + w2Ein, "Company EIN mismatch, please contact your payroll or accounting support team.", "Company EIN mismatch, please contact your payroll or accounting support team.", w2.Ssn, 0, false);
		}

		/// <summary>
		/// Each blank required field adds its own error, naming the employee's first and last name
		/// and the SSN when present.
		/// </summary>
		private void ValidateEmployeeDataRequiredFieldsNotEmpty(W2 w2, ref ExecutionResult exe)
		{
			var tmp = exe;
			Action<string, string, string> _echk = (_field, ProperField, Badness) =>
			{
				if (!ValidationHelper.Empty(w2.Values, _field)) return;
				string empName = w2.Values["ENameF"];
				if (!string.IsNullOrEmpty(w2.Values["ENameL"]))
					empName += " " + w2.Values["ENameL"];

				string prop = "";

				if (!string.IsNullOrEmpty(w2.Values["SSN"]))
					prop = ": " + w2.Values["SSN"];

				ValidationHelper.AddError(ref tmp, string.Empty, "Employee " + empName + prop + " has " + Badness + " " + ProperField, _field + " Required field", w2.Ssn, w2.EmpIndex, false);
			};

			_echk("ssn", "SSN", "a blank");
			_echk("enamef", "First Name", "a blank");
			_echk("enamel", "Last Name", "a blank");

			_echk("eaddress1", "Address", "a blank");
			_echk("ecity", "City", "a blank");

			string name = w2.Values["ENameF"];
			if (!string.IsNullOrEmpty(w2.Values["ENameL"]))
				name += " " + w2.Values["ENameL"];

			// An SSN equal to the literal ###-##-#### is reported as blank even though the field
			// has text.
			if (w2.Values["SSN"] == "###-##-####")
				ValidationHelper.AddError(ref tmp, w2.Values["SSN"], "Employee " + name + " has a blank SSN", "SSN Required field", w2.Ssn, w2.EmpIndex, false);
		}

		/// <summary>
		/// Wages must exceed withholding for the federal, ss and medi pairs and for each state box.
		/// Example: 100 and 100 errors, 0 and 0 is skipped, 100 and 0 passes, and 0 and 5 errors.
		/// </summary>
		private void ValidateWagesGreaterThanWithheld(W2 w2, ref ExecutionResult exe)
		{
			Dictionary<string, string> pairs = new Dictionary<string, string>();
			pairs.Add("federal wages", "federal withheld");
			pairs.Add("ss wages", "ss withheld");
			pairs.Add("medi wages", "medi withheld");

			decimal wages = 0;
			decimal with = 0;
			foreach (var pair in pairs)
			{
				// A pair is skipped when either side is blank. decimal.Parse takes the currency style
				// of the cross-form totals, so "$1,234.50" reads as 1234.50.
				if ((ValidationHelper.Empty(w2.Values, pair.Key)) || (ValidationHelper.Empty(w2.Values, pair.Value))) continue;

				wages = 0;
				with = 0;

				wages = decimal.Parse(w2.Values[pair.Key], NumberStyles.Currency);
				with = decimal.Parse(w2.Values[pair.Value], NumberStyles.Currency);

				if ((wages == 0m) && (with == 0m)) continue;

				if (wages <= with)
					ValidationHelper.AddError(ref exe, with.ToString() + ">=" + wages.ToString(), "ERRORMESSAGE", pair.Value + " > " + pair.Key, w2.Ssn, w2.EmpIndex, true);
			}

			foreach (StateBox sb in w2.States)
			{
				wages = 0;
				with = 0;

				// A state box with either amount blank or whitespace is skipped, as with the blank
				// rule for the federal pairs.
				if ((string.IsNullOrWhiteSpace(sb.StateWages)) || (string.IsNullOrWhiteSpace(sb.StateWithheld))) continue;

				wages = decimal.Parse(sb.StateWages, NumberStyles.Currency);
				with = decimal.Parse(sb.StateWithheld, NumberStyles.Currency);

				if ((wages == 0m) && (with == 0m)) continue;

				if (wages <= with)
					ValidationHelper.AddError(ref exe, wages.ToString() + " <= " + with.ToString() + sb.State, "ERRORMESSAGE", "State wages > state withholding", w2.Ssn, w2.EmpIndex, true);
			}
		}

		/// <summary>
		/// EState is required only when ECountry is blank. ZIP and extended name/value checks go to
		/// ValidationHelper, and filled state and local boxes need their companion values.
		/// </summary>
		private void ValidateEmployeeConditionalRules(W2 w2, ref ExecutionResult ret)
		{
			string name = w2.Values["ENameF"] + " " + w2.Values["ENameL"] + ": " + w2.Values["SSN"];

			if (ValidationHelper.Empty(w2.Values, "EState") && ValidationHelper.Empty(w2.Values, "ECountry"))
			{
				ValidationHelper.AddError(ref ret, string.Empty, "Employee " + name + " address has invalid State.", "EState unless ECountry has a value", w2.Ssn, w2.EmpIndex, false);
			}

			ValidationHelper.VerifyFieldIsValidZip(
				ref ret,
				w2.Values,
				"EZip*[xxxxx00000]",
				"EZip*[000000xxxx]",
				w2.Ssn,
				name,
				w2.EmpIndex);

			ValidationHelper.VerifyExtendedFieldsHaveBothNamesAndValues(ref ret, w2.ExtendedValues, w2.Ssn, w2.EmpIndex);

			foreach (StateBox sb in w2.States)
			{
				// Boxes for IN, in any case, skip the state code, StateID and StateWages checks
				// here. Here IN is checked only for its locality, in ValidateLocalForIndiana.
				if (!string.IsNullOrEmpty(sb.State) && (!sb.State.Equals("in", StringComparison.InvariantCultureIgnoreCase)))
				{
					ValidationHelper.VerifyFieldIsValidState(ref ret, "state", sb.State, w2.Ssn, w2.EmpIndex);
					if (string.IsNullOrEmpty(sb.StateId))
						ValidationHelper.AddError(ref ret, "State=" + sb.State, "ERRORMESSAGE", "StateID must have a value if State has a value ", w2.Ssn, w2.EmpIndex, true);

					if (string.IsNullOrEmpty(sb.StateWages))
						ValidationHelper.AddError(ref ret, "State=" + sb.State, "ERRORMESSAGE", "StateWages must have a value if State has a value ", w2.Ssn, w2.EmpIndex, true);
				}
			}

			// A local box needs LocalWages only when it names a locality; LocalWithheld is not
			// required.
			foreach (LocalBox lb in w2.Locals)
			{
				if (!string.IsNullOrEmpty(lb.Local))
				{
					if (string.IsNullOrEmpty(lb.LocalWages))
						ValidationHelper.AddError(ref ret, "Local=" + lb.Local, "ERRORMESSAGE", "LocalWages must have a value if Local has a value ", w2.Ssn, w2.EmpIndex, true);
				}
			}
		}

		/// <summary>
		/// When any state box is IN, at least one local box must carry a code from countyCodes,
		/// compared ignoring case. Example: states IN and OH with no local boxes adds one error. A
		/// W2 with no state boxes returns early.
		/// </summary>
		private void ValidateLocalForIndiana(W2 w2, ref ExecutionResult ret)
		{
			string[] countyCodes =
				{
	"01ADMS","02ALLE","03BART","04BENT","05BLKF","06BOON","07BRWN","08CARR","09CASS","10CLRK","11CLAY","12CLIN","13CRWF","14DAVI","15DEAR","16DECA","17DEKA","18DELA","19DUBO","20ELKH","21FAYE","22FLYD","23FOUN","24FRNK","25FULT","26GIBS","27GRNT","28GREE","29HAMI","30HANC","31HARR","32HEND","33HENR","34HOWR","35HUNT","36JACK","37JASP","38JAY","39JEFF",
"40JENN","41JOHN","42KNOX","43KOSC","44LAGR","45LAKE","46LAPO","47LAWR","48MADI","49MARI","50MARS","51MART","52MIAM","53MONR","54MONT","55MORG","56NEWT","57NOBL","58OHIO","59ORAN","60OWEN","61PARK","62PERR","63PIKE","64PORT","65POSE","66PULA","67PUTN","68RAND","69RIPL","70RUSH","71STJO","72SCOT","73SHEL","74SPEN",
"75STAR","76STEU","77SULL","78SWIT","79TIPP","80TIPT","81UNIO","82VAND","83VERM","84VIGO","85WABA","86WARR","87WARR","88WASH","89WAYN","90WELL","91WHIT","92WHTL","02ALIC"
				};

			var localCodes = w2.Locals;
			if (w2.States.Count == 0)
				return;

			if (w2.States.Any(x => string.Equals(x.State, "IN", StringComparison.CurrentCultureIgnoreCase)))
			{
				if (!localCodes.Any(x => countyCodes.Contains(x.Local, StringComparer.CurrentCultureIgnoreCase)))
						ValidationHelper.AddError(ref ret, "SSN=" + w2.Ssn, "Incorrect or missing locality for state with SSN " + w2.Ssn, "If E1State* = IN, E1Local* must have one of the IN County names (seelist)", w2.Ssn, w2.EmpIndex, false);
			}
		}

		/// <summary>
		/// Rows from every W-2_SSA form are sorted by SSN, so one employee's rows are adjacent. The
		/// first row with Id 0 supplies the company values. Any other row without a non-empty SSN
		/// is reported and dropped.
		/// </summary>
		private List<W2> _coolateW2s(Form[] forms, ref ExecutionResult exe)
		{
			var dic = new List<KeyValuePair<string, W2>>();
			W2 last = null;

			var rows = forms.Where(x => x.Name != null && x.Name.Equals("W-2_SSA", StringComparison.InvariantCultureIgnoreCase)).SelectMany(x => x.Rows).Where(x => x != null).OrderBy(x => (x.HasCell("SSN") ? x["SSN"].Value : ""));
			Dictionary<string, string> CompanyInfo = null;
			int lastEmpIndex = 0;
			foreach (FormRow row in rows)
			{
				if (row == null) continue;

				// Only the first Id 0 row is kept. Cells run from 1 to Length, and Dictionary.Add
				// throws if a column name repeats ignoring case.
				if (row.Id == 0)
				{
					//get company info
					if (CompanyInfo == null)
					{
						CompanyInfo = new Dictionary<string, string>(StringComparer.CurrentCultureIgnoreCase);
						for (int i = 1; i <= row.Length; i++)
						{
							FormCell fc = row[i];
							CompanyInfo.Add(fc.ColumnName, fc.Value);
						}
					}
				}
				else
				{
					if (!row.HasCell("SSN"))
					{
						ValidationHelper.AddError(ref exe, "", string.Format("{0} {1} has a blank Social Security Number", row["ENameF"].Value, row["ENameL"].Value), "Required SSN", "", row.Id);
						continue;

					}

					string ssn = row["SSN"].Value;
					if (string.IsNullOrEmpty(ssn))
					{
						ValidationHelper.AddError(ref exe, "", string.Format("{0} {1} has a blank Social Security Number", row["ENameF"].Value, row["ENameL"].Value), "Required SSN", "", row.Id);
						continue;
					}

					W2 w2 = null;
					// Because of the SSN sort, only the most recently created W2 can be a merge
					// candidate.
					if (last != null && last.Equals(ssn))
						w2 = last;

					bool isNew = false;
					// A matching SSN on the next Id (lastEmpIndex + 1) continues the same W2. For
					// a non-consecutive Id, SSNs 000-00-0000 and 999-99-9999 still merge, and
					// Employment Code values that are both filled and differ start a new W2. Any
					// other case is a duplicate: the row is dropped and lastEmpIndex keeps its
					// value. Example: Ids 5 and 6 merge, while Ids 5 and 9 with equal codes report
					// a duplicate.
					if (w2 != null && row.Id != lastEmpIndex + 1 && ssn != "000-00-0000" && ssn != "999-99-9999")
					{
						if (string.IsNullOrEmpty(w2.Values["Employment Code"]) || string.IsNullOrEmpty(row["Employment Code"].Value) || w2.Values["Employment Code"] == row["Employment Code"].Value)
						{
							ValidationHelper.AddError(ref exe, "", string.Format("Duplicate SSN's found for {0} {1}: {2} Contact Support at (555) 555-0100.", w2.Values["ENameF"], w2.Values["ENameL"], ssn), "Noncontingent SSN", ssn, row.Id);
							continue;
						}

						w2 = null;
					}

					if (w2 == null)
					{
						w2 = new W2();
						// Without a company row the W2 keeps its own empty company values.
						if (CompanyInfo != null) w2.CompanyValues = CompanyInfo;
						w2.Ssn = ssn;
						w2.EmpIndex = row.Id;
						isNew = true;
					}

					lastEmpIndex = row.Id;

					// Each row gets fresh linked state/local pairs for its E1 and E2 columns. A
					// merged row therefore adds boxes to the W2 rather than replacing earlier
					// ones.
					StateBox sb = new StateBox();
					StateBox sb2 = new StateBox();
					LocalBox lb = new LocalBox();
					LocalBox lb2 = new LocalBox();

					sb.AssociatedLocal = lb;
					sb2.AssociatedLocal = lb2;
					lb.AssociatedState = sb;
					lb2.AssociatedState = sb2;

					sb.W2Name = "E1State";
					sb2.W2Name = "E2State";
					lb.W2Name = "E1Local";
					lb2.W2Name = "E2Local";

					Dictionary<string, ExtendedBox> extended = new Dictionary<string, ExtendedBox>();
					for (int i = 1; i <= row.Length; i++)
					{
						FormCell fc = row[i];
						// Columns starting 12 or 14 pair a name with a value. A column ending in 1
						// gives the Name, and any other last character stores the Value under the
						// same key ending in 1. For example, 12X1 and 12X2 fill one ExtendedBox.
						// Blank cells are ignored.
						if (fc.ColumnName.StartsWith("12") || fc.ColumnName.StartsWith("14"))
						{
							if (!string.IsNullOrEmpty(fc.Value))
							{
								if (fc.ColumnName.EndsWith("1"))
								{
									if (!extended.ContainsKey(fc.ColumnName))
									{
										extended.Add(fc.ColumnName, new ExtendedBox());
									}
									extended[fc.ColumnName].Name = fc.Value;
								}
								else
								{
									string s = fc.ColumnName.Substring(0, fc.ColumnName.Length - 1) + "1";
									if (!extended.ContainsKey(s))
									{
										extended.Add(s, new ExtendedBox());
									}
									extended[s].Value = fc.Value;
								}
							}
						}
						else if (fc.ColumnName.StartsWith("E1") || fc.ColumnName.StartsWith("E2"))
						{
							// The column is lowercased, its digit picks box 1 or 2, and the rest
							// selects the field, so E2StateWages sets sb2.StateWages. Unknown
							// suffixes are ignored.
							string tempName = fc.ColumnName.ToLower();
							int which = int.Parse(tempName.Substring(1, 1));
							StateBox sbTemp = which == 1 ? sb : sb2;
							LocalBox lbTemp = which == 1 ? lb : lb2;
							tempName = tempName.Substring(2);
							switch (tempName)
							{
								case "state":
									sbTemp.State = fc.Value;
									break;
								case "stateid":
									sbTemp.StateId = fc.Value;
									break;
								case "statewages":
									sbTemp.StateWages = fc.Value;
									break;
								case "statewithheld":
									sbTemp.StateWithheld = fc.Value;
									break;
								case "local":
									lbTemp.Local = fc.Value;
									break;
								case "localwages":
									lbTemp.LocalWages = fc.Value;
									break;
								case "localwithheld":
									lbTemp.LocalWithheld = fc.Value;
									break;
							}
						}
						else
						{		//These are they key ones
							// Plain columns come only from the row that created the W2, so merged
							// rows leave Values unchanged.
							if (isNew)
								w2.Values.Add(fc.ColumnName, fc.Value);
						}
					}

					// Boxes whose IsEmpty is true are dropped, so a row adds zero to two state
					// boxes and zero to two local boxes.
					if (!sb.IsEmpty())
						w2.States.Add(sb);
					if (!sb2.IsEmpty())
						w2.States.Add(sb2);
					if (!lb.IsEmpty())
						w2.Locals.Add(lb);
					if (!lb2.IsEmpty())
						w2.Locals.Add(lb2);


					// Extended boxes accumulate by key across merged rows, so one key can hold
					// several name/value pairs.
					foreach (var kv in extended)
					{
						if (!w2.ExtendedValues.ContainsKey(kv.Key))
						{
							w2.ExtendedValues.Add(kv.Key, new List<ExtendedBox>());
						}
						w2.ExtendedValues[kv.Key].Add(kv.Value);
					}


					// Only new W2s are listed and become last, so the returned list follows the
					// SSN sort.
					if (isNew)
					{
						dic.Add(new KeyValuePair<string, W2>(w2.Ssn, w2));
						last = w2;
					}
				}
			}

			return dic.Select(x => x.Value).ToList();
		}


		protected override bool ShouldUseProvider(Transport trans)
		{
			return HasForm(trans, "w-2_ssa");
		}
	}
}
