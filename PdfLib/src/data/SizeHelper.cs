namespace PdfLib.data
{
	public class SizeHelper
	{
		public const double MIN_HEIGHT = 80;
		public const double MIN_WIDTH = 250;
		public const double PADDING = 10.0;

		public static void Adjust(PositionAndSize positionAndSize)
		{
			Adjust(positionAndSize, 0.0, 0.0);
		}

		/// <summary>
		/// The width and height are each PADDING larger than the current size, unless
		/// desired+PADDING is larger than the minimum. In that case the desired size wins, even if
		/// it is smaller than the current size, and the result is never below the minimum. Example:
		/// width 300 and desired 0 give 310, while width 300 and desired 260 give 270.
		/// </summary>
		public static void Adjust(PositionAndSize positionAndSize, double desiredWidth, double desiredHeight)
		{
			double NewWidth = (positionAndSize.Width + PADDING);
			if (desiredWidth + PADDING > SizeHelper.MIN_WIDTH)
			{
				NewWidth = desiredWidth + PADDING;
			}
			if (NewWidth < SizeHelper.MIN_WIDTH)
			{
				NewWidth = SizeHelper.MIN_WIDTH;
			}
			positionAndSize.Width = NewWidth;


			double NewHeight = positionAndSize.Height + PADDING;
			if (desiredHeight + PADDING > SizeHelper.MIN_HEIGHT)
			{
				NewHeight = desiredHeight + PADDING;
			}
			if (NewHeight < SizeHelper.MIN_HEIGHT)
			{
				NewHeight = SizeHelper.MIN_HEIGHT;
			}
			positionAndSize.Height = NewHeight;
		}
	}
}
