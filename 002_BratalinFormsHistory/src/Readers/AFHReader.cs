/*
 * Reads a tab-separated history file into a HistoryFile by running a small state machine over its
 * lines. Load opens the stream past a 24-byte header, builds the transition table, then parses:
 * each S line looks up a transition from the current state to the named section and pushes a new
 * state, each E line pops it after checking the name, and each V line goes to the top state's
 * value handler. The handlers fill the HistoryFile created by the report's start handler with
 * forms, data pages and data fields, sharing the current page number and form line buffer through
 * fields. Progress is reported through OnStatusChange as the stream advances.
 */
namespace Bratalin.Forms.History.Readers
{
	using System;
	using System.IO;
	using System.Collections;
	using Bratalin.Forms.Readers;
	
	public partial class AFHReader : BratalinReaderV2, IHistoryReader
	{
		/// <summary>
		/// One row of the state table: a section named ToSection opened while in FromState moves to
		/// ToState and calls OnStartSection, and the new state carries the end and value handlers;
		/// FromSection is stored but the lookup does not compare it.
		/// </summary>
		private class Transition
		{
			public StartSectionDelegate OnStartSection = null;
			public SectionValueDelegate OnSectionValue = null;
			public EndSectionDelegate	OnEndSection = null;
			public string FromSection = "";
			public string ToSection = "";
			public int FromState = -1;
			public int ToState = -1;
		}

		/// <summary>
		/// Stack entry for an open section; the parameterless form has State 0 and a null Section
		/// and serves as the root before any section opens.
		/// </summary>
		private class FSMState
		{
			public int							State;
			public string						Section;
			public AFHReader.SectionValueDelegate OnSectionValue;
			public AFHReader.EndSectionDelegate	OnEndSection;

			public FSMState()
			{
			}

			public FSMState(int p_iState, string p_sSection, AFHReader.EndSectionDelegate p_fnOnEndSection, AFHReader.SectionValueDelegate p_fnOnSectionValue)
			{
				State				= p_iState;
				Section				= p_sSection;
				OnEndSection		= p_fnOnEndSection;
				OnSectionValue		= p_fnOnSectionValue;
			}
		}

		/// <summary>
		/// Handlers get the whole split line, with the tag in field 0 and the section name or value
		/// kind in field 1; _parseFile does not check their return values.
		/// </summary>
		private delegate bool			StartSectionDelegate(string[] p_sFields);
		private delegate bool			SectionValueDelegate(string[] p_sFields);
		private delegate bool			EndSectionDelegate(string[] p_sFields);

		private HistoryFile				m_oHistoryFile;
		/// <summary>
		/// Rebuilt on each Load before parsing starts.
		/// </summary>
		private TransitionArray			m_oTransitions;
		/// <summary>
		/// Zero-based number of the data page opened last; _onStartDataPage sets it and
		/// _onDataPageValue reads it.
		/// </summary>
		private int						m_iPageNumber;
		private string					m_sFormName = "";
		/// <summary>
		/// Value rows of the form being read, without their tag column, collected from its MEMBERS
		/// row until its Page section ends.
		/// </summary>
		private ArrayList				m_sLines;
		/// <summary>
		/// Stream length captured at the start of parsing and used as the maximum in progress
		/// reports.
		/// </summary>
		private int						m_iFileLength;

		public event StatusDelegate		OnStatusChange;

		/// <summary>
		/// On failure the stream is closed, any error from closing is swallowed, and the original
		/// exception is rethrown unchanged.
		/// </summary>
		public virtual HistoryFile Load(string p_sLoadPath, IDecryptReader reader = null)
		{
			try
			{
				_openStream(p_sLoadPath, reader);
				_setupLineTransitions();
				_parseFile();

				CloseStream();

				return m_oHistoryFile;
			}
			catch
			{
				try { CloseStream(); }
				catch { }
				throw;
			}
		}

		private void _openStream(string p_sHistoryFilePath, IDecryptReader reader = null)
		{
			_onStatusChange("Preparing input file...", 0, 0);

			OpenStream(p_sHistoryFilePath, reader);

			// Skip past header
			Stream.Seek(24, SeekOrigin.Begin);
			FilePos	= 0;
		}

