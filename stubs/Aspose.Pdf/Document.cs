// Stand-in for Aspose.Pdf (paid, not served): document, pages and page layout, with only the
// members this product calls. Reading, editing and writing hand on to PDFsharp; text search
// (Aspose.Pdf.Text) hands on to PdfPig. Licence loading loads nothing and grants nothing.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;

namespace Aspose.Pdf
{
    public class License
    {
        /// <summary>Loads nothing and grants nothing; a missing (null) stream is accepted the same way.</summary>
        public void SetLicense(Stream licenseStream)
        {
        }
    }

    public enum PdfFormat { v_1_7 = 17, PDF_A_1B = 1001 }

    public enum ConvertErrorAction { None }

    public enum PasswordType { None, User, Owner }

    public enum HorizontalAlignment { None, Center }

    public enum VerticalAlignment { None, Center }

    public class Document : IDisposable
    {
        private PdfDocument pdf;
        private byte[] bytes;   // the file as last read or written; null while nothing was
        private bool changed;

        public Document()
        {
            pdf = new PdfDocument();
            changed = true;
            Pages = new PageCollection(this);
        }

        public Document(Stream input) : this(ReadAll(input))
        {
        }

        /// <summary>The file is read at once and not kept open.</summary>
        public Document(string fileName) : this(File.ReadAllBytes(fileName))
        {
        }

        private Document(byte[] data)
        {
            Load(data);
            Pages = new PageCollection(this);
            for (int i = 1; i <= pdf.PageCount; i++)
            {
                Pages.List.Add(new Page(this, i));
            }
        }

        public PageCollection Pages { get; }

        /// <summary>PDFsharp always writes one complete cross-reference table, as Aspose does with false.</summary>
        public bool IsXrefGapsAllowed { get; set; } = true;

        public PdfFormat PdfFormat => (PdfFormat)pdf.Version;

        public Forms.Form Form => new Forms.Form(this);

        /// <summary>Encrypted and opened with the empty user password only: readable, not writable.</summary>
        internal bool ReadOnly { get; private set; }

        internal bool Encrypted
        {
            get
            {
                using (UglyToad.PdfPig.PdfDocument pig = UglyToad.PdfPig.PdfDocument.Open(Bytes()))
                {
                    return pig.IsEncrypted;
                }
            }
        }

        /// <summary>The document for changes (the next text search reads it anew).</summary>
        internal PdfDocument Pdf
        {
            get
            {
                changed = true;
                return pdf;
            }
        }

        /// <summary>The document for reading.</summary>
        internal PdfDocument Read => pdf;

        private void Load(byte[] data)
        {
            // Asked for a password, PDFsharp gives null; without the owner password it opens an
            // encrypted file for reading only.
            pdf = PdfReader.Open(new MemoryStream(data), PdfDocumentOpenMode.Modify, a => a.Abort = true);
            ReadOnly = pdf == null;
            if (ReadOnly)
            {
                pdf = PdfReader.Open(new MemoryStream(data), PdfDocumentOpenMode.ReadOnly, a => a.Abort = true);
            }
            if (pdf == null)
            {
                throw new UnauthorizedAccessException("Invalid password");
            }

            bytes = data;
            changed = false;
        }

        /// <summary>The document as a PDF file, written anew if anything was changed since.</summary>
        internal byte[] Bytes()
        {
            if (changed || bytes == null)
            {
                Write();
            }
            return bytes;
        }

        /// <summary>PDFsharp writes a document only once, so it is read back in after writing.</summary>
        private void Write()
        {
            foreach (Page page in Pages)
            {
                page.DrawParagraphs();
            }
            using (MemoryStream ms = new MemoryStream())
            {
                pdf.Save(ms, false);
                pdf.Dispose();
                Load(ms.ToArray());
            }
        }

        public void Save(Stream output)
        {
            Write();
            output.Write(bytes, 0, bytes.Length);
        }

        public void Save(string outputFileName)
        {
            Write();
            File.WriteAllBytes(outputFileName, bytes);
        }

        public void Optimize()
        {
            // Unreachable objects are dropped by PDFsharp on every save.
            Pdf.Options.CompressContentStreams = true;
            Pdf.Options.FlateEncodeMode = PdfFlateEncodeMode.BestCompression;
        }

