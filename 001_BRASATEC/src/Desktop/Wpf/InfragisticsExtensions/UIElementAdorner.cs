/*
 * Draws one element in the adorner layer over another element, at an offset from it. The Child
 * setter moves the element in and out of the adorner's visual and logical trees and asks for a new
 * measure; SetOffsets only asks for a new arrange, since the size stays the same. Measure gives
 * the child unlimited room, and arrange places it at its desired size at the stored offset.
 */
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace BRASATEC.Desktop.Wpf.InfragisticsExtensions
{
    /// <summary>
    /// An adorner that shows one element over the adorned element, moved by SetOffsets.
    /// </summary>
    public class UIElementAdorner<T> : Adorner where T : UIElement
    {
        private T _child;
        private double _left;
        private double _top;

        public UIElementAdorner(UIElement adornedElement) : base(adornedElement)
        {
        }

        /// <summary>
        /// The element shown; null shows nothing.
        /// </summary>
        public T Child
        {
            get => _child;
            set
            {
                // Setting the same child again does nothing, so it is never added to the trees
                // twice.
                if (ReferenceEquals(_child, value))
                    return;
                if (_child != null)
                {
                    // The old child leaves both trees before the new one joins them, as a WPF
                    // element can have only one visual parent.
                    RemoveVisualChild(_child);
                    RemoveLogicalChild(_child);
                }
                _child = value;
                if (_child != null)
                {
                    AddLogicalChild(_child);
                    AddVisualChild(_child);
                }
                InvalidateMeasure();
            }
        }

        /// <summary>
        /// Moves the child to (<paramref name="left"/>, <paramref name="top"/>) relative to the
        /// adorned element.
        /// </summary>
        public void SetOffsets(double left, double top)
        {
            _left = left;
            _top = top;
            InvalidateArrange();
        }

        protected override int VisualChildrenCount => _child == null ? 0 : 1;

        protected override Visual GetVisualChild(int index)
        {
            return _child;
        }

        protected override Size MeasureOverride(Size constraint)
        {
            if (_child == null)
                return new Size();
            // With infinite room the child takes its own size: a 120×30 element stays 120×30
            // whatever the adorned element measures.
            _child.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            return _child.DesiredSize;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            // The adorner keeps the whole final size, while the child is placed at (_left, _top)
            // with its measured size.
            _child?.Arrange(new Rect(new Point(_left, _top), _child.DesiredSize));
            return finalSize;
        }
    }
}