		private void _addTransition(string p_sFromSection, string p_sToSection, int p_iFromState, int p_iToState, StartSectionDelegate p_fnOnStart, EndSectionDelegate p_fnOnEnd, SectionValueDelegate p_fnOnValue)
		{
			Transition trans;

			trans					= new Transition();

			trans.FromSection		= p_sFromSection;
			trans.ToSection			= p_sToSection;
			trans.FromState			= p_iFromState;
			trans.ToState			= p_iToState;
			trans.OnStartSection	= p_fnOnStart;
			trans.OnEndSection 		= p_fnOnEnd;
			trans.OnSectionValue	= p_fnOnValue;

			m_oTransitions.Add(trans);
		}

		/// <summary>
		/// Builds the table as a tree of states: 0 to 1 on AtrxReport, then the form branch 1, 2,
		/// 3, 4 through AtrxForm, PageSet and Page, and the data branch 1 to 5 on AtrxDataSet, with
		/// 5, 6, 7 for its pages and 5, 8, 9 for its fields. The two PageSet to Page rows differ
		/// only in FromState, 3 or 6.
		/// </summary>
		private void _setupLineTransitions()
		{
			m_oTransitions = new TransitionArray();

			_addTransition(null, "AtrxReport", 0, 1, new StartSectionDelegate(this._onStartReport), null,
						  new SectionValueDelegate(this._onReportValue));
			_addTransition("AtrxReport", "AtrxForm", 1, 2, null, null, null);
			_addTransition("AtrxForm", "PageSet", 2, 3, null, null, null);
			_addTransition("PageSet", "Page", 3, 4, null, new EndSectionDelegate(this._onEndForm),
						  new SectionValueDelegate(this._onFormValue));
			_addTransition("AtrxReport", "AtrxDataSet", 1, 5, null, null, null);
			_addTransition("AtrxDataSet", "PageSet", 5, 6, null, null, null);
			_addTransition("PageSet", "Page", 6, 7, new StartSectionDelegate(this._onStartDataPage), null,
						  new SectionValueDelegate(this._onDataPageValue));
			_addTransition("AtrxDataSet", "FieldSet", 5, 8, null, null, null);
			_addTransition("FieldSet", "Field", 8, 9, null, null, new SectionValueDelegate(this._onDataFieldValue));
		}

		/**********************************************
		 * AtrxReport Section
		 *
		 */

		private bool _onStartReport(string[] p_sFields)
		{
			// A missing version field yields 0 and so also throws; this start handler creates the
			// HistoryFile that all later handlers fill.
			if (_getImportValueDouble(p_sFields, 2, 0) < 1.72 /* version */)
				throw (new Exception("Unable to read versions previous to 1.72"));

			m_oHistoryFile = new HistoryFile();

			return (true);
		}

		private bool _onReportValue(string[] p_sFields)
		{
			// Only the REPORTINFO row, compared case-insensitively, carries the quarter and report
			// dates; an unparsable date becomes DateTime.MinValue.
			if (_getImportValueString(p_sFields, 1, "").ToUpper() == "REPORTINFO")
			{
				m_oHistoryFile.QuarterNumber		= _getImportValueInt(p_sFields, 16, 0);
				m_oHistoryFile.ReportFirstDate		= _getImportValueDate(p_sFields, 18, DateTime.MinValue);
				m_oHistoryFile.ReportLastDate		= _getImportValueDate(p_sFields, 19, DateTime.MinValue);
			}

			return (true);
		}

		/**********************************************
		 * AtrxForm Section
		 *
		 */
		private bool _onFormValue(string[] p_sFields)
		{
			// A MEMBERS row starts a new buffer for the form named in field 2; any other row is
			// appended to the buffer of the latest MEMBERS row.
			if (_getImportValueString(p_sFields, 1, "").ToUpper() == "MEMBERS")
			{
				m_sLines = new ArrayList();
				m_sFormName	= p_sFields[2];
			}
			else
			{
				// Drops field 0, the V tag, so the fields V, a, b are stored as a, b.
				string[] lineFields = new string[p_sFields.Length - 1];
				for (int i=1; i < p_sFields.Length; i++)
					lineFields[i-1] = p_sFields[i];
				m_sLines.Add(lineFields);
			}

			return (true);
		}

		/// <summary>
		/// Runs when the form's Page section ends: the buffered rows are parsed into a Form by
		/// AfmReader, named, and added to the history file.
		/// </summary>
		private bool _onEndForm(string[] p_sFields)
		{
			AfmReader secReader;
			Form form;

			_onStatusChange("Processing form information...");

			secReader = new AfmReader();
			form = secReader.Load(m_sLines);
			form.FormName = m_sFormName;

			m_oHistoryFile.AddForm(form);

			return (true);
		}

