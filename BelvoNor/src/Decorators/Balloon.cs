/*
 * Draws a speech-balloon shape around a single child: a rectangular body with a triangular
 * pointer, called the plutch, on one side. Measure and arrange reserve the border thickness on
 * every side plus the pointer height on the pointer's side, and place the child inside that
 * margin. OnRender asks GetPoints for a clockwise outline that starts at the body's top-left
 * corner and has the three Triangle points spliced into the matching edge. It fills that outline
 * as a closed path, then strokes it segment by segment. Property setters reject out-of-range
 * values and invalidate layout and rendering, and AutoPlutchPosition derives side and position
 * from a screen point.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace BelvoNor.Decorators
{
    /// <summary>
    /// Holds the three points of the pointer for one side. Pt1 and Pt3 lie on the body edge, half
    /// the width either side of the anchor, and Pt2 is the tip, height away from the edge and
    /// outside the body. On each side Pt1 comes before Pt3 in the clockwise walk of GetPoints.
    /// Example for Top with anchor (50,10), width 25 and height 10: Pt1 (37.5,10), Pt2 (50,0), Pt3
    /// (62.5,10).
    /// </summary>
    public class Triangle
    {
        public Triangle(Point anchor, double width, double height, PlutchSide side)
        {
            switch (side)
            {
                case PlutchSide.Left:
                    Pt1 = new Point(anchor.X, anchor.Y + (width / 2));
                    Pt2 = new Point(anchor.X - height, anchor.Y);
                    Pt3 = new Point(anchor.X, anchor.Y - (width / 2));
                    break;
                case PlutchSide.Top:
                    Pt1 = new Point(anchor.X - (width / 2), anchor.Y);
                    Pt2 = new Point(anchor.X, anchor.Y - height);
                    Pt3 = new Point(anchor.X + (width / 2), anchor.Y);
                    break;
                case PlutchSide.Right:
                    Pt1 = new Point(anchor.X, anchor.Y - (width / 2));
                    Pt2 = new Point(anchor.X + height, anchor.Y);
                    Pt3 = new Point(anchor.X, anchor.Y + (width / 2));
                    break;
                case PlutchSide.Bottom:
                    Pt1 = new Point(anchor.X + (width / 2), anchor.Y);
                    Pt2 = new Point(anchor.X, anchor.Y + height);
                    Pt3 = new Point(anchor.X - (width / 2), anchor.Y);
                    break;
            }
        }
        public Point Pt1 { get; set; }
        public Point Pt2 { get; set; }
        public Point Pt3 { get; set; }
    }

    public class BalloonDecorator:Decorator
    {
        Brush _borderbrush = Brushes.Black;
        Brush _backgroundbrush = new SolidColorBrush(Color.FromArgb(0xFF, 0xFA, 0xC5, 0x30));
        
        double _borderthickness = 1;
        double _innerborderthickness = 2;
        /// <summary>
        /// Defaults give a pointer 25 wide and 10 deep on the top edge, centred, because a position
        /// of 0.5 is halfway along that edge.
        /// </summary>
        double _plutchwidth = 25;
        double _plutchheight = 10;
        PlutchSide _plutchside = PlutchSide.Top;
        double _plutchpos = 0.5;

        /// <summary>
        /// When true, OnRender strokes the outline after filling it.
        /// </summary>
        bool DrawBorder = true;

        public BalloonDecorator():base()
        {
        }
        public Brush BorderBrush
        {
            get { return _borderbrush; }
            // A brush change alters only appearance, not size, so only a redraw is requested.
            set
            {
                _borderbrush = value;
                InvalidateVisual();
            }
        }
        public Brush BackgroundBrush
        {
            get { return _backgroundbrush; }
            set
            {
                _backgroundbrush = value;
                InvalidateVisual();
            }
        }

        public double BorderThickness
        {
            get { return _borderthickness; }
            // Negative values are ignored and the old value is kept. Thickness changes the
            // reserved margin, so measure, arrange and render are all invalidated.
            set
            {
                if (value < 0)
                    return;
                _borderthickness = value;
                InvalidateMeasure();
                InvalidateArrange();
                InvalidateVisual();
            }
        }
        public double InnerBorderThickness
        {
            get { return _innerborderthickness; }
            // Read by CalcBorderMargin2. Negative values are ignored.
            set
            {
                if (value < 0)
                    return;
                _innerborderthickness = value;
                InvalidateMeasure();
                InvalidateArrange();
                InvalidateVisual();
            }
        }
        public double PlutchWidth
        {
            get { return _plutchwidth; }
            // Zero or negative widths are ignored, so the triangle always has a positive base.
            set
            {
                if (value <= 0)
                    return;
                _plutchwidth = value;
                InvalidateMeasure();
                InvalidateArrange();
                InvalidateVisual();
            }
        }
        public double PlutchHeight
        {
            get { return _plutchheight; }
            set
            {
                if (value <= 0)
                    return;
                _plutchheight = value;
                InvalidateMeasure();
                InvalidateArrange();
                InvalidateVisual();
            }
        }
        public PlutchSide PlutchSide
        {
            get { return _plutchside; }
            // Assigning the current side returns early, so AutoPlutchPosition can set the side
            // repeatedly without triggering a relayout each time.
            set
            {
                if (_plutchside == value)
                    return;
                _plutchside = value;
                InvalidateMeasure();
                InvalidateArrange();
                InvalidateVisual();
            }
        }
        public double PlutchPosition
        {
            get { return _plutchpos; }
            // The value is a fraction along the pointer's edge, from left to right or from top to
            // bottom. Values outside 0..1 are ignored, so 1.2 leaves the previous value in place.
            set
            {
                if (value < 0 || value > 1)
                    return;
                _plutchpos = value;
                InvalidateMeasure();
                InvalidateArrange();
                InvalidateVisual();
            }
        }

        /// <summary>
        /// The anchor must be in screen coordinates, because the decorator's own corners are
        /// converted with PointToScreen. PointToScreen throws when the element is not connected to
        /// a presentation source. Example: the decorator spans (100,200) to (300,260) on screen and
        /// the anchor is (150,150). The anchor is above the top, so the side becomes Top and the
        /// position becomes (150-100)/200 = 0.25. An anchor left or right of the box clamps the
        /// position to 0 or 1.
        /// </summary>
        public void AutoPlutchPosition(Point anchor)
        {
            var selfLT = PointToScreen(new Point(0, 0));
            var selfRB = PointToScreen(new Point(ActualWidth, ActualHeight));

            var selfLeft = selfLT.X;
            var selfTop = selfLT.Y;
            var selfRight = selfRB.X;
            var selfBottom = selfRB.Y;

            var selfWidth = selfRight - selfLeft;
            var selfHeight = selfBottom - selfTop;

            if (anchor.Y < selfTop)
            {
                PlutchSide = PlutchSide.Top;
                if (anchor.X < selfLeft)
                    PlutchPosition = 0;
                else if (anchor.X > selfRight)
                    PlutchPosition = 1;
                else
                    PlutchPosition = (anchor.X - selfLeft) / selfWidth;
            }
            else if (anchor.Y > selfBottom)
            {
                PlutchSide = PlutchSide.Bottom;
                if (anchor.X < selfLeft)
                    PlutchPosition = 0;
                else if (anchor.X > selfRight)
                    PlutchPosition = 1;
                else
                    PlutchPosition = (anchor.X - selfLeft) / selfWidth;
            }
            else
            {
                // Reached when the anchor is vertically within the box. An anchor left of the box
                // puts the pointer on Left, and any other anchor puts it on Right.
                if (anchor.X < selfLeft)
                    PlutchSide = Decorators.PlutchSide.Left;
                else if (anchor.X > selfRight)
                    PlutchSide = Decorators.PlutchSide.Right;
                else
                    PlutchSide = Decorators.PlutchSide.Right;

                // In this branch anchor.Y lies between selfTop and selfBottom, so the fraction
                // formula is what applies. Example: with top 200 and height 60, an anchor at Y 230
                // gives (230-200)/60 = 0.5.
                if (anchor.Y < selfTop)
                    PlutchPosition = 0;
                if (anchor.Y > selfBottom)
                    PlutchPosition = 1;
                else
                    PlutchPosition = (anchor.Y - selfTop) / selfHeight;
            }
        }
        /// <summary>
        /// Adds BorderThickness to every side when incbrd is set, and PlutchHeight to the pointer's
        /// side only when incplutch is set. Example: border 1, pointer height 10 and side Top give
        /// (1,11,1,1) with both flags. GetPoints passes only the pointer flag, while layout and
        /// OnRender pass both.
        /// </summary>
        Thickness CalcBorderMargin(bool incbrd, bool incplutch)
        {
            double left = 0, top = 0, right = 0, bottom = 0;
            if (incbrd)
            {
                left += BorderThickness;
                top += BorderThickness;
                right += BorderThickness;
                bottom += BorderThickness;
            }
            if (incplutch)
            {
                switch (PlutchSide)
                {
                    case PlutchSide.Left:
                        left += PlutchHeight;
                        break;
                    case PlutchSide.Top:
                        top += PlutchHeight;
                        break;
                    case PlutchSide.Right:
                        right += PlutchHeight;
                        break;
                    case PlutchSide.Bottom:
                        bottom += PlutchHeight;
                        break;
                }
            }
            return new Thickness(left, top, right, bottom);
        }
        /// <summary>
        /// Works like CalcBorderMargin but starts from fixed values of 2 on the left, right and
        /// bottom and 0 on top, and adds InnerBorderThickness instead of BorderThickness. Example:
        /// inner thickness 2, side Top, both flags set gives (4,12,4,4).
        /// </summary>
        Thickness CalcBorderMargin2(bool incbrd, bool incplutch)
        {
            double left = 2, top = 0, right = 2, bottom = 2;
            if (incbrd)
            {
                left += InnerBorderThickness;
                top += InnerBorderThickness;
                right += InnerBorderThickness;
                bottom += InnerBorderThickness;
            }
            if (incplutch)
            {
                switch (PlutchSide)
                {
                    case PlutchSide.Left:
                        left += PlutchHeight;
                        break;
                    case PlutchSide.Top:
                        top += PlutchHeight;
                        break;
                    case PlutchSide.Right:
                        right += PlutchHeight;
                        break;
                    case PlutchSide.Bottom:
                        bottom += PlutchHeight;
                        break;
                }
            }
            return new Thickness(left, top, right, bottom);
        }
        /// <summary>
        /// The body rectangle is the render size minus the pointer margin, so the triangle tip
        /// reaches the outer edge of the render area. The outline runs clockwise through TopRight,
        /// BottomRight, BottomLeft and back to TopLeft. The triangle's points are inserted before
        /// the corner that ends the pointer's edge, so they sit in order along that edge.
        /// </summary>
        PointCollection GetPoints(out Point start)
        {
            var brdmrg = CalcBorderMargin(false, true);
            var bodyRect = new Rect(brdmrg.Left, brdmrg.Top,
                RenderSize.Width - (brdmrg.Left + brdmrg.Right),
                RenderSize.Height - (brdmrg.Top + brdmrg.Bottom)
                );
            start = bodyRect.TopLeft;
            var points = new PointCollection();
            if (PlutchSide == PlutchSide.Top)
            {
                // Clamps the anchor so the triangle's base stays on the edge, within
                // [PlutchWidth/2, width - PlutchWidth/2]. Example: body width 200 and pointer
                // width 25 give x = 12.5 at position 0 and 100 at 0.5. If the edge is shorter than
                // the pointer, Min is applied last and wins, so a width of 20 gives x = 7.5.
                double x = bodyRect.Width * PlutchPosition;
                x = Math.Max(x, PlutchWidth/2);
                x = Math.Min(x, bodyRect.Width-PlutchWidth/2);

                var anchor = new Point(bodyRect.Left + x, bodyRect.Top);
                var trg = new Triangle(anchor, PlutchWidth, PlutchHeight, PlutchSide);
                
                points.Add(trg.Pt1);
                points.Add(trg.Pt2);
                points.Add(trg.Pt3);
            }
            points.Add(bodyRect.TopRight);
            if (PlutchSide == PlutchSide.Right)
            {
                double y = bodyRect.Height * PlutchPosition;
                y = Math.Max(y, PlutchWidth/2);
                y = Math.Min(y, bodyRect.Height-PlutchWidth/2);

                var anchor = new Point(bodyRect.Right, bodyRect.Top + y);
                var trg = new Triangle(anchor, PlutchWidth, PlutchHeight, PlutchSide);

                points.Add(trg.Pt1);
                points.Add(trg.Pt2);
                points.Add(trg.Pt3);
            }
            points.Add(bodyRect.BottomRight);
            if (PlutchSide == PlutchSide.Bottom)
            {
                double x = bodyRect.Width * PlutchPosition;
                x = Math.Max(x, PlutchWidth / 2);
                x = Math.Min(x, bodyRect.Width - PlutchWidth / 2);
                
                var anchor = new Point(bodyRect.Left+x, bodyRect.Bottom);
                var trg = new Triangle(anchor, PlutchWidth, PlutchHeight, PlutchSide);

                points.Add(trg.Pt1);
                points.Add(trg.Pt2);
                points.Add(trg.Pt3);
            }
            points.Add(bodyRect.BottomLeft);
            if (PlutchSide == PlutchSide.Left)
            {
                double y = bodyRect.Height * PlutchPosition;
                y = Math.Max(y, PlutchWidth / 2);
                y = Math.Min(y, bodyRect.Height - PlutchWidth / 2);

                var anchor = new Point(bodyRect.Left, bodyRect.Top+y);
                var trg = new Triangle(anchor, PlutchWidth, PlutchHeight, PlutchSide);

                points.Add(trg.Pt1);
                points.Add(trg.Pt2);
                points.Add(trg.Pt3);
            }
            // Ending on the start point lets the stroke loop in OnRender draw the closing left
            // edge as its last segment.
            points.Add(bodyRect.TopLeft);
            return points;
        }
        /// <summary>
        /// With no child, the desired size is just the margins, for example (2,12) with border 1
        /// and a 10-deep top pointer. Otherwise the child is measured in the constraint minus the
        /// margins, clamped at zero. The margins are then added back to the child's desired size.
        /// An infinite constraint stays infinite after the subtraction.
        /// </summary>
        protected override Size MeasureOverride(Size constraint)
        {
            var margin = CalcBorderMargin(true, true);
            if (null == Child)
                return new Size(margin.Left + margin.Right, margin.Top + margin.Bottom);

            double width = Math.Max(0, constraint.Width - (margin.Left + margin.Right));
            double height = Math.Max(0, constraint.Height - (margin.Top + margin.Bottom));
            Child.Measure(new Size(width, height));
            width = Child.DesiredSize.Width + (margin.Left + margin.Right);
            height = Child.DesiredSize.Height + (margin.Top + margin.Bottom);
            return new Size(width, height);
        }

        /// <summary>
        /// Places the child at the margin offset in the remaining area, clamped to non-negative,
        /// and claims the whole arrange size for the decorator.
        /// </summary>
        protected override Size ArrangeOverride(Size arrangeSize)
        {
            if (null != Child)
            {
                var margin = CalcBorderMargin(true, true);
                var rect = new Rect(margin.Left, margin.Top,
                    Math.Max(0, arrangeSize.Width - (margin.Left + margin.Right)),
                    Math.Max(0, arrangeSize.Height - (margin.Top + margin.Bottom))
                    );
                Child.Arrange(rect);
            }
            return arrangeSize;
        }

        /// <summary>
        /// The fill is skipped when BackgroundBrush is null. The figure is closed and starts at the
        /// same point GetPoints returned, so fill and stroke follow the same outline.
        /// </summary>
        protected override void OnRender(DrawingContext dc)
        {
            Point start;
            var points = GetPoints(out start);
            if(null != BackgroundBrush)
            {
                var segs = new List<LineSegment>();
                foreach (var pt in points)
                    segs.Add(new LineSegment(pt, true));
                var fig = new PathFigure(start, segs, true);
                var geom = new PathGeometry(new PathFigure[] { fig });
                dc.DrawGeometry(BackgroundBrush, null, geom);
            }
            if (DrawBorder)
            {
                var pen = new Pen();
                pen.Brush = BorderBrush;
                // The pen is frozen because it is built fresh and never changed afterwards.
                // Freezing makes it unmodifiable and lets rendering treat it as fixed.
                pen.Thickness = BorderThickness + 0.2;
                pen.Freeze();

                var brdmrg = CalcBorderMargin(true, true);
                var borderRect = new Rect(brdmrg.Left, brdmrg.Top,
                    RenderSize.Width + 2,
                    RenderSize.Height + 2
                    );

                // The guidelines are placed on the border rectangle's edges, shifted by half the
                // pen thickness. They snap the stroked lines to device pixels and stay active only
                // between PushGuidelineSet and the Pop below.
                var thk = pen.Thickness / 2;
                var gs = new GuidelineSet();
                gs.GuidelinesX.Add(borderRect.Left + thk);
                gs.GuidelinesX.Add(borderRect.Right + thk + 0.7);
                gs.GuidelinesY.Add(borderRect.Top + thk);
                gs.GuidelinesY.Add(borderRect.Bottom + thk + 0.4);
                dc.PushGuidelineSet(gs);

                // Each line runs from the previous point to the next, beginning at start. Because
                // the points end back at start, the outline closes.
                var p = start;
                foreach (var pt in points)
                {
                    dc.DrawLine(pen, p, pt);
                    p = pt;
                }
                dc.Pop();
            }
        }
        /// <summary>
        /// Traces the rectangle clockwise: it starts on the left edge one corner radius below the
        /// top-left corner, then alternates 90-degree arcs and straight lines around each corner
        /// before closing. The figure is filled only when brush is non-null and stroked only when
        /// pen is non-null. Example: rect (0,0,100,50) with radius 5 starts at (0,5), arcs to
        /// (5,0), then runs to (95,0) and arcs to (100,5).
        /// </summary>
        public static void DrawRoundedRectangle(DrawingContext dc, 
            Brush brush, Pen pen, Rect rect, CornerRadius cornerRadius)
        {
            var geometry = new StreamGeometry();
            using (var context = geometry.Open())
            {
                bool isStroked = (null != pen);
                context.BeginFigure(rect.TopLeft + new Vector(0, cornerRadius.TopLeft), null != brush, true);
                context.ArcTo(new Point(rect.TopLeft.X + cornerRadius.TopLeft, rect.TopLeft.Y), new Size(cornerRadius.TopLeft, cornerRadius.TopLeft), 90, false, SweepDirection.Clockwise, isStroked, true);
                context.LineTo(rect.TopRight - new Vector(cornerRadius.TopRight, 0), isStroked, true);
                context.ArcTo(new Point(rect.TopRight.X, rect.TopRight.Y + cornerRadius.TopRight), new Size(cornerRadius.TopRight, cornerRadius.TopRight), 90, false, SweepDirection.Clockwise, isStroked, true);
                context.LineTo(rect.BottomRight - new Vector(0, cornerRadius.BottomRight), isStroked, true);
                context.ArcTo(new Point(rect.BottomRight.X - cornerRadius.BottomRight, rect.BottomRight.Y), new Size(cornerRadius.BottomRight, cornerRadius.BottomRight), 90, false, SweepDirection.Clockwise, isStroked, true);
                context.LineTo(rect.BottomLeft + new Vector(cornerRadius.BottomLeft, 0), isStroked, true);
                context.ArcTo(new Point(rect.BottomLeft.X, rect.BottomLeft.Y - cornerRadius.BottomLeft), new Size(cornerRadius.BottomLeft, cornerRadius.BottomLeft), 90, false, SweepDirection.Clockwise, isStroked, true);
                context.Close();
            }

            dc.DrawGeometry(brush, pen, geometry);
        }
    }
}
