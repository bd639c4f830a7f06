/*
 * Captures a text fragment's bounding rectangle and page number as two separate PositionAndSize
 * objects with equal values. PositionAndSize can then be adjusted in place while
 * OriginalPositionAndSize keeps the measured rectangle.
 */
using Aspose.Pdf.Text;
using Aspose.Pdf;

namespace PdfLib.data
{
	public class TextPosition
	{
		public TextPosition(TextFragment tf) : this(tf.Rectangle, tf.Page.Number) { }

		public TextPosition(Rectangle rectangle, int page)
		{
			PositionAndSize = new PositionAndSize()
			{
				Width = rectangle.Width,
				Height = rectangle.Height,
				X = rectangle.LLX,
				Y = rectangle.LLY
			};

			this.OriginalPositionAndSize = new PositionAndSize()
			{
				Width = rectangle.Width,
				Height = rectangle.Height,
				X = rectangle.LLX,
				Y = rectangle.LLY
			};

			Page = page;
		}

		public PositionAndSize PositionAndSize { get; private set; }

		public PositionAndSize OriginalPositionAndSize { get; private set; }

		public int Page { get; private set; }
	}

}
