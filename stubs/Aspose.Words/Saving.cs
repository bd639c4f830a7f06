// Stand-in for Aspose.Words.Saving and Aspose.Words.Fonts (paid, not served): the PDF save
// options, handed on to LibreOffice's PDF export as its filter options. LibreOffice embeds the
// fonts it uses as subsets and writes its own producer entry, whatever EmbedFullFonts,
// AllowEmbeddingPostScriptFonts and ExportGeneratorName say; it exports all heading levels.
namespace Aspose.Words.Saving
{
    public enum PdfFontEmbeddingMode { EmbedAll }

    public enum PdfCompliance { Pdf17, PdfA1b }

    public class OutlineOptions
    {
        public int HeadingsOutlineLevels { get; set; }
    }

    public class PdfSaveOptions
    {
        public SaveFormat SaveFormat { get; set; }

        public bool ExportGeneratorName { get; set; } = true;

        public bool AllowEmbeddingPostScriptFonts { get; set; }

        public bool EmbedFullFonts { get; set; }

        public PdfFontEmbeddingMode FontEmbeddingMode { get; set; }

        public PdfCompliance Compliance { get; set; }

        public bool ExportDocumentStructure { get; set; }

        public bool PreserveFormFields { get; set; }

        public OutlineOptions OutlineOptions { get; } = new OutlineOptions();

        /// <summary>LibreOffice's writer_pdf_Export options as JSON.</summary>
        internal string FilterOptions()
        {
            return "{" + Option("ExportFormFields", "boolean", PreserveFormFields)
                + "," + Option("SelectPdfVersion", "long", Compliance == PdfCompliance.PdfA1b ? 1 : 17)
                + "," + Option("UseTaggedPDF", "boolean", ExportDocumentStructure)
                + "," + Option("ExportBookmarks", "boolean", OutlineOptions.HeadingsOutlineLevels > 0)
                + "," + Option("EmbedStandardFonts", "boolean", FontEmbeddingMode == PdfFontEmbeddingMode.EmbedAll) + "}";
        }

        private static string Option(string name, string type, object value)
        {
            return "\"" + name + "\":{\"type\":\"" + type + "\",\"value\":\"" + value.ToString().ToLowerInvariant() + "\"}";
        }
    }
}

namespace Aspose.Words.Fonts
{
    public class FontSettings
    {
        public static FontSettings DefaultInstance { get; } = new FontSettings();

        public FontSubstitutionSettings SubstitutionSettings { get; } = new FontSubstitutionSettings();
    }

    public class FontSubstitutionSettings
    {
        public FontConfigSubstitutionRule FontConfigSubstitution { get; } = new FontConfigSubstitutionRule();
    }

    /// <summary>LibreOffice substitutes missing fonts through fontconfig on its own.</summary>
    public class FontConfigSubstitutionRule
    {
        public bool Enabled { get; set; }
    }
}
