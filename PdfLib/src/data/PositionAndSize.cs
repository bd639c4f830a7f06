/*
 * Mutable rectangle in PDF coordinates with X/Y as the lower-left corner, adjusted in place by
 * SizeHelper and LocationHelper.
 */
namespace PdfLib.data
{
	public class PositionAndSize
	{
		public double X { get; set; }

		public double Y { get; set; }

		public double Width { get; set; }

		public double Height { get; set; }
	}
}
