/*
 * Finds placeholder text in a PDF through an Aspose TextFragmentAbsorber and turns each match into
 * a signature field rectangle. The inner Detect first collects page dimensions, then searches
 * every page once per placeholder and groups matches by the text actually found. It optionally
 * blanks the matched text. Each position is then resized to the requested size and moved relative
 * to the found text by LocationHelper according to the SignaturePosition. When YAxisStartsAtTop is
 * set, Y is finally flipped to a top-based origin. The public path-based overload opens the file,
 * delegates, and writes the file back only when text was removed.
 */
using log4net;
using Aspose.Pdf;
using Aspose.Pdf.Text;
using PdfLib.data;
using System.Collections.Generic;
using System.IO;
using System;
using System.Linq;
using DE.Zalritec.Torderel.TelbeLia.Signature;

namespace PdfLib
{
    public class PdfCoordinateDetector
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(PdfCoordinateDetector));

        /// <summary>
        /// If true, the placeholder texts will be removed from the document.
        /// This property has to be set <b>before</b> <see cref="Detect(pdfDocument, ...)"/> is called.
        /// </summary>
        public bool RemoveText { get; set; }

        /// <summary>
        /// If true, the placeholders are identified by regex expressions instead of the raw placeholder text.
        /// This property has to be set <b>before</b> <see cref="Detect(pdfDocument, ...)"/> is called.
        /// </summary>
        public bool UseRegex { get; set; }

        /// <summary>
        /// When true, the requested size is a minimum and a box never becomes smaller than the text
        /// found; when false, the box gets exactly the requested width and height.
        /// </summary>
        public bool AdjustSizeToField { get; set; }

        /// <summary>
        /// if true (default), the Y-Axis begins at the top of the document rather than at the bottom (iText and conform)
        /// </summary>
        public bool YAxisStartsAtTop { get; set; } = true;

        /// <summary>
        /// PageHeights-Collection of all Pages of this Document. Available after the last call of <see cref="Detect(pdfDocument, ...)"/>.
        /// </summary>
        public PdfPageDimensionCollector PdfPageDimensionCollector { get; private set; } = new PdfPageDimensionCollector();

        /// <summary>
        /// A static constructor runs once before the type is first used, so the Aspose license is
        /// applied before any document is processed. The ?? Stream.Null lets the reader be created
        /// even when the embedded resource is absent.
        /// </summary>
        static PdfCoordinateDetector()
        {
            var s = new System.IO.StreamReader(System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("PdfLib.license.Aspose.PDF.NET.lic") ?? Stream.Null);

            var licStream = new MemoryStream(System.Text.Encoding.ASCII.GetBytes(s.ReadToEnd()));
            Aspose.Pdf.License l = new Aspose.Pdf.License();
            l.SetLicense(licStream);
        }

        public PdfCoordinateDetector()
        {
        }

        public Dictionary<string, List<TextPosition>> Detect(
            string pdfDocumentName,
            int desiredWidth,
            int desiredHeight,
            SignaturePosition signaturePosition,
            List<string> placeholders
        )
        {
            if (log.IsDebugEnabled)
            {
                log.Debug(string.Format("Detect({0},{1}, {2}, {3}, {4})",
                    pdfDocumentName, desiredWidth, desiredHeight, signaturePosition,
                    String.Join(", ", placeholders)
                ));
            }

            Dictionary<string, List<TextPosition>> fields;
            // The file is saved back to its own path only when RemoveText is set, since only then
            // has the document been changed.
            using (Document pdfDocument = new Document(pdfDocumentName))
            {
                fields = Detect(pdfDocument, desiredWidth, desiredHeight, signaturePosition, placeholders);
                if (this.RemoveText)
                {
                    pdfDocument.Save(pdfDocumentName);
                }
            }

            if (fields == null || fields.Count == 0)
            {
                log.Info("no placeholders detected");
            }
            else
            {
                log.Info("Detected " + fields.Count + " placeholders: " + string.Join(", ", fields.Keys));
            }

            return fields;
        }

        internal Dictionary<string, List<TextPosition>> Detect(
            Document pdfDocument,
            int desiredWidth,
            int desiredHeight,
            SignaturePosition signaturePosition,
            List<string> placeholders
        )
        {
            Dictionary<string, List<TextPosition>> results = new Dictionary<string, List<TextPosition>>();

            // Page dimensions are gathered before searching because the size and location steps
            // below look them up by page for every match.
            PdfPageDimensionCollector?.Collect(pdfDocument);
            foreach (var placeholder in placeholders)
            {
                log.Debug("Detecting placeholder " + placeholder);
                // Null, empty and one-character placeholders are skipped and produce no entries.
                if (string.IsNullOrEmpty(placeholder) || placeholder.Length < 2)
                {
                    continue;
                }

                TextSearchOptions searchOptions = new TextSearchOptions(UseRegex);
                // A new absorber is created for each placeholder, so every placeholder causes a
                // full pass over all pages.
                TextFragmentAbsorber markerAbsorber = new TextFragmentAbsorber(placeholder, searchOptions);

                pdfDocument.Pages.Accept(markerAbsorber);

                foreach (TextFragment t in markerAbsorber.TextFragments)
                {
                    log.Debug("Detected '" + placeholder + "': " + t.Position);

                    // Group results by actual text found instead of the regex
                    if (!results.TryGetValue(t.Text, out List<TextPosition> lst))
                    {
                        lst = new List<TextPosition>();
                        // Two different patterns matching the same text both append to the one
                        // list under that text, so a list can hold several positions.
                        results.Add(t.Text, lst);
                    }

                    lst.Add(new TextPosition(t));
                }

                if (RemoveText)
                {
                    log.Info("Removing '" + placeholder + "' from document");
                    // ReplaceAdjustment.None keeps the surrounding text from shifting when a
                    // fragment becomes empty. Blanking happens after the positions were recorded,
                    // so the stored positions reflect the original text.
                    markerAbsorber.TextReplaceOptions.ReplaceAdjustmentAction = Aspose.Pdf.Text.TextReplaceOptions.ReplaceAdjustment.None;
                    markerAbsorber.TextFragments.ToList().ForEach(tf => tf.Text = string.Empty);
                }
            }

            log.Info("Adjusting positions");
            // Adjust size and location of each detected position
            foreach (var kvp in results)
            {
                if (kvp.Value == null)
                {
                    continue;
                }

                foreach (TextPosition t in kvp.Value)
                {
                    if (AdjustSizeToField)
                    {
                        double newWidth = desiredWidth;
                        double newHeight = desiredHeight;

                        // adjust signature fields to ensure we don't resize the placeholders found in the document
                        newWidth = Math.Max(newWidth, t.OriginalPositionAndSize.Width);
                        // Example: with a requested 250 by 80 and found text 300 wide and 12 high,
                        // the box becomes 300 by 80.
                        newHeight = Math.Max(newHeight, t.OriginalPositionAndSize.Height);

                        SizeHelper.Adjust(t.PositionAndSize, newWidth, newHeight);
                    }
                    else
                    {
                        t.PositionAndSize.Width = desiredWidth;
                        t.PositionAndSize.Height = desiredHeight;
                    }

                    // LocationHelper runs before the Y flip below, so it works on the coordinates
                    // as reported for the page, with Y counted from the bottom.
                    LocationHelper.Adjust(t.PositionAndSize, t.OriginalPositionAndSize, PdfPageDimensionCollector.PageDimensions[t.Page], signaturePosition);
                }
            }

            // Transform coordinates to iText-Coordinate-System:
            // Y = pageHeight - boxHeight - Y
            if (YAxisStartsAtTop)
            {
                foreach (var kvp in results)
                {
                    if (kvp.Value == null)
                    {
                        continue;
                    }

                    foreach (TextPosition t in kvp.Value)
                    {
                        PageDimension pageDimension = PdfPageDimensionCollector.PageDimensions[t.Page];
                        // Example: page height 842, box height 80, Y 100 gives 842 minus 80 minus
                        // 100, so Y becomes 662 from the top.
                        t.PositionAndSize.Y = (pageDimension.Height - t.PositionAndSize.Height) - t.PositionAndSize.Y;
                    }
                }
            }

            log.Info("Placeholder detection finished");
            return results;
        }
    }

}
