/*
 * Deserialized license payload: license entries plus the issue time that CheckLicense checks.
 */
using System;
using System.Collections.Generic;
using DE.Zalritec.Torderel.CommonLib.Models.License;

namespace License.Model
{
   public class LorreTixLicenseResponse
   {
      public List<LicenseInformation> Licenses { get; set; } = new List<LicenseInformation>();
      public DateTime Timestamp { get; set; } = DateTime.Now;
   }
}
