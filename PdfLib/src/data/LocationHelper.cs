using DE.Zalritec.Torderel.TelbeLia.Signature;

namespace PdfLib.data
{
	/// <summary>
	/// Places the target signature box around the original one in PDF user space, with the origin
	/// at the lower left of the page. The result is then clamped so it stays MARGIN inside the
	/// page.
	/// </summary>
	public class LocationHelper
	{
		// hier sind die Koordinaten  des Quellsignaturblocks zu Übergeben
		// die Koordinaten der Zielsignatur werden entsprechend  der mitgegebenen schemenposition berechnet.
		// Die Positionen sind im nativen Pdf KS  zu übergeben. Pagesize.Lowerleft ist dabei (0/0)
		// schemaposition ist 0-8 von links oben ( 0=left,top ), 1 = center, top , 2 = right, top, 3= left, middle, 4= center,middle ...

		private const double MARGIN		= 7.0;							// left/right and top/bottom

		public static void Adjust(PositionAndSize target, PositionAndSize original, PageDimension pageDimension, SignaturePosition signaturePosition)
		{
			// This is the centre point of the original box, used for the centred and middle
			// placements.
			var center = new Aspose.Pdf.Point(original.X + original.Width / 2d, original.Y + original.Height / 2d);

			switch (signaturePosition)
			{
				case SignaturePosition.TOP_LEFT:
				case SignaturePosition.MIDDLE_LEFT:
				case SignaturePosition.BOTTOM_LEFT:
					// A left placement starts MARGIN left of the original box. A right placement
					// ends MARGIN right of it. Example: original X=100, W=200 and target W=250
					// give a right-placed X of 100+200+7-250=57.
					target.X = original.X - MARGIN;
					break;
				case SignaturePosition.TOP_CENTER:
				case SignaturePosition.MIDDLE_CENTER:
				case SignaturePosition.BOTTOM_CENTER:
					target.X = center.X - (target.Width / 2);
					break;
				case SignaturePosition.TOP_RIGHT:
				case SignaturePosition.MIDDLE_RIGHT:
				case SignaturePosition.BOTTOM_RIGHT:
					target.X = original.X + original.Width + MARGIN - target.Width;
					break;
			}
			

			switch (signaturePosition)
			{
				case SignaturePosition.TOP_LEFT:
				case SignaturePosition.TOP_CENTER:
				case SignaturePosition.TOP_RIGHT:
					target.Y = original.Y + original.Height + MARGIN - target.Height;
					break;
				case SignaturePosition.MIDDLE_LEFT:
				case SignaturePosition.MIDDLE_CENTER:
				case SignaturePosition.MIDDLE_RIGHT:
					target.Y = center.Y - (target.Height / 2);
					break;
				case SignaturePosition.BOTTOM_LEFT:
				case SignaturePosition.BOTTOM_CENTER:
				case SignaturePosition.BOTTOM_RIGHT:
					target.Y = original.Y - MARGIN;
					break;
			}
			

			// The clamp tests the left edge before the right one. When the target is wider than
			// the page minus both margins, the right-edge rule wins and X can end up below MARGIN.
			// The same holds for Y.
			if (target.X < MARGIN)
			{
				target.X = MARGIN;
			}

			if (target.X + target.Width > pageDimension.Width - MARGIN)
			{
				target.X = pageDimension.Width - MARGIN - target.Width;
			}

			if (target.Y < MARGIN)
			{
				target.Y = MARGIN;
			}

			if (target.Y + target.Height > pageDimension.Height - MARGIN)
			{
				target.Y = pageDimension.Height - MARGIN - target.Height;
			}
		}
	}

}
