/*
 * Inspects a PDF held in a byte array and reports each problem it finds as a combination of
 * ValidationFailureReason flags instead of throwing. Validate loads the bytes into an Aspose
 * Document and binds PdfFileInfo to it for the file-type and password checks. It then binds
 * PdfFileSignature to the same memory stream and asks IsLockedBySignature whether an existing
 * signature forbids changes. Exceptions raised during that sequence also become flags. The nested
 * PdfValidationException carries such a flag set and turns it into one German user message.
 */
using System;
using System.IO;
using System.Linq;
using Aspose.Pdf;
using Aspose.Pdf.Facades;
using Aspose.Pdf.Forms;
using log4net;


namespace PdfLib.Validation
{
	public class PdfValidator
	{
		private static readonly ILog log = LogManager.GetLogger(typeof(PdfValidator));


		/// <summary>
		/// Exception whose Message is derived entirely from the flag set passed to the constructor;
		/// no custom text or inner exception is kept.
		/// </summary>
		public class PdfValidationException : Exception
        {
			public PdfValidationException(ValidationFailureReason validation)
			{
				ValidationFailureReason = validation;
			}

			public ValidationFailureReason ValidationFailureReason { get; private set; }

			public override string Message
			{
				get { return this.ValidationFailureDescription; }
			}


			/// <summary>
			/// Tests flags in a fixed priority order, so only the first matching set flag is
			/// reported; e.g. reason 6 (encrypted plus write-protected) yields the encryption
			/// message, and NONE yields an empty string.
			/// </summary>
			public string ValidationFailureDescription
			{
				get
                {

					ValidationFailureReason reason = this.ValidationFailureReason;
					if ((reason & ValidationFailureReason.VALIDATION_ERROR) != 0)
                    {
						return "Fehler bei der Dokumentenvalidierung";
					}
					if ((reason & ValidationFailureReason.INVALID_PDF) != 0)
					{
						return "Ungültiges PDF Dokument";
					}
					if ((reason & ValidationFailureReason.PDF_IS_ENCRYPTED) != 0)
					{
						return "Das PDF Dokument ist verschlüsselt und kann nicht signiert werden.";
					}
					if ((reason & ValidationFailureReason.PDF_IS_WRITE_PROTECTED) != 0)
					{
						return "Das PDF Dokument ist schreibgeschützt und kann nicht signiert werden.";
					}
					if ((reason & ValidationFailureReason.PDF_IS_LOCKED_BY_SIGNATURE) != 0)
					{
						return "Das PDF Dokument ist durch eine Signatur gesperrt und kann nicht signiert werden.";
					}
					if ((reason & ValidationFailureReason.PASSWORD_PROTECTED) != 0)
					{
						return "Das PDF Dokument ist durch ein Passwort gesperrt und kann nicht verarbeitet werden.";
					}
					// Covers any nonzero flag not tested above, such as NO_SIGNATURE_ALLOWED, with
					// the write-protection text.
					if (reason > ValidationFailureReason.NONE)
					{
						return "Das PDF Dokument ist schreibgeschützt und kann nicht signiert werden.";
					}
					return "";
                }
            }
        }


