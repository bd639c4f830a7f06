/*
 * Defines the common contract of the document converters: each subclass names the extensions it
 * accepts and the extension it produces, and turns source bytes into target bytes. Static helpers
 * load an Aspose license from an embedded resource at most once per license field and build fresh
 * temp-file paths. ConvertParameters carries the per-call options.
 */
using System;
using System.IO;
using System.Reflection;
using Aspose.Words;
using Aspose.Pdf;

namespace Converter;

public abstract class BaseConverter
{
    private static Aspose.Words.License wordsLicense = null;
    private static Aspose.Pdf.License pdfLicense = null;

    protected abstract string[] SupportedFileExtensions { get; }

    public abstract string TargetExtension { get; }

    /// <summary>
    /// Compares case-insensitively against the subclass list. The shown subclasses list extensions
    /// without a dot, so "TIF" matches but ".tif" does not; null or empty returns false.
    /// </summary>
    public bool CanConvert(string extension)
    {
        if (string.IsNullOrEmpty(extension)) return false;

        foreach (var supported in SupportedFileExtensions)
            if (supported.Equals(extension, StringComparison.OrdinalIgnoreCase))
                return true;

        return false;
    }

    public abstract byte[] Convert(byte[] sourceDocument, ConvertParameters parameters);

    public static void LoadWordLicene()
    {
        if (wordsLicense == null)
        {
            var stream =
                Assembly.GetExecutingAssembly().GetManifestResourceStream("Converter.license.Aspose.Words.NET.lic");
            wordsLicense = new Aspose.Words.License();
            wordsLicense.SetLicense(stream);
        }
    }

    public static void LoadPdfLicense()
    {
        if (pdfLicense == null)
        {
            var stream =
                Assembly.GetExecutingAssembly().GetManifestResourceStream("Converter.license.Aspose.PDF.NET.lic");
            pdfLicense = new Aspose.Pdf.License();
            pdfLicense.SetLicense(stream);
        }
    }

    /// <summary>
    ///     erstellt einen Temp-File-Pfad im Temp-Verzeichnis des SYstems
    /// </summary>
    /// <param name="extension">mit . Punkt, z.B. ".txt"</param>
    public static FileInfo GetTempFilePathWithExtension(string extension)
    {
        // Only a path is built; no file is created. For example, ".txt" gives a new-guid name
        // ending in .txt in the system temp folder, and an existing name triggers a retry with a
        // fresh guid.
        var path = Path.GetTempPath();
        var fileName = Guid.NewGuid() + extension;
        var result = new FileInfo(Path.Combine(path, fileName));

        if (result.Exists)
            // eher unwahrscheinlich...
            return GetTempFilePathWithExtension(extension);

        return result;
    }
}

public class ConvertParameters
{
    /// <summary>
    /// The query is consulted only when ConvertForms is null, and a HeadingsOutlineLevels of 0 or
    /// less leaves the PDF outline settings untouched.
    /// </summary>
    public Func<bool> ConvertFormQuery { get; set; }
    public bool? ConvertForms { get; set; } = true;
    public bool ConvertToPdfA { get; set; } = false;
    public int HeadingsOutlineLevels { get; set; } = 0;
}
