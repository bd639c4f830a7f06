using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace DE.Zalritec.Torderel.CommonLib.helpers {
    public static class FilenameUtils {

        /// <summary>
        /// Extensions are one to four letters or digits; matched case-insensitively.
        /// </summary>
        private const String PATTERN = @"(.*)\.[a-z0-9]{1,4}$";
        private const String PATTERN_NUMBER = @"(.*)\.[\d]{1,4}$";

        /// <summary>
        /// Removes an extension of one to four letters or digits from a filename.
        /// A trailing dot is removed, a purely numeric extension is kept.
        /// </summary>
        /// <param name="filename">the filename to query, null returns null</param>
        /// <returns>the filename minus extension</returns>
        public static String RemoveExtension(String filename) {
            if (filename == null) {
                return filename;
            }
            // "report." returns "report"; only the single trailing dot is removed.
            if (filename.EndsWith(".")) {
                return filename.Remove(filename.Length - 1);
            }
            Regex rg = new Regex(PATTERN, RegexOptions.IgnoreCase);
            Match m = rg.Match(filename);
            if (!m.Success) {
                return filename;
            }
            //Regex should prevent mathes like foo.123
            Regex rgN = new Regex(PATTERN_NUMBER, RegexOptions.IgnoreCase);
            // "scan.123" stays unchanged because an all-digit ending is treated as part of the
            // name.
            if (rgN.IsMatch(filename)) {
                return filename;
            }
            return m.Groups[1].Value;
        }

        /// <summary>
        /// Returns the extension with its dot, e.g. "a.pdf" gives ".pdf". A name with no
        /// recognizable extension, and null or empty input, gives ".".
        /// </summary>
        public static String GetExtension(String filename) {
            if (String.IsNullOrEmpty(filename)) {
                return ".";
            }
            var shortenedName = RemoveExtension(filename);
            if(shortenedName.Length < filename.Length) {
                return filename.Substring(shortenedName.Length);
            }
            return ".";
        }

        /// <summary>
        /// "a.docx" with "pdf" gives "a.pdf"; null or empty extension returns the name unchanged.
        /// </summary>
        public static String ReplaceExtension(String filename, String extension) {
            if (filename == null) {
                return filename;
            }
            if (extension == null || extension.Length == 0) {
                return filename;
            }
            var replExtension = extension;
            if (!replExtension.StartsWith(".")) {
                replExtension = "." + replExtension;
            }
            return RemoveExtension(filename) + replExtension;
        }       
    }
}
