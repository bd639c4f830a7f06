/*
 * Grows a rectangle in place by padding its size and enforcing a minimum of 250 by 80, leaving the
 * position unchanged.
 */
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
		/// Each dimension becomes desired plus 10 if that exceeds the minimum, else current plus
		/// 10, and is then raised to the minimum; e.g. width 100 with desired 0 gives 110, raised
		/// to 250.
		/// </summary>
		public static void Adjust(PositionAndSize positionAndSize, double desiredWidth, double desiredHeight)
		{
			double newWidth = (positionAndSize.Width + PADDING);
			if (desiredWidth + PADDING > SizeHelper.MIN_WIDTH)
			{
				newWidth = desiredWidth + PADDING;
			}
			if (newWidth < SizeHelper.MIN_WIDTH)
			{
				newWidth = SizeHelper.MIN_WIDTH;
			}
			positionAndSize.Width = newWidth;


			double newHeight = positionAndSize.Height + PADDING;
			if (desiredHeight + PADDING > SizeHelper.MIN_HEIGHT)
			{
				newHeight = desiredHeight + PADDING;
			}
			if (newHeight < SizeHelper.MIN_HEIGHT)
			{
				newHeight = SizeHelper.MIN_HEIGHT;
			}
			positionAndSize.Height = newHeight;
		}
	}
}
