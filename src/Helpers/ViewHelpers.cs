using Microsoft.Maui.Graphics;

namespace MimeTor.Helpers
{
    public static class ViewHelpers
    {
        /// <summary>
        /// Adds the X and Y offsets of the view and of every View ancestor up to the root. Non-View
        /// parents add nothing. Width and height are the view's own.
        /// </summary>
        public static Rect GetAbsoluteBounds(this View element)
        {
            Element looper = element;
            var absoluteX = element.X + element.Margin.Top;
            var absoluteY = element.Y + element.Margin.Left;

            while (looper.Parent != null)
            {
                looper = looper.Parent;
                if (looper is View parentElement)
                {
                    absoluteX += parentElement.X + parentElement.Margin.Top;
                    absoluteY += parentElement.Y + parentElement.Margin.Left;
                }
            }

            return new Rect(absoluteX, absoluteY, element.Width, element.Height);
        }
    }
}
