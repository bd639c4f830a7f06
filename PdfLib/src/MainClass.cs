/*
 * Runs a manual check of placeholder detection: Main runs Test once for every SignaturePosition
 * value, each into its own output file. Test loads a sample PDF and detects a fixed set of regex
 * placeholders with a 250 by 80 target size. It saves the document and reopens the saved file. For
 * each detected position it draws a thin rectangle outline in a random colour on the matching
 * page, so the computed signature boxes can be inspected visually.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Aspose.Pdf;
using Aspose.Pdf.Drawing;
using PdfLib.data;
using DE.Zalritec.Torderel.TelbeLia.Signature;

namespace PdfLib
{
    public class MainClass
    {

        public static void Main(string[] args)
        {
            // The tick count makes the file names of separate runs differ, so earlier outputs are
            // not overwritten.
            string fileBase = "./test_" + DateTime.Now.Ticks;

            foreach (SignaturePosition pos in Enum.GetValues(typeof(SignaturePosition)))
            {
                // Example: with a base of ./test_123 and a member named Left, the output is
                // ./test_123_Left.pdf.
                Test(fileBase + "_" + pos.ToString() + ".pdf", false, pos);
            }
        }

        public static void Test(string filename, bool removeText, SignaturePosition signaturePosition)
        {
            // The path is relative to the working directory, so this only finds the sample when
            // run from the expected build output folder.
            byte[] src = File.ReadAllBytes(new FileInfo("../../../testdata/pdf/lorem.pdf").FullName);
            PdfCoordinateDetector detector = new PdfCoordinateDetector()
            {
                UseRegex = true,
                RemoveText = removeText,
            };

            Dictionary<string, List<TextPosition>> dictionary;
            PdfPageDimensionCollector dimensions;
            Document doc;
            using (MemoryStream ms = new MemoryStream(src))
            using (Document pdfDoc = new Document(ms))
            {
                // Because UseRegex is set, each entry is a regular expression; "pede\\." escapes
                // the dot so only a literal "pede." matches. The result is keyed by the text
                // actually found, not by the pattern.
                dictionary = detector.Detect(pdfDoc, 250, 80, signaturePosition,
                    new List<string> { "Test-\\d+-xxx", "pede\\.", "Maecenas", "Lorem", "ipsum", "LOOOOOOOOOOOOOOOOOOOOOOOOOOOOOOOOOOOOOOOOOOOOONG" });

                // The document is saved inside the using block so that any text blanked by the
                // detector is written out before the stream is disposed.
                pdfDoc.Save(filename);
            }

            // The dimensions are read after Detect because Detect fills the collector for the
            // document it scanned.
            dimensions = detector.PdfPageDimensionCollector;

            doc = new Document(filename);

            foreach (string text in dictionary.Keys)
            {
                foreach (TextPosition t in dictionary[text])
                {
                    // adjust size!
                    SizeHelper.Adjust(t.PositionAndSize);
                    // t.Page indexes both the collected page dimensions and doc.Pages, so both
                    // must use the same page numbering.
                    LocationHelper.Adjust(t.PositionAndSize, t.OriginalPositionAndSize, dimensions.PageDimensions[t.Page], signaturePosition);

                    PositionAndSize positionAndSize = t.PositionAndSize;

                    // draw rectangle onto page
                    Page pageForEdit = doc.Pages[t.Page];
                    // With zero margins and a Graph as large as the page, the rectangle
                    // coordinates are taken within a canvas that covers the whole page.
                    pageForEdit.PageInfo.Margin = new MarginInfo(0, 0, 0, 0);
                    Graph gr = new Graph((float)pageForEdit.PageInfo.Width, (float)pageForEdit.PageInfo.Height);
                    gr.IsChangePosition = false;
                    pageForEdit.Paragraphs.Add(gr);
                    Aspose.Pdf.Drawing.Rectangle rect = new Aspose.Pdf.Drawing.Rectangle((float)positionAndSize.X, (float)positionAndSize.Y, (float)positionAndSize.Width, (float)positionAndSize.Height);
                    rect.GraphInfo.Color = RandomColor();
                    rect.GraphInfo.LineWidth = 0.1f;
                    rect.GraphInfo.FillColor = Aspose.Pdf.Color.Transparent;
                    gr.Shapes.Add(rect);
                }
            }

            // write to file
            doc.Save(filename);
            // The document is disposed only after the final save, so every rectangle added in the
            // loop is written first.
            doc.Dispose();
        }

        private static readonly Random random = new Random();
        private static Aspose.Pdf.Color RandomColor()
        {
            const int minColor = 50;
            const int maxColor = 256;

            // Random.Next excludes the upper bound, so each channel falls in 50 to 255; no channel
            // is ever below 50.
            return Aspose.Pdf.Color.FromArgb(random.Next(minColor, maxColor), random.Next(minColor, maxColor), random.Next(minColor, maxColor));
        }
    }
}
