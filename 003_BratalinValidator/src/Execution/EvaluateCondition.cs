/*
 * Evaluates a single comparison at run time. Variable operands are resolved against the scope each
 * time it runs. Two strings are tried first with equality, wildcard-like and regex operators. An
 * enumerable right side is tried next with the list operators. Everything else is converted to
 * decimal and compared numerically.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using Bratalin.Validator.Parser;

namespace Bratalin.Validator.Execution
{
	[Serializable]
	internal class EvaluateCondition : ExecutionAction
	{
		/// <summary>
		/// Each operand is either a Variable, resolved when Execute runs, or a literal value used
		/// as given.
		/// </summary>
		internal object Left;
		internal object Right;
		internal ConditionOperator Op;

		public EvaluateCondition(ScriptLocation location, object left, object right, ConditionOperator op)
			: base(location)
		{
			Left = left;
			Right = right;
			Op = op;
		}

		public override object Execute(Scope scope)
		{
			object left = null;
			object right = null;

			if (Left is Variable)
			{
				left = ((Variable)Left).Get(scope);
			}
			else
			{
				left = Left;
			}

			if (Right is Variable)
			{
				right = ((Variable)Right).Get(scope);
			}
			else
			{
				right = Right;
			}

			// String operators that are not matched in this switch, such as LessThan, fall through
			// to the numeric comparison below.
			if (left is string && right is string)
			{
				string ls = (string)left;
				string rs = (string)right;

				switch (Op)
				{
					case ConditionOperator.Equals:
						return ls.Equals(rs);
					case ConditionOperator.NotEquals:
						return !ls.Equals(rs);
					case ConditionOperator.Like:
						// The right side is the pattern and the left side is the text being
						// tested.
						return likeComparison(rs, ls);
					case ConditionOperator.NotLike:
						return !likeComparison(rs, ls);
					case ConditionOperator.RegexEquals:
						return regexComparison(rs, ls);
					case ConditionOperator.RegexNotEquals:
						return !regexComparison(rs, ls);
				}
			}

			// A string counts as IEnumerable too, so a string right side is searched character by
			// character.
			if (right is System.Collections.IEnumerable)
			{
				switch (Op)
				{
					case ConditionOperator.ListEqualAny:
						return ((System.Collections.IEnumerable)right).Cast<object>().Any(i => i.Equals(left));
					case ConditionOperator.ListNotEqualAny:
						return !((System.Collections.IEnumerable)right).Cast<object>().Any(i => i.Equals(left));
				}
			}

			// Reached when no earlier branch returned. Both sides must convert to decimal, or
			// ToDecimal throws.
			decimal l = ToDecimal(left);
			decimal rd = ToDecimal(right);

			switch (Op)
			{
				case ConditionOperator.Equals:
				// On numbers, Like and NotLike act as plain equality and inequality.
				case ConditionOperator.Like:
					return l == rd;
				case ConditionOperator.NotEquals:
				case ConditionOperator.NotLike:
					return l != rd;
				case ConditionOperator.LessThan:
					return l < rd;
				case ConditionOperator.LessThanOrEqual:
					return l <= rd;
				case ConditionOperator.GreaterThan:
					return l > rd;
				case ConditionOperator.GreaterThanOrEqual:
					return l >= rd;
			}

			throw new RuntimeException(Location, "`{0}` is invalid", this);
		}

		private static bool likeComparison(string regex, string str)
		{
			string converted = _likeToRegex(regex);
			// Multiline lets ^ and $ match at line breaks. The converted pattern is anchored, so the whole
			// text must match; an empty pattern has no anchors and matches anything.
			return Regex.IsMatch(str, converted, RegexOptions.IgnoreCase | RegexOptions.Multiline);
		}

		private static bool regexComparison(string regex, string str)
		{
			// The right side is used as a regex unchanged, and it can match anywhere in the text
			// unless it is anchored.
			return Regex.IsMatch(str, regex, RegexOptions.IgnoreCase | RegexOptions.Multiline);
		}

		/// <summary>
		/// Escapes the pattern, then turns unescaped * into .*? and ? into . while keeping doubled
		/// backslashes as escapes, and anchors it at both ends. For example "a*b" becomes "^a.*?b$".
		/// </summary>
		private static string _likeToRegex(string likePattern)
		{
			string temp = Regex.Escape(likePattern);
			// Returning early also keeps Substring(0, 1) below from running on an empty string.
			if (temp.Length == 0)
				return temp;

			int i = 0;

			// The loop has no bound because temp grows and shrinks as escapes are rewritten. After
			// each rewrite, i is moved onto the last character of the rewritten text.
			for (; ; i++)
			{
				if (temp.Substring(i, 1).Equals("\\"))
				{
					// An escaped backslash pair is stepped over as a whole, so its second
					// character is never read as the start of an escape.
					if (i < temp.Length - 1 && temp.Substring(i + 1, 1).Equals(@"\"))
					{
						i++;
					}
					else if (i < temp.Length - 1 && temp.Substring(i + 1, 1).Equals("*"))
					{
						// Escaped backslashes sit just before the star, so the run of backslashes
						// is counted to decide whether the star is a wildcard.
						if (i - 1 > 0 && temp.Substring(i - 2, 2).Equals(@"\\"))
						{
							int totalCount = 0;
							int preSlashesIndex = 0;
							for (preSlashesIndex = i - 1; preSlashesIndex >= 0; preSlashesIndex--)
							{
								if (!temp.Substring(preSlashesIndex, 1).Equals(@"\"))
								{
									break;
								}

								totalCount++;
							}

							// Each backslash in the pattern becomes two after Regex.Escape, so
							// totalCount / 2 is the number written. An even number leaves the star
							// a wildcard: the pattern \\* becomes ^\\.*?$. An odd number makes the
							// star literal: \* becomes ^\*$.
							if (((totalCount / 2) % 2) == 0)
							{
								// The backslash run is then halved, so each pair written in the
								// pattern stands for one literal backslash in the regex.
								temp = temp.Remove(i, 2);
								temp = temp.Insert(i, ".*?");
								if (i - (preSlashesIndex + 1) > 0)
								{
									string slash = temp.Substring((preSlashesIndex + 1), i - (preSlashesIndex + 1));
									temp = temp.Remove((preSlashesIndex + 1), i - (preSlashesIndex + 1));
									temp = temp.Insert((preSlashesIndex + 1), slash.Replace(@"\\", @"\"));
								}

								i += 2 - (i - (preSlashesIndex + 1)) / 2;
							}
							else
							{
								// This removes the escaped backslash and star together, then
								// reinserts the star as a literal \* after the halved run.
								temp = temp.Remove(i - 2, 4);
								if (i - 2 - (preSlashesIndex + 1) > 0)
								{
									string slash = temp.Substring((preSlashesIndex + 1), (i - 2) - (preSlashesIndex + 1));
									temp = temp.Remove((preSlashesIndex + 1), (i - 2) - (preSlashesIndex + 1));
									temp = temp.Insert((preSlashesIndex + 1), slash.Replace(@"\\", @"\"));
								}

								temp = temp.Insert((i - 2) - ((i - 2) - (preSlashesIndex + 1)) / 2, @"\*");

								i -= ((i - 2) - (preSlashesIndex + 1)) / 2 + 1;
							}
						}
						else
						{
							temp = temp.Remove(i, 2);
							temp = temp.Insert(i, ".*?");

							i += 2;
						}
					}
					else if (i < temp.Length - 1 && temp.Substring(i + 1, 1).Equals("?"))
					{
						// The same counting rule as for the star, but here a wildcard becomes a
						// single "." for one character.
						if (i - 1 > 0 && temp.Substring(i - 2, 2).Equals(@"\\"))
						{
							int totalCount = 0;
							int preSlashesIndex = 0;
							for (preSlashesIndex = i - 1; preSlashesIndex >= 0; preSlashesIndex--)
							{
								if (!temp.Substring(preSlashesIndex, 1).Equals(@"\"))
								{
									break;
								}

								totalCount++;
							}

							if (((totalCount / 2) % 2) == 0)
							{
								temp = temp.Remove(i, 2);
								temp = temp.Insert(i, ".");
								if (i - (preSlashesIndex + 1) > 0)
								{
									string slash = temp.Substring((preSlashesIndex + 1), i - (preSlashesIndex + 1));
									temp = temp.Remove((preSlashesIndex + 1), i - (preSlashesIndex + 1));
									temp = temp.Insert((preSlashesIndex + 1), slash.Replace(@"\\", @"\"));
								}

								i -= ((i - (preSlashesIndex + 1)) / 2);
							}
							else
							{
								temp = temp.Remove(i - 2, 4);
								if (i - 2 - (preSlashesIndex + 1) > 0)
								{
									string slash = temp.Substring((preSlashesIndex + 1), (i - 2) - (preSlashesIndex + 1));
									temp = temp.Remove((preSlashesIndex + 1), (i - 2) - (preSlashesIndex + 1));
									temp = temp.Insert((preSlashesIndex + 1), slash.Replace(@"\\", @"\"));
								}

								temp = temp.Insert((i - 2) - ((i - 2) - (preSlashesIndex + 1)) / 2, @"\?");

								i -= ((i - 2) - (preSlashesIndex + 1)) / 2 + 1;
							}
						}
						else
						{
							temp = temp.Remove(i, 2);
							temp = temp.Insert(i, ".");
						}
					}
				}

				// The length is checked after each step because rewriting may have changed it.
				if (temp.Length <= (i + 1))
				{
					break;
				}
			}

			return "^" + temp + "$";
		}

		/// <summary>
		/// Only decimal, int, bool (1 or 0) and strings that decimal.TryParse accepts in the
		/// current culture convert. Null, long and double all throw.
		/// </summary>
		private decimal ToDecimal(object o)
		{
			if (o is decimal)
			{
				return (decimal)o;
			}

			if (o is int)
			{
				return (decimal)(int)o;
			}

			if (o is bool)
			{
				bool b = (bool)o;
				return (b) ? 1 : 0;
			}

			if (o is string)
			{
				decimal d;
				if (decimal.TryParse((string)o, out d))
				{
					return d;
				}
			}

			throw new RuntimeException(Location, "`{0}` is not a valid number", o);
		}

		public override string ToString()
		{
			// A null side prints as empty. This text appears in the invalid-condition error.
			return Left?.ToString() + " " + Op.ToString() + " " + Right?.ToString();
		}
	}
}
