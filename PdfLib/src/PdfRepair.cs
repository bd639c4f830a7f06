/*
 * Decides whether a PDF byte array has a classic xref table split into several subsections, and if
 * so rewrites it through Aspose. CanRepair runs the checks once and caches the answer. Repair
 * calls it first and then saves the document again with xref gaps disallowed. Both the refusal and
 * any failure during saving are reported by returning null, not by throwing.
 */
using System;
using System.IO;
using System.Text;
using Aspose.Pdf;
using Aspose.Pdf.Facades;
using Aspose.Pdf.Sanitization;
using log4net;

namespace PdfLib
{
    public class PdfRepair
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(PdfRepair));

        private readonly byte[] pdf;
        /// <summary>
        /// Stays null until CanRepair first runs; after that it holds the answer for the lifetime
        /// of the instance.
        /// </summary>
        private bool? canRepairCache;

        public PdfRepair(byte[] pdf)
        {
            this.pdf = pdf ?? throw new ArgumentNullException(nameof(pdf));
        }

        public bool CanRepair()
        {
            if (!canRepairCache.HasValue)
            {
                canRepairCache = CanRepairInternal();
            }

            return canRepairCache.Value;
        }

        /// <summary>
        /// The checks run in a fixed order, and the first one that fails decides: not a PDF, xref
        /// stream present, encrypted, signed, no segmented classic xref, several revisions. Only a
        /// document that passes all six returns true.
        /// </summary>
        private bool CanRepairInternal()
        {
            using (MemoryStream ms = new MemoryStream(pdf))
            using (PdfFileInfo fileInfo = new PdfFileInfo())
            {
                fileInfo.BindPdf(ms);
                if (!fileInfo.IsPdfFile)
                {
                    return false;
                }

                if (PdfXrefLayoutAnalyzer.HasXrefStream(pdf))
                {
                    log.Debug("Document has XRef stream - no fix required");
                    return false;
                }

                if (fileInfo.IsEncrypted)
                {
                    log.Info("Document is encrypted - cannot be repaired");
                    return false;
                }

                if (IsSigned(fileInfo.Document))
                {
                    log.Info("Document is signed - cannot be repaired");
                    return false;
                }

                // A classic table with a single subsection needs no rewrite, so this is reported
                // as not repairable.
                if (!PdfXrefLayoutAnalyzer.HasSegmentedClassicXref(pdf))
                {
                    log.Debug("No fix required");
                    return false;
                }
                if (HasIncrementalUpdate(pdf))
                {
                    log.Info("Document has multiple revisions - cannot be repaired");
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// Scans for 'startxref' tokens; multiple matches indicate multiple document revisions.
        /// </summary>
        /// <param name="pdf">PDF binary data</param>
        /// <returns>True if the PDF contains multiple startxref sections (indicating incremental updates)</returns>
        public static bool HasIncrementalUpdate(byte[] pdf)
        {
            if (pdf == null || pdf.Length == 0)
            {
                return false;
            }

            int matchCount = 0;
            byte[] startXrefToken = Encoding.ASCII.GetBytes("startxref");
            int tokenLength = startXrefToken.Length;
            int patternProgress = 0;

            for (int index = 0; index < pdf.Length; index++)
            {
                if (pdf[index] == startXrefToken[patternProgress])
                {
                    patternProgress++;

                    if (patternProgress == tokenLength)
                    {
                        matchCount++;
                        if (matchCount > 1)
                        {
                            return true;
                        }
                        patternProgress = 0;
                    }
                }
                else
                {
                    patternProgress = pdf[index] == startXrefToken[0] ? 1 : 0;
                }
            }

            return false;
        }

        /// <summary>
        /// A SanitizationException is counted as signed, so a document that cannot be inspected
        /// this way is never repaired.
        /// </summary>
        private bool IsSigned(Document doc)
        {
            try
            {
                using (PdfFileSignature docSig = new PdfFileSignature())
                {
                    docSig.BindPdf(doc);
                    var names = docSig.GetSignNames(true);

                    return names != null && names.Count > 0;
                }
            }
            catch (SanitizationException ex)
            {
                // Eg. The xfdf metadata in a form has been removed - we cannot repair the document
                log.Debug(ex.Message, ex);
                return true;
            }
        }

        public byte[] Repair()
        {
            if (!CanRepair())
            {
                log.Warn("Document cannot be repaired");
                // Callers must check for null, which means the document was refused by the checks.
                return null;
            }

            try
            {
                using (MemoryStream inputStream = new MemoryStream(pdf))
                using (Document document = new Document(inputStream))
                using (MemoryStream outputStream = new MemoryStream())
                {
                    // Disallowing xref gaps before Save makes Aspose write the cross-reference
                    // table without gaps.
                    document.IsXrefGapsAllowed = false;
                    document.Save(outputStream);
                    return outputStream.ToArray();
                }
            }
            catch (Exception ex)
            {
                log.Warn("Document repair failed", ex);
                // Any exception while loading or saving is logged and turned into a null result,
                // the same as a refused document.
                return null;
            }
        }
    }

}