		/**********************************************
		 * AtrxDataSet Section
		 *
		 */
		private bool _onStartDataPage(string[] p_sFields)
		{
			// Converts the one-based page number to zero-based, so 3 becomes 2; a missing field
			// gives -2.
			m_iPageNumber = _getImportValueInt(p_sFields, 2, -1) - 1;
			DataPage page = new DataPage();
			page.PageNumber = m_iPageNumber;
			m_oHistoryFile.AddDataPage(page);

			return (true);
		}

		private bool _onDataPageValue(string[] p_sFields)
		{
			if (_getImportValueString(p_sFields, 1, "").ToUpper() == "MEMBERS")
			{
				// Looks up the page created by the last page start, keyed by the decimal string of
				// its number.
				DataPage page = m_oHistoryFile.DataPages[m_iPageNumber.ToString()];
				page.FirstItemNumber =  _getImportValueInt(p_sFields, 2, 0);
				page.ItemCount       =  _getImportValueInt(p_sFields, 4, 1);
			}

			return (true);
		}

		private bool _onDataFieldValue(string[] p_sFields)
		{
			if (_getImportValueString(p_sFields, 1, "").ToUpper() == "MEMBERS")
			{
				// Field 2 holds the one-based page number, converted as in _onStartDataPage to
				// find the page.
				DataPage page = m_oHistoryFile.DataPages[(_getImportValueInt(p_sFields, 2, 0) - 1).ToString()];

				// Each field row overwrites the page's form index with its own field 28 minus one,
				// so the last row read for a page decides it.
				page.FormIndex			= _getImportValueInt(p_sFields, 28, 0) - 1;
				int type				= _getImportValueInt(p_sFields, 14, 2);
				DataField dataField		= new DataField();
				dataField.DataName		= _getImportValueString(p_sFields, 3, "");
				dataField.ItemIndex		= _getImportValueInt(p_sFields, 7, 0);
				dataField.DataValue		= _getImportValueString(p_sFields, 13, "");
				// Only type 4 hides the field; a missing type defaults to 2 and so stays visible.
				dataField.IsVisible		= (type==4) ? false : true;

				page.AddDataField(dataField);
			}

			return (true);
		}

		/// <summary>
		/// Returns the first row after p_iLastTrans whose FromState and ToSection match; it never
		/// writes p_iLastTrans, so with _parseFile's -1 each search covers the whole table from
		/// index 0.
		/// </summary>
		private Transition _findTransition(int p_iFromState, string p_sToSection, ref int p_iLastTrans)
		{
			Transition curTrans;

			for (int i=p_iLastTrans+1; i < m_oTransitions.Count; i++)
			{
				curTrans = m_oTransitions[i];
				if ((curTrans.FromState == p_iFromState) && (curTrans.ToSection == p_sToSection))
					return (curTrans);
			}

			return (null);
		}

		/// <summary>
		/// Hands back the previous line through prevLine before reading, and returns false when
		/// ReadLine returns null at the end of input.
		/// </summary>
		private bool _getLine(ref string curLine, out string prevLine)
		{
			if (curLine == null)
				prevLine = null;
			else
				prevLine = curLine.Clone() as string;

			curLine = ReadLine();

			return (curLine == null) ? false : true;
		}

