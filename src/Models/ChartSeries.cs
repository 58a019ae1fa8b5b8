using System.Collections.Generic;
using OxyPlot;
using OxyPlot.Legends;

namespace Manager.Models
{
    /// <summary>
    /// One measurement plotted over time: the register it is read from, its points and how it is drawn.
    /// </summary>
    public class ChartSeries
    {
        /// <summary>
        /// Name of the measurement register the points are read from.
        /// </summary>
        public string Key { get; set; }

        /// <summary>
        /// Title of the series and its axis.
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// Unit the points are in.
        /// </summary>
        public string UoM { get; set; }

        /// <summary>
        /// Whether the series is plotted.
        /// </summary>
        public bool Visible { get; set; }

        /// <summary>
        /// The measured values.
        /// </summary>
        public List<double> Points { get; set; }

        /// <summary>
        /// Time of each point, as <see cref="OxyPlot.Axes.DateTimeAxis.ToDouble(System.DateTime)"/> gives it.
        /// </summary>
        public List<double> Datetimes { get; set; }

        /// <summary>
        /// Colour of the line.
        /// </summary>
        public OxyColor Color { get; set; }

        /// <summary>
        /// Format of the tracker text.
        /// </summary>
        public string Tracker { get; set; }
    }

    /// <summary>
    /// The legend of the measurements plot.
    /// </summary>
    public class Customlegend : Legend
    {
    }
}
