/*
 * Turns a TIFF into a PDF with one A4 page per frame. Each frame is decoded with the WPF TIFF
 * decoder, re-encoded as JPEG at a quality that falls as the frame grows, centered, scaled down to
 * fit the page if needed, and the document is saved to a byte array. The PDF license is loaded
 * once per process through a double-checked lock that runs from the constructor and again from
 * Convert. Any exception is logged and turns into a null result.
 */
using System;
using System.IO;
using System.Text;
using System.Windows.Media.Imaging;
using log4net;
using log4net.Repository.Hierarchy;

namespace Converter;

public class TiffToPdfConverter : BaseConverter
{
    private const int MARGIN_FOR_SMALLER_PICTURES = 20;
    private static readonly ILog log = LogManager.GetLogger(typeof(TiffToPdfConverter));
    private static readonly object initLock = new object();
    /// <summary>
    /// Volatile so that the unlocked first check in EnsureInitialized sees a value set by another
    /// thread, while the second check under the lock keeps the license load to a single thread.
    /// </summary>
    private static volatile bool initialized = false;

    public override string TargetExtension => "pdf";

    protected override string[] SupportedFileExtensions => new[]
    {
        "tif",
        "tiff"
    };

    public TiffToPdfConverter()
    {
        EnsureInitialized();
    }

    private void EnsureInitialized()
    {
        if (initialized) return;
        lock (initLock)
        {
            if (initialized) return;
            log.Debug("Initializing TiffToPdfConverter");
            LoadPdfLicense();
            initialized = true;
        }
    }

    public override byte[] Convert(byte[] tiff, ConvertParameters parameters)
    {
        EnsureInitialized();
        try
        {
            log.Info("Converting tiff to PDF");
            using (var tiffStream = new MemoryStream(tiff))
            using (var pdf = new Aspose.Pdf.Document())
            {
                pdf.IsXrefGapsAllowed = false;

                using (var stream = new MemoryStream())
                {
                    if (parameters.ConvertToPdfA)
                        pdf.Convert(stream, Aspose.Pdf.PdfFormat.PDF_A_1B, Aspose.Pdf.ConvertErrorAction.None);
                    else
                        pdf.Convert(stream, Aspose.Pdf.PdfFormat.v_1_7, Aspose.Pdf.ConvertErrorAction.None);

                    if (log.IsDebugEnabled)
                    {
                        log.Debug("Conversion result");
                        log.Debug(Encoding.Default.GetString(stream.ToArray()));
                    }
                }

                // BitmapDecoder.Create chooses the decoder from the stream content, so input that
                // is not a TIFF fails this cast and the catch block returns null.
                var decoder = (TiffBitmapDecoder)BitmapDecoder.Create(tiffStream,
                    BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.Default);

                var pageAmount = decoder.Frames.Count;

                for (var frameIndex = 0; frameIndex <= pageAmount - 1; frameIndex++)
                {
                    log.Debug("processing tiff page " + (frameIndex + 1));
                    var bitmapFrame = decoder.Frames[frameIndex];
                    var pixelFormat = bitmapFrame.Format;
                    // WPF reports Width and Height in device-independent units of 1/96 inch, and
                    // these values are compared directly with the quality thresholds and the page
                    // size below.
                    double imageWidth = bitmapFrame.Width;
                    double imageHeight = bitmapFrame.Height;
                    var page = pdf.Pages.Add();
                    page.SetPageSize(Aspose.Pdf.PageSize.A4.Width, Aspose.Pdf.PageSize.A4.Height);
                    // Margins start at zero so that AdjustImageToPage measures against the full A4
                    // area before it decides whether to add its own margins.
                    page.PageInfo.Margin = new Aspose.Pdf.MarginInfo(0, 0, 0, 0);
                    var memoryStream = new MemoryStream();

                    var encoder = new JpegBitmapEncoder();
                    encoder.QualityLevel = GetQualityLevel(imageWidth, imageHeight);
                    encoder.Frames.Add(bitmapFrame);
                    encoder.Save(memoryStream);

                    var image = new Aspose.Pdf.Image
                    {
                        ImageStream = memoryStream,
                        HorizontalAlignment = Aspose.Pdf.HorizontalAlignment.Center,
                        VerticalAlignment = Aspose.Pdf.VerticalAlignment.Center
                    };

                    AdjustImageToPage(image, imageWidth, imageHeight, page.PageInfo);
                    image.IsApplyResolution = true;
                    page.Paragraphs.Add(image);
                }

                using (var stream = new MemoryStream())
                {
                    log.Debug("Writing pdf");
                    pdf.Save(stream);
                    return stream.ToArray();
                }
            }
        }
        catch (Exception ex)
        {
            // Callers get null for every failure, including decode, encode and save errors.
            log.Error(ex.Message, ex);
            return null;
        }
    }

    /// <summary>
    /// Any side below a threshold selects that band. For example, 1000 x 2500 gives 65, 250 x 4000
    /// gives 90, and 2000 x 2000 gives 5.
    /// </summary>
    private int GetQualityLevel(double imageWidth, double imageHeight)
    {
        if (imageWidth < 300 || imageHeight < 300)
            return 90;

        if (imageWidth < 600 || imageHeight < 600)
            return 75;

        if (imageWidth < 1200 || imageHeight < 1200)
            return 65;

        if (imageWidth < 1800 || imageHeight < 1800)
            return 25;

        return 5;
    }

    /// <summary>
    /// Scales only images at least as large as the printable area, keeping the aspect ratio by
    /// taking the smaller of the two ratios and truncating to whole units. On an A4 page of about
    /// 595 x 842 points with zero margins, a 1190 x 842 image gets ratio 0.5 and becomes 595 x 421.
    /// Then 802 &gt;= 421 adds 20 at top and bottom, while 555 &lt; 595 leaves the sides at zero.
    /// The margins are written into the PageInfo that is passed in.
    /// </summary>
    public static void AdjustImageToPage(Aspose.Pdf.Image image, double imageWidth, double imageHeight,
        Aspose.Pdf.PageInfo pageInfo)
    {
        var maxPageWidth = pageInfo.Width - (pageInfo.Margin.Left + pageInfo.Margin.Right);
        var maxPageHeight = pageInfo.Height - (pageInfo.Margin.Top + pageInfo.Margin.Bottom);

        if (imageWidth >= maxPageWidth || imageHeight >= maxPageHeight)
        {
            // resizes the image to the maximum available size
            var resizeValueWidth = maxPageWidth / imageWidth;
            var resizeValueHeight = maxPageHeight / imageHeight;
            var ratio = Math.Min(resizeValueWidth, resizeValueHeight);
            var newWidth = (int)(imageWidth * ratio);
            var newHeight = (int)(imageHeight * ratio);
            image.FixWidth = newWidth;
            image.FixHeight = newHeight;
        }

        //small images < 20px can cause trouble when we adjust the margin, so we give it a bit margin
        if (pageInfo.Height - MARGIN_FOR_SMALLER_PICTURES * 2 >= image.FixHeight)
        {
            pageInfo.Margin.Top = MARGIN_FOR_SMALLER_PICTURES;
            pageInfo.Margin.Bottom = MARGIN_FOR_SMALLER_PICTURES;
        }

        if (pageInfo.Width - MARGIN_FOR_SMALLER_PICTURES * 2 >= image.FixWidth)
        {
            pageInfo.Margin.Left = MARGIN_FOR_SMALLER_PICTURES;
            pageInfo.Margin.Right = MARGIN_FOR_SMALLER_PICTURES;
        }
    }
}
