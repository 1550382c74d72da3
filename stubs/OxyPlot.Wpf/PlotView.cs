// Stand-in for OxyPlot.Wpf.PlotView: the WPF control that draws an OxyPlot.Core PlotModel.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace OxyPlot.Wpf
{
    /// <summary>
    /// Draws <see cref="Model"/> over its whole area; the model is updated and drawn again whenever
    /// it is replaced or the control changes size. It takes no mouse or touch input.
    /// </summary>
    public class PlotView : Control
    {
        public static readonly DependencyProperty ModelProperty = DependencyProperty.Register(
            nameof(Model), typeof(PlotModel), typeof(PlotView),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));

        public PlotModel Model
        {
            get => (PlotModel)GetValue(ModelProperty);
            set => SetValue(ModelProperty, value);
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);

            var model = (IPlotModel)Model;
            if (model == null || ActualWidth <= 0 || ActualHeight <= 0)
            {
                return;
            }

            model.Update(true);
            model.Render(new DrawingContextRenderContext(drawingContext, this), new OxyRect(0, 0, ActualWidth, ActualHeight));
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            InvalidateVisual();
        }
    }
}
