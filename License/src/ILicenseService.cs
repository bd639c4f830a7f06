/*
 * Exposes the current license features and an update-in-progress flag with change notification,
 * plus background polling and a blocking on-demand update.
 */
using System.ComponentModel;
using DE.Zalritec.Torderel.CommonLib.Models.License;

namespace License
{
   public interface ILicenseService
   {
      LicenseCollection Features { get; set; }
      bool Updating { get; set; }
      event PropertyChangedEventHandler PropertyChanged;
      void StartPolling();
      void UpdateIfNecessary();
   }
}
