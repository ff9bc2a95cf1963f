/*
 * Computes a view's position from the root of its element tree by adding its own X, Y and left/top
 * margins to those of every View ancestor.
 */
using Microsoft.Maui.Graphics;

namespace MimeTor.Helpers
{
    public static class ViewHelpers
    {
        public static Rect GetAbsoluteBounds(this View element)
        {
            Element looper = element;
            var absoluteX = element.X + element.Margin.Left;
            var absoluteY = element.Y + element.Margin.Top;

            // Ancestors that are not Views, such as the application, add nothing but do not stop
            // the walk; width and height come unchanged from the element.
            while (looper.Parent != null)
            {
                looper = looper.Parent;
                if (looper is View parentElement)
                {
                    absoluteX += parentElement.X + parentElement.Margin.Left;
                    absoluteY += parentElement.Y + parentElement.Margin.Top;
                }
            }

            return new Rect(absoluteX, absoluteY, element.Width, element.Height);
        }
    }
}
