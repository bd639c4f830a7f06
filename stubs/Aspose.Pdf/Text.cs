// Stand-in for Aspose.Pdf.Text (paid, not served): plain or regex text search on the letters
// PdfPig reads from each page. Blanking a found text paints a white box over it (PDFsharp); the
// text itself stays in the page content.
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using PdfSharp.Drawing;
using UglyToad.PdfPig.Content;

namespace Aspose.Pdf.Text
{
    public class TextSearchOptions
    {
        public TextSearchOptions(bool isRegularExpressionUsed)
        {
            IsRegularExpressionUsed = isRegularExpressionUsed;
        }

        public bool IsRegularExpressionUsed { get; }
    }

    public class TextReplaceOptions
    {
        public enum ReplaceAdjustment { None }

        /// <summary>Nothing moves when a text is blanked, as with None.</summary>
        public ReplaceAdjustment ReplaceAdjustmentAction { get; set; }
    }

    public class TextFragmentAbsorber
    {
        private readonly string phrase;
        private readonly TextSearchOptions options;

        public TextFragmentAbsorber(string phrase, TextSearchOptions options)
        {
            this.phrase = phrase;
            this.options = options;
        }

        public List<TextFragment> TextFragments { get; } = new List<TextFragment>();

        public TextReplaceOptions TextReplaceOptions { get; } = new TextReplaceOptions();

        /// <summary>Finds every (non-overlapping) match on every page, in page order.</summary>
        internal void Visit(Document document)
        {
            TextFragments.Clear();
            using (UglyToad.PdfPig.PdfDocument pig = UglyToad.PdfPig.PdfDocument.Open(document.Bytes()))
            {
                foreach (UglyToad.PdfPig.Content.Page page in pig.GetPages())
                {
                    // The page text, and for each of its characters the letter it comes from.
                    StringBuilder text = new StringBuilder();
                    List<Letter> letterOf = new List<Letter>();
                    foreach (Letter letter in page.Letters)
                    {
                        text.Append(letter.Value);
                        letterOf.AddRange(letter.Value.Select(c => letter));
                    }

                    foreach (Match match in Regex.Matches(text.ToString(), options.IsRegularExpressionUsed ? phrase : Regex.Escape(phrase)))
                    {
                        if (match.Length == 0)
                        {
                            continue;
                        }
                        List<Letter> letters = letterOf.GetRange(match.Index, match.Length);
                        Rectangle box = new Rectangle(
                            letters.Min(l => l.GlyphRectangle.Left), letters.Min(l => l.GlyphRectangle.Bottom),
                            letters.Max(l => l.GlyphRectangle.Right), letters.Max(l => l.GlyphRectangle.Top));
                        TextFragments.Add(new TextFragment(match.Value, box, document.Pages[page.Number]));
                    }
                }
            }
        }
    }

    public class TextFragment
    {
        private string text;

        internal TextFragment(string text, Rectangle rectangle, Page page)
        {
            this.text = text;
            Rectangle = rectangle;
            Page = page;
        }

        /// <summary>Setting another text covers the found one with white; the new text is not drawn.</summary>
        public string Text
        {
            get => text;
            set
            {
                if (value != text)
                {
                    using (XGraphics graphics = XGraphics.FromPdfPage(Page.Pdf, XGraphicsPdfPageOptions.Append))
                    {
                        graphics.DrawRectangle(XBrushes.White, Rectangle.LLX, Page.PageInfo.Height - Rectangle.URY, Rectangle.Width, Rectangle.Height);
                    }
                }
                text = value;
            }
        }

        public Rectangle Rectangle { get; }

        public Page Page { get; }

        public Point Position => new Point(Rectangle.LLX, Rectangle.LLY);
    }
}