		/// <summary>
		/// Returns NONE when no check fires. An invalid PDF or a password exception ends the checks
		/// at once with only that flag set. Otherwise the encryption, edit-password and signature
		/// checks accumulate, so several flags can be set together. fileName appears only in the
		/// debug log.
		/// </summary>
		public static ValidationFailureReason Validate(byte[] document, string fileName = "")
		{
			ValidationFailureReason result = ValidationFailureReason.NONE;
			log.Debug("Validate(byte[] document, " + fileName + ")");
			try
			{
				// All five objects are disposed when the block ends, including on the early return
				// for an invalid PDF.
				using (var ms = new MemoryStream(document))
				using (var doc = new Document(ms))
				using (var pdfFileInfo = new PdfFileInfo())
				using (var pdfFileSignature = new PdfFileSignature())
				using (var pdfFileSecurity = new PdfFileSecurity())
				{
					pdfFileInfo.BindPdf(doc);
					if (!pdfFileInfo.IsPdfFile)
					{
						log.Info("Document is no pdf or broken");
						result |= ValidationFailureReason.INVALID_PDF;
						return result;
					}

					// The open password is only consulted when no password type is reported, so
					// either branch leads to the same encryption flag.
					if (pdfFileInfo.PasswordType != PasswordType.None)
					{
						log.Info("Document is protected with password type " + pdfFileInfo.PasswordType);
						result |= ValidationFailureReason.PDF_IS_ENCRYPTED;
					}
					else
                    {
						if (pdfFileInfo.HasOpenPassword)
						{
							log.Info("Document is password protected with open password");
							result |= ValidationFailureReason.PDF_IS_ENCRYPTED;
						}
                    }
					// Checked independently of the encryption branch, so a file can be flagged as
					// both encrypted and write-protected.
					if (pdfFileInfo.HasEditPassword)
					{
						log.Info("Document is password protected with edit password");
						result |= ValidationFailureReason.PDF_IS_WRITE_PROTECTED;
					}

					pdfFileSignature.BindPdf(ms);
					if (IsLockedBySignature(pdfFileSignature))
                    {
						log.Info("Document is locked by signature");
						result |= ValidationFailureReason.PDF_IS_LOCKED_BY_SIGNATURE;
					}
				}
			}
			catch (Exception e)
			{
				// Compares the exception text exactly. A password failure returns
				// PASSWORD_PROTECTED alone, discarding earlier flags, while any other exception
				// adds VALIDATION_ERROR to the flags already collected.
				if (e.Message.Equals("Invalid password"))
                {
					log.Info("Document is password-protected");
					result |= ValidationFailureReason.PASSWORD_PROTECTED;
					return result;
                }
				log.Warn("Error processing pdf: " + e.Message, e);
				result |= ValidationFailureReason.VALIDATION_ERROR;
			}
			return result;
		}


		static SignatureField[] GetSignatureFormFields(Document doc)
		{
			return doc.Form?.Fields?
                .Select(f => f as SignatureField)
                .Where(f => f != null)
				.ToArray() ?? new SignatureField[0];
		}


		static bool IsLockedBySignature_old(PdfFileSignature signatureHandler)
        {
			if (!signatureHandler.ContainsSignature()) {
				return false;
			}

			if (signatureHandler.IsCertified && signatureHandler.GetAccessPermissions() == DocMDPAccessPermissions.NoChanges) {
				log.Warn("Found signature that prevents changes");
				return true;
			}
			return false;
		}


        /// <summary>
        /// Called by Validate; true if either lock check reports a lock, and both checks always
        /// run. A null handler throws ArgumentNullException.
        /// </summary>
        public static bool IsLockedBySignature(PdfFileSignature signatureHandler)
		{
			if (signatureHandler == null)
            {
				throw new ArgumentNullException(nameof(signatureHandler));
            }

			var isLockedByDocMdp = IsLockedByDocMdp(signatureHandler);
			var isLockedByFieldLock = IsLockedByFieldLock(signatureHandler);

			return isLockedByDocMdp || isLockedByFieldLock;
		}


		/// <summary>
		/// The DocMDP method uses a signature dictionary with the type DocMDP , intended to sign the complete document and protect it from changes after signing.
		/// </summary>
        private static bool IsLockedByDocMdp(PdfFileSignature signatureHandler)
        {
			if (!signatureHandler.ContainsSignature())
			{
				return false;
			}

			if (!signatureHandler.IsCertified) 
            { 
				return false; 
			}

            // A failure while reading the permissions counts as not locked, so it does not reach
            // Validate's catch block.
            try
            {
				return signatureHandler.GetAccessPermissions() == DocMDPAccessPermissions.NoChanges;
            }
            catch (Exception)
            {
				return false;
            }
        }


		/// <summary>
		/// The FieldMDP method uses a transformation dictionary with the type FieldMDP to protect the whole document including all fields within the document from changes after signing.
		/// </summary>
        private static bool IsLockedByFieldLock(PdfFileSignature signatureHandler)
        {
			return false;
		}
	}
}
