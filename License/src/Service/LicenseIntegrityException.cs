/*
 * Raised by CheckSignature when signature data is missing, fails to process or matches no public
 * key.
 */
using System;

namespace License.Service
{
   public class LicenseIntegrityException: Exception
   {
      public LicenseIntegrityException(string message) : base(message) { }
      public LicenseIntegrityException(string message, Exception innerException) : base(message, innerException) { }
   }
}
