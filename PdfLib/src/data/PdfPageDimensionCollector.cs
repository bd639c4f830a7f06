/*
 * Reads each page's media box and rotation from an Aspose document into a PageDimensions
 * collection that is created once per collector. Repeated Collect calls therefore replace the
 * entries for pages already seen instead of duplicating them.
 */
using Aspose.Pdf;
using Aspose.Pdf.Text;
using System.Linq;


namespace PdfLib.data
{
	public class PdfPageDimensionCollector
	{
		public PageDimensions PageDimensions { get; private set; } = new PageDimensions(); // einmal Instanz anlegen

		public void Collect(Document doc)
		{
			doc.Pages
				.Where(p => p != null)
				.ToList()
				.ForEach(p => Collect(p));
		}

		public void Collect(Page page)
		{
			var pd = new PageDimension(page.Number, page.MediaBox.Height, page.MediaBox.Width, (int)page.Rotate);
			this.PageDimensions.Add(pd);
		}

	}
}
