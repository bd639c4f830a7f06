/*
 * Cleans addressee contact data in place. Names are trimmed. Each mail address is trimmed and each
 * phone number goes through PhonenumberNormalizer. Entries that end up null or empty are then
 * dropped from both lists.
 */
using TorderelConnectorService.Model;
using DE.Zalritec.Torderel.TorderelLib.Models;

namespace DE.Zalritec.Torderel.CommonLib.Normalization
{
    /// <summary>
    /// Normalizes phone numbers and email addresses to enable the correct display in lorreTix and matching in TORDEREL Connect
    /// </summary>
    public class WorkflowDataNormalizer
    {
        public static void Normalize(AddresseeModel addressee)
        {
            if (addressee == null) return;
            addressee.FirstName = addressee.FirstName?.Trim();
            addressee.Surname = addressee.Surname?.Trim();

            // MailAddresses and PhoneNumbers are indexed without null checks, so both lists must
            // exist; only the addressee itself may be null.
            for (int i = 0; i < addressee.MailAddresses.Count; i++)
            {
                addressee.MailAddresses[i] = NormalizeMailAddress(addressee.MailAddresses[i]);
            }
            addressee.MailAddresses.RemoveAll(item => string.IsNullOrEmpty(item));

            for (int i = 0; i < addressee.PhoneNumbers.Count; i++)
            {
                addressee.PhoneNumbers[i] = NormalizePhoneNumber(addressee.PhoneNumbers[i]);
            }
            addressee.PhoneNumbers.RemoveAll(item => string.IsNullOrEmpty(item));
        }

        public static string NormalizeMailAddress(string address)
        {
            if (address == null) return address;
            return address.Trim();
        }

        public static string NormalizePhoneNumber(string phoneNumber)
        {
            if (phoneNumber == null) return null;
            // Whatever PhonenumberNormalizer returns is stored as is; an empty result is removed
            // by the caller's RemoveAll.
            return PhonenumberNormalizer.Normalize(phoneNumber);
        }
        public static void Normalize(DocumentInfo documentInfo)
        {
        }
    }
}
