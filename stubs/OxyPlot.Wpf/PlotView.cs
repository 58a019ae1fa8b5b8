// Replaces OxyPlot.Wpf's PlotView, which NuGet does not serve: a plain WPF control that shows the PlotModel bound to
// Model by handing it to OxyPlot.SkiaSharp's PngExporter at the control's size and drawing the bitmap.
// Tracker, zoom and clipboard members do nothing. Written from the Manager's callers, not from OxyPlot.Wpf.
using System.IO;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Imaging;

[assembly: XmlnsDefinition("http://oxyplot.org/wpf", "OxyPlot.Wpf")]

namespace OxyPlot.Wpf
{
    /// <summary>
    /// Shows a <see cref="PlotModel"/>; <see cref="PlotModel.InvalidatePlot"/> redraws it.
    /// </summary>
    public class PlotView : FrameworkElement, IPlotView
    {
        /// <summary>
        /// The plot model shown by the view.
        /// </summary>
        public static readonly DependencyProperty ModelProperty = DependencyProperty.Register(
            nameof(Model), typeof(PlotModel), typeof(PlotView), new PropertyMetadata(null, ModelChanged));

        private BitmapSource _bitmap;

        /// <summary>
        /// The plot model shown by the view.
        /// </summary>
        public PlotModel Model
        {
            get => (PlotModel)GetValue(ModelProperty);
            set => SetValue(ModelProperty, value);
        }

        /// <summary>
        /// The model that is drawn.
        /// </summary>
        public PlotModel ActualModel => Model;

        Model IView.ActualModel => Model;

        /// <summary>
        /// No controller: the view does not handle mouse or keyboard input.
        /// </summary>
        public IController ActualController => null;

        /// <summary>
        /// The area the plot is drawn in.
        /// </summary>
        public OxyRect ClientArea => new OxyRect(0, 0, ActualWidth, ActualHeight);

        private static void ModelChanged(DependencyObject a_view, DependencyPropertyChangedEventArgs a_args)
        {
            PlotView view = (PlotView)a_view;
            if (a_args.OldValue is IPlotModel old_model)
            {
                old_model.AttachPlotView(null);
            }
            if (a_args.NewValue is IPlotModel new_model)
            {
                // A model shows in one view at a time: a view made anew for the same model takes it over.
                new_model.AttachPlotView(null);
                new_model.AttachPlotView(view);
            }
            view.InvalidatePlot(true);
        }

        /// <summary>
        /// Redraws the plot on the view's thread; the exporter updates the model's data first.
        /// </summary>
        public void InvalidatePlot(bool a_update_data = true)
        {
            Dispatcher.BeginInvoke(Draw);
        }

        private void Draw()
        {
            _bitmap = null;
            if (Model != null && ActualWidth >= 1 && ActualHeight >= 1)
            {
                using MemoryStream stream = new MemoryStream();
                new OxyPlot.SkiaSharp.PngExporter { Width = (int)ActualWidth, Height = (int)ActualHeight }.Export(Model, stream);
                stream.Position = 0;
                _bitmap = BitmapFrame.Create(stream, BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
            }
            InvalidateVisual();
        }

        /// <inheritdoc/>
        protected override void OnRenderSizeChanged(SizeChangedInfo a_info)
        {
            base.OnRenderSizeChanged(a_info);
            Draw();
        }

        /// <inheritdoc/>
        protected override void OnRender(DrawingContext a_context)
        {
            if (_bitmap != null)
            {
                a_context.DrawImage(_bitmap, new Rect(0, 0, ActualWidth, ActualHeight));
            }
        }

        /// <summary>Does nothing: the view has no tracker.</summary>
        public void HideTracker()
        {
        }

        /// <summary>Does nothing: the view has no tracker.</summary>
        public void ShowTracker(TrackerHitResult a_tracker_hit_result)
        {
        }

        /// <summary>Does nothing: the view does not zoom.</summary>
        public void HideZoomRectangle()
        {
        }

        /// <summary>Does nothing: the view does not zoom.</summary>
        public void ShowZoomRectangle(OxyRect a_rectangle)
        {
        }

        /// <summary>Does nothing: the view keeps its cursor.</summary>
        public void SetCursorType(CursorType a_cursor_type)
        {
        }

        /// <summary>Does nothing: the view does not copy.</summary>
        public void SetClipboardText(string a_text)
        {
        }
    }
}
