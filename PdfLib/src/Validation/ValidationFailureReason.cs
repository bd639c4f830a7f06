/*
 * Defines bit flags so that Validate can report several failures in one value, and callers test
 * each flag with a bitwise AND.
 */
using System;

namespace PdfLib.Validation
{
	[Flags]
	public enum ValidationFailureReason
	{
		NONE = 0,
		VALIDATION_ERROR = 1 << 0,
		PDF_IS_ENCRYPTED = 1 << 1,
		PDF_IS_WRITE_PROTECTED = 1 << 2,
		INVALID_PDF = 1 << 3,

		PDF_IS_LOCKED_BY_SIGNATURE = 1 << 4,
        NO_SIGNATURE_ALLOWED = 1 << 5,  // not in use

        PASSWORD_PROTECTED = 1 << 6,
	}
}
