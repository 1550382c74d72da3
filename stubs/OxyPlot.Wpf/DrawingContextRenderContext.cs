// Stand-in for OxyPlot.Wpf's renderer: draws OxyPlot.Core's primitives on a WPF DrawingContext.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Media;

namespace OxyPlot.Wpf
{
    /// <summary>
    /// Turns the lines, polygons and texts a plot model renders into drawing commands of one
    /// <see cref="DrawingContext"/> (the one of <see cref="PlotView.OnRender"/>).
    /// </summary>
    internal sealed class DrawingContextRenderContext : ClippingRenderContext
    {
        private const string _defaultFontFamily = "Segoe UI";

        private readonly DrawingContext _drawingContext;
        private readonly double _pixelsPerDip;
        private bool _clipPushed;

        public DrawingContextRenderContext(DrawingContext drawingContext, Visual visual)
        {
            _drawingContext = drawingContext ?? throw new ArgumentNullException(nameof(drawingContext));
            _pixelsPerDip = VisualTreeHelper.GetDpi(visual ?? throw new ArgumentNullException(nameof(visual))).PixelsPerDip;
            RendersToScreen = true;
        }

        /// <summary>
        /// edgeRenderingMode is ignored here, so lines and polygons use the control's own edge
        /// mode, whereas OxyPlot.Wpf's renderer switches to aliased edges for the modes that ask
        /// for it.
        /// </summary>
        public override void DrawLine(IList<ScreenPoint> points, OxyColor stroke, double thickness, EdgeRenderingMode edgeRenderingMode, double[] dashArray, LineJoin lineJoin)
        {
            var pen = CreatePen(stroke, thickness, dashArray, lineJoin);
            if (pen == null || points.Count < 2)
            {
                return;
            }

            _drawingContext.DrawGeometry(null, pen, CreateGeometry(points, false));
        }

        public override void DrawPolygon(IList<ScreenPoint> points, OxyColor fill, OxyColor stroke, double thickness, EdgeRenderingMode edgeRenderingMode, double[] dashArray, LineJoin lineJoin)
        {
            var brush = CreateBrush(fill);
            var pen = CreatePen(stroke, thickness, dashArray, lineJoin);
            if ((brush == null && pen == null) || points.Count < 2)
            {
                return;
            }

            _drawingContext.DrawGeometry(brush, pen, CreateGeometry(points, true));
        }

        public override void DrawText(ScreenPoint p, string text, OxyColor fill, string fontFamily, double fontSize, double fontWeight, double rotation, HorizontalAlignment halign, VerticalAlignment valign, OxySize? maxSize)
        {
            var brush = CreateBrush(fill);
            if (brush == null || string.IsNullOrEmpty(text) || fontSize <= 0)
            {
                return;
            }

            var formattedText = CreateText(text, fontFamily, fontSize, fontWeight, brush);
            if (maxSize.HasValue)
            {
                if (maxSize.Value.Width > 0) formattedText.MaxTextWidth = maxSize.Value.Width;
                if (maxSize.Value.Height > 0) formattedText.MaxTextHeight = maxSize.Value.Height;
            }

            var dx = halign == HorizontalAlignment.Center ? -formattedText.Width / 2
                : halign == HorizontalAlignment.Right ? -formattedText.Width : 0;
            var dy = valign == VerticalAlignment.Middle ? -formattedText.Height / 2
                : valign == VerticalAlignment.Bottom ? -formattedText.Height : 0;

            _drawingContext.PushTransform(new RotateTransform(rotation, p.X, p.Y));
            _drawingContext.DrawText(formattedText, new Point(p.X + dx, p.Y + dy));
            _drawingContext.Pop();
        }

        public override OxySize MeasureText(string text, string fontFamily, double fontSize, double fontWeight)
        {
            if (string.IsNullOrEmpty(text) || fontSize <= 0)
            {
                return OxySize.Empty;
            }

            var formattedText = CreateText(text, fontFamily, fontSize, fontWeight, Brushes.Black);
            return new OxySize(formattedText.Width, formattedText.Height);
        }

        protected override void SetClip(OxyRect clippingRectangle)
        {
            _drawingContext.PushClip(new RectangleGeometry(new Rect(clippingRectangle.Left, clippingRectangle.Top, clippingRectangle.Width, clippingRectangle.Height)));
            _clipPushed = true;
        }

        protected override void ResetClip()
        {
            if (_clipPushed)
            {
                _drawingContext.Pop();
                _clipPushed = false;
            }
        }

        private FormattedText CreateText(string text, string fontFamily, double fontSize, double fontWeight, Brush brush)
        {
            var weight = FontWeight.FromOpenTypeWeight((int)Math.Max(1, Math.Min(999, fontWeight > 0 ? fontWeight : 400)));
            var typeface = new Typeface(new FontFamily(fontFamily ?? _defaultFontFamily), FontStyles.Normal, weight, FontStretches.Normal);
            return new FormattedText(text, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, typeface, fontSize, brush, _pixelsPerDip);
        }

        private static Brush CreateBrush(OxyColor color)
        {
            if (color.A == 0)
            {
                return null;
            }

            var brush = new SolidColorBrush(Color.FromArgb(color.A, color.R, color.G, color.B));
            brush.Freeze();
            return brush;
        }

        private static Pen CreatePen(OxyColor color, double thickness, double[] dashArray, LineJoin lineJoin)
        {
            var brush = CreateBrush(color);
            if (brush == null || thickness <= 0)
            {
                return null;
            }

            var pen = new Pen(brush, thickness)
            {
                LineJoin = lineJoin == LineJoin.Round ? PenLineJoin.Round
                    : lineJoin == LineJoin.Bevel ? PenLineJoin.Bevel
                    : PenLineJoin.Miter,
            };
            if (dashArray != null && dashArray.Length > 0)
            {
                pen.DashStyle = new DashStyle(dashArray, 0);
            }

            pen.Freeze();
            return pen;
        }

        private static StreamGeometry CreateGeometry(IList<ScreenPoint> points, bool closed)
        {
            var geometry = new StreamGeometry();
            using (var context = geometry.Open())
            {
                context.BeginFigure(new Point(points[0].X, points[0].Y), closed, closed);
                for (var i = 1; i < points.Count; i++)
                {
                    context.LineTo(new Point(points[i].X, points[i].Y), true, false);
                }
            }

            geometry.Freeze();
            return geometry;
        }
    }
}
