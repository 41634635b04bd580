/*
 * Turns unencrypted report XML into Form objects, one per report page, whose rows are keyed by
 * item number and hold cells named by field. Two layouts are read: one with an AtrxReport root
 * that lists form page versions ahead of the report pages, and a Mac layout where each AtrxReport
 * names its form and holds pages directly. Each layout has an XmlDocument reader and a
 * forward-only XmlReader variant. All four methods are lazy iterators, so parsing and any
 * exception happen only as the result is enumerated.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace Bratalin.Validator.TransportProviders
{
	// ReSharper disable once InconsistentNaming
    public abstract class XmlTransportProviderBase : TransportProviderBase
    {
        protected XmlTransportProviderBase(string path, string ein, string aesKey)
            : base(path, ein, aesKey)
        {

        }

        /// <summary>
        /// The root must be AtrxReport. Versions come from Form/FrmPage, keyed case-insensitively
        /// by Name, so a repeated name throws from Dictionary.Add.
        /// </summary>
        public IEnumerable<Form> _createForm(XmlDocument doc)
        {
            if (doc.DocumentElement.Name != "AtrxReport")
            {
                throw new InvalidOperationException("Unencrypted document is invalid");
            }
            //retrieve versions
            var formVersions = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
            foreach (XmlElement fNode in doc.DocumentElement.SelectNodes("./Form/FrmPage"))
            {
                formVersions.Add(fNode.GetAttribute("Name"), fNode.GetAttribute("VersionID"));
            }
            foreach (XmlElement rNode in doc.DocumentElement.SelectNodes("./RptData/RptPage"))
            {

                string name = rNode.GetAttribute("FrmPage");
                // A page whose FrmPage has no recorded version throws KeyNotFoundException.
                var f = new Form(name, formVersions[name]);
                foreach (XmlElement fieldNode in rNode.SelectNodes("RptField"))
                {
                    // Asterisks are trimmed from both ends, so "*Amount*" becomes "Amount".
                    string fieldName = fieldNode.GetAttribute("Name").Trim('*');
                    // A missing or non-numeric ItemNum throws FormatException.
                    int itemNum = int.Parse(fieldNode.GetAttribute("ItemNum"));
                    string value = fieldNode.GetAttribute("Value");
                    // A row is created on the first field with that item number and starts with no
                    // cells.
                    if (!f.HasRow(itemNum))
                    {
                        f.AddRow(new FormRow(itemNum, new FormCell[0], f));
                    }
                    //set value
                    f.Rows[itemNum][fieldName] = new FormCell(value, fieldName);
                }
                yield return f;

            }
        }

        /// <summary>
        /// Reads the AtrxReport children of the root without checking the root's name. Each report
        /// gives one Form per RptPage, all sharing the report's form name, with an empty version
        /// and IsMac set.
        /// </summary>
        public IEnumerable<Form> _createMacForm(XmlDocument doc)
        {
            foreach (XmlElement atrxReport in doc.DocumentElement.SelectNodes("./AtrxReport"))
            {
                var nm = atrxReport.SelectSingleNode("./Form").Attributes["Name"].Value;
                // Replace removes every occurrence of "_Top_Pay", not only a trailing one.
                nm = nm.Replace("_Top_Pay", "");
                foreach (XmlElement rNode in atrxReport.SelectNodes("./RptPage"))
                {

                    var f = new Form(nm, "");
                    f.IsMac = true;
                    foreach (XmlElement fieldNode in rNode.SelectNodes("./RptField"))
                    {
                        string fieldName = fieldNode.GetAttribute("Name").Trim('*');
                        int itemNum = int.Parse(fieldNode.GetAttribute("ItemNum"));
                        string value = fieldNode.GetAttribute("Value");
                        if (!f.HasRow(itemNum))
                        {
                            f.AddRow(new FormRow(itemNum, new FormCell[0], f));
                        }
                        //set value
                        f.Rows[itemNum][fieldName] = new FormCell(value, fieldName);
                    }
                    yield return f;

                }
            }
        }


        /// <summary>
        /// Skips to the first start element, which must be AtrxReport, then visits every later
        /// start element whatever its nesting.
        /// </summary>
        public IEnumerable<Form> _createForm(XmlReader reader)
        {
            while (reader.Read())
            {
                if (reader.IsStartElement())
                {
                    if (reader.Name != "AtrxReport")
                        throw new InvalidOperationException("Unencrypted document is invalid");
                    break;
                }
            }
            var formVersions = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
            Form rform = null;
            // If nothing follows the root, this loop ends at once and yields no forms.
            while (reader.Read())
            {
                if (reader.IsStartElement())
                {
                    switch (reader.Name)
                    {
                        case "FrmPage":
                            formVersions.Add(reader["Name"], reader["VersionID"]);
                            break;
                        case "RptPage":
                            var fname = reader["FrmPage"];
                            // The version is looked up here, so each FrmPage must come before the
                            // RptPage that refers to it.
                            rform = new Form(fname, formVersions[fname]);
                            break;
                        case "RptField":
                            string fieldName = reader["Name"].Trim('*');
                            int itemNum = int.Parse(reader["ItemNum"]);
                            string value = reader["Value"];
                            // rform is only set by RptPage, so an RptField before any RptPage has
                            // no form to fill.
                            if (!rform.HasRow(itemNum))
                            {
                                rform.AddRow(new FormRow(itemNum, new FormCell[0], rform));
                            }
                            //set value
                            rform.Rows[itemNum][fieldName] = new FormCell(value, fieldName);
                            break;
                    }
                }
                else if (reader.Name=="RptPage")
                {
                    yield return rform;
                }
            }

            yield break;
        }

        /// <summary>
        /// Streaming Mac reader: the latest Form name applies to every following RptPage until
        /// another Form element appears.
        /// </summary>
        public IEnumerable<Form> _createMacForm(XmlReader reader)
        {
            Form rform = null;
            string instr = "";
            while (reader.Read())
            {
                if (reader.IsStartElement())
                {
                    switch (reader.Name)
                    {
                        case "Form":
                            instr = reader["Name"];
                            // A name ending in "_Top_Pay" loses those 8 characters, e.g. "ABCDEFG_Top_Pay"
                            // becomes "ABCDEFG", matching the suffix removal in the document reader.
                            if (instr.EndsWith("_Top_Pay"))
                            {
                                instr = instr.Substring(0, instr.Length - 8);
                            }
                            
                            break;
                        case "RptPage":
                            // Before any Form element has been read, the name is the empty string
                            // instance was given.
                            rform = new Form(instr, "");
                            rform.IsMac = true;
                            break;
                        case "RptField":
                            string fieldName = reader["Name"].Trim('*');
                            int itemNum = int.Parse(reader["ItemNum"]);
                            string value = reader["Value"];
                            if (!rform.HasRow(itemNum))
                            {
                                rform.AddRow(new FormRow(itemNum, new FormCell[0], rform));
                            }
                            //set value
                            rform.Rows[itemNum][fieldName] = new FormCell(value, fieldName);
                            break;
                    }
                }
                else if (reader.Name == "RptPage")
                {
                    yield return rform;
                }
            }

            yield break;
        }
    }
}
