/*
 * Pins small CommonLib helpers to fixed inputs and outputs: list splitting, enum lookup by
 * description, filename sanitising and extension splitting, registry entry escaping, identifier
 * generation from user and tenant context, LorreTix filename validation and phone number
 * normalisation to E.164. The tests are independent except that the identifier test sets the
 * static CurrentContext ids and clears them back to null.
 */
using System.Collections.Generic;
using DE.Zalritec.Torderel.CommonLib;
using DE.Zalritec.Torderel.CommonLib.helpers;
using DE.Zalritec.Torderel.CommonLib.Models;
using DE.Zalritec.Torderel.CommonLib.Normalization;
using DE.Zalritec.Torderel.TelbeLia.Signature;
using Xunit;

namespace Torderel.Tests
{
    public class CommonLibTests
    {
        [Fact]
        public void ToolsSplitListsAndMapEnumDescriptions()
        {
            // Both ";" and "," split, and blank entries are dropped: "a; ,b,c;" gives a, b, c.
            Assert.Equal(new[] { "a", "b", "c" }, Tools.GetListFromString("a; ,b,c;"));
            // Null input gives an empty list.
            Assert.Empty(Tools.GetListFromString(null));
            // Lookup goes by description text, not member name: "Abfragen" finds ASK_USER while
            // "ASK_USER" gives null.
            Assert.Equal(PdfFixBehaviour.ASK_USER, Tools.GetEnumFromDescription<PdfFixBehaviour>("Abfragen"));
            Assert.Null(Tools.GetEnumFromDescription<PdfFixBehaviour>("ASK_USER"));
            // ":" and "?" become "_", "<" and ">" become "(" and ")".
            Assert.Equal("a_b_c(d)", Tools.SanitizeFilename("a:b?c<d>"));
            // The order of AllValues is fixed: Information at index 0 and the qualified signature
            // option at index 8.
            Assert.Equal(SignatureOption.Information, SignatureOptionHelper.AllValues[0]);
            Assert.Equal(SignatureOption.QualifiedSignatureSwisscom, SignatureOptionHelper.AllValues[8]);
        }

        [Fact]
        public void RegistryEntryEscapesBackslashes()
        {
            // Backslashes in the value are doubled and the line ends with CRLF, as in a .reg file.
            Assert.Equal("\"DBPath\"=\"C:\\\\Daten\\\\torderel.db\"\r\n", Tools.GetRegistryEntry("DBPath", @"C:\Daten\torderel.db"));
        }

        [Fact]
        public void IdentifierDependsOnUserAndTenant()
        {
            // Static context values; reset to null after use so other tests do not see them.
            CurrentContext.UserIdInt = 7;
            CurrentContext.TenantIdInt = 3;
            var first = Tools.GetIdentifier();
            CurrentContext.TenantIdInt = 4;
            var second = Tools.GetIdentifier();
            CurrentContext.UserIdInt = null;
            CurrentContext.TenantIdInt = null;

            // Two 36-character GUID-shaped parts joined by a hyphen; changing only the tenant
            // changes the result.
            Assert.Matches("^[0-9a-f-]{36}-[0-9a-f-]{36}$", first);
            Assert.NotEqual(first, second);
        }

        /// <summary>
        /// Splitting happens at the last dot only; "report." keeps "." as extension, and "scan.123"
        /// keeps its whole name with "." reported.
        /// </summary>
        [Theory]
        [InlineData("report.docx", "report", ".docx")]
        [InlineData("report.", "report", ".")]
        [InlineData("scan.123", "scan.123", ".")]
        [InlineData("archive.tar.gz", "archive.tar", ".gz")]
        public void FilenameUtilsSplitExtensions(string name, string withoutExtension, string extension)
        {
            Assert.Equal(withoutExtension, FilenameUtils.RemoveExtension(name));
            Assert.Equal(extension, FilenameUtils.GetExtension(name));
        }

        /// <summary>
        /// null is empty, "abcd" has only 4 characters, "/" and ":" are invalid, and a valid name
        /// gives null.
        /// </summary>
        [Theory]
        [InlineData(null, "Dateiname darf nicht leer sein")]
        [InlineData("abcd", "Dateiname muss länger als 4 Zeichen sein")]
        [InlineData("a/b:c.pdf", "Dateiname enthält ungültige Zeichen")]
        [InlineData("Vertrag.pdf", null)]
        public void LorreTixFilenameValidatorGivesReason(string name, string reason)
        {
            Assert.Equal(reason, LorreTixFilenameValidator.Validate(name));
            // A 191-character name is rejected as too long.
            Assert.False(LorreTixFilenameValidator.IsValid(new string('x', 191)));
        }

        [Fact]
        public void PhonenumbersBecomeE164AndInvalidOnesAreDropped()
        {
            // A national number is read as German: "030 123456" gives +4930123456, while the 0041
            // prefix becomes +41.
            Assert.Equal("+4930123456", PhonenumberNormalizer.Normalize("030 123456"));
            Assert.Equal("+41441234567", PhonenumberNormalizer.Normalize("0041 44 123 45 67"));
            // Too short to be a number, so null.
            Assert.Null(PhonenumberNormalizer.Normalize("12"));
            // The list overload drops invalid and null entries and normalises the rest.
            Assert.Equal(new List<string> { "+4930123456" }, PhonenumberNormalizer.Normalize(new List<string> { "abc", null, "+49 30 123456" }));
        }
    }
}