		private void _parseFile()
		{
			FSMStateStack  state = new FSMStateStack();
			bool		   gLinesExist = true;
			string		   curLine = null;
			bool		   skipSection = false;
			string		   skipping = "";
			int			   lastTrans = -1;
			// Next whole percentage of the stream that triggers a progress report.
			int			   iProcStatus = 1;

			string		   prevLine = null;

			m_iFileLength = (int)Stream.Length;

			// Root state 0 with no section and no handlers, so V lines outside any section do
			// nothing and only an AtrxReport S line has a transition from it.
			state.Push(new FSMState());

			while ((gLinesExist) && (_getLine(ref curLine, out prevLine)))
			{
				// A blank line makes the next iteration throw, so blank lines are rejected unless
				// they end the input.
				if (prevLine != null)
				{
					if (prevLine == "" || prevLine.Split(("\t").ToCharArray()).Length == 0)
						throw( new Exception("Malformed history file. Unexpected New Line"));
				}

				// Fires on each line while the percentage read is at or above the threshold,
				// raising it by one each time; at 35% of the file with threshold 1, this line and
				// the following ones keep reporting until the threshold passes 35.
				if (((int)(((double)Stream.Position / m_iFileLength) * 100.0)) >= iProcStatus)
				{
					_onStatusChange("Reading history file...", (int)Stream.Position, m_iFileLength);
					iProcStatus = iProcStatus + 1;
				}

				string[] flds = curLine.Split(("\t").ToCharArray());

				if (curLine == "" || flds.Length == 0)
					continue;

				switch (flds[0])
				{
					// While skipping, nested S lines are ignored entirely, so nothing below an
					// unknown section is pushed.
					case "S":
						if (skipSection)
							continue;

						Transition trans = _findTransition(state.Peek().State, flds[1], ref lastTrans);
						// An S line without a matching transition starts skipping that section;
						// skipping ends at the first E line with the same name.
						if (trans == null)
						{
							skipSection = true;
							skipping	= flds[1];
							continue;
						}

						// The start handler runs before the new state is pushed and receives the
						// whole line's fields.
						if (trans.OnStartSection != null)
							trans.OnStartSection(flds);

						FSMState newState = new FSMState(trans.ToState, flds[1], trans.OnEndSection,
														       trans.OnSectionValue);
						state.Push(newState);
						break;

					case "E":
						if (skipSection)
						{
							if (flds[1] == skipping)
							{
								skipSection = false;
								skipping = "";
							}
							continue;
						}

						// An E line must close the innermost open section; its end handler runs
						// before the pop, while that state is still on top.
						if (state.Peek().Section != flds[1])
							throw (new Exception( String.Format("Invalid ending tag \"{0}\"", flds[1])));

						if (state.Peek().OnEndSection != null)
							state.Peek().OnEndSection(flds);

						state.Pop();
						break;

					case "V":
						// V lines go to the innermost section's value handler and are dropped
						// while skipping or when that section has none.
						if ((!skipSection) && (state.Peek().OnSectionValue != null))
							state.Peek().OnSectionValue(flds);
						break;

					// Lines with any other tag are ignored.
					default:
						continue;
				}
			}	// while (gLines)

			_onStatusChange("Finished loading history file");
		}

		/// <summary>
		/// A null array or a field index past the end returns the default; a present field is
		/// converted by Conversion.ToInt.
		/// </summary>
		private int _getImportValueInt(string[] p_oValues, int p_iValueField, int p_iDefault)
		{
			if (p_oValues == null || p_oValues.Length <= p_iValueField)
				return p_iDefault;

			return Bratalin.Data.Conversion.ToInt(p_oValues[p_iValueField]);
		}

		private double _getImportValueDouble(string[] p_oValues, int p_iValueField, double p_nDefault)
		{
			if (p_oValues == null || p_oValues.Length <= p_iValueField)
				return p_nDefault;

			return Bratalin.Data.Conversion.ToDouble(p_oValues[p_iValueField]);
		}

		private string _getImportValueString(string[] p_oValues, int p_iValueField, string p_sDefault)
		{
			if (p_oValues == null || p_oValues.Length <= p_iValueField)
				return p_sDefault;

			return p_oValues[p_iValueField];
		}


		/// <summary>
		/// Only the exact text 1 counts as true; any other present value is false.
		/// </summary>
		private bool _getImportValueBool(string[] p_oValues, int p_iValueField, bool p_bDefault)
		{
			if (p_oValues == null || p_oValues.Length <= p_iValueField)
				return p_bDefault;

			return (p_oValues[p_iValueField] == "1");
		}

		/// <summary>
		/// Parses with DateTime.Parse and returns the default on a parse failure as well as on a
		/// missing field.
		/// </summary>
		private DateTime _getImportValueDate(string[] p_oValues, int p_iValueField, DateTime p_dDefault)
		{
			if (p_oValues == null || p_oValues.Length <= p_iValueField)
				return p_dDefault;

			try
			{
				return DateTime.Parse(p_oValues[p_iValueField]);
			}
			catch
			{
				return p_dDefault;
			}
		}

		/// <summary>
		/// Reports the current stream position against m_iFileLength as set by _parseFile.
		/// </summary>
		private bool _onStatusChange(string p_sMessage)
		{
			return _onStatusChange(p_sMessage, (int)Stream.Position, m_iFileLength);
		}
		private bool _onStatusChange(string p_sMessage, int p_iValue, int p_iMaximum)
		{
			return _onStatusChange(p_sMessage, (long)p_iValue, (long)p_iMaximum);
		}
		/// <summary>
		/// All overloads end here; returns the subscriber's result, or false when nothing is
		/// subscribed.
		/// </summary>
		private bool _onStatusChange(string p_sMessage, long p_iValue, long p_iMaximum)
		{
			if (OnStatusChange != null)
				return OnStatusChange(p_sMessage, (int)p_iValue, (int)p_iMaximum);

			return false;
		}
	}
}
