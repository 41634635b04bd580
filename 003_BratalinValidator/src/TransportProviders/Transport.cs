/*
 * Holds the parsed shape of a transport. A Transport bundles forms with an optional header
 * document and an EIN. Each Form keeps its rows in an array indexed by row id, and each FormRow
 * keeps its cells in insertion order plus a map from column name to position. AddRow grows the
 * array on demand, so ids can leave null gaps and readers check HasRow before using Rows[id].
 * Cells are reached by 1-based position or by column name, and a row's IsEmpty stays true until a
 * cell with non-blank text arrives.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace Bratalin.Validator.TransportProviders
{
    public class Form
    {
        /// <summary>
        /// Slot index equals row id; ids never added are null slots.
        /// </summary>
        private FormRow[] _rows;

        public Form(string name, string signature)
        {
            Name = name;
            Signature = signature;
            // Starts as an empty array so HasRow and AddRow work before any row exists.
            Rows = new FormRow[0];
            
        }

        /// <summary>
        /// An id past the end of the array returns false instead of indexing out of range.
        /// </summary>
        public bool HasRow(int id)
        {
            if (id >= _rows.Length)
            {
                return false;
            }
            return _rows[id] != null;
        }

        /// <summary>
        /// Grows the array to exactly row.Id + 1: adding id 5 to a 2-slot array gives 6 slots, with
        /// the new slots 2 to 4 null. A row with an existing id replaces the old one, and a null
        /// row is ignored.
        /// </summary>
        public void AddRow(FormRow row)
        {
            if (row == null)
            {
                return;
            }
            if(row.Id >= _rows.Length)
            {
                Array.Resize(ref _rows, row.Id + 1);
            }
            _rows[row.Id] = row;
        }

        public string Name
        {
            get;
            set;
        }

        public string Signature
        {
            get;
            set;
        }

        /// <summary>
        /// Set to true by the Mac readers in XmlTransportProvider.
        /// </summary>
        public bool IsMac { get; set; }

        public FormRow[] Rows
        {
            get
            {
                return _rows;
            }
            set
            {
                _rows = value;
            }
        }
    }

    public class FormCell
    {
        public string Value
        {
            get;
            set;
        }

        public string ColumnName
        {
            get;
            set;
        }

        public FormCell(string val, string colName)
        {
            Value = val;
            ColumnName = colName;
        }

        public override string ToString()
        {
            return string.Format("{0}={1}",ColumnName,Value);
        }
    }

    public class FormRow
    {
        /// <summary>
        /// _cells keeps insertion order and _cellColumnMap maps each column name to its index in
        /// _cells, so the two must change together.
        /// </summary>
        private List<FormCell> _cells;
        private Dictionary<string, int> _cellColumnMap;

        public int Id
        {
            get;
            private set;
        }

        /// <summary>
        /// Equals _cells.Count; AddCell uses it as the new cell's index before incrementing it.
        /// </summary>
        public int Length
        {
            get;
            private set;
        }

        public string FormName
        {
            get;
            private set;
        }

        public Form Form
        {
            get;
            private set;
        }

        public bool IsEmpty
        {
            get;
            private set;
        }

        /// <summary>
        /// 1-based: row[1] is the first cell, and 0 or anything past Length throws from the list.
        /// </summary>
        public FormCell this[int index]
        {
            get
            {
                return _cells[index - 1];
            }
            set
            {
                _cells[index - 1] = value;
            }
        }

        /// <summary>
        /// An unknown name reads as null. Setting an unknown name appends the value under the
        /// value's own ColumnName; setting a known name replaces that cell in place, keeping its
        /// position.
        /// </summary>
        public FormCell this[string index]
        {
            get
            {
                if (_cellColumnMap.ContainsKey(index))
                {
                    return _cells[_cellColumnMap[index]];
                }
                else
                {
                    return null;
                }
            }
            set
            {
                if (!_cellColumnMap.ContainsKey(index))
                {
                    AddCell(value);
                }
                else
                {
                    _cells[_cellColumnMap[index]] = value;
                }
            }
        }

        /// <summary>
        /// Reads the cells once and sets IsEmpty false at the first cell whose trimmed value is
        /// non-empty. Two cells with the same ColumnName make Dictionary.Add throw, and form must
        /// not be null because its Name is read.
        /// </summary>
        public FormRow(int id, IEnumerable<FormCell> cells, Form form)
        {
            this.Id = id;
            _cellColumnMap = new Dictionary<string, int>();
            _cells = new List<FormCell>();
            IsEmpty = true;
            int i = 0;
            foreach (var cell in cells)
            {
                if(IsEmpty)
                {
                    if (!string.IsNullOrEmpty((cell.Value ?? "").Trim()))
                    {
                        IsEmpty = false;
                    }
                }
                _cells.Add(cell);
                _cellColumnMap.Add(cell.ColumnName, i);
                i++;
            }

            this.Length = _cells.Count;
            this.Form = form;
            // Copied once, so renaming the form later doesn't change this row's FormName.
            FormName = this.Form.Name;
        }

        public void AddCell(string name, string value)
        {
            AddCell(new FormCell(value, name));
        }

        /// <summary>
        /// A duplicate column name is ignored, so the first cell under that name is kept.
        /// </summary>
        public void AddCell(FormCell cell)
        {
            if (_cellColumnMap.ContainsKey(cell.ColumnName))
            {
                return;
            }
            _cellColumnMap.Add(cell.ColumnName, Length);
            Length++;
            _cells.Add(cell);
            // As in the constructor: a row with a non-blank cell isn't empty.
            if (!string.IsNullOrEmpty((cell.Value ?? "").Trim()))
            {
                IsEmpty = false;
            }
        }

        public bool HasCell(string name)
        {
            return _cellColumnMap.ContainsKey(name);
        }

        /// <summary>
        /// Output is a header line, one tab-indented name=value line per cell in insertion order,
        /// then a closing bracket.
        /// </summary>
        public override string ToString()
        {
            var buff = new System.Text.StringBuilder();
            buff.AppendLine("[ FormName = " + FormName);
            for (int i = 0; i < _cells.Count; i++)
            {
                buff.Append("\t\t");
                buff.Append(_cells[i].ColumnName);
                buff.Append("=");
                buff.Append(_cells[i].Value);
                buff.AppendLine();
            }
            buff.Append("\t]");
            return buff.ToString();
        }

        
    }

    public class Transport
    {
        public XmlDocument Header
        {
            get;
            set;
        }

        public string Ein
        {
            get;
            set;
        }

        public Form[] Forms
        {
            get;
            set;
        }

        public Transport(IEnumerable<Form> forms, XmlDocument header, string ein)
        {
            // Copies into a new array, so later additions to the source list don't appear in this
            // Transport.
            this.Forms = forms.ToArray();
            this.Header = header;
            this.Ein = ein;
        }
    }
}
