/*
 * Immutable record of one page's number, media box height and width, and rotation, filled in by
 * PdfPageDimensionCollector; PageDimensions keys its entries by Page.
 */
using DE.Zalritec.Torderel.TelbeLia.Signature;

namespace PdfLib.data
{
	public class PageDimension
	{
		public int Page { get; private set; }

		public double Height { get; private set; }

		public double Width { get; private set; }

		public int Rotation { get; private set; }

		public PageDimension(int page, double height, double width, int rotation)
		{
			Page = page;
			Height = height;
			Width = width;
			Rotation = rotation;
		}
		
	}

}
