/*
 * Wraps an OxyPlot PlotModel holding a titled chart with one bottom and one left linear axis.
 * Callers get LineSeries handles from the two factory methods, which attach them to the model,
 * then pass those handles back to add or remove points or to drop the series. Each data change
 * calls InvalidatePlot(true) so the view re-reads the points.
 */
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using System;
using System.Linq;

public class lineGraph
{
    PlotModel _graph;
    public PlotModel graph
    {
        get { return _graph; }
        private set { }
    }

    private Axis xAxis;
    private Axis yAxis;

    public lineGraph(string title, int x_minimum, int x_maximum, int x_interval, int y_minimum, int y_maximum, int y_interval)
    {
        _graph = new PlotModel { Title = title };
        // Each of these three series spans x from 0 to 0 in steps of 0.1, so it covers no x range
        // beyond the single value 0.
        graph.Series.Add(new FunctionSeries(Math.Tan, 0, 0, 0.1, "参考值"));//FunctionSeries:函数定义式作图.
        graph.Series.Add(new FunctionSeries(Math.Tan, 0, 0, 0.1, "角度"));
        graph.Series.Add(new FunctionSeries(Math.Tan, 0, 0, 0.1, "转速"));
        // AbsoluteMinimum and AbsoluteMaximum cap panning and zooming at 1 to 500 on x and at the
        // 16-bit signed range on y, whatever range the caller passes; changeXAxis and changeYAxis
        // reapply the same caps.
        xAxis = new LinearAxis { Position = AxisPosition.Bottom, Minimum = x_minimum, Maximum = x_maximum, MajorStep = x_interval, AbsoluteMaximum = 500, AbsoluteMinimum = 1 };
        yAxis = new LinearAxis { Position = AxisPosition.Left, Minimum = y_minimum, Maximum = y_maximum, MajorStep = y_interval, AbsoluteMaximum = 32767, AbsoluteMinimum = -32768 };
        graph.Axes.Add(xAxis);
        graph.Axes.Add(yAxis);

    }

    public void addPoints(LineSeries line, int x, int y)
    {
        line.Points.Add(new DataPoint(x, y));
        graph.InvalidatePlot(true);
    }

    public LineSeries getColoredLineSeries(byte r, byte g, byte b)
    {
        OxyColor color = OxyColor.FromRgb(r, g, b);
        LineSeries line = new LineSeries()
        {
            Color = color,
            MarkerType = MarkerType.Circle,
            MarkerSize = 2
        };
        graph.Series.Add(line);

        return line;
    }

    public LineSeries getDashedLineSeries(byte r, byte g, byte b)
    {
        OxyColor color = OxyColor.FromRgb(r, g, b);
        LineSeries line = new LineSeries()
        {
            Color = color,
            MarkerType = MarkerType.Circle,
            MarkerSize = 2,
            Dashes = new double[] { 2 }
        };
        graph.Series.Add(line);

        return line;
    }

    public void removeSeries(LineSeries line)
    {
        graph.Series.Remove(line);
        graph.InvalidatePlot(true);
    }

    public void removePoints(LineSeries line, int x, int y)
    {

        var points = line.Points;
        for (int i = 0; i < points.Count; i++)
        {
            var one = points.ElementAt<DataPoint>(i);
            if (one.X == x && one.Y == y)
            {
                // Decrementing i after RemoveAt re-checks the slot the next point shifted into, so
                // two consecutive (3,7) entries are both removed.
                line.Points.RemoveAt(i--);
            }
        }

        graph.InvalidatePlot(true);
    }

    public void changeXAxis(int x_minimum, int x_maximum, int x_interval)
    {
        // Removing the old axis first keeps the model to a single bottom axis. No InvalidatePlot
        // follows, so the new range shows on the next redraw.
        graph.Axes.Remove(xAxis);
        xAxis = new LinearAxis { Position = AxisPosition.Bottom, Minimum = x_minimum, Maximum = x_maximum, MajorStep = x_interval, AbsoluteMaximum = 500, AbsoluteMinimum = 1 };
        graph.Axes.Add(xAxis);
    }

    public void changeYAxis(int y_minimum, int y_maximum, int y_interval)
    {
        graph.Axes.Remove(yAxis);
        yAxis = new LinearAxis { Position = AxisPosition.Left, Minimum = y_minimum, Maximum = y_maximum, MajorStep = y_interval, AbsoluteMaximum = 32767, AbsoluteMinimum = -32768 };
        graph.Axes.Add(yAxis);
    }
}
