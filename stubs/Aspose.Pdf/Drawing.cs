// Stand-in for Aspose.Pdf.Drawing (paid, not served): a graph of rectangles drawn onto the page
// with PDFsharp when the document is written. The graph sits at the top left of the page's
// margins; its own coordinates run from its bottom left.
using System.Collections.Generic;
using PdfSharp.Drawing;

namespace Aspose.Pdf.Drawing
{
    public class Graph : BaseParagraph
    {
        private readonly double height;

        public Graph(float width, float height)
        {
            this.height = height;
        }

        /// <summary>Paragraphs are not flowed one after the other here, as with false.</summary>
        public bool IsChangePosition { get; set; }

        public List<Rectangle> Shapes { get; } = new List<Rectangle>();

        internal override void Draw(XGraphics graphics, PageInfo pageInfo)
        {
            foreach (Rectangle r in Shapes)
            {
                GraphInfo info = r.GraphInfo;
                XPen pen = new XPen(info.Color.Value, info.LineWidth);
                XBrush brush = info.FillColor.Value.A > 0 ? new XSolidBrush(info.FillColor.Value) : null;
                graphics.DrawRectangle(pen, brush, pageInfo.Margin.Left + r.Left, pageInfo.Margin.Top + height - r.Bottom - r.Height, r.Width, r.Height);
            }
        }
    }

    public class Rectangle
    {
        public Rectangle(float left, float bottom, float width, float height)
        {
            Left = left;
            Bottom = bottom;
            Width = width;
            Height = height;
        }

        internal float Left, Bottom, Width, Height;

        public GraphInfo GraphInfo { get; } = new GraphInfo();
    }

    public class GraphInfo
    {
        public Color Color { get; set; } = Color.FromArgb(0, 0, 0);

        public float LineWidth { get; set; } = 1;

        public Color FillColor { get; set; } = Color.Transparent;
    }
}
