/*
 * Draws a lasso as an open, dashed magenta polyline over the adorned element. Callers add points
 * one at a time; each is rounded to whole units, appended as a line segment, and triggers a
 * repaint that strokes the collected path. GetPath builds that geometry, starting at the first
 * point.
 */
using System;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace TACPCALibrary.BubbleChart
{
    public class LassoAdorner : Adorner
    {
        public static readonly Pen LassoPen;

        static LassoAdorner()
        {
            LassoPen = new Pen(Brushes.Magenta, 1);
            LassoPen.DashStyle = new DashStyle(new double[] { 4, 4, }, 0);
            // Freezing makes the shared static pen immutable, so every instance can use it,
            // including from other threads.
            LassoPen.Freeze();
        }


        private PathSegmentCollection _segments = new PathSegmentCollection();

        #region constructor ------------------------------------------------------
        public LassoAdorner(UIElement adornedElement) : base(adornedElement) 
        {
            // With hit testing off, the overlay does not take mouse input away from the element
            // beneath it.
            IsHitTestVisible = false;
            UseLayoutRounding = false;
            SnapsToDevicePixels = false;
        }
        #endregion

        #region drawing ----------------------------------------------------------
        protected override void OnRender(DrawingContext drawingContext)
        {
            if (_segments.Count > 0)
                drawingContext.DrawGeometry(null, LassoPen, GetPath());

            base.OnRender(drawingContext);
        }

        public PathGeometry GetPath()
        {
            // Needs at least one point, since it reads _segments[0]; OnRender checks the count
            // first. The figure is left open (false), so the lasso is not closed back to its
            // start.
            PathFigure fig = new PathFigure(((LineSegment)_segments[0]).Point, _segments, false);

            PathGeometry Geo = new PathGeometry(new PathFigure[] { fig });

            return Geo;
        }
        public void AddPoint(Point p)
        {
            // Rounding puts each point on whole units; together with layout rounding and pixel
            // snapping turned off, the dashes are drawn exactly where the points fall.
            p = new Point(Math.Round(p.X), Math.Round(p.Y));
            _segments.Add(new LineSegment(p, true));
            this.InvalidateVisual();
        }
        #endregion
    }
}
