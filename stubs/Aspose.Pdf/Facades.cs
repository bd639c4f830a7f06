// Stand-in for Aspose.Pdf.Facades (paid, not served): file information (PDF or not, encryption,
// passwords) and signature reading/removal on the document structure through PDFsharp. A
// signature is a signature field (/FT /Sig) with a value (/V); its cryptography is not checked.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Aspose.Pdf.Forms;
using PdfSharp.Pdf;

namespace Aspose.Pdf.Facades
{
    public class PdfFileInfo : IDisposable
    {
        private bool ownDocument;

        public Document Document { get; private set; }

        public bool IsPdfFile => Document != null;

        public bool IsEncrypted => Document?.Encrypted == true;

        /// <summary>Set when the file cannot be opened without a password.</summary>
        public bool HasOpenPassword { get; private set; }

        /// <summary>Encrypted with an owner password other than the empty one.</summary>
        public bool HasEditPassword => IsEncrypted && Document.ReadOnly;

        /// <summary>The password the file was opened with (always the empty one).</summary>
        public PasswordType PasswordType => !IsEncrypted ? PasswordType.None : Document.ReadOnly ? PasswordType.User : PasswordType.Owner;

        /// <summary>A file that cannot be read as a PDF leaves IsPdfFile false.</summary>
        public void BindPdf(Stream input)
        {
            try
            {
                Document = new Document(input);
                ownDocument = true;
            }
            catch (UnauthorizedAccessException)
            {
                HasOpenPassword = true;
            }
            catch (Exception)
            {
            }
        }

        public void BindPdf(Document document)
        {
            Document = document;
        }

        public void Dispose()
        {
            if (ownDocument)
            {
                Document.Dispose();
            }
        }
    }

    public class PdfFileSecurity : IDisposable
    {
        public void Dispose()
        {
        }
    }

    public class PdfFileSignature : IDisposable
    {
        private Document document;
        private bool ownDocument;

        public PdfFileSignature()
        {
        }

        public PdfFileSignature(Document document)
        {
            BindPdf(document);
        }

        public void BindPdf(Stream input)
        {
            document = new Document(input);
            ownDocument = true;
        }

        public void BindPdf(Document document)
        {
            this.document = document;
        }

        /// <summary>Every signature counts as active.</summary>
        public IList<string> GetSignNames(bool onlyActive)
        {
            return Signatures(document.Read).Select(FullName).Distinct().ToList();
        }

        public bool ContainsSignature()
        {
            return GetSignNames(true).Count > 0;
        }

        /// <summary>A certification signature is the catalog's /Perms /DocMDP entry.</summary>
        public bool IsCertified => DocMdp() != null;

        public DocMDPAccessPermissions GetAccessPermissions()
        {
            PdfArray references = DocMdp()?.Elements.GetArray("/Reference")
                ?? throw new InvalidOperationException("The document is not certified");
            for (int i = 0; i < references.Elements.Count; i++)
            {
                PdfDictionary reference = references.Elements.GetDictionary(i);
                if (reference?.Elements.GetName("/TransformMethod") == "/DocMDP")
                {
                    PdfDictionary parameters = reference.Elements.GetDictionary("/TransformParams");
                    // /P defaults to 2 (form filling allowed)
                    return (DocMDPAccessPermissions)(parameters?.Elements.ContainsKey("/P") == true ? parameters.Elements.GetInteger("/P") : 2);
                }
            }
            throw new InvalidOperationException("The certification has no DocMDP transform");
        }

        /// <summary>Removes the signature field and its widgets.</summary>
        public void RemoveSignature(string signName)
        {
            PdfDocument pdf = document.Pdf;
            Remove(pdf.Internals.Catalog.Elements.GetDictionary("/AcroForm")?.Elements.GetArray("/Fields"), signName);
            foreach (PdfPage page in pdf.Pages)
            {
                Remove(page.Elements.GetArray("/Annots"), signName);
            }
        }

        public void Dispose()
        {
            if (ownDocument)
            {
                document.Dispose();
            }
        }

        private PdfDictionary DocMdp()
        {
            return document.Read.Internals.Catalog.Elements.GetDictionary("/Perms")?.Elements.GetDictionary("/DocMDP");
        }

        /// <summary>Signed fields and widgets from the form's field tree and from the pages' annotations.</summary>
        private static List<PdfDictionary> Signatures(PdfDocument pdf)
        {
            List<PdfDictionary> all = new List<PdfDictionary>();
            Collect(pdf.Internals.Catalog.Elements.GetDictionary("/AcroForm")?.Elements.GetArray("/Fields"), all);
            foreach (PdfPage page in pdf.Pages)
            {
                Collect(page.Elements.GetArray("/Annots"), all);
            }
            return all.Where(IsSigned).ToList();
        }

        private static void Collect(PdfArray items, List<PdfDictionary> all)
        {
            for (int i = 0; items != null && i < items.Elements.Count; i++)
            {
                PdfDictionary item = items.Elements.GetDictionary(i);
                if (item != null && !all.Contains(item))
                {
                    all.Add(item);
                    Collect(item.Elements.GetArray("/Kids"), all);
                }
            }
        }

        private static void Remove(PdfArray items, string signName)
        {
            for (int i = (items?.Elements.Count ?? 0) - 1; i >= 0; i--)
            {
                PdfDictionary item = items.Elements.GetDictionary(i);
                if (item != null && IsSigned(item) && FullName(item) == signName)
                {
                    items.Elements.RemoveAt(i);
                }
                else if (item != null)
                {
                    Remove(item.Elements.GetArray("/Kids"), signName);
                }
            }
        }

        private static bool IsSigned(PdfDictionary field)
        {
            return (Inherited(field, "/FT") as PdfName)?.Value == "/Sig" && Inherited(field, "/V") != null;
        }

        /// <summary>A field's entries may sit on its ancestors.</summary>
        private static PdfItem Inherited(PdfDictionary field, string key)
        {
            for (PdfDictionary d = field; d != null; d = d.Elements.GetDictionary("/Parent"))
            {
                if (d.Elements.ContainsKey(key))
                {
                    return d.Elements[key];
                }
            }
            return null;
        }

        /// <summary>The partial names (/T) from the root down, joined by dots.</summary>
        internal static string FullName(PdfDictionary field)
        {
            List<string> names = new List<string>();
            for (PdfDictionary d = field; d != null; d = d.Elements.GetDictionary("/Parent"))
            {
                if (d.Elements.ContainsKey("/T"))
                {
                    names.Insert(0, d.Elements.GetString("/T"));
                }
            }
            return string.Join(".", names);
        }
    }
}