        /// <summary>Duplicate streams are not merged and page contents are not shared.</summary>
        public void OptimizeResources(Optimization.OptimizationOptions options)
        {
            Optimize();
        }

        /// <summary>PDFsharp rebuilds the object table when reading and writes it anew on save.</summary>
        public void Repair()
        {
            changed = true;
        }

        public bool Validate(Stream outputLogStream, PdfFormat format)
        {
            throw new NotSupportedException("PDF validation is not available in the Aspose.Pdf stand-in");
        }

        public bool Convert(PdfFormatConversionOptions options)
        {
            if (options.OptimizeFileSize)
            {
                Optimize();
            }
            return Convert(options.LogStream, options.Format, ConvertErrorAction.None);
        }

        /// <summary>
        /// Sets the version the document is written with. PDF/A is not available here (PDFsharp's
        /// PDF/A mode also demands a tagged structure): the document stays as it is, the log says
        /// so and the result is false.
        /// </summary>
        public bool Convert(Stream outputLog, PdfFormat format, ConvertErrorAction action)
        {
            if (format == PdfFormat.PDF_A_1B)
            {
                byte[] message = System.Text.Encoding.UTF8.GetBytes("Conversion to PDF/A-1b is not available in the Aspose.Pdf stand-in\n");
                outputLog?.Write(message, 0, message.Length);
                return false;
            }
            Pdf.Version = (int)format;
            return true;
        }

        public void Dispose()
        {
            pdf.Dispose();
        }

        private static byte[] ReadAll(Stream input)
        {
            if (input.CanSeek)
            {
                input.Position = 0;
            }
            using (MemoryStream ms = new MemoryStream())
            {
                input.CopyTo(ms);
                return ms.ToArray();
            }
        }
    }

    public class PdfFormatConversionOptions
    {
        public PdfFormatConversionOptions(PdfFormat format)
        {
            Format = format;
        }

        public PdfFormat Format { get; }

        public Stream LogStream { get; set; }

        public string LogFileName { get; set; }

        public bool OptimizeFileSize { get; set; }
    }

    /// <summary>Pages by number, starting at 1.</summary>
    public class PageCollection : IEnumerable<Page>
    {
        private readonly Document document;
        internal readonly List<Page> List = new List<Page>();

        internal PageCollection(Document document)
        {
            this.document = document;
        }

        public Page this[int number] => List[number - 1];

        public Page Add()
        {
            document.Pdf.AddPage();
            Page page = new Page(document, List.Count + 1);
            List.Add(page);
            return page;
        }

        /// <summary>Copies the pages (with their annotations) from another document.</summary>
        public void Add(PageCollection pages)
        {
            using (PdfDocument source = PdfReader.Open(new MemoryStream(pages.document.Bytes()), PdfDocumentOpenMode.Import))
            {
                foreach (PdfPage page in source.Pages)
                {
                    document.Pdf.AddPage(page);
                    List.Add(new Page(document, List.Count + 1));
                }
            }
        }

        public void Accept(Text.TextFragmentAbsorber absorber)
        {
            absorber.Visit(document);
        }

        public IEnumerator<Page> GetEnumerator() => List.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => List.GetEnumerator();
    }

    public class Page
    {
        internal readonly Document Document;

        internal Page(Document document, int number)
        {
            Document = document;
            Number = number;
            PageInfo = new PageInfo(this);
        }

        public int Number { get; }

        public Rectangle MediaBox
        {
            get
            {
                PdfRectangle box = Read.MediaBox;
                return new Rectangle(box.X1, box.Y1, box.X2, box.Y2);
            }
        }

        /// <summary>The /Rotate entry in degrees.</summary>
        public int Rotate => Read.Rotate;

        public PageInfo PageInfo { get; }

        /// <summary>Drawn onto the page when the document is written, each placed on its own.</summary>
        public List<BaseParagraph> Paragraphs { get; } = new List<BaseParagraph>();

        public AnnotationCollection Annotations => new AnnotationCollection(this);

        internal PdfPage Pdf => Document.Pdf.Pages[Number - 1];

