/*
 * Turns AtrxReport XML into forms, for two layouts (standard and Mac) and two inputs (a loaded
 * XmlDocument or a forward-only XmlReader). In the standard layout, FrmPage entries map page names
 * to version ids that become each form's Signature, and each RptPage becomes one form. In the Mac
 * layout, the Form element's Name with _Top_Pay removed names the pages after it, and Signature is
 * empty. Every RptField becomes a cell in the row numbered by its ItemNum, and the row is created
 * on first use. The readers are iterators, so nothing is parsed until the caller enumerates them.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace Bratalin.Validator.TransportProviders
{
    public abstract class XmlTransportProvider : TransportProvider
    {
        protected XmlTransportProvider(string path, string ein) : base(path, ein) { }
        /// <summary>
        /// Page names are matched ignoring case. A duplicate FrmPage name throws from
        /// Dictionary.Add, and an RptPage naming an unlisted page throws KeyNotFoundException.
        /// </summary>
        protected IEnumerable<Form> ReadForm(XmlDocument doc)
        {
            if (doc.DocumentElement.Name != "AtrxReport")
            {
                throw new InvalidOperationException("Unencrypted document is invalid");
            }

            var fvlist = new Dictionary<string,string>(StringComparer.InvariantCultureIgnoreCase);
            foreach (XmlElement fvpage in doc.DocumentElement.SelectNodes("./Form/FrmPage"))
            {
                fvlist.Add(fvpage.GetAttribute("Name"), fvpage.GetAttribute("VersionID"));
            }

            var rptPages = doc.DocumentElement.SelectNodes("./RptData/RptPage");
            foreach (XmlElement rpage in rptPages)
            {
                string formName = rpage.GetAttribute("FrmPage");
                Form form = new Form(formName, fvlist[formName]);

                foreach (XmlElement field in rpage.SelectNodes("RptField"))
                {
                    // Asterisks are trimmed from both ends of the field name, so "*Total*" becomes
                    // column Total.
                    string name = field.GetAttribute("Name").Trim('*');
                    // int.Parse throws on a missing or non-numeric ItemNum; the number is used
                    // directly as the row array index.
                    int itemNum = int.Parse(field.GetAttribute("ItemNum"));
                    string value = field.GetAttribute("Value");

                    if (!form.HasRow(itemNum))
                    {
                        form.AddRow(new FormRow(itemNum, new FormCell[0], form));
                    }
                    // A repeated field name in the same row keeps its first position but takes the
                    // new value.
                    form.Rows[itemNum][name] = new FormCell(value, name);
                }
                yield return form;
            }
        }

        /// <summary>
        /// Expects AtrxReport elements as children of the root; each RptPage inside a report yields
        /// its own form under that report's name.
        /// </summary>
        protected IEnumerable<Form> ReadMacForm(XmlDocument doc)
        {
            var rptPages =  doc.DocumentElement.SelectNodes("./AtrxReport");
            foreach (XmlElement reportDoc in rptPages)
            {
                string formName = ((XmlElement)reportDoc.SelectSingleNode("./Form")).Attributes["Name"].Value;
                // Replace removes _Top_Pay anywhere in the name, not only at the end.
                formName = formName.Replace("_Top_Pay", "");
                foreach(XmlElement rpage in reportDoc.SelectNodes("./RptPage")){
                    Form form = new Form(formName, "");
                    form.IsMac = true;
                    foreach (XmlElement field in rpage.SelectNodes("./RptField"))
                    {
                        string name = field.GetAttribute("Name").Trim('*');
                        int itemNum = int.Parse(field.GetAttribute("ItemNum"));
                        string value = field.GetAttribute("Value");

                        if (!form.HasRow(itemNum))
                        {
                            form.AddRow(new FormRow(itemNum, new FormCell[0], form));
                        }
                        form.Rows[itemNum][name] = new FormCell(value, name);
                    }
                    yield return form;
                }
                
            }
        }

        /// <summary>
        /// The first loop moves to the first start element and requires it to be AtrxReport. The
        /// second loop walks the rest in document order, so a FrmPage must come before the RptPage
        /// naming it, and each RptField must follow an RptPage.
        /// </summary>
        protected IEnumerable<Form> ReadForm(XmlReader reader)
        {
            while (reader.Read())
            {
                if(reader.IsStartElement())
                {
                    if (reader.Name != "AtrxReport")
                    {
                        throw new InvalidOperationException("Unencrypted document is invalid");
                    }
                    break;
                }
            }

            var fvlist = new Dictionary<string,string>(StringComparer.InvariantCultureIgnoreCase);
            Form form = null;

            // A non-start node named RptPage is its end tag, which yields the current form; a
            // self-closing <RptPage/> has no end tag and is not yielded.
            while(reader.Read())
            {
                if (reader.IsStartElement())
                {
                    switch (reader.Name)
                    {
                        case "FrmPage":
                            fvlist.Add(reader["Name"], reader["VersionID"]);
                            break;
                        case "RptPage":
                            string rptName = reader["FrmPage"];
                            form = new Form(rptName, fvlist[rptName]);
                            break;
                        case "RptField":

                            string name = reader["Name"].Trim('*');
                            int itemNum = int.Parse(reader["ItemNum"]);
                            string value = reader["Value"];

                            // form stays null until the first RptPage, so the layout must open a
                            // page before any field.
                            if (!form.HasRow(itemNum))
                            {
                                form.AddRow(new FormRow(itemNum, new FormCell[0], form));
                            }
                            form.Rows[itemNum][name] = new FormCell(value, name);
                            break;

                    }
                }
                else if(reader.Name == "RptPage")
                {
                    yield return form;
                }
            }
        }

        /// <summary>
        /// Each Form element sets the name for the RptPage elements after it; a page before any
        /// Form gets an empty name.
        /// </summary>
        protected IEnumerable<Form> ReadMacForm(XmlReader reader)
        {
            Form form = null;
            string formName = "";
            while (reader.Read())
            {
                if (reader.IsStartElement())
                {
                    switch (reader.Name)
                    {
                        case "Form":
                            formName = reader["Name"];
                            if (formName.EndsWith("_Top_Pay"))
                            {
                                // 8 is the length of "_Top_Pay", so "W2_Top_Pay" becomes "W2".
                                formName = formName.Substring(0, formName.Length - 8);
                            }
                            break;
                        case "RptPage":
                            form = new Form(formName, "");
                            form.IsMac = true;
                            break;
                        case "RptField":

                            string name = reader["Name"].Trim('*');
                            int itemNum = int.Parse(reader["ItemNum"]);
                            string value = reader["Value"];

                            if (!form.HasRow(itemNum))
                            {
                                form.AddRow(new FormRow(itemNum, new FormCell[0], form));
                            }
                            form.Rows[itemNum][name] = new FormCell(value, name);
                            break;
                    }
                }
                else if (reader.Name == "RptPage")
                {
                    yield return form;
                }
            }
        }
    }
}
