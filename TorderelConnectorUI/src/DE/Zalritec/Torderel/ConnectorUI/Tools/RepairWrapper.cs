/*
 * Applies the configured PDF repair policy to a document's bytes in place. RepairIfNecessary skips
 * files that are not PDFs and files that PdfRepair reports as not repairable. For ASK_USER it asks
 * the user once and then remembers the answer by switching the instance's behaviour to
 * FIX_SILENTLY or DONT_FIX, so one wrapper reused across documents asks at most once.
 */
using DE.Zalritec.Torderel.CommonLib.Models;
using DE.Zalritec.Torderel.CommonUI;
using DE.Zalritec.Torderel.Configuration;
using DE.Zalritec.Torderel.TorderelLib.Models;
using log4net;
using PdfLib;
using System;

namespace DE.Zalritec.Torderel.ConnectorUI.Tools
{
    public class RepairWrapper
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(RepairWrapper));
        private PdfFixBehaviour fixBehaviour;

        public RepairWrapper(SettingsModel settings)
        {
            fixBehaviour = settings.PdfFix.Value;
        }

        public RepairWrapper(PdfFixBehaviour fixBehaviour)
        {
            this.fixBehaviour = fixBehaviour;
        }

        public void RepairIfNecessary(DocumentInfo documentInfo)
        {
            if (fixBehaviour == PdfFixBehaviour.DONT_FIX)
            {
                return;
            }
            // The extension is compared without a leading dot and ignoring case, so "PDF" matches
            // but ".pdf" would not.
            if (documentInfo.FileExtension.Equals("pdf", StringComparison.InvariantCultureIgnoreCase))
            {
                PdfRepair pdfRepair = new PdfRepair(documentInfo.FileContent);
                if (pdfRepair.CanRepair())
                {
                    log.Info("Fixes available for document");
                    if (fixBehaviour == PdfFixBehaviour.ASK_USER)
                    {
                        log.Info("Querying user if repair should be tried");
                        bool confirmation =
                            UserDialogHelper.RepairDocumentQuery();
                        if (confirmation)
                        {
                            log.Info("Repair confirmed by user");
                            // Changing the field makes later calls on this instance repair without
                            // asking.
                            fixBehaviour = PdfFixBehaviour.FIX_SILENTLY;
                        }
                        else
                        {
                            log.Info("Repair not confirmed by user");
                            // A refusal also turns off repair for every later document handled by
                            // this instance, because the first check then returns early.
                            fixBehaviour = PdfFixBehaviour.DONT_FIX;
                            return;
                        }
                    }
                    log.Info("Fixing document");
                    byte[] repaired = pdfRepair.Repair();
                    if (repaired == null)
                    {
                        // A null result counts as failure, and the original content is kept.
                        log.Warn("Repair failed");
                        return;
                    }
                    // Only the content is replaced; the extension and other fields stay as they
                    // were.
                    documentInfo.FileContent = repaired;
                }
            }
        }
    }
}
