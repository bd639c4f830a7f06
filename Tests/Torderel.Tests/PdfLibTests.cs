/*
 * Tests the PDF library's concatenation, signature box placement and sizing, placeholder
 * detection, xref repair and signability validation, all on PDFs built in memory. NewPdf writes
 * one page per text with a hand-made Helvetica content stream, Bytes serializes the document, and
 * Texts reads the pages back with PdfPig to check their content. Make turns a kind name into test
 * input: it adds passwords or a signature field through Sign, or rewrites the serialized bytes
 * with Segment and AddRevision to produce unusual xref layouts. The repair and validation theories
 * feed these kinds to PdfRepair and PdfValidator and assert what each one may and may not do with
 * them.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using DE.Zalritec.Torderel.TelbeLia.Signature;
using PdfLib;
using PdfLib.data;
using PdfLib.Validation;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using Xunit;

namespace Torderel.Tests
{
    public class PdfLibTests
    {
        /// <summary>
        /// Code page 28591 is ISO-8859-1, which maps each byte to exactly one char and back. This
        /// lets Segment and AddRevision edit the PDF bytes as a string and re-encode them unchanged
        /// apart from the edits.
        /// </summary>
        private static readonly Encoding Latin1 = Encoding.GetEncoding(28591);

        /// <summary>One page per text, written in Helvetica 12 at (300, 700).</summary>
        private static PdfDocument NewPdf(double width, double height, params string[] texts)
        {
            PdfDocument doc = new PdfDocument();
            foreach (string text in texts)
            {
                PdfPage page = doc.AddPage();
                page.Width = XUnit.FromPoint(width);
                page.Height = XUnit.FromPoint(height);
                // The font is registered as /F1 in the page resources so that the "/F1 12 Tf"
                // operator in the content stream can resolve it.
                PdfDictionary font = new PdfDictionary(doc);
                font.Elements["/Type"] = new PdfName("/Font");
                font.Elements["/Subtype"] = new PdfName("/Type1");
                font.Elements["/BaseFont"] = new PdfName("/Helvetica");
                PdfDictionary fonts = new PdfDictionary(doc);
                fonts.Elements["/F1"] = font;
                page.Resources.Elements["/Font"] = fonts;
                PdfDictionary content = new PdfDictionary(doc);
                // The text goes into a PDF literal string without escaping, so callers pass only
                // plain text without parentheses or backslashes.
                content.CreateStream(Encoding.ASCII.GetBytes("BT /F1 12 Tf 300 700 Td (" + text + ") Tj ET"));
                // The stream dictionary is added as an indirect object so that /Contents can hold
                // a reference to it.
                doc.Internals.AddObject(content);
                page.Elements["/Contents"] = content.Reference;
            }
            return doc;
        }

        private static byte[] Bytes(PdfDocument doc)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                // The false argument is closeStream, so ms stays open for ToArray.
                doc.Save(ms, false);
                return ms.ToArray();
            }
        }

        /// <summary>
        /// 595 x 842 points is A4 portrait.
        /// </summary>
        private static byte[] Pdf(params string[] texts) => Bytes(NewPdf(595, 842, texts));

        private static string[] Texts(byte[] pdf)
        {
            using (var doc = UglyToad.PdfPig.PdfDocument.Open(pdf))
            {
                // Returns one string per page, in page order, so tests can compare the result
                // directly with the texts they passed in.
                return doc.GetPages().Select(p => p.Text).ToArray();
            }
        }

        /// <summary>A signed signature field on page 1; with docMdp a certification allowing that much.</summary>
        private static void Sign(PdfDocument doc, int? docMdp)
        {
            // The value dictionary carries only /Type /Sig and no signature bytes. The tests need
            // a field that looks signed, not a signature that can be verified.
            PdfDictionary value = new PdfDictionary(doc);
            value.Elements["/Type"] = new PdfName("/Sig");
            doc.Internals.AddObject(value);
            PdfDictionary field = new PdfDictionary(doc);
            field.Elements["/FT"] = new PdfName("/Sig");
            field.Elements["/T"] = new PdfString("Signature1");
            field.Elements["/V"] = value.Reference;
            field.Elements["/Subtype"] = new PdfName("/Widget");
            // A zero-size rectangle gives the widget no visible area, while it still appears in
            // the page's /Annots.
            field.Elements["/Rect"] = new PdfArray(doc, new PdfInteger(0), new PdfInteger(0), new PdfInteger(0), new PdfInteger(0));
            doc.Internals.AddObject(field);
            doc.Pages[0].Elements["/Annots"] = new PdfArray(doc, field.Reference);
            PdfDictionary form = new PdfDictionary(doc);
            form.Elements["/Fields"] = new PdfArray(doc, field.Reference);
            // The field is listed both in the page annotations and in the AcroForm /Fields array,
            // so code that looks in either place finds it.
            doc.Internals.Catalog.Elements["/AcroForm"] = form;
            // With docMdp, the signature becomes a certification. A DocMDP transform reference
            // holding the permission level /P is attached to the value, and the catalog's /Perms
            // points at that same value. Make uses P 1 for "no changes" and P 2 for "forms
            // allowed".
            if (docMdp != null)
            {
                PdfDictionary parameters = new PdfDictionary(doc);
                parameters.Elements["/P"] = new PdfInteger(docMdp.Value);
                PdfDictionary reference = new PdfDictionary(doc);
                reference.Elements["/TransformMethod"] = new PdfName("/DocMDP");
                reference.Elements["/TransformParams"] = parameters;
                value.Elements["/Reference"] = new PdfArray(doc, reference);
                PdfDictionary perms = new PdfDictionary(doc);
                perms.Elements["/DocMDP"] = value.Reference;
                doc.Internals.Catalog.Elements["/Perms"] = perms;
            }
        }

        /// <summary>Splits the classic xref table "0 n" into the subsections "0 k" and "k n-k".</summary>
        private static byte[] Segment(byte[] pdf)
        {
            string s = Latin1.GetString(pdf);
            // The +1 skips the newline, so xref indexes the "x" of the keyword. LastIndexOf picks
            // the final table when there are several.
            int xref = s.LastIndexOf("\nxref\n0 ") + 1;
            int headerEnd = s.IndexOf('\n', xref + 5);
            // The seven characters skipped are "xref\n0 ". The rest of the header line, up to
            // headerEnd, is the entry count n.
            int n = int.Parse(s.Substring(xref + 7, headerEnd - xref - 7));
            int k = n / 2;
            // Each classic xref entry is exactly 20 bytes, so k * 20 cuts after k entries. For
            // example, n = 7 gives k = 3, the headers "0 3" and "3 4", and 60 bytes of entries in
            // the first subsection. The table keeps its start offset, so startxref and all object
            // offsets before it stay valid.
            return Latin1.GetBytes(s.Substring(0, xref) + "xref\n0 " + k + "\n" + s.Substring(headerEnd + 1, k * 20)
                + k + " " + (n - k) + "\n" + s.Substring(headerEnd + 1 + k * 20));
        }

        /// <summary>Adds a second revision repeating the last xref section.</summary>
        private static byte[] AddRevision(byte[] pdf)
        {
            string s = Latin1.GetString(pdf);
            int xref = s.LastIndexOf("\nxref\n") + 1;
            // The section runs from "xref" up to, but not including, "startxref", so it covers the
            // table and the trailer.
            string section = s.Substring(xref, s.LastIndexOf("startxref") - xref);
            // The copied trailer gets /Prev set to the old table's offset, which chains the new
            // revision to the first one. The new startxref is s.Length, which is exactly the
            // offset where the appended section begins.
            return Latin1.GetBytes(s + section.Replace("/Size", "/Prev " + xref + "/Size") + "startxref\n" + s.Length + "\n%%EOF\n");
        }

        private static byte[] Make(string kind)
        {
            // The "segmented " prefix is 10 characters long. Make recurses on the rest, so
            // "segmented signed" first builds a signed PDF and then splits its xref table.
            if (kind.StartsWith("segmented "))
            {
                return Segment(Make(kind.Substring(10)));
            }
            // Every kind except "no pdf" starts from a one-page document reading "Inhalt". Kinds
            // with no case, such as "plain", leave the switch unchanged.
            PdfDocument doc = NewPdf(595, 842, "Inhalt");
            switch (kind)
            {
                case "no pdf": return Encoding.ASCII.GetBytes("Kein PDF-Dokument, nur Text.");
                // The table is segmented before the revision is added, so the repeated section is
                // segmented as well.
                case "revisions": return AddRevision(Segment(Bytes(doc)));
                // Setting both passwords makes the file need a password to open. The next case
                // sets only the owner password, which encrypts the file without requiring a
                // password to open it.
                case "open password": doc.SecuritySettings.UserPassword = "u"; doc.SecuritySettings.OwnerPassword = "o"; break;
                case "owner password": doc.SecuritySettings.OwnerPassword = "o"; break;
                case "signed": Sign(doc, null); break;
                case "certified, no changes": Sign(doc, 1); break;
                case "certified, forms allowed": Sign(doc, 2); break;
            }
            return Bytes(doc);
        }

        [Fact]
        public void Concatenate_JoinsPagesInOrderAsPdf17KeepingTheirSizes()
        {
            // The first source is A4 and the second has two 420 x 595 pages, so the collector must
            // report each page's own size after joining.
            byte[] joined = PdfTools.Concatenate(new[] { Pdf("Eins"), Bytes(NewPdf(420, 595, "Zwei", "Drei")) });

            Assert.StartsWith("%PDF-1.7", Latin1.GetString(joined, 0, 8));
            Assert.Equal(new[] { "Eins", "Zwei", "Drei" }, Texts(joined));
            PdfPageDimensionCollector collector = new PdfPageDimensionCollector();
            using (var doc = new Aspose.Pdf.Document(new MemoryStream(joined)))
            {
                collector.Collect(doc);
            }
            // Formatting each entry as "page:widthxheight" lets one comparison check both order
            // and size.
            Assert.Equal(new[] { "1:595x842", "2:420x595", "3:420x595" }, collector.PageDimensions.Select(d => d.Page + ":" + d.Width + "x" + d.Height));
        }

        [Fact]
        public void Concatenate_DropsTheSourcesSignatures()
        {
            byte[] joined = PdfTools.Concatenate(new[] { Make("signed"), Pdf("Zwei") });

            using (PdfDocument doc = PdfReader.Open(new MemoryStream(joined), PdfDocumentOpenMode.Import))
            {
                // Pages without /Annots count as zero. The signed source's first page had the
                // signature widget, so this passes only if concatenation dropped it.
                Assert.All(doc.Pages.Cast<PdfPage>(), p => Assert.Equal(0, p.Elements.GetArray("/Annots")?.Elements.Count ?? 0));
            }
        }

        // An original box at (x, y), 200 x 20, on an A4 page; the box is 250 x 80, kept 7 pt inside the page.
        [Theory]
        [InlineData(100, 100, SignaturePosition.TOP_LEFT, 93, 47)]
        [InlineData(100, 100, SignaturePosition.MIDDLE_CENTER, 75, 70)]
        [InlineData(100, 100, SignaturePosition.BOTTOM_RIGHT, 57, 93)]
        [InlineData(10, 10, SignaturePosition.BOTTOM_LEFT, 7, 7)]
        [InlineData(500, 810, SignaturePosition.TOP_LEFT, 338, 755)]
        public void LocationHelper_PlacesTheBoxOnTheGridAroundTheText(double x, double y, SignaturePosition position, double expectedX, double expectedY)
        {
            // In the middle rows the box is centered on the text: 100 + 200/2 - 250/2 = 75 and 100
            // + 20/2 - 80/2 = 70. In the last row the box would cross the page edges, so the
            // expected values are the limits 595 - 250 - 7 = 338 and 842 - 80 - 7 = 755. With the
            // original at (10, 10), both coordinates stop at 7.
            PositionAndSize target = new PositionAndSize { Width = 250, Height = 80 };

            LocationHelper.Adjust(target, new PositionAndSize { X = x, Y = y, Width = 200, Height = 20 }, new PageDimension(1, 842, 595, 0), position);

            Assert.Equal(expectedX, target.X);
            Assert.Equal(expectedY, target.Y);
        }

        [Theory]
        [InlineData(300, 0, 310)]
        [InlineData(300, 260, 270)]
        [InlineData(100, 0, 250)]
        public void SizeHelper_PadsTheSizeButNotBelowTheMinimum(double width, double desired, double expected)
        {
            // Read together, the rows say three things. A desired width of 0 pads the current
            // width by 10 (300 becomes 310). A nonzero desired width is padded instead (260
            // becomes 270). A result under 250 is raised to 250 (100 becomes 250). In every row
            // the height 20 ends at 80.
            PositionAndSize size = new PositionAndSize { Width = width, Height = 20 };

            SizeHelper.Adjust(size, desired, 0);

            Assert.Equal(expected, size.Width);
            Assert.Equal(80, size.Height);
        }

        [Fact]
        public void Detect_TurnsEveryPlaceholderIntoABoxMeasuredFromTheTop()
        {
            // Detect takes a file path, so the bytes go through a temporary file that the finally
            // block removes.
            string file = Path.GetTempFileName();
            try
            {
                File.WriteAllBytes(file, Pdf("{{SIG}}", "Text", "{{SIG}}"));

                var found = new PdfCoordinateDetector().Detect(file, 250, 80, SignaturePosition.MIDDLE_CENTER, new List<string> { "{{SIG}}", "x" });

                // "x" (in "Text") is too short to be searched.
                var entry = Assert.Single(found);
                Assert.Equal("{{SIG}}", entry.Key);
                List<TextPosition> boxes = entry.Value;
                // Pages 1 and 3 carry the placeholder and page 2 does not, so exactly those two
                // boxes are expected.
                Assert.Equal(new[] { 1, 3 }, boxes.Select(b => b.Page));
                foreach (TextPosition box in boxes)
                {
                    PositionAndSize text = box.OriginalPositionAndSize;
                    // The text was drawn at (300, 700). The ranges allow a few points between the
                    // Td origin and the glyph box that was measured.
                    Assert.InRange(text.X, 299, 303);
                    Assert.InRange(text.Y, 695, 701);
                    Assert.Equal(250, box.PositionAndSize.Width);
                    Assert.Equal(80, box.PositionAndSize.Height);
                    Assert.Equal(text.X + text.Width / 2 - 125, box.PositionAndSize.X, 3);
                    // The expected Y flips the centered box from a bottom-up origin to a top-down
                    // one: page height 842, minus the box height, minus the bottom-up Y of the box
                    // centered on the text.
                    Assert.Equal(842 - 80 - (text.Y + text.Height / 2 - 40), box.PositionAndSize.Y, 3);
                }
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void Detect_WithRegexGroupsByFoundTextAndSizesToTheField()
        {
            string file = Path.GetTempFileName();
            try
            {
                File.WriteAllBytes(file, Pdf("Test-1-xxx", "Test-22-xxx", "Test-1-xxx"));
                // With YAxisStartsAtTop false, coordinates stay bottom-up, so the box's Y is the
                // text's Y minus the 7 pt margin, with no flip.
                PdfCoordinateDetector detector = new PdfCoordinateDetector { UseRegex = true, AdjustSizeToField = true, YAxisStartsAtTop = false };

                var found = detector.Detect(file, 300, 20, SignaturePosition.BOTTOM_LEFT, new List<string> { "Test-\\d+-xxx" });

                // With regex enabled, results are keyed by the matched text rather than by the
                // pattern, so both "Test-1-xxx" pages share one key.
                Assert.Equal(new[] { "Test-1-xxx:1,3", "Test-22-xxx:2" }, found.OrderBy(f => f.Key).Select(f => f.Key + ":" + string.Join(",", f.Value.Select(b => b.Page))));
                TextPosition box = found["Test-22-xxx"].Single();
                // With AdjustSizeToField, the requested 300 x 20 comes out as in SizeHelper's
                // first row: 310 x 80.
                Assert.Equal(310, box.PositionAndSize.Width);
                Assert.Equal(80, box.PositionAndSize.Height);
                Assert.Equal(box.OriginalPositionAndSize.Y - 7, box.PositionAndSize.Y, 3);
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void Repair_WritesASegmentedXrefTableAsOne()
        {
            byte[] broken = Make("segmented plain");
            Assert.True(PdfXrefLayoutAnalyzer.HasSegmentedClassicXref(broken));
            PdfRepair repair = new PdfRepair(broken);

            Assert.True(repair.CanRepair());
            byte[] repaired = repair.Repair();

            Assert.False(PdfXrefLayoutAnalyzer.HasSegmentedClassicXref(repaired));
            // The repaired file uses one classic table, not an xref stream.
            Assert.False(PdfXrefLayoutAnalyzer.HasXrefStream(repaired));
            Assert.Equal(new[] { "Inhalt" }, Texts(repaired));
        }

        [Theory]
        [InlineData("plain")]
        [InlineData("no pdf")]
        [InlineData("segmented owner password")]
        [InlineData("segmented signed")]
        [InlineData("revisions")]
        public void Repair_LeavesAloneWhatItMustNotTouch(string kind)
        {
            // Two of these rows still have a split table (the owner-password and signed files),
            // yet CanRepair must refuse them. For every row, Repair returns null instead of bytes.
            PdfRepair repair = new PdfRepair(Make(kind));

            Assert.False(repair.CanRepair());
            Assert.Null(repair.Repair());
        }

        [Theory]
        [InlineData("plain", ValidationFailureReason.NONE, "")]
        [InlineData("signed", ValidationFailureReason.NONE, "")]
        [InlineData("certified, forms allowed", ValidationFailureReason.NONE, "")]
        [InlineData("certified, no changes", ValidationFailureReason.PDF_IS_LOCKED_BY_SIGNATURE, "durch eine Signatur gesperrt")]
        [InlineData("open password", ValidationFailureReason.PASSWORD_PROTECTED, "durch ein Passwort gesperrt")]
        [InlineData("owner password", ValidationFailureReason.PDF_IS_ENCRYPTED | ValidationFailureReason.PDF_IS_WRITE_PROTECTED, "verschlüsselt")]
        [InlineData("no pdf", ValidationFailureReason.VALIDATION_ERROR, "Fehler bei der Dokumentenvalidierung")]
        public void Validate_ReportsWhyAPdfCannotBeSigned(string kind, ValidationFailureReason expected, string message)
        {
            // The result is a flags value. An owner-password file reports encrypted and
            // write-protected together, and a certification with P 2 still passes while P 1 locks
            // the file.
            ValidationFailureReason result = PdfValidator.Validate(Make(kind), kind + ".pdf");

            Assert.Equal(expected, result);
            // The message is built from the reason alone. In rows expecting NONE the expected text
            // is empty, which any message contains.
            Assert.Contains(message, new PdfValidator.PdfValidationException(result).Message);
        }
    }
}
