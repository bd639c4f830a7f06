/*
 * Provides static helpers that process PDFs through Aspose. Two helpers write their result to a
 * new temporary file and return it; the caller owns that file, and it is deleted if processing
 * throws. The other helpers flatten XFA forms to a standard form, detect XFA fields, optimise a
 * document, and join several documents into one PDF 1.7 with signatures removed. Every document is
 * opened from a byte array or a file path and disposed before the method returns.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Aspose.Pdf;
using Aspose.Pdf.Facades;
using Aspose.Pdf.Forms;
using Aspose.Pdf.Optimization;
using log4net;

namespace PdfLib
{
    public static class PdfTools
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(PdfTools));

        /// <summary>
        /// Setting the form type to Standard converts the form before saving; the returned temp
        /// file must be deleted by the caller.
        /// </summary>
        public static FileInfo ConvertToNormalForms(byte[] src)
        {
            log.Debug("ConvertToNormalForms(byte[] src)");
            FileInfo fi = new FileInfo(Path.GetTempFileName());
            try
            {
                using (MemoryStream ms = new MemoryStream(src))
                using (Document pdfDoc = new Document(ms))
                {
                    pdfDoc.Form.Type = FormType.Standard;
                    pdfDoc.Save(fi.FullName);
                }
            }
            catch
            {
                // The caller never gets the temp file when loading or conversion fails, so it is
                // deleted here.
                fi.Delete();
                throw;
            }

            return fi;
        }

        public static FileInfo ConvertToNewPdf(byte[] src)
        {
            log.Debug("ConvertToNewPdf(byte[] src)");
            FileInfo fi = new FileInfo(Path.GetTempFileName());
            // The source is written to the temp file first, and the processed document is later
            // saved over that same path.
            File.WriteAllBytes(fi.FullName, src);

            try
            {
                using (Document pdfDoc = new Document(fi.FullName))
                using (MemoryStream newMem = new MemoryStream())
                {
                    // Validate checks against the document's own format and writes its report into
                    // newMem.
                    pdfDoc.Validate(newMem, pdfDoc.PdfFormat);
                    Console.WriteLine(Encoding.Default.GetString(newMem.ToArray()));
                    pdfDoc.Repair();

                    PdfFileSignature signature = new PdfFileSignature(pdfDoc);
                    // Signatures are removed first. The loop below then deletes every annotation
                    // on every page, including links and comments, not only signature widgets.
                    foreach (var signatureName in signature.GetSignNames(true))
                    {
                        signature.RemoveSignature(signatureName);
                    }

                    foreach (var page in pdfDoc.Pages)
                    {
                        page.Annotations.Delete();
                    }

                    OptimizationOptions opt = new OptimizationOptions();
                    opt.AllowReusePageContent = true;
                    opt.LinkDuplcateStreams = false;
                    opt.RemoveUnusedObjects = true;
                    opt.RemoveUnusedStreams = true;
                    pdfDoc.OptimizeResources(opt);

                    using (MemoryStream ms = new MemoryStream())
                    {
                        // The conversion targets the document's current PdfFormat and logs into
                        // the in-memory stream instead of a file.
                        PdfFormatConversionOptions conversionOptions = new Aspose.Pdf.PdfFormatConversionOptions(pdfDoc.PdfFormat)
                        {
                            LogFileName = null,
                            LogStream = ms,
                            OptimizeFileSize = true
                        };

                        pdfDoc.Convert(conversionOptions);
                        // The form type is set after conversion, so the saved file carries a
                        // standard form.
                        pdfDoc.Form.Type = FormType.Standard;
                        pdfDoc.Save(fi.FullName);
                    }
                }
            }
            catch
            {
                // The caller never gets the temp file when loading or conversion fails, so it is
                // deleted here.
                fi.Delete();
                throw;
            }

            return fi;
        }

        public static bool ContainsXFAForms(FileInfo pdf)
        {
            log.Debug("ContainsXFAForms(" + pdf.FullName + ")");
            using (Document pdfDoc = new Document(pdf.FullName))
            {
                // The null-conditional chain makes a document without a form or without XFA return
                // false.
                string[] xfas = pdfDoc.Form?.XFA?.FieldNames;
                return xfas != null && xfas.Length > 0;
            }
        }

        public static byte[] Optimize(byte[] pdf)
        {
            using (MemoryStream ms = new MemoryStream(pdf))
            using (Document d = new Document(ms))
            {
                d.Optimize();

                MemoryStream outstream = new MemoryStream();
                d.Save(outstream);

                return outstream.ToArray();
            }
        }

        /// <summary>
        /// Copies the pages of every input, in array order, into a new empty document. Each source
        /// is disposed right after its pages are added. The result is converted to PDF 1.7, which
        /// throws with the conversion log written as a warning if conversion fails. Signatures are
        /// then removed, and the document is optimised and saved with xref gaps disallowed.
        /// </summary>
        public static byte[] Concatenate(byte[][] docs)
        {
            log.Info("Concatenating " + docs.Length + " documents");
            log.Debug("Concatenating docs");
            byte[] dst;
            using (Document newPdf = new Document())
            {
                foreach (byte[] t in docs)
                {
                    using (MemoryStream tmpStream = new MemoryStream(t))
                    using (Document tmpDoc = new Document(tmpStream))
                    {
                        newPdf.Pages.Add(tmpDoc.Pages);
                    }
                }

                using (MemoryStream output = new MemoryStream())
                using (MemoryStream logStream = new MemoryStream())
                using (PdfFileSignature sign = new PdfFileSignature(newPdf))
                {
                    PdfFormatConversionOptions options = new PdfFormatConversionOptions(PdfFormat.v_1_7)
                    {
                        LogStream = logStream,
                        LogFileName = null
                    };

                    if (!newPdf.Convert(options))
                    {
                        logStream.Flush();
                        // The conversion log is decoded with the platform default encoding before
                        // being logged.
                        string conversionLog = Encoding.Default.GetString(logStream.ToArray());
                        PdfTools.log.Warn(conversionLog);
                        throw new Exception("PDF conversion failed");
                    }
                    else
                    {
                        if (PdfTools.log.IsDebugEnabled)
                        {
                            logStream.Flush();
                            string conversionLog = Encoding.Default.GetString(logStream.ToArray());
                            PdfTools.log.Debug(conversionLog);
                        }
                    }

                    RemoveSignatures(sign);
                    newPdf.IsXrefGapsAllowed = false;
                    newPdf.Optimize();

                    newPdf.Save(output);

                    dst = output.ToArray();
                }
            }

            log.Info("Concatenating finished");
            return dst;
        }

        private static void RemoveSignatures(PdfFileSignature docSig)
        {
            // Names are read once up front, so removing signatures inside the loop does not change
            // the list being iterated.
            IList<string> signatureNames = docSig.GetSignNames(false);
            log.Debug(signatureNames.Count + " signatures identified");
            // remove all signatures and thereby broken annotation dictionaries
            foreach (string signatureName in signatureNames)
            {
                log.Info("Removing signature '" + signatureName + "'");
                docSig.RemoveSignature(signatureName);
            }
        }
    }

}
