// Stand-in for Aspose.Pdf.Forms (paid, not served): the document's AcroForm through PDFsharp.
// XFA forms are read for their field names only; making a form "Standard" drops the XFA part and
// keeps the AcroForm fields (no conversion of XFA-only forms).
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using PdfSharp.Pdf;

namespace Aspose.Pdf.Forms
{
    public enum DocMDPAccessPermissions { NoChanges = 1, FillingInForms = 2, AnnotationModification = 3 }

    public enum FormType { Standard }

    public class Form
    {
        private readonly Document document;

        internal Form(Document document)
        {
            this.document = document;
        }

        private PdfDictionary AcroForm => document.Read.Internals.Catalog.Elements.GetDictionary("/AcroForm");

        public FormType Type
        {
            set => document.Pdf.Internals.Catalog.Elements.GetDictionary("/AcroForm")?.Elements.Remove("/XFA");
        }

        public XFA XFA => AcroForm?.Elements.ContainsKey("/XFA") == true ? new XFA(AcroForm) : null;

        /// <summary>The top-level fields.</summary>
        public IEnumerable<Field> Fields
        {
            get
            {
                PdfArray fields = AcroForm?.Elements.GetArray("/Fields");
                for (int i = 0; fields != null && i < fields.Elements.Count; i++)
                {
                    PdfDictionary dictionary = fields.Elements.GetDictionary(i);
                    yield return dictionary?.Elements.GetName("/FT") == "/Sig" ? new SignatureField() : new Field();
                }
            }
        }
    }

    public class Field
    {
    }

    public class SignatureField : Field
    {
    }

    public class XFA
    {
        private readonly PdfDictionary acroForm;

        internal XFA(PdfDictionary acroForm)
        {
            this.acroForm = acroForm;
        }

        /// <summary>The name attributes of the field elements in all XFA packets.</summary>
        public string[] FieldNames
        {
            get
            {
                // /XFA is one stream or an array of packet names and streams.
                PdfArray packets = acroForm.Elements.GetArray("/XFA");
                IEnumerable<PdfDictionary> streams = packets != null
                    ? Enumerable.Range(0, packets.Elements.Count).Select(i => packets.Elements.GetDictionary(i))
                    : new[] { acroForm.Elements.GetDictionary("/XFA") };
                string xml = string.Concat(streams.Where(s => s?.Stream != null).Select(s => Encoding.UTF8.GetString(s.Stream.UnfilteredValue)));
                return Regex.Matches(xml, "<field\\b[^>]*?\\bname=\"([^\"]*)\"").Cast<Match>().Select(m => m.Groups[1].Value).ToArray();
            }
        }
    }
}
