using System.Drawing;

namespace melveLia.Math3D
{
    /// <summary>
    /// Represents a 2D-Towindow transformation
    /// </summary>
    public struct Viewport
    {
        /// <summary>
        /// Defines the part of the source rectangle that is to be transformed.
        /// </summary>
        public RectangleF Windows;

        /// <summary>
        /// Defines the bounds of the viewport in device space coordinates to which the window is to be transformed.
        /// </summary>
        public RectangleF View;

        /// <summary>
        /// Maps window coordinates as x·hrzScale + hrzTranslate, so Windows.Left lands on
        /// View.Left. For a window of 0..2 and a view of 100..300, both scale and translate are
        /// 100.
        /// </summary>
        public void TransformParameters(out float hrzScale, out float vrtScale, out float hrzTranslate, out float vrtTranslate)
        {
            float sx = (View.Right - View.Left) / (Windows.Right - Windows.Left);
            float sy = (View.Bottom - View.Top) / (Windows.Bottom - Windows.Top);
            hrzScale = sx;
            vrtScale = sy;
            hrzTranslate = View.Left - Windows.Left * sx;
            vrtTranslate = View.Top - Windows.Top * sy;
        }
    }
}
