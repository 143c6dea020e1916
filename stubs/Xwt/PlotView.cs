// Stand-in for OxyPlot.Xwt, written from this project's calls: OxyPlot.Core's SvgExporter draws the
// model and GDK's SVG loader shows it in a GTK 3 (Gtk#) drawing area.
using System.IO;

namespace OxyPlot.Xwt
{
    public class PlotView : global::Xwt.Widget, IPlotView
    {
        private PlotModel model;

        public PlotView() : base(new Gtk.DrawingArea())
        {
            Backend.Drawn += (sender, e) =>
            {
                if (model == null)
                {
                    return;
                }

                // The exporter updates the model before it renders it at the widget's size.
                using (var svg = new MemoryStream())
                {
                    SvgExporter.Export(model, svg, Backend.AllocatedWidth, Backend.AllocatedHeight, true, null, true);
                    svg.Position = 0;
                    using (var pixbuf = new Gdk.Pixbuf(svg))
                    {
                        Gdk.CairoHelper.SetSourcePixbuf(e.Cr, pixbuf, 0, 0);
                        e.Cr.Paint();
                    }
                }
            };
        }

        /// <summary>
        /// The model is attached to this view, so that its InvalidatePlot redraws the view.
        /// </summary>
        public PlotModel Model
        {
            get { return model; }
            set
            {
                model = value;
                ((IPlotModel)value).AttachPlotView(this);
                Backend.QueueDraw();
            }
        }

        public int HeightRequest { get { return Backend.HeightRequest; } set { Backend.HeightRequest = value; } }

        PlotModel IPlotView.ActualModel
        {
            get { return model; }
        }

        Model IView.ActualModel
        {
            get { return model; }
        }

        /// <summary>
        /// The model is updated when it is drawn.
        /// </summary>
        void IPlotView.InvalidatePlot(bool updateData)
        {
            Backend.QueueDraw();
        }

        // The view is not interactive: no controller, tracker, zoom rectangle or cursor.
        IController IView.ActualController
        {
            get { return null; }
        }

        OxyRect IView.ClientArea
        {
            get { return new OxyRect(0, 0, Backend.AllocatedWidth, Backend.AllocatedHeight); }
        }

        void IPlotView.HideTracker()
        {
        }

        void IPlotView.ShowTracker(TrackerHitResult trackerHitResult)
        {
        }

        void IPlotView.SetClipboardText(string text)
        {
            global::Xwt.Clipboard.SetText(text);
        }

        void IView.HideZoomRectangle()
        {
        }

        void IView.ShowZoomRectangle(OxyRect rectangle)
        {
        }

        void IView.SetCursorType(CursorType cursorType)
        {
        }
    }
}
