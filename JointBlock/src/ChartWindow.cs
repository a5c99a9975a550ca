/*
 * Draws a chart of a stage's block samples onto a plain canvas, refreshing as the user picks.
 * Choosing a stage builds a new block picker and the list of data types, then draws. Changing the
 * chart kind, either data type or the canvas size redraws. Draw builds the evaluation context for
 * the chosen kind, reads its title and samples, and hands the valid values to the histogram,
 * cumulative or scatter routine. Axes and Text then add the labels. Draw shows only a message
 * until ReadDataTypes has set _picker and at least one data type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using RFC;
using SolveTor;

namespace JointBlock
{
    /// <summary>
    /// The results chart: for a stage's blocks, a histogram, cumulative plot or scatter plot of a data type
    /// SolveTorCharting offers (the block results and the sampled input properties of a probabilistic run),
    /// through 003's evaluation contexts; drawn plainly on a canvas.
    /// </summary>
    public class ChartWindow : Window
    {
        /// <summary>The histogram's setup, whose number of bins it draws (50 unless changed).</summary>
        private class HistogramSetup : DistributionChartSetupModel
        {
            /// <summary>
            /// The property tree exposes only the bin count, the one value of this setup that
            /// DrawHistogram reads.
            /// </summary>
            public override RFCPropertyTree buildTree(IStagedProject proj)
            {
                var tree = new RFCPropertyTree(this);
                tree.AddNodeToRoot(nameof(numberOfBins), eRFCPropertyTreeFilters.FILTER_STANDARD);
                return tree;
            }

            /// <summary>
            /// These overrides return fixed answers because the window charts the evaluation
            /// context's samples rather than a result type.
            /// </summary>
            public override bool IsResultTypeInput() => false;

            public override string GetValueLabel(Units units) => "Frequency";

            public override Results.IResultType dataToPlot() => null;
        }

        private readonly DistributionChartSetupModel _setup = new HistogramSetup();
        private readonly SolveTorProject _project;
        private readonly ComboBox _stage = new ComboBox { Margin = new Thickness(2), DisplayMemberPath = nameof(Stage.Name) };
        private readonly ComboBox _kind = new ComboBox { Margin = new Thickness(2), ItemsSource = new[] { "Histogram", "Cumulative", "Scatter" }, SelectedIndex = 0 };
        /// <summary>
        /// Both data boxes get the same list; the second one is visible and read only for scatter
        /// plots, as the Y axis.
        /// </summary>
        private readonly ComboBox _data = new ComboBox { Margin = new Thickness(2), DisplayMemberPath = nameof(DataTypeStatsDimension.Label) };
        private readonly ComboBox _data2 = new ComboBox { Margin = new Thickness(2), DisplayMemberPath = nameof(DataTypeStatsDimension.Label) };
        private readonly TextBlock _title = new TextBlock { Margin = new Thickness(4), FontWeight = FontWeights.Bold };
        /// <summary>
        /// The margins leave room for axis text that Axes places outside the canvas (x = -38, y
        /// below the bottom edge); ClipToBounds false keeps that text visible.
        /// </summary>
        private readonly Canvas _canvas = new Canvas { Margin = new Thickness(40, 10, 20, 30), ClipToBounds = false };
        /// <summary>
        /// Null until a stage has been chosen; Draw shows only its message while this is null.
        /// </summary>
        private StageBasedBlockPickerModel _picker;

        public ChartWindow(SolveTorProject project)
        {
            _project = project;
            Title = "Charts";
            Width = 700;
            Height = 500;
            var bar = new WrapPanel();
            foreach (var c in new UIElement[] { _stage, _kind, _data, _data2 })
                bar.Children.Add(c);
            var root = new DockPanel();
            DockPanel.SetDock(bar, Dock.Top);
            DockPanel.SetDock(_title, Dock.Top);
            root.Children.Add(bar);
            root.Children.Add(_title);
            root.Children.Add(_canvas);
            Content = root;

            // The handlers are attached before the stage list is filled, so setting SelectedIndex
            // to 0 below fires ReadDataTypes and draws the first chart.
            _stage.SelectionChanged += (s, e) => ReadDataTypes();
            _kind.SelectionChanged += (s, e) => Draw();
            _data.SelectionChanged += (s, e) => Draw();
            _data2.SelectionChanged += (s, e) => Draw();
            // Every position is computed from ActualWidth and ActualHeight, so a resize must
            // redraw the whole chart.
            _canvas.SizeChanged += (s, e) => Draw();
            _stage.ItemsSource = project.Stages;
            _stage.SelectedIndex = 0;
        }

        /// <summary>The data types of the chosen stage's blocks (none before a probabilistic run).</summary>
        private void ReadDataTypes()
        {
            // A cleared selection keeps the previous picker and data types.
            if (!(_stage.SelectedItem is Stage stage))
                return;
            _picker = new StageBasedBlockPickerModel { StageToUse = stage, ResultSetToUse = ThingsAComputedBlockCanBe.AllBlock };
            List<DataTypeStatsDimension> dims = SolveTorCharting.GetAllStatsForPlots(_project, new PickerModelBasedBlockListSupplier(_project, _picker));
            _data.ItemsSource = dims;
            _data2.ItemsSource = dims;
            // Default picks: the first type for X and the second for Y. With one type both use it;
            // with none both become -1 and Draw shows its message.
            _data.SelectedIndex = dims.Count > 0 ? 0 : -1;
            _data2.SelectedIndex = dims.Count > 1 ? 1 : _data.SelectedIndex;
            Draw();
        }

        private void Draw()
        {
            // The canvas is cleared first so an old chart does not stay behind the "no results"
            // message.
            _canvas.Children.Clear();
            var dim = _data.SelectedItem as DataTypeStatsDimension;
            if (dim == null || _picker == null)
            {
                _title.Text = "No statistical results for this stage: run a probabilistic analysis.";
                return;
            }
            bool scatter = _kind.SelectedIndex == 2;
            _data2.Visibility = scatter ? Visibility.Visible : Visibility.Collapsed;
            StatsEvaluationContext context;
            if (_kind.SelectedIndex == 0)
                context = new SolveTorHistogramEvaluationContext(_project, _picker) { DataType = dim };
            else if (_kind.SelectedIndex == 1)
                context = new SolveTorCumulativeEvaluationContext(_project, _picker) { DataType = dim };
            else
                context = new SolveTorScatterPlotEvaluationContext(_project, _picker) { DataType = dim, DataType2 = (_data2.SelectedItem as DataTypeStatsDimension) ?? dim };
            // The title and the samples are read only after RefreshSamples.
            context.RefreshSamples();
            _title.Text = context.ChartTitle;

            // A scatter plot pairs the two types' samples by index; the other kinds use the chosen
            // type's samples alone.
            if (context is SolveTorScatterPlotEvaluationContext sc)
                DrawScatter(Valid(sc.GetDataTypeSamples()), Valid(sc.GetDataType2Samples()), dim.Label, sc.DataType2.Label);
            else if (context is SolveTorHistogramEvaluationContext)
                DrawHistogram(Valid(dim.samples).Select(v => v.Value).ToList(), dim.Label);
            else
                DrawCumulative(Valid(dim.samples).Select(v => v.Value).OrderBy(v => v).ToList(), dim.Label);
        }

        /// <summary>The valid samples with their indices.</summary>
        private static List<KeyValuePair<int, double>> Valid(StatsSamples samples) =>
            samples == null ? new List<KeyValuePair<int, double>>()
                : Enumerable.Range(0, samples.num_samples).Where(samples.is_valid_data).Select(i => new KeyValuePair<int, double>(i, samples.get_data(i))).ToList();

        private void DrawHistogram(List<double> values, string label)
        {
            if (values.Count == 0)
                return;
            int bins = _setup.numberOfBins;
            // The floor on the range keeps width above zero when every value is equal. For values
            // 2..4 and 50 bins, width = 0.04.
            double min = values.Min(), max = values.Max(), width = Math.Max(max - min, 1e-12) / bins;
            var counts = new int[bins];
            // The top value lands one past the last bin ((4 - 2) / 0.04 = 50), so it is clamped
            // into bin 49.
            foreach (double v in values)
                counts[Math.Min(bins - 1, (int)((v - min) / width))]++;
            // values is non-empty here, so the tallest count, top, is at least 1 and the division
            // below is safe.
            double w = _canvas.ActualWidth / bins, h = _canvas.ActualHeight, top = counts.Max();
            for (int i = 0; i < bins; i++)
            {
                double barHeight = h * counts[i] / top;
                var bar = new Rectangle { Width = Math.Max(w - 1, 1), Height = barHeight, Fill = Brushes.SteelBlue };
                Canvas.SetLeft(bar, i * w);
                // Canvas y grows downward, so a bar starts at h - barHeight to stand on the bottom
                // axis.
                Canvas.SetTop(bar, h - barHeight);
                _canvas.Children.Add(bar);
            }
            Axes(min, max, label, 0, top, "Frequency");
        }

        private void DrawCumulative(List<double> sorted, string label)
        {
            if (sorted.Count == 0)
                return;
            double min = sorted.First(), max = sorted.Last();
            var line = new Polyline { Stroke = Brushes.SteelBlue, StrokeThickness = 2 };
            // Point i sits at cumulative fraction (i + 1) / n, with y flipped. For n = 4 the
            // heights are 0.75h, 0.5h, 0.25h and 0, so the last point reaches the top.
            for (int i = 0; i < sorted.Count; i++)
                line.Points.Add(new Point(X(sorted[i], min, max), _canvas.ActualHeight * (1 - (i + 1.0) / sorted.Count)));
            _canvas.Children.Add(line);
            Axes(min, max, label, 0, 1, "Cumulative Probability");
        }

        private void DrawScatter(List<KeyValuePair<int, double>> xs, List<KeyValuePair<int, double>> ys, string xLabel, string yLabel)
        {
            // Indices come from Valid, so they are unique and the dictionary build cannot meet a
            // duplicate key. Only samples valid in both types become points.
            var y = ys.ToDictionary(p => p.Key, p => p.Value);
            var points = xs.Where(p => y.ContainsKey(p.Key)).Select(p => new Point(p.Value, y[p.Key])).ToList();
            if (points.Count == 0)
                return;
            double minX = points.Min(p => p.X), maxX = points.Max(p => p.X), minY = points.Min(p => p.Y), maxY = points.Max(p => p.Y);
            foreach (Point p in points)
            {
                var dot = new Ellipse { Width = 4, Height = 4, Fill = Brushes.SteelBlue };
                // Subtracting 2 centres each 4-pixel dot on its point.
                Canvas.SetLeft(dot, X(p.X, minX, maxX) - 2);
                Canvas.SetTop(dot, _canvas.ActualHeight * (1 - Fraction(p.Y, minY, maxY)) - 2);
                _canvas.Children.Add(dot);
            }
            Axes(minX, maxX, xLabel, minY, maxY, yLabel);
        }

        private double X(double v, double min, double max) => _canvas.ActualWidth * Fraction(v, min, max);

        /// <summary>
        /// A collapsed range, such as all X values equal, puts every point at mid-axis instead of
        /// dividing by zero.
        /// </summary>
        private static double Fraction(double v, double min, double max) => max > min ? (v - min) / (max - min) : 0.5;

        /// <summary>The axes and their end values and labels.</summary>
        private void Axes(double minX, double maxX, string xLabel, double minY, double maxY, string yLabel)
        {
            // The axes run along the bottom and left edges. Each end carries its value in four
            // significant digits, and the Y labels sit in the left margin.
            double w = _canvas.ActualWidth, h = _canvas.ActualHeight;
            _canvas.Children.Add(new Line { X1 = 0, Y1 = h, X2 = w, Y2 = h, Stroke = Brushes.Black });
            _canvas.Children.Add(new Line { X1 = 0, Y1 = 0, X2 = 0, Y2 = h, Stroke = Brushes.Black });
            Text(minX.ToString("G4"), 0, h + 2);
            Text(maxX.ToString("G4"), w - 30, h + 2);
            Text(xLabel, w / 2 - 40, h + 2);
            Text(maxY.ToString("G4"), -38, 0);
            Text(minY.ToString("G4"), -38, h - 14);
            Text(yLabel, 4, 0);
        }

        private void Text(string text, double left, double top)
        {
            var t = new TextBlock { Text = text, FontSize = 11 };
            Canvas.SetLeft(t, left);
            Canvas.SetTop(t, top);
            _canvas.Children.Add(t);
        }
    }
}
