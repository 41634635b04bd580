using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using Bratalin.Forms.History.Readers;

namespace Bratalin.Validator.TransportProviders
{
    /// <summary>
    /// An AFH history file (*.afh) read by <see cref="AFHReader"/>: each data page becomes a form named
    /// after its form definition, each field a cell named by its data name in the row of its item
    /// index. With an AES key, the body after the file's header is decrypted by <see cref="AesDecryptReader"/>.
    /// </summary>
    public sealed class AfhFileTransportProvider : TransportProvider
    {
        private XmlDocument _header;
        private readonly List<Form> _forms = new List<Form>();
        private bool _loaded;

        public AfhFileTransportProvider(string path, string ein, string aesKey)
                : base(path, ein, aesKey)
        {
            if (!File.Exists(path) || !System.IO.Path.GetExtension(path).Equals(".afh", StringComparison.OrdinalIgnoreCase))
            {
                throw new UnsupportedTransportException(path, "Not an AFH history file");
            }
        }

        private void LoadForms()
        {
            var history = new AFHReader().Load(Path, string.IsNullOrEmpty(AesKey) ? null : new AesDecryptReader(AesKey));
            if (history == null)
            {
                throw new UnsupportedTransportException(Path, "No AtrxReport section in the history file.");
            }

            var definitions = history.Forms.Cast<Bratalin.Forms.Form>().ToArray();
            foreach (var page in history.DataPages.Values.OrderBy(p => p.PageNumber))
            {
                var definition = definitions[page.FormIndex];
                var form = new Form(definition.FormName, definition.FormVersion);
                foreach (var field in page.DataFields.Values)
                {
                    if (!form.HasRow(field.ItemIndex))
                    {
                        form.AddRow(new FormRow(field.ItemIndex, new FormCell[0], form));
                    }
                    form.Rows[field.ItemIndex][field.DataName] = new FormCell(field.DataValue, field.DataName);
                }
                _forms.Add(form);
            }
        }

        public override Transport Load()
        {
            if (!_loaded)
            {
                LoadForms();
                _loaded = true;
            }
            return new Transport(_forms, _header, this.Ein);
        }

        public override void SetHeader(string path)
        {
            _header = new XmlDocument();
            _header.Load(path);
        }
    }
}