        internal PdfPage Read => Document.Read.Pages[Number - 1];

        public void SetPageSize(double width, double height)
        {
            Pdf.Width = XUnit.FromPoint(width);
            Pdf.Height = XUnit.FromPoint(height);
        }

        internal void DrawParagraphs()
        {
            if (Paragraphs.Count == 0)
            {
                return;
            }
            using (XGraphics graphics = XGraphics.FromPdfPage(Pdf, XGraphicsPdfPageOptions.Append))
            {
                foreach (BaseParagraph paragraph in Paragraphs)
                {
                    paragraph.Draw(graphics, PageInfo);
                }
            }
            Paragraphs.Clear();
        }
    }

    public class AnnotationCollection
    {
        private readonly Page page;

        internal AnnotationCollection(Page page)
        {
            this.page = page;
        }

        public void Delete()
        {
            page.Pdf.Annotations.Clear();
        }
    }

    public class PageInfo
    {
        private readonly Page page;

        internal PageInfo(Page page)
        {
            this.page = page;
        }

        public MarginInfo Margin { get; set; } = new MarginInfo(0, 0, 0, 0);

        public double Width => page.Read.Width.Point;

        public double Height => page.Read.Height.Point;
    }

    public class MarginInfo
    {
        public MarginInfo(double left, double bottom, double right, double top)
        {
            Left = left;
            Bottom = bottom;
            Right = right;
            Top = top;
        }

        public double Left { get; set; }

        public double Right { get; set; }

        public double Top { get; set; }

        public double Bottom { get; set; }
    }

    public class Rectangle
    {
        public Rectangle(double llx, double lly, double urx, double ury)
        {
            LLX = llx;
            LLY = lly;
            URX = urx;
            URY = ury;
        }

        public double LLX { get; }

        public double LLY { get; }

        public double URX { get; }

        public double URY { get; }

        public double Width => URX - LLX;

        public double Height => URY - LLY;
    }

    public class Point
    {
        public Point(double x, double y)
        {
            X = x;
            Y = y;
        }

        public double X { get; }

        public double Y { get; }

        public override string ToString() => "(" + X + ", " + Y + ")";
    }

    public class PageSize
    {
        public static PageSize A4 => new PageSize { Width = 595, Height = 842 };

        public double Width { get; private set; }

        public double Height { get; private set; }
    }

    public class Color
    {
        internal XColor Value;

        public static Color Transparent => new Color { Value = XColors.Transparent };

        public static Color FromArgb(int red, int green, int blue) => new Color { Value = XColor.FromArgb(red, green, blue) };
    }

    /// <summary>Something drawn onto a page; the coordinates given to Draw run from the top left.</summary>
    public abstract class BaseParagraph
    {
        internal abstract void Draw(XGraphics graphics, PageInfo pageInfo);
    }

    public class Image : BaseParagraph
    {
        public Stream ImageStream { get; set; }

        public HorizontalAlignment HorizontalAlignment { get; set; }

        public VerticalAlignment VerticalAlignment { get; set; }

        /// <summary>0: the image's own size.</summary>
        public double FixWidth { get; set; }

        public double FixHeight { get; set; }

        /// <summary>The own size follows the image's resolution (else one point per pixel).</summary>
        public bool IsApplyResolution { get; set; }

        internal override void Draw(XGraphics graphics, PageInfo pageInfo)
        {
            ImageStream.Position = 0;
            using (XImage image = XImage.FromStream(ImageStream))
            {
                double width = FixWidth > 0 ? FixWidth : IsApplyResolution ? image.PointWidth : image.PixelWidth;
                double height = FixHeight > 0 ? FixHeight : IsApplyResolution ? image.PointHeight : image.PixelHeight;
                MarginInfo m = pageInfo.Margin;
                double x = m.Left + (HorizontalAlignment == HorizontalAlignment.Center ? (pageInfo.Width - m.Left - m.Right - width) / 2 : 0);
                double y = m.Top + (VerticalAlignment == VerticalAlignment.Center ? (pageInfo.Height - m.Top - m.Bottom - height) / 2 : 0);
                graphics.DrawImage(image, x, y, width, height);
            }
        }
    }
}
