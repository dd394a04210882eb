/*
 * Builds the view model behind a results-chart screen. One of three factories turns keyed chart
 * data from a simulation, a sensitivity study or a search into a list of ResultGraphsInfoItem
 * entries, then selects the first entry when the list is not empty. Setting SelectedIndex copies
 * that entry's chart type and its pie, bar, column, line and scatter data into bound properties,
 * each raising its own change notice. SaveChartImageCommand receives the chart control itself,
 * renders it to a PNG at a path the user picks, and offers to open the file. The suggested file
 * name comes from the selected entry, so saving relies on SelectedIndex pointing at a valid entry.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Prism.Mvvm;
using Prism.Commands;

using BRASATEC;
using BRASATEC.Desktop.Wpf.InfragisticsExtensions;
using System.Windows;
using System.IO;
using Microsoft.Win32;

using Infragistics.Controls.Charts;
using System.Windows.Media.Imaging;
using Diag = System.Diagnostics;
using System;

namespace BRASATEC.Desktop.Wpf.Simulator.App
{
    class ResultGraphsViewModel : BindableBase
    {
        /// <summary>
        /// Filled by the factories; its order (pies, then bars, then columns in CreateSimulation)
        /// is the order SelectedIndex counts in.
        /// </summary>
        private ObservableCollection<ResultGraphsInfoItem> _availablegraphs;
        private ChartType _selectedcharttype;
        /// <summary>
        /// This and the chart-data fields below are all replaced together on every selection,
        /// whatever the selected entry's type.
        /// </summary>
        private CategoricalChartDataCollection _piechartinfo;
        private double _piechartotherthreshold;
        private ObservableCollection<CategoricalChartSeries> _barchartinfo;
        private ObservableCollection<CategoricalChartSeries> _columnchartinfo;
        private ObservableCollection<CategoricalChartSeries> _linechartinfo;
        private ObservableCollection<NumericChartSeries> _scatterchartinfo;

        /// <summary>
        /// Starts at -1 and stays there when a factory finds no graphs, since only a non-empty list
        /// gets index 0.
        /// </summary>
        int _selectedindex = -1;

        /// <summary>
        /// Private so instances come only from the three factories; wiring the command here gives
        /// each of them a working save command.
        /// </summary>
        private ResultGraphsViewModel()
        {
            SaveChartImageCommand = new DelegateCommand<object>(SaveChartImage);
        }

        /// <summary>
        /// Each pie key is a two-part string array whose parts become the entry's first two
        /// creation arguments, while bar and column keys are single strings. Null or empty
        /// dictionaries add nothing.
        /// </summary>
        public static ResultGraphsViewModel CreateSimulation(MultikeyDictionary<string, CategoricalChartDataCollection> piecharts,
            Dictionary<string, ObservableCollection<CategoricalChartSeries>> barcharts,
            Dictionary<string, ObservableCollection<CategoricalChartSeries>> columncharts)
        {
            ResultGraphsViewModel returnvalue = new ResultGraphsViewModel();
            ObservableCollection<ResultGraphsInfoItem> availablegraphs = new ObservableCollection<ResultGraphsInfoItem>();
            if(piecharts != null && piecharts.Count > 0)
            {
                foreach (string[] keypair in piecharts.Keys)
                {
                    availablegraphs.Add(ResultGraphsInfoItem.CreatePie(keypair[0], keypair[1], piecharts[keypair]));
                }
                // The largest slice count among all pies sets one threshold for every pie: pies
                // with 12 and 60 entries give a maximum of 60, above 50, so the threshold is 1;
                // pies with 12 and 40 give 0. This runs only inside the non-empty check, because
                // Max throws on an empty sequence.
                int maxpies = piecharts.Values.Select(x => x.Count).Max();
                returnvalue.PieChartOtherThreshold = (maxpies > 50) ? 1 : 0;
            }
            if (barcharts != null && barcharts.Count > 0)
            {
                foreach (string keypair in barcharts.Keys)
                {
                    availablegraphs.Add(ResultGraphsInfoItem.CreateBar(keypair, barcharts[keypair]));
                }
            }
            if(columncharts != null && columncharts.Count > 0)
            {
                foreach(string keypair in columncharts.Keys)
                {
                    availablegraphs.Add(ResultGraphsInfoItem.CreateColumn(keypair, columncharts[keypair]));
                }
            }
            // Assigned before SelectedIndex, because the SelectedIndex setter reads the entry from
            // this list.
            returnvalue.AvailableGraphs = availablegraphs;
            // With no graphs the chart-data properties are never set and stay null.
            if (returnvalue.AvailableGraphs.Any())
            {
                returnvalue.SelectedIndex = 0;
            }
            return returnvalue;
        }

        /// <summary>
        /// Each key carries three parts in fixed order: study, attribute and level.
        /// </summary>
        public static ResultGraphsViewModel CreateSensitivity(MultikeyDictionary<string, ObservableCollection<CategoricalChartSeries>> lineseries)
        {
            ResultGraphsViewModel returnvalue = new ResultGraphsViewModel();
            ObservableCollection<ResultGraphsInfoItem> availablegraphs = new ObservableCollection<ResultGraphsInfoItem>();
            if (lineseries != null && lineseries.Count > 0)
            {
                foreach (string[] keys in lineseries.Keys)
                {
                    string studyname = keys[0], attributename = keys[1], levelname = keys[2];
                    ObservableCollection<CategoricalChartSeries> linegraphseries = lineseries[keys];
                    // For example, keys {"S1", "Price", "High"} give the title "[S1] Price", with
                    // "High" passed as the second argument.
                    availablegraphs.Add(ResultGraphsInfoItem.CreateLine(string.Format("[{0}] {1}", studyname, attributename), levelname, linegraphseries));
                }
            }
            returnvalue.AvailableGraphs = availablegraphs;
            if (returnvalue.AvailableGraphs.Any())
            {
                returnvalue.SelectedIndex = 0;
            }
            return returnvalue;
        }

        /// <summary>
        /// Each key carries two variable names followed by a label.
        /// </summary>
        public static ResultGraphsViewModel CreateSearch(MultikeyDictionary<string, ObservableCollection<NumericChartSeries>> numericseries)
        {
            ResultGraphsViewModel returnvalue = new ResultGraphsViewModel();
            ObservableCollection<ResultGraphsInfoItem> availablegraphs = new ObservableCollection<ResultGraphsInfoItem>();
            if (numericseries != null && numericseries.Count > 0)
            {
                foreach(string[] keys in numericseries.Keys)
                {
                    string firstvar = keys[0], secondvar = keys[1], label = keys[2];
                    ObservableCollection<NumericChartSeries> lineseries = numericseries[keys];
                    // For example, keys {"Cost", "Time", "Run A"} give "Cost x Time", with "Run A"
                    // passed as the second argument.
                    availablegraphs.Add(ResultGraphsInfoItem.CreateScatter(string.Format("{0} x {1}", firstvar, secondvar), label, lineseries));
                }
            }
            returnvalue.AvailableGraphs = availablegraphs;
            if (returnvalue.AvailableGraphs.Any())
            {
                returnvalue.SelectedIndex = 0;
            }
            return returnvalue;
        }

        public ObservableCollection<ResultGraphsInfoItem> AvailableGraphs
        {
            get => _availablegraphs;
            set
            {
                _availablegraphs = value;
                RaisePropertyChanged("AvailableGraphs");
            }
        }

        /// <summary>
        /// The value indexes AvailableGraphs directly, so it must lie between 0 and Count - 1.
        /// </summary>
        public int SelectedIndex
        {
            get => _selectedindex;
            set
            {
                _selectedindex = value;

                // All five data properties are overwritten from the one entry, so data from an
                // earlier selection of another chart type is replaced. The SelectedIndex notice
                // fires last, after the new chart data is already in place.
                ResultGraphsInfoItem selecteditem = AvailableGraphs[_selectedindex];
                SelectedChartType = selecteditem.Type;
                PieChartInfo = selecteditem.PieInfo;
                BarChartInfo = selecteditem.BarInfo;
                ColumnChartInfo = selecteditem.ColumnInfo;
                LineChartInfo = selecteditem.LineInfo;
                ScatterChartInfo = selecteditem.ScatterInfo;

                RaisePropertyChanged("SelectedIndex");
            }
        }

        public ChartType SelectedChartType
        {
            get => _selectedcharttype;
            private set
            {
                _selectedcharttype = value;
                RaisePropertyChanged("SelectedChartType");
            }
        }

        public CategoricalChartDataCollection PieChartInfo
        {
            get => _piechartinfo;
            private set
            {
                _piechartinfo = value;
                RaisePropertyChanged("PieChartInfo");
            }
        }

        /// <summary>
        /// Only CreateSimulation sets this, and only when there is at least one pie.
        /// </summary>
        public double PieChartOtherThreshold
        {
            get => _piechartotherthreshold;
            set
            {
                _piechartotherthreshold = value;
                RaisePropertyChanged("PieChartOtherThreshold");
            }
        }

        public ObservableCollection<CategoricalChartSeries> BarChartInfo
        {
            get => _barchartinfo;
            private set
            {
                _barchartinfo = value;
                RaisePropertyChanged("BarChartInfo");
            }
        }

        public ObservableCollection<CategoricalChartSeries> ColumnChartInfo
        {
            get => _columnchartinfo;
            private set
            {
                _columnchartinfo = value;
                RaisePropertyChanged("ColumnChartInfo");
            }
        }

        public ObservableCollection<CategoricalChartSeries> LineChartInfo
        {
            get => _linechartinfo;
            private set
            {
                _linechartinfo = value;
                RaisePropertyChanged("LineChartInfo");
            }
        }

        public ObservableCollection<NumericChartSeries> ScatterChartInfo
        {
            get => _scatterchartinfo;
            private set
            {
                _scatterchartinfo = value;
                RaisePropertyChanged("ScatterChartInfo");
            }
        }

        /// <summary>
        /// The command parameter is the chart control to capture, not chart data.
        /// </summary>
        public DelegateCommand<object> SaveChartImageCommand { get; set; }

        /// <summary>
        /// Null or unsupported parameters return before any dialog appears. Otherwise, the chart is
        /// rendered first, the user picks a path, and the bitmap is written there as PNG.
        /// </summary>
        private void SaveChartImage(object parameter)
        {
            if (parameter == null)
            {
                return;
            }
            // Render the chart to a bitmap
            RenderTargetBitmap bmpCopied;
            // A XamPieChart is tried first, then a XamDataChart; any other object ends the method
            // without saving.
            var pieChart = parameter as XamPieChart;
            if(pieChart != null)
            {
                // The size is ActualWidth and ActualHeight truncated to whole pixels at 96 DPI, so
                // a chart laid out at 640.7 by 480.2 renders at 640 by 480. Pbgra32 keeps
                // transparency.
                bmpCopied = new RenderTargetBitmap((int)pieChart.ActualWidth, (int)pieChart.ActualHeight, 96, 96,
                    System.Windows.Media.PixelFormats.Pbgra32);
                bmpCopied.Render(pieChart);
            }
            else {
                var dataChart = parameter as XamDataChart;
                if(dataChart != null)
                {
                    // Same capture as the pie branch, using the data chart's own laid-out size.
                    bmpCopied = new RenderTargetBitmap((int)dataChart.ActualWidth, (int)dataChart.ActualHeight, 96, 96,
                        System.Windows.Media.PixelFormats.Pbgra32);
                    bmpCopied.Render(dataChart);
                }
                else
                {
                    return;
                }
            }
            // Configure save file dialog box
            SaveFileDialog dlg = new SaveFileDialog
            {
                Title = "Save Image",
                DefaultExt = ".png", // Default file extension
                Filter = "PNG Files (*.png)|*.png" // Filter files by extension
            };
            // Get model containing name
            var info = AvailableGraphs[SelectedIndex];
            // The suggested name is the selected entry's Label plus ".png", so the label text ends
            // up in the file name.
            dlg.FileName = Path.Combine(dlg.InitialDirectory, info.Label + ".png");

            // Show save file dialog box
            Nullable<bool> result = dlg.ShowDialog();

            // Process save file dialog box results
            if (result == true)
            {
                // Save document
                using (var fileStream = dlg.OpenFile())
                {
                    // The bitmap was rendered before the dialog opened, so the saved image shows
                    // the chart as it looked when the command ran.
                    PngBitmapEncoder encoder = new PngBitmapEncoder();
                    encoder.Frames.Add(BitmapFrame.Create(bmpCopied));
                    encoder.Save(fileStream);
                }
                // The using block has already closed the stream, so the file is fully written
                // before the user is asked whether to open it.
                if(MessageBox.Show("The file saved successfully.  Would you like to open it?", "Export successful",
                    MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    Diag.Process.Start(dlg.FileName);
                }
            }
        }
    }
}
