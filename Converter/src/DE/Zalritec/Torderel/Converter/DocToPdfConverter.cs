/*
 * Converts word-processing files (doc, docx, dotx, dotm, docm, ott, odt, rtf) to PDF with
 * Aspose.Words. Convert writes the bytes to a temp file and loads it. It checks for form fields or
 * content controls and derives form preservation and font embedding from the parameters. It then
 * saves while the thread culture is de-DE, so updated fields use German formatting. The
 * constructor registers hyphenation dictionaries and enables font-config substitution in the
 * shared font settings. Failures return null, and the finally block deletes the temp file and
 * restores the caller's culture.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using Aspose.Words;
using Aspose.Words.Fields;
using Aspose.Words.Markup;
using Aspose.Words.Saving;
using log4net;
using Aspose.Words.Fonts;
using System.Collections.Generic;
using System.Globalization;
using Converter;

namespace DE.Zalritec.Torderel.Converter;

public class DocToPdfConverter : BaseConverter
{
    /// <summary>
    /// Serves both as the only hyphenation culture and as the thread culture during Convert.
    /// Hyphenation needs it to split into exactly two parts on '-' or '_'.
    /// </summary>
    private const string CULTURE_DE = "de-DE";
    private static readonly ILog log = LogManager.GetLogger(typeof(DocToPdfConverter));

    /// <summary>
    ///     Supported Culture codes
    ///     dictionaries can be downloaded via this link
    ///     https://github.com/hyphenation/tex-hyphen/tree/master/hyph-utf8/tex/generic/hyph-utf8/patterns/ooo
    /// </summary>
    private readonly string[] CULTURES =
    {
        CULTURE_DE
    };

    public override string TargetExtension => "pdf";

    protected override string[] SupportedFileExtensions => new[]
    {
        "doc",
        "docx",
        "dotx",
        "dotm",
        "docm",
        "ott",
        "odt",
        "rtf"
    };

    public DocToPdfConverter()
    {
        RegisterDictionaries();

        //Exakter Font Einbetten
        log.Debug("set FontConfigSubstitution.Enabled = true");
        // DefaultInstance is shared by every Document that uses default font settings, so this
        // switch affects all conversions in the process, not only this instance.
        FontSettings.DefaultInstance.SubstitutionSettings.FontConfigSubstitution.Enabled = true;
    }

    /// <summary>
    /// Saves an empty document to PDF and discards the output, running the PDF save path once
    /// before any real conversion.
    /// </summary>
    public void WarmUp()
    {
        log.Debug("Warming up doc converter");
        var document = new Document();

        var pdfSaveOptions = new PdfSaveOptions();
        pdfSaveOptions.SaveFormat = SaveFormat.Pdf;

        using (var result = new MemoryStream())
            document.Save(result, pdfSaveOptions);

        log.Debug("Warmup finished");
    }

    public override byte[] Convert(byte[] wordDocument, ConvertParameters parameters)
    {
        var callerCulture = Thread.CurrentThread.CurrentCulture;
        FileInfo tempPath = null;
        try
        {
            log.Info("Converting to PDF");
            // The temp name always ends in .doc, whatever the input format, and the file lives
            // only for the duration of this call.
            tempPath = GetTempFilePathWithExtension(".doc");
            log.Info("Writing temp file to " + tempPath.FullName);
            File.WriteAllBytes(tempPath.FullName, wordDocument);

            //Load word document
            log.Debug("opening document");
            var doc = new Document(tempPath.FullName);

            //if the doc contains valid form fields set this flag to true
            var hasFormField = ContainsConvertableForm(doc);
            var preserveFormFields = false;
            // Preservation stays false when there is no form or when PDF/A is requested. Otherwise
            // an explicit ConvertForms wins, then the query result, then true. For example, a
            // non-PDF/A call with ConvertForms null and no query preserves forms.
            if (hasFormField)
                // This is no valid case and will produce invalid/broken forms
                if (!parameters.ConvertToPdfA)
                {
                    if (parameters.ConvertForms != null)
                        preserveFormFields = parameters.ConvertForms.Value;
                    else
                        // Use query result user to decide whether to preserve
                        preserveFormFields = parameters.ConvertFormQuery?.Invoke() ?? true;
                }

            //Font Embedding
            var fullFontEmbed = hasFormField && preserveFormFields;

            log.Debug("preserveFormFields = " + preserveFormFields);
            log.Debug("fullFontEmbed = " + fullFontEmbed);

            log.Debug("Using culture de-DE");
            var cultureInfo = new CultureInfo(CULTURE_DE);

            // Field updates during Save take their culture from the thread, which is why the
            // thread culture must be switched before Save runs.
            doc.FieldOptions.FieldUpdateCultureSource = FieldUpdateCultureSource.CurrentThread;

            // This changes the culture of the calling thread until the method returns.
            Thread.CurrentThread.CurrentCulture = cultureInfo;
            doc.WarningCallback = new FontMissingWarningCallback();

            log.Debug("setting saveoptions");
            //PDF specific settings
            var pdfSaveOptions = new PdfSaveOptions
            {
                //Don"t write out aspose package tag
                ExportGeneratorName = false,

                AllowEmbeddingPostScriptFonts = true,

                //Embed full fonts when setting missing fonts causes filed values to disappear
                EmbedFullFonts = fullFontEmbed,
                FontEmbeddingMode = PdfFontEmbeddingMode.EmbedAll,

                Compliance = parameters.ConvertToPdfA
                    ? PdfCompliance.PdfA1b
                    : PdfCompliance.Pdf17, //PDF/A-1b for PDF/A-Konversion

                ExportDocumentStructure = true,

                PreserveFormFields = preserveFormFields
            };

            // When this value is 0, we don't want to touch it, because this means
            // that there are no headings in the document, and we don't want to mess
            // with manually configured OutlineOptions.
            if (parameters.HeadingsOutlineLevels > 0)
                pdfSaveOptions.OutlineOptions.HeadingsOutlineLevels = parameters.HeadingsOutlineLevels;

            var result = new MemoryStream();
            log.Debug("doc Save" + result);
            doc.Save(result, pdfSaveOptions);
            return result.ToArray();
        }
        catch (IncorrectPasswordException e)
        {
            // Password failures log only the message, without the stack trace. This handler must
            // come before the general catch.
            log.Error("Incorrect password: " + e.Message);
            return null;
        }
        catch (Exception e)
        {
            log.Error(e.Message, e);
            return null;
        }
        finally
        {
            // The temp file holds the user's document, so it is deleted on success and failure
            // alike; the caller's culture is set back.
            if (tempPath != null) File.Delete(tempPath.FullName);
            Thread.CurrentThread.CurrentCulture = callerCulture;
        }
    }

    /// <summary>
    /// Joins the distinct content-control types found anywhere in the document, each prefixed by ",
    /// ". For example, PlainText and CheckBox give ", PlainText, CheckBox", and a document without
    /// any gives an empty string.
    /// </summary>
    public string ListSdtFieldTypes(Document doc)
    {
        var childNodes = doc.GetChildNodes(NodeType.StructuredDocumentTag, true);
        return childNodes
            ?.Select(child => child as StructuredDocumentTag)
            .Select(child => child?.SdtType)
            .Where(child => child != null)
            .Distinct()
            .Select(t => t.ToString())
            .Aggregate("", (current, next) => current + ", " + next) ?? "";
    }

    /// <summary>
    /// Returns true for any text-input, check-box or drop-down form field, or for any content
    /// control of any type. Comparing with true turns the nullable results of the ?. chains into
    /// plain booleans.
    /// </summary>
    public bool ContainsConvertableForm(Document doc)
    {
        var hasFormFields = doc.GetChildNodes(NodeType.FormField, true)
            ?.Select(node => node as FormField)
            .Where(node => node != null)
            .Any(field =>
                field.Type == FieldType.FieldFormTextInput ||
                field.Type == FieldType.FieldFormCheckBox ||
                field.Type == FieldType.FieldFormDropDown
            );
        var hasSdt = doc.GetChildNodes(NodeType.StructuredDocumentTag, true)
            ?.Select(child => child as StructuredDocumentTag)
            .Select(child => child?.SdtType)
            .Where(child => child != null)
            .Any();
        return hasSdt == true || hasFormFields == true;
    }

    #region Converter settings

    /// <summary>
    /// Each failure is logged as a warning and skipped, so a missing or broken dictionary does not
    /// stop the constructor.
    /// </summary>
    private void RegisterDictionaries()
    {
        //dictionaries can be downloaded via this link
        //https://github.com/hyphenation/tex-hyphen/tree/master/hyph-utf8/tex/generic/hyph-utf8/patterns/ooo
        foreach (var culture in CULTURES)
            try
            {
                var filePath = GetHyphenationDictionaryPath(culture);
                log.Debug("Hyphenation RegisterDictionary for " + culture + ": " + filePath);
                if (filePath != null) Hyphenation.RegisterDictionary(culture, filePath);
            }
            catch (Exception e)
            {
                log.Warn("Dictionary registration for " + culture + " failed: " + e.Message, e);
            }
    }

    /// <summary>
    /// Lower-cases the language part and upper-cases the region part, so both "de-DE" and "DE_de"
    /// give Dictionary\hyph_de_DE.dic under the application base directory. A code without exactly
    /// two parts, such as "de", logs a warning and returns null. The file's existence is not
    /// checked here.
    /// </summary>
    private string GetHyphenationDictionaryPath(string culture)
    {
        var dictionaryFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Dictionary");
        var cultureParts = culture.Split(new[] { '-', '_' });
        if (cultureParts.Length != 2)
        {
            log.Warn($"Could not parse location '{culture}'");
            return null;
        }

        cultureParts[0] = cultureParts[0].ToLowerInvariant();
        cultureParts[1] = cultureParts[1].ToUpperInvariant();
        return Path.Combine(dictionaryFolder, "hyph_" + cultureParts[0] + "_" + cultureParts[1] + ".dic");
    }

    #endregion
}

public class FontMissingWarningCallback : IWarningCallback
{
    private static readonly ILog log = LogManager.GetLogger(typeof(FontMissingWarningCallback));

    /// <summary>
    /// Only font-substitution warnings are logged; every other warning type is ignored.
    /// </summary>
    public void Warning(WarningInfo info)
    {
        if (info.WarningType == WarningType.FontSubstitution) log.Warn(info.Description);
    }
}
