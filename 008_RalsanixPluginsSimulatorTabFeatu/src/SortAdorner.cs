/*
 * Marks a sort direction by drawing a small black triangle near the right edge of an adorned
 * element. The triangle points up for ascending and down for descending, and the direction is
 * fixed at construction.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace Ralsanix.Plugins.SimulatorTabFeature
{
    public class SortAdorner : Adorner
    {
        private static readonly Geometry AscendingGeometry =
                        Geometry.Parse("M 0 4 L 3.5 0 L 7 4 Z");

        private static readonly Geometry DescendingGeometry =
                        Geometry.Parse("M 0 0 L 3.5 4 L 7 0 Z");

        public ListSortDirection Direction { get; private set; }

        public SortAdorner(UIElement element, ListSortDirection dir)
            : base(element)
        {
            this.Direction = dir;
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);

            // Elements narrower than 20 units get no arrow, since the 7-wide triangle would not
            // fit.
            if (AdornedElement.RenderSize.Width < 20)
                return;

            // Offsets the triangle 15 units from the right edge and centres it vertically: a
            // 100x25 element puts it at (85, 10).
            TranslateTransform transform = new TranslateTransform
                    (
                        AdornedElement.RenderSize.Width - 15,
                        (AdornedElement.RenderSize.Height - 5) / 2
                    );
            drawingContext.PushTransform(transform);

            Geometry geometry = AscendingGeometry;
            if (this.Direction == ListSortDirection.Descending)
                geometry = DescendingGeometry;

            drawingContext.DrawGeometry(Brushes.Black, null, geometry);

            // Removes the pushed transform so later drawing is not offset.
            drawingContext.Pop();
        }
    }
}
