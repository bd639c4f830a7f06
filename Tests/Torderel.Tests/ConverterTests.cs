/*
 * Tests DocToPdfConverter and TiffToPdfConverter: Word content is converted to PDF, form handling
 * depends on the parameters, and file extensions are matched. Inputs are a short RTF text and a
 * minimal DOCX built in memory with one text form field. The output is checked with PdfPig for
 * text and searched as raw bytes for PDF/A metadata.
 */
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Text;
using Converter;
using DE.Zalritec.Torderel.Converter;
using Xunit;

namespace Torderel.Tests
{
    public class ConverterTests
    {
        private static readonly byte[] Rtf = Encoding.ASCII.GetBytes(@"{\rtf1\ansi{\fonttbl{\f0 Helvetica;}}\f0\fs24 Hallo Welt\par}");

        /// <summary>A Word file with one text form field.</summary>
        private static byte[] DocxWithForm()
        {
            // The package holds a content-types part, the root relationships pointing at
            // word/document.xml, and a body with one FORMTEXT field whose value is "Wert".
            using (MemoryStream ms = new MemoryStream())
            {
                using (ZipArchive zip = new ZipArchive(ms, ZipArchiveMode.Create))
                {
                    void Part(string name, string xml)
                    {
                        using (StreamWriter w = new StreamWriter(zip.CreateEntry(name).Open()))
                        {
                            w.Write(xml);
                        }
                    }
                    Part("[Content_Types].xml", "<Types xmlns=\"http://schemas.openxmlformats.org/package/2006/content-types\"><Default Extension=\"rels\" ContentType=\"application/vnd.openxmlformats-package.relationships+xml\"/><Override PartName=\"/word/document.xml\" ContentType=\"application/vnd.openxmlformats-officedocument.wordprocessingml.document.main+xml\"/></Types>");
                    Part("_rels/.rels", "<Relationships xmlns=\"http://schemas.openxmlformats.org/package/2006/relationships\"><Relationship Id=\"rId1\" Type=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships/officeDocument\" Target=\"word/document.xml\"/></Relationships>");
                    Part("word/document.xml", "<w:document xmlns:w=\"http://schemas.openxmlformats.org/wordprocessingml/2006/main\"><w:body><w:p>"
                        + "<w:r><w:t xml:space=\"preserve\">Name: </w:t></w:r><w:r><w:fldChar w:fldCharType=\"begin\"><w:ffData><w:name w:val=\"Text1\"/><w:textInput/></w:ffData></w:fldChar></w:r>"
                        + "<w:r><w:instrText> FORMTEXT </w:instrText></w:r><w:r><w:fldChar w:fldCharType=\"separate\"/></w:r><w:r><w:t>Wert</w:t></w:r><w:r><w:fldChar w:fldCharType=\"end\"/></w:r>"
                        + "</w:p></w:body></w:document>");
                }
                // The archive has to be disposed first so that its central directory is written;
                // ToArray still works on the closed MemoryStream.
                return ms.ToArray();
            }
        }

        /// <summary>The converter works under de-DE; the test puts the thread culture back whatever it leaves.</summary>
        private static byte[] Convert(byte[] document, ConvertParameters parameters)
        {
            CultureInfo culture = CultureInfo.CurrentCulture;
            try
            {
                return new DocToPdfConverter().Convert(document, parameters);
            }
            finally
            {
                // Put back even when the converter throws, so a changed culture cannot leak into
                // later tests on the same thread.
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void DocToPdf_ConvertsAWordDocumentToPdf()
        {
            byte[] pdf = Convert(Rtf, new ConvertParameters());

            using (var doc = UglyToad.PdfPig.PdfDocument.Open(pdf))
            {
                Assert.Equal(1, doc.NumberOfPages);
                Assert.Contains("Hallo", doc.GetPage(1).Text);
                Assert.Contains("Welt", doc.GetPage(1).Text);
            }
        }

        [Fact]
        public void DocToPdf_GivesNothingForWhatIsNoDocument()
        {
            // Plain text that is no document format gives null rather than an exception.
            Assert.Null(Convert(Encoding.ASCII.GetBytes("Kein Dokument"), new ConvertParameters()));
        }

        // The user is asked only for a document with forms, no explicit choice and no PDF/A.
        [Theory]
        [InlineData(true, null, false, true)]
        [InlineData(true, true, false, false)]
        [InlineData(true, null, true, false)]
        [InlineData(false, null, false, false)]
        public void DocToPdf_AsksAboutFormsOnlyWhenItMatters(bool withForm, bool? convertForms, bool pdfA, bool asked)
        {
            bool queried = false;
            ConvertParameters parameters = new ConvertParameters
            {
                ConvertForms = convertForms,
                ConvertToPdfA = pdfA,
                ConvertFormQuery = () => queried = true,
            };

            // For the first row the form document, no choice and no PDF/A make the converter call
            // ConvertFormQuery; an explicit choice, PDF/A or a document without forms skip it.
            byte[] pdf = Convert(withForm ? DocxWithForm() : Rtf, parameters);

            Assert.Equal(asked, queried);
            // "pdfaid:part" is the PDF/A identification key in the XMP metadata, so it appears
            // only when PDF/A was requested.
            Assert.Equal(pdfA, Encoding.ASCII.GetString(pdf).Contains("pdfaid:part"));
        }

        [Theory]
        [InlineData("DOCX", true, false)]
        [InlineData("odt", true, false)]
        [InlineData("Tiff", false, true)]
        [InlineData("pdf", false, false)]
        [InlineData("", false, false)]
        [InlineData(null, false, false)]
        public void CanConvert_MatchesTheExtensionWithoutDotInAnyCase(string extension, bool word, bool tiff)
        {
            // Extensions are given without a dot and compared in any case; empty and null are
            // refused by both converters.
            Assert.Equal(word, new DocToPdfConverter().CanConvert(extension));
            Assert.Equal(tiff, new TiffToPdfConverter().CanConvert(extension));
        }
    }
}
