// Stand-in for the OxyPlot.Wpf package (not served here): PlotView, the WPF control that shows an
// OxyPlot.Core PlotModel (Model / ModelProperty, xmlns http://oxyplot.org/wpf). It draws the model
// through OxyPlot.Core's own layout (axes, series, titles) onto a WPF DrawingContext; no mouse tools.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;

[assembly: XmlnsDefinition("http://oxyplot.org/wpf", "OxyPlot.Wpf")]

namespace OxyPlot.Wpf
{
    public class PlotView : Control, IPlotView
    {
        public static readonly DependencyProperty ModelProperty = DependencyProperty.Register(
            "Model", typeof(PlotModel), typeof(PlotView), new PropertyMetadata(null, OnModelChanged));

        bool m_updateData = true;

        public PlotModel Model
        {
            get { return (PlotModel)GetValue(ModelProperty); }
            set { SetValue(ModelProperty, value); }
        }

        static void OnModelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            PlotView view = (PlotView)d;
            if (e.OldValue != null)
                ((IPlotModel)e.OldValue).AttachPlotView(null);
            if (e.NewValue != null)
                ((IPlotModel)e.NewValue).AttachPlotView(view);
            view.InvalidatePlot(true);
        }

        public PlotModel ActualModel { get { return Model; } }
        Model IView.ActualModel { get { return Model; } }
        public IController ActualController { get { return null; } }
        public OxyRect ClientArea { get { return new OxyRect(0, 0, ActualWidth, ActualHeight); } }

        public void InvalidatePlot(bool updateData = true)
        {
            if (updateData)
                m_updateData = true;
            if (Dispatcher.CheckAccess())
                InvalidateVisual();
            else
                Dispatcher.BeginInvoke(new Action(InvalidateVisual));
        }

        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);
            PlotModel model = Model;
            if (model == null || ActualWidth <= 0 || ActualHeight <= 0)
                return;
            lock (model.SyncRoot)
            {
                ((IPlotModel)model).Update(m_updateData);
                m_updateData = false;
                ((IPlotModel)model).Render(new DrawingRenderContext(dc, VisualTreeHelper.GetDpi(this).PixelsPerDip), ClientArea);
            }
        }

        public void HideTracker() { }
        public void ShowTracker(TrackerHitResult trackerHitResult) { }
        public void HideZoomRectangle() { }
        public void ShowZoomRectangle(OxyRect rectangle) { }
        public void SetCursorType(CursorType cursorType) { }
        public void SetClipboardText(string text) { Clipboard.SetText(text); }
    }

    /// <summary>OxyPlot render context over a WPF DrawingContext.</summary>
    class DrawingRenderContext : RenderContextBase
    {
        readonly DrawingContext m_dc;
        readonly double m_pixelsPerDip;

        public DrawingRenderContext(DrawingContext dc, double pixelsPerDip)
        {
            m_dc = dc;
            m_pixelsPerDip = pixelsPerDip;
        }

        static Brush ToBrush(OxyColor c)
        {
            return c.IsVisible() ? new SolidColorBrush(Color.FromArgb(c.A, c.R, c.G, c.B)) : null;
        }

        static Pen ToPen(OxyColor c, double thickness, double[] dashArray, LineJoin lineJoin)
        {
            if (!c.IsVisible() || thickness <= 0)
                return null;
            Pen pen = new Pen(ToBrush(c), thickness);
            if (dashArray != null)
                pen.DashStyle = new DashStyle(dashArray, 0);
            pen.LineJoin = lineJoin == LineJoin.Round ? PenLineJoin.Round : lineJoin == LineJoin.Bevel ? PenLineJoin.Bevel : PenLineJoin.Miter;
            return pen;
        }

        static StreamGeometry ToGeometry(IList<ScreenPoint> points, bool closed)
        {
            StreamGeometry g = new StreamGeometry();
            using (StreamGeometryContext ctx = g.Open())
            {
                ctx.BeginFigure(new Point(points[0].X, points[0].Y), closed, closed);
                for (int i = 1; i < points.Count; i++)
                    ctx.LineTo(new Point(points[i].X, points[i].Y), true, false);
            }
            g.Freeze();
            return g;
        }

        public override void DrawLine(IList<ScreenPoint> points, OxyColor stroke, double thickness, EdgeRenderingMode edgeRenderingMode, double[] dashArray, LineJoin lineJoin)
        {
            Pen pen = ToPen(stroke, thickness, dashArray, lineJoin);
            if (pen != null && points.Count > 1)
                m_dc.DrawGeometry(null, pen, ToGeometry(points, false));
        }

        public override void DrawPolygon(IList<ScreenPoint> points, OxyColor fill, OxyColor stroke, double thickness, EdgeRenderingMode edgeRenderingMode, double[] dashArray, LineJoin lineJoin)
        {
            if (points.Count > 1)
                m_dc.DrawGeometry(ToBrush(fill), ToPen(stroke, thickness, dashArray, lineJoin), ToGeometry(points, true));
        }

        FormattedText Format(string text, string fontFamily, double fontSize, double fontWeight, OxyColor color)
        {
            Typeface face = new Typeface(new FontFamily(fontFamily ?? "Segoe UI"), FontStyles.Normal,
                FontWeight.FromOpenTypeWeight((int)Math.Clamp(fontWeight, 1, 999)), FontStretches.Normal);
            return new FormattedText(text ?? "", CultureInfo.CurrentCulture, FlowDirection.LeftToRight, face,
                fontSize > 0 ? fontSize : 12, ToBrush(color) ?? Brushes.Black, m_pixelsPerDip);
        }

        public override void DrawText(ScreenPoint p, string text, OxyColor fill, string fontFamily, double fontSize, double fontWeight, double rotation, HorizontalAlignment halign, VerticalAlignment valign, OxySize? maxSize)
        {
            FormattedText ft = Format(text, fontFamily, fontSize, fontWeight, fill);
            double dx = halign == HorizontalAlignment.Center ? -ft.Width / 2 : halign == HorizontalAlignment.Right ? -ft.Width : 0;
            double dy = valign == VerticalAlignment.Middle ? -ft.Height / 2 : valign == VerticalAlignment.Bottom ? -ft.Height : 0;
            m_dc.PushTransform(new TranslateTransform(p.X, p.Y));
            m_dc.PushTransform(new RotateTransform(rotation));
            m_dc.DrawText(ft, new Point(dx, dy));
            m_dc.Pop();
            m_dc.Pop();
        }

        public override OxySize MeasureText(string text, string fontFamily, double fontSize, double fontWeight)
        {
            FormattedText ft = Format(text, fontFamily, fontSize, fontWeight, OxyColors.Black);
            return new OxySize(ft.Width, ft.Height);
        }

        public override int ClipCount { get { return m_clipCount; } }
        int m_clipCount;

        public override void PushClip(OxyRect r)
        {
            m_dc.PushClip(new RectangleGeometry(new Rect(r.Left, r.Top, r.Width, r.Height)));
            m_clipCount++;
        }

        public override void PopClip()
        {
            m_dc.Pop();
            m_clipCount--;
        }
    }
}
