/*
 * Builds a conjoint utility summary report as an Excel workbook and drives a chart panel that
 * shows box plots, histograms or importances from the same run. Create assigns the exercise,
 * demographics, run name and permissions, then starts generation without awaiting it. Generation
 * loads the named utility run and branches on its utility type. The individual path gathers
 * averages, box plots and histograms (optionally segmented and weighted), writes several workbook
 * tabs and caches results in fields that UpdateSelectedGraph reads whenever the graph type,
 * segment, attribute or level changes; the aggregate path writes one table and offers only an
 * importances chart. While a run resets the selection properties, a shared flag holds back chart
 * redraws until one final refresh, and the finished workbook is exposed through ReportWorkbook for
 * Excel export.
 */
using Prism.Commands;
using Prism.Mvvm;
using BRASATEC.Analysis.Conjoint;
using BRASATEC.Analysis.Segmentation;
using BRASATEC.Analysis.Simulation.Conjoint.Abstractions;
using BRASATEC.Analysis.Simulation.Conjoint.Core;
using BRASATEC.Analysis.Utilities.Abstractions;
using BRASATEC.Analysis;
using BRASATEC.Analysis.Weighting;
using BRASATEC.Data.Conjoint;
using BRASATEC.Data.Conjoint.Attributes.Core.Extensions;
using BRASATEC.Data.Demographics.Abstractions;
using BRASATEC.Desktop.Wpf.Application;
using BRASATEC.Desktop.Wpf.BoxPlots;
using BRASATEC.Desktop.Wpf.Data.Segmentation;
using BRASATEC.Desktop.Wpf.InfragisticsExtensions;
using BRASATEC.Desktop.Wpf.ReportGrid.Infragistics;
using BRASATEC.Extensions.Core;
using BRASATEC.Analysis.Simulation.Conjoint;
using Infragistics.Controls.Charts;
using Infragistics.Documents.Excel;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.IO;
using System.Windows.Media.Imaging;
using System.Drawing;
using static BRASATEC.Analysis.Simulation.Conjoint.UtilityHistogramInfo;
using BRASATEC.Shared.ReportGrid.Abstractions;
using DrawingColor = System.Drawing.Color;
using BRASATEC;
using BRASATEC.Analysis.Simulation;
using InfragisticsColor = Infragistics.Documents.Excel.Color;

namespace BRASATEC.Desktop.Wpf.Simulator.App
{
    /// <summary>
    /// Report state lives in instance fields that are filled by the first generation run and reused
    /// by later runs, so one instance serves a single utility run for its lifetime. The label lists
    /// are built on the first run only and then kept, while box plots, histograms and importances
    /// are replaced on each individual run.
    /// </summary>
    public class ConjointUtilityReportViewModel : BindableBase
    {
        #region Overall Report

        #region Constructors and Properties

        /// <summary>
        /// Commands are wired before any other property is set. The Excel command's can-execute
        /// predicate reads ReportWorkbook, so export stays disabled until a generation run assigns
        /// a workbook and the ReportWorkbook setter calls RaiseCanExecuteChanged.
        /// </summary>
        private ConjointUtilityReportViewModel()
        {
            UpdateReportCommand = new DelegateCommand(GenerateUtilityReportFireAndForget);
            ExcelReportCommand = new DelegateCommand(ExcelReport, () => ReportWorkbook != null);
            SaveChartImageCommand = new DelegateCommand<object>(SaveChartImage);

            DisplayImportances = true;
        }

        /// <summary>
        /// Only creation path, since the constructor is private. The object initializer assigns
        /// every dependency before generation starts, because GenerateUtilityReportAsync reads
        /// Exercise, _utilityrun, _demographics and SegmentationViewModel at once. Errors from this
        /// first run reach only the trace output of the fire-and-forget wrapper, not the caller of
        /// Create.
        /// </summary>
        public static ConjointUtilityReportViewModel Create(IConjointExerciseInfo exercise, IDemographicProvider demographics, string utilityrun, ISimulatorPermissions permissions)
        {
            var result = new ConjointUtilityReportViewModel()
            {
                Exercise = exercise,
                _demographics = demographics,
                _utilityrun = utilityrun,
                PermissionsManager = permissions,
                WindowTitle = $"Utility Summary Report ({utilityrun})",
                SegmentationViewModel = SegmentMenuToolViewModel.Create(demographics),
            };

            // Not awaited: Create returns at the first incomplete await inside generation, and the
            // workbook, graph lists and charts are filled in when the awaited work completes.
            result.GenerateUtilityReportFireAndForget();

            return result;
        }

        /// <summary>
        /// Run name passed to Exercise.UtilityManager.GetRunAsync on every regeneration; it is also
        /// placed in the window title by Create.
        /// </summary>
        private string _utilityrun = string.Empty;

        private IDemographicProvider _demographics;

        /// <summary>
        /// Guard read by UpdateSelectedGraph. While it is true, selection setters that fire during
        /// a rebuild skip the chart refresh, so the chart is drawn once after all lists and
        /// selections agree with the new data.
        /// </summary>
        private bool _updatingreport = false;
        /// <summary>
        /// One label per model attribute in model order, including attributes whose coding method
        /// is outside the handled cases. Indices here therefore match attribute indices used by
        /// histograms (looked up with IndexOf) and the importances arrays charted by
        /// UpdateSelectedGraph.
        /// </summary>
        private readonly List<string> _attLabels = new List<string>();//holds utility labels
        private readonly List<string> _boxPlotAttLabels = new List<string>();//holds attribute labels without None (the Importances list)
        private readonly List<string> _histogramAttLabels = new List<string>();//holds histogram and box plot labels (includes None, which has both)
        /// <summary>
        /// Levels per attribute label. Linear, log and must-have attributes get the single marker
        /// "All [linear]", which UpdateSelectedGraph tests to choose one box plot or histogram
        /// instead of one per level; "None" maps to itself.
        /// </summary>
        private readonly Dictionary<string, string[]> _levelLabels = new Dictionary<string, string[]>();//holds each level within attribute (to distinguish between e.g. "black" appearing on both "box color" and "wrapper color")

        #region Output Methods

        /// <summary>
        /// Box plots keyed by three strings: segment label ("Total@INTERNAL" when unsegmented),
        /// attribute label (empty for None) and level label (empty for None and for linear-type
        /// attributes). Replaced by each individual run.
        /// </summary>
        private MultikeyDictionary<string, BoxPlotInfo> _boxplots = new MultikeyDictionary<string, BoxPlotInfo>(3);
        /// <summary>
        /// Histogram sets keyed by segment label; each set holds AttributeHistograms tagged with
        /// Attribute and Level indices. Null until the first individual run finishes binning, and
        /// UpdateSelectedGraph indexes it directly.
        /// </summary>
        private Dictionary<string, SegmentHistogramSet> _histogramsets = null;
        /// <summary>
        /// Importances per segment label as unscaled fractions, not multiplied by 100, feeding the
        /// importances chart. Cleared at the start of each individual run and refilled only when
        /// DisplayImportances is on.
        /// </summary>
        private readonly Dictionary<string, double[]> _segmentImportances = new Dictionary<string, double[]>();

        #endregion

        #endregion Constructors and Properties

        #region Bindable Properties

        private string _windowtitle = "Utility Summary Report";
        public string WindowTitle
        {
            get => _windowtitle;
            set
            {
                if (value != _windowtitle)
                {
                    _windowtitle = value;
                    RaisePropertyChanged(nameof(WindowTitle));
                }
            }
        }

        private bool _showgraphpanel = true;
        public bool ShowGraphPanel
        {
            get => _showgraphpanel;
            set
            {
                _showgraphpanel = value;
                RaisePropertyChanged(nameof(ShowGraphPanel));
            }
        }

        public ISimulatorPermissions PermissionsManager
        {
            get;
            private set;
        }

        public IConjointExerciseInfo Exercise
        {
            get;
            private set;
        }

        /// <summary>
        /// Scaling applied to the written utilities, box plots and histograms. Changing it takes
        /// effect only on the next regeneration, since the ScalingMethod setter does not rebuild
        /// anything.
        /// </summary>
        private UtilityConversionType _scalingmethod = UtilityConversionType.ZeroCentered;

        /// <summary>
        /// Bound as description text rather than enum value: the setter maps the text back with
        /// FromDescription and picks the matching explanation. Any enum value outside the four
        /// listed cases throws, and ScalingMethodDescription is updated before ScalingMethod is
        /// notified.
        /// </summary>
        public string ScalingMethod
        {
            get => _scalingmethod.ToDescription();
            set
            {
                _scalingmethod = value.FromDescription<UtilityConversionType>();
                switch (_scalingmethod)
                {
                    case UtilityConversionType.ZeroCentered:
                        ScalingMethodDescription = "Zero-Centered Differences scaling puts the raw utilities on a normalized scale, where for each respondent the utilities are zero-centered within each attribute and the sum of the differences between best and worst utilities across attributes is equal to the number of attributes times 100.";
                        break;
                    case UtilityConversionType.Points:
                        ScalingMethodDescription = "Points scaling puts the raw utilities on a normalized scale, where for each respondent the lowest utility within each attribute is zero and the sum of the utilities across all attributes is equal to the number of attributes times 100.";
                        break;
                    case UtilityConversionType.Differences:
                        ScalingMethodDescription = "Differences scaling puts the raw utilities on a normalized scale, where for each respondent the lowest utility within each attribute is zero and the sum of the differences between best and worst utilities across attributes is equal to the number of attributes times 100.";
                        break;
                    case UtilityConversionType.None:
                        ScalingMethodDescription = "Raw Utilities are the original scores as output by the utility estimation method.";
                        break;

                    default: throw new Exception("Unavailable scaling method");
                }

                RaisePropertyChanged(nameof(ScalingMethod));
            }
        }

        /// <summary>
        /// Starts with the ZeroCentered text to match the field's default scaling, because the
        /// ScalingMethod setter, which keeps the two in step, has not run yet.
        /// </summary>
        private string _scalingmethoddescription = "Zero-Centered Differences scaling puts the raw utilities on a normalized scale, where for each respondent the utilities are zero-centered within each attribute and the sum of the differences between best and worst utilities across attributes is equal to the number of attributes times 100.";
        public string ScalingMethodDescription
        {
            get => _scalingmethoddescription;
            private set
            {
                _scalingmethoddescription = value;
                RaisePropertyChanged(nameof(ScalingMethodDescription));
            }
        }

        private int _precision = 2;
        /// <summary>
        /// A new precision is applied to the existing workbook at once instead of waiting for
        /// regeneration, and BoxPlotPrecision is notified as well because it derives from the same
        /// field. Each generation run also reapplies it to the new workbook.
        /// </summary>
        public int Precision
        {
            get => _precision;
            set
            {
                if (value != _precision)
                {
                    _precision = value;
                    RaisePropertyChanged(nameof(Precision));
                    RaisePropertyChanged(nameof(BoxPlotPrecision));
                    if (ReportWorkbook != null)
                        ReportGridWorkbook.UpdateWorkbookPrecision(ReportWorkbook, _precision, ReportWorkbook.Culture);
                }
            }
        }

        /// <summary>
        /// Fixed-point .NET format string for box plot values; with Precision 3 this yields "F3",
        /// so 1.5 is shown as 1.500.
        /// </summary>
        public string BoxPlotPrecision => $"F{_precision}";

        #region Include Options

        private bool _displayimportances = true;
        public bool DisplayImportances
        {
            get => _displayimportances;
            set
            {
                if (value != _displayimportances)
                {
                    _displayimportances = value;
                    RaisePropertyChanged(nameof(DisplayImportances));
                }
            }
        }
        #endregion Include Options

        #region Bin Method

        /// <summary>
        /// Defaults to FixedWidth, so the width entry is visible at startup and the count entry is
        /// collapsed. Changing the method only toggles the two visibility properties; histograms
        /// are rebuilt on the next generation run.
        /// </summary>
        private Histogram.BinCreationMethod _binmethod = Histogram.BinCreationMethod.FixedWidth;
        public string BinMethod
        {
            get => _binmethod.ToDescription();
            set
            {
                _binmethod = value.FromDescription<Histogram.BinCreationMethod>();
                RaisePropertyChanged(nameof(BinMethod));
                RaisePropertyChanged(nameof(BinWidthVisible));
                RaisePropertyChanged(nameof(BinCountVisible));
            }
        }

        private double _binwidth = 10.0;
        public Visibility BinWidthVisible
        {
            get
            {
                if (_binmethod == Histogram.BinCreationMethod.FixedWidth)
                    return Visibility.Visible;
                else
                    return Visibility.Collapsed;
            }
        }
        /// <summary>
        /// Parsed with the application's culture and NumberStyles.Any, so "2,5" reads as 2.5 under
        /// a culture with a comma decimal separator. Unparsable text leaves _binwidth unchanged,
        /// yet the property is still notified so bindings re-read the stored value. Zero or
        /// negative widths are accepted here and only rejected when a report is generated.
        /// </summary>
        public string BinWidth
        {
            get => _binwidth.ToString();
            set
            {
                if(double.TryParse(value, System.Globalization.NumberStyles.Any, GlobalApplicationProperties.AppSettings.CurrentCulture, out var doubleBinWidth))
                {
                    if (_binwidth != doubleBinWidth) _binwidth = doubleBinWidth;
                }
                RaisePropertyChanged(nameof(BinWidth));
            }
        }

        private int _bincount = 12;
        public Visibility BinCountVisible
        {
            get
            {
                if (_binmethod == Histogram.BinCreationMethod.FixedCount)
                    return Visibility.Visible;
                else
                    return Visibility.Collapsed;
            }
        }
        /// <summary>
        /// Parsed by int.TryParse with its default culture handling; invalid text keeps the
        /// previous count and the notification lets bindings re-read it. No range check is made
        /// here, so the count goes unchanged to the fixed-count binning call.
        /// </summary>
        public string BinCount
        {
            get => _bincount.ToString();
            set
            {
                if(int.TryParse(value, out var i))
                {
                    if (_bincount != i) _bincount = i;
                }
                RaisePropertyChanged(nameof(BinCount));
            }
        }

        #endregion Bin Method

        #region Segmentation Options

        public SegmentMenuToolViewModel SegmentationViewModel
        {
            get;
            private set;
        }

        #endregion Segmentation Options

        #region Graph Options
        private List<string> _graphTypes = new List<string>();
        /// <summary>
        /// Filled per run: box plots, histograms and, when importances are displayed, importances
        /// for individual runs; only importances for aggregate runs.
        /// </summary>
        public IEnumerable<string> GraphTypes { get => _graphTypes;
            private set
            {
                _graphTypes = value.ToList();
                RaisePropertyChanged(nameof(GraphTypes));
            }
        }

        /// <summary>
        /// A type change notifies the dependent enable flags and attribute list, then moves
        /// SelectedGraphAttribute to the first available attribute if the current one is absent.
        /// That nested setter runs its own UpdateSelectedGraph before this setter's final one, so
        /// outside a rebuild a type change can redraw twice.
        /// </summary>
        private string _selectedgraphtype = "Box Plots";
        public string SelectedGraphType
        {
            get => _selectedgraphtype;
            set
            {
                _selectedgraphtype = value;
                RaisePropertyChanged(nameof(SelectedGraphType));
                RaisePropertyChanged(nameof(GraphAttributesEnabled));
                RaisePropertyChanged(nameof(GraphAttributes));
                RaisePropertyChanged(nameof(GraphLevelsEnabled));
                if (GraphAttributes.Any() && !GraphAttributes.Contains(SelectedGraphAttribute)) SelectedGraphAttribute = GraphAttributes.First();
                UpdateSelectedGraph();
            }
        }


        /// <summary>
        /// Maps the segment text shown in the selector back to the internal segment label used as
        /// key in _boxplots, _histogramsets and _segmentImportances. Rebuilt only when a segmented
        /// individual run finishes.
        /// </summary>
        private Dictionary<string, string> _segmentDisplayLabelToLabel = new Dictionary<string, string>();
        private List<string> _graphSegments = new List<string>();
        /// <summary>
        /// Holds a single empty string when segments are not in use, which UpdateSelectedGraph
        /// treats as the total sample.
        /// </summary>
        public IEnumerable<string> GraphSegments
        {
            get => _graphSegments;
            private set
            {
                _graphSegments = value.ToList();
                RaisePropertyChanged(nameof(GraphSegments));
            }
        }

        private string _selectedgraphsegment = string.Empty;
        /// <summary>
        /// Each change triggers a redraw unless a rebuild is running. The value is a display label
        /// and is translated through _segmentDisplayLabelToLabel before any cache lookup.
        /// </summary>
        public string SelectedGraphSegment
        {
            get => _selectedgraphsegment;
            set
            {
                _selectedgraphsegment = value;
                RaisePropertyChanged(nameof(SelectedGraphSegment));
                UpdateSelectedGraph();
            }
        }

        private bool _graphsegmentsenabled;
        public bool GraphSegmentsEnabled
        {
            get => _graphsegmentsenabled;
            private set
            {
                _graphsegmentsenabled = value;
                RaisePropertyChanged(nameof(GraphSegmentsEnabled));
            }
        }

        /// <summary>
        /// Importances mode lists attributes without None; the other modes use the list that
        /// appends None when the run has a None parameter. Both lists stay empty for aggregate
        /// runs, which never fill them.
        /// </summary>
        public IEnumerable<string> GraphAttributes
        {
            get
            {
                if (SelectedGraphType == "Importances")
                {
                    return _boxPlotAttLabels;
                }
                else
                {
                    return _histogramAttLabels;
                }
            }
        }

        private string _selectedgraphattribute = string.Empty;
        /// <summary>
        /// Setting the attribute notifies GraphLevels and moves SelectedGraphLevel to the first
        /// level when the current one is not in the new list; that is null when the attribute has
        /// no level list. The redraw follows.
        /// </summary>
        public string SelectedGraphAttribute
        {
            get => _selectedgraphattribute;
            set
            {
                _selectedgraphattribute = value;
                RaisePropertyChanged(nameof(SelectedGraphAttribute));
                RaisePropertyChanged(nameof(GraphLevels));
                if (!GraphLevels.Contains(SelectedGraphLevel)) SelectedGraphLevel = GraphLevels.FirstOrDefault();
                UpdateSelectedGraph();
            }
        }

        /// <summary>
        /// The attribute selector is disabled for importances, where every attribute appears in one
        /// chart.
        /// </summary>
        public bool GraphAttributesEnabled => SelectedGraphType != "Importances";

        /// <summary>
        /// Returns an empty array instead of null for an unknown attribute, including the empty
        /// string before the first run, so Contains and FirstOrDefault in the
        /// SelectedGraphAttribute setter work on it without a null check.
        /// </summary>
        public IEnumerable<string> GraphLevels
        {
            get
            {
                if (_levelLabels != null && _levelLabels.Any() && _levelLabels.ContainsKey(SelectedGraphAttribute))
                {
                    return _levelLabels[SelectedGraphAttribute];
                }
                else
                {
                    return Array.Empty<string>();
                }
            }
        }

        private string _selectedgraphlevel = string.Empty;
        public string SelectedGraphLevel
        {
            get => _selectedgraphlevel;
            set
            {
                _selectedgraphlevel = value;
                RaisePropertyChanged(nameof(SelectedGraphLevel));
                UpdateSelectedGraph();
            }
        }

        /// <summary>
        /// Levels matter only for histograms; a box plot view already shows all levels of the
        /// selected attribute together.
        /// </summary>
        public bool GraphLevelsEnabled => SelectedGraphType == "Histograms";

        private Workbook _reportworkbook;
        /// <summary>
        /// Assigned at the end of a completed generation run; the RaiseCanExecuteChanged call here
        /// is what re-evaluates whether Excel export is enabled.
        /// </summary>
        public Workbook ReportWorkbook
        {
            get => _reportworkbook;
            set
            {
                _reportworkbook = value;
                RaisePropertyChanged(nameof(ReportWorkbook));
                ExcelReportCommand?.RaiseCanExecuteChanged();
            }
        }


        public string GraphTitle
        {
            get;
            private set;
        }

        /// <summary>
        /// These graph outputs have private setters that raise no notification; UpdateSelectedGraph
        /// assigns them and then raises PropertyChanged for all of them in one batch.
        /// </summary>
        public Visibility BoxPlotVisibility
        {
            get;
            private set;
        }
        /// <summary>
        /// Keys are level labels, or the attribute label or "None" when only one box plot applies.
        /// The dictionary is replaced, not modified, on each redraw.
        /// </summary>
        public Dictionary<string, BoxPlotInfo> BoxPlots
        {
            get;
            private set;
        }


        public Visibility HistogramGraphVisibility
        {
            get;
            private set;
        }
        /// <summary>
        /// One column series per series label of the chosen histogram, replaced on each histogram
        /// redraw.
        /// </summary>
        public ObservableCollection<CategoricalChartSeries> HistogramGraphSeries
        {
            get;
            private set;
        }

        public Visibility ImportancesChartVisibility
        {
            get;
            private set;
        }
        /// <summary>
        /// Importance fractions charted with ChartValueType.Percent and labelled by _attLabels.
        /// </summary>
        public CategoricalChartDataCollection ImportancesChart
        {
            get;
            private set;
        }

        #endregion Graph Options

        #endregion Bindable Properties

        /// <summary>
        /// Regenerates the utility report based on the current options
        /// </summary>
        internal async Task GenerateUtilityReportAsync()
        {
            UIServices.SetBusyState();

            // ConfigureAwait(true) resumes on the captured context, which the rest of this method
            // relies on because it sets bound properties and may show a MessageBox.
            var utilityProvider = await Exercise.UtilityManager.GetRunAsync(_utilityrun, default).ConfigureAwait(true);

            // A fresh workbook per run in the application's culture. The workbook currently bound
            // stays in place until the last line replaces it, so a run that throws or returns
            // early leaves the previous report visible.
            var report = new ReportGridWorkbook(GlobalApplicationProperties.AppSettings.CurrentCulture, WorkbookFormat.Excel2007);
            try
            {
                switch (utilityProvider.UtilityType)
                {
                    case UtilityType.Aggregate:
                        // Set before writing so that AnyGraphsAvailable, notified in the finally
                        // block, reflects this run's utility type.
                        ShowIndividualUtilitiesOptions = false;
                        await GenerateAggregateUtilitiesReportAsync(utilityProvider, report).ConfigureAwait(true);
                        break;

                    case UtilityType.Individual:
                        ShowIndividualUtilitiesOptions = true;
                        // A fixed width of zero or less is rejected here too, so the previous
                        // workbook is not replaced by an empty one.
                        if (_binmethod == Histogram.BinCreationMethod.FixedWidth && _binwidth <= 0)
                        {
                            MessageBox.Show("Histograms cannot have a width of zero.", "Histogram Error", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            return;
                        }
                        await GenerateIndividualUtilitiesReportAsync(utilityProvider, report).ConfigureAwait(true);
                        break;

                    // Any other utility type throws; the catch below traces the message and
                    // rethrows, and the fire-and-forget wrapper then traces the full exception
                    // again.
                    default: throw new Exception("Invalid utility type for this report");
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine(e.Message);
                throw;
            }
            finally
            {
                // Runs on success, on failure and on the early return alike; the provider is
                // disposed only when it implements IDisposable.
                if (utilityProvider is IDisposable idisposable) idisposable.Dispose();

                RaisePropertyChanged(nameof(AnyGraphsAvailable));
            }

            // Precision is applied after all cells are written so every numeric cell gets the
            // current setting, and before the assignment so the workbook is complete when it is
            // bound.
            ReportGridWorkbook.UpdateWorkbookPrecision(report.Workbook, Precision, report.Workbook.Culture);
            ReportWorkbook = report.Workbook;
        }

        private async Task GenerateIndividualUtilitiesReportAsync(IConjointUtilityProvider utilityProvider, IReportGrid report)
        {
            // The merged model from Exercise.AttributeInfo and the run's model fixes the attribute
            // order that drives every label list and every utility index below.
            var model = Exercise.AttributeInfo.MergeModels(utilityProvider.Model);
            var none = utilityProvider.ContainsNoneParameter;

            // If this is the first run, set up some initial labels we'll need later
            if (_levelLabels.Count == 0)
            {
                // Runs only on the first individual run. An attribute whose coding method is
                // outside both case groups, such as ExcludeFromModel, gets an _attLabels entry but
                // no box plot or level entry, so _attLabels indices stay aligned with model
                // indices while the selectors omit that attribute.
                for (var attidx = 0; attidx < model.Count; attidx++)
                {
                    _attLabels.Add(model[attidx].Label);

                    switch (model.AttributeCodingMethods[attidx])
                    {
                        // Create label lists for layouting graphs and setting options
                        case AttributeCodingMethod.Categorical:
                        case AttributeCodingMethod.Piecewise:
                            _boxPlotAttLabels.Add(model[attidx].Label);
                            _levelLabels[model[attidx].Label] = model[attidx].GetLevelLabels().ToArray();
                            continue;
                        // Create label lists for layouting graphs and setting options
                        case AttributeCodingMethod.Linear:
                        case AttributeCodingMethod.Log:
                        case AttributeCodingMethod.MustHave:
                            _boxPlotAttLabels.Add(model[attidx].Label);
                            _levelLabels[model[attidx].Label] = new[] { "All [linear]" };
                            continue;
                    }
                }

                //  Histogram labels include the box plot info
                _histogramAttLabels.AddRange(_boxPlotAttLabels);

                // None histograms are _after_ box plots
                if (none)
                {
                    // None comes after all attributes, so it is the last entry in the histogram
                    // and box plot attribute selector.
                    _histogramAttLabels.Add("None");
                    _levelLabels["None"] = new[] { "None" };
                }
            }

            #region Get Data 

            // Cleared each run so a segment that drops out of the selection leaves no stale
            // importances behind; the total entry is re-added only when DisplayImportances is on.
            _segmentImportances.Clear();

            ISegmentationProvider segmentationProvider = null;
            // Segmentation is used when any segment option is checked or partially checked,
            // because IsChecked != false also counts null; only fully checked subcategories are
            // passed on. With no such option the provider stays null.
            if (SegmentationViewModel.SegmentOptions?.Any(v => v.IsChecked != false) == true)
            {
                var segments = SegmentationViewModel.SegmentOptions
                    .Where(o => o.IsChecked != false)
                    .ToDictionary(k => k.Name, v => v.SubCategories.Where(c => c.IsChecked == true).Select(c => c.Name).ToArray());
                segmentationProvider = SegmentationProvider.Create(_demographics, segments, GlobalApplicationProperties.AppSettings.CurrentCulture, SegmentationViewModel.SegmentAnalysisMethod);
            }

            IRespondentWeightingProvider respondentWeightProvider = null;
            // Single requires exactly one checked weight option; none or several checked throws
            // InvalidOperationException. The option labelled "None" means unweighted, so no
            // provider is created for it.
            if (SegmentationViewModel.WeightOptions?.Any() == true)
            {
                // Weight options changed to checkboxes to allow for Clear Weights
                // We therefore need to handle "None" differently
                if(SegmentationViewModel.WeightOptions.Single(v => v.IsChecked).Label != "None")
                {
                    respondentWeightProvider = RespondentWeightingProvider.Create(_demographics, SegmentationViewModel.WeightOptions.Single(v => v.IsChecked).Label, GlobalApplicationProperties.AppSettings.CurrentCulture);
                }
            }

            // Averages receive both segmentation and weights; the box plots on the next line
            // receive segmentation but no weight provider.
            var averages = await AverageUtilityReportInfo.CreateAsync(utilityProvider, default, Exercise.AttributeInfo, segmentationProvider, respondentWeightProvider).ConfigureAwait(true);

            // Replaces the cached box plots; their keys follow the segment, attribute, level
            // layout that UpdateSelectedGraph reads.
            _boxplots = await UtilityBoxPlotInfo.CreateAsync(utilityProvider, default, _scalingmethod, Exercise.AttributeInfo, segmentationProvider).ConfigureAwait(true);

            if (_binmethod == Histogram.BinCreationMethod.FixedWidth
                && _binwidth <= 0)
            {
                MessageBox.Show("Histograms cannot have a width of zero.", "Histogram Error", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
            // The histogram source is built once with segmentation and weights and then binned
            // according to _binmethod: fixed width passes _binwidth, fixed count passes _bincount,
            // automatic passes neither.
            var histogramset = await UtilityHistogramInfo.CreateAsync(utilityProvider, default, Exercise.AttributeInfo, segmentationProvider, respondentWeightProvider).ConfigureAwait(true);
            switch (_binmethod)
            {
                case Histogram.BinCreationMethod.Automatic:
                    _histogramsets = await histogramset.CreateAutomaticAsync(false, default, _scalingmethod).ConfigureAwait(true);
                    break;
                case Histogram.BinCreationMethod.FixedWidth:
                    _histogramsets = await histogramset.CreateFixedWidthAsync(false, _binwidth, default, _scalingmethod).ConfigureAwait(true);
                    break;
                case Histogram.BinCreationMethod.FixedCount:
                    _histogramsets = await histogramset.CreateFixedCountAsync(false, _bincount, default, _scalingmethod).ConfigureAwait(true);
                    break;
            }

            // If any histogram ends up with more than 16380 bin labels, the report falls back to
            // automatic binning. BinMethod is changed through its setter, so the selector and
            // visibility bindings show the switch, and all histograms are rebuilt; each bin label
            // is later written to its own cell in one row of the data tab.
            if (_histogramsets.Any(x => x.Value.AttributeHistograms.Any(h => h.Histogram.Labels.Count() > 16380)))
            {
                BinMethod = Histogram.BinCreationMethod.Automatic.ToDescription();
                _histogramsets = await histogramset.CreateAutomaticAsync(false, default, _scalingmethod).ConfigureAwait(true);
            }
            #endregion Get Data

            #region Write Utility Tab

            report.BeginWriting(true, "Average Utilities");

            // A single segment label means the unsegmented case, read under the key
            // "Total@INTERNAL"; this branch shows deviations and confidence intervals, while the
            // multi-segment branch below shows utilities only.
            if (averages.SegmentLabels.Count() == 1)
            {
                // Get the total values from the average report info
                averages.SegmentedUtilityReports["Total@INTERNAL"].GetAverageUtilities(_scalingmethod, out var utilities, out var plusminus);

                #region Add averages summary table

                report.Write("Average Utility Values", fontStyles: ReportGridFontStyles.Bold);
                report.LineFeed();

                // Utility Scaling Method
                report.Write("Utility Scaling Method", alignment: ReportGridAlignment.Right, cellStyles: ReportGridCellStyles.AutoFit);
                report.Write(ScalingMethod);
                report.LineFeed();

                // Respondent Count
                report.Write("Respondent Count", alignment: ReportGridAlignment.Right, cellStyles: ReportGridCellStyles.AutoFit);
                report.Write(averages.SegmentedUtilityReports["Total@INTERNAL"].RespondentCount, alignment: ReportGridAlignment.Right);
                // Weight rows appear only with a weighting provider; the type test is also false
                // when the provider is null.
                if(respondentWeightProvider is RespondentWeightingProvider)
                {
                    report.LineFeed();

                    // Weighted Respondent Total
                    report.Write("Weighted Respondent Total", alignment: ReportGridAlignment.Right, cellStyles: ReportGridCellStyles.AutoFit);
                    report.Write(averages.SegmentedUtilityReports["Total@INTERNAL"].SumWeights, alignment: ReportGridAlignment.Right);
                    report.LineFeed();

                    // Effective Sample Size
                    report.Write("Effective Sample Size", alignment: ReportGridAlignment.Right, cellStyles: ReportGridCellStyles.AutoFit);
                    report.Write(averages.SegmentedUtilityReports["Total@INTERNAL"].EffectiveSampleSize,
                                 alignment: ReportGridAlignment.Right);
                }
                report.LineFeed(2);

                // Label
                report.Write("Label", cellStyles: ReportGridCellStyles.TopRow | ReportGridCellStyles.AutoFit, fontStyles: ReportGridFontStyles.Bold);
                // Utility
                report.Write("Utility", cellStyles: ReportGridCellStyles.TopRow | ReportGridCellStyles.AutoFit, fontStyles: ReportGridFontStyles.Bold);
                // Std Deviation
                report.Write("Std Deviation", cellStyles: ReportGridCellStyles.TopRow | ReportGridCellStyles.AutoFit, fontStyles: ReportGridFontStyles.Bold);
                // 95 CI
                report.Write("Lower 95% CI", cellStyles: ReportGridCellStyles.TopRow | ReportGridCellStyles.AutoFit, fontStyles: ReportGridFontStyles.Bold);
                report.Write("Upper 95% CI", cellStyles: ReportGridCellStyles.TopRow | ReportGridCellStyles.AutoFit, fontStyles: ReportGridFontStyles.Bold);

                report.LineFeed();

                // attidx walks the flat utility array in model order: one slot per level of a
                // categorical or piecewise attribute, one per linear, log or must-have attribute,
                // one per interaction label, then None last. Example: A categorical with 3 levels,
                // B linear, one interaction with 2 labels and a None parameter gives slots 0–2, 3,
                // 4–5 and 6. Attributes outside the handled cases take no slot.
                var attidx = 0;
                for (var i = 0; i < model.Count; i++)
                {
                    switch (model.AttributeCodingMethods[i])
                    {
                        case AttributeCodingMethod.Categorical:
                        case AttributeCodingMethod.Piecewise:
                            // Attributes
                            report.Write(model[i].Label, cellStyles: ReportGridCellStyles.AutoFit, fontStyles: ReportGridFontStyles.Bold);
                            report.LineFeed();
                            // Levels
                            for (var lvlidx = 0; lvlidx < model[i].Count; lvlidx++)
                            {
                                report.Write(model[i][lvlidx].Label, alignment: ReportGridAlignment.Right, cellStyles: ReportGridCellStyles.AutoFit);
                                report.Write(utilities[attidx], alignment: ReportGridAlignment.Right);
                                report.Write(plusminus[attidx], alignment: ReportGridAlignment.Right);
                                // The 95% interval is utility ± 1.96 × Std Deviation / √(effective
                                // sample size). Example: utility 10, deviation 5 and effective
                                // size 100 give 10 ± 0.98, so bounds 9.02 and 10.98. An effective
                                // size of zero makes the division yield infinite or NaN bounds
                                // instead of an exception.
                                report.Write(utilities[attidx] - plusminus[attidx] * 1.96 / Math.Sqrt(averages.SegmentedUtilityReports["Total@INTERNAL"].EffectiveSampleSize), alignment: ReportGridAlignment.Right);
                                report.Write(utilities[attidx] + plusminus[attidx] * 1.96 / Math.Sqrt(averages.SegmentedUtilityReports["Total@INTERNAL"].EffectiveSampleSize), alignment: ReportGridAlignment.Right);
                                report.LineFeed();
                                attidx++;
                            }
                            // Add padding after each attribute
                            report.LineFeed();
                            continue;

                        case AttributeCodingMethod.Linear:
                        case AttributeCodingMethod.Log:
                        case AttributeCodingMethod.MustHave:

                            // Attribute/Level
                            report.Write(model[i].Label, alignment: ReportGridAlignment.Right, cellStyles: ReportGridCellStyles.AutoFit);
                            report.Write(utilities[attidx], alignment: ReportGridAlignment.Right);
                            report.Write(plusminus[attidx], alignment: ReportGridAlignment.Right);
                            report.Write(utilities[attidx] - plusminus[attidx] * 1.96 / Math.Sqrt(averages.SegmentedUtilityReports["Total@INTERNAL"].EffectiveSampleSize), alignment: ReportGridAlignment.Right);
                            report.Write(utilities[attidx] + plusminus[attidx] * 1.96 / Math.Sqrt(averages.SegmentedUtilityReports["Total@INTERNAL"].EffectiveSampleSize), alignment: ReportGridAlignment.Right);
                            // Add double padding after each attribute/level pair
                            report.LineFeed(2);
                            attidx++;
                            continue;
                    }
                }

                // Interaction rows continue the same attidx after the main effects, so their order
                // has to match the order of the utility array.
                for (var i = 0; i < model.InteractionCount; i++)
                {
                    var labels = model.GetInteractionLabels(i).ToList();
                    for (var l = 0; l < labels.Count; l++)
                    {
                        report.Write(labels[l], alignment: ReportGridAlignment.Right, cellStyles: ReportGridCellStyles.AutoFit);
                        report.Write(utilities[attidx], alignment: ReportGridAlignment.Right);
                        report.Write(plusminus[attidx], alignment: ReportGridAlignment.Right);
                        report.Write(utilities[attidx] - plusminus[attidx] * 1.96 / Math.Sqrt(averages.SegmentedUtilityReports["Total@INTERNAL"].EffectiveSampleSize), alignment: ReportGridAlignment.Right);
                        report.Write(utilities[attidx] + plusminus[attidx] * 1.96 / Math.Sqrt(averages.SegmentedUtilityReports["Total@INTERNAL"].EffectiveSampleSize), alignment: ReportGridAlignment.Right);
                        report.LineFeed();
                        attidx++;
                    }
                    // Pad between interactions
                    report.LineFeed();
                }
                // None takes the final slot, after every interaction.
                if(none)
                {
                    report.Write("None", alignment: ReportGridAlignment.Right, cellStyles: ReportGridCellStyles.AutoFit);
                    report.Write(utilities[attidx], alignment: ReportGridAlignment.Right);
                    report.Write(plusminus[attidx], alignment: ReportGridAlignment.Right);
                    report.Write(utilities[attidx] - plusminus[attidx] * 1.96 / Math.Sqrt(averages.SegmentedUtilityReports["Total@INTERNAL"].EffectiveSampleSize), alignment: ReportGridAlignment.Right);
                    report.Write(utilities[attidx] + plusminus[attidx] * 1.96 / Math.Sqrt(averages.SegmentedUtilityReports["Total@INTERNAL"].EffectiveSampleSize), alignment: ReportGridAlignment.Right);
                    report.LineFeed(2);
                }

                #endregion

                #region Add averages importances table
                if (DisplayImportances)
                {
                    report.Write("Average Importances", fontStyles: ReportGridFontStyles.Bold);
                    report.LineFeed(2);

                    // Label
                    report.Write("Attribute", cellStyles: ReportGridCellStyles.TopRow | ReportGridCellStyles.AutoFit, fontStyles: ReportGridFontStyles.Bold);
                    // Importances
                    report.Write("Importance", cellStyles: ReportGridCellStyles.TopRow | ReportGridCellStyles.AutoFit, fontStyles: ReportGridFontStyles.Bold);
                    report.Write("Std Deviation", cellStyles: ReportGridCellStyles.TopRow | ReportGridCellStyles.AutoFit, fontStyles: ReportGridFontStyles.Bold);
                    // 95 CI
                    report.Write("Lower 95% CI", cellStyles: ReportGridCellStyles.TopRow | ReportGridCellStyles.AutoFit, fontStyles: ReportGridFontStyles.Bold);
                    report.Write("Upper 95% CI", cellStyles: ReportGridCellStyles.TopRow | ReportGridCellStyles.AutoFit, fontStyles: ReportGridFontStyles.Bold);

                    report.LineFeed();
                    // Importances are indexed by model attribute position i, not by attidx, so
                    // excluded attributes keep their positions in the array and are only skipped
                    // when writing rows.
                    averages.SegmentedUtilityReports["Total@INTERNAL"].GetAverageImportances(out var utils, out var pm);
                    // The unscaled fractions go to the chart cache; the table values are
                    // multiplied by 100 into new arrays, leaving the cached ones untouched.
                    // Example: 0.25 is charted as a percent and written to the table as 25.
                    _segmentImportances["Total@INTERNAL"] = utils.Copy();
                    utils = utils.Select(x => x * 100).ToArray();
                    pm = pm.Select(x => x * 100).ToArray();

                    for (var i = 0; i < model.Count; i++)
                    {
                        if (model.AttributeCodingMethods[i] != AttributeCodingMethod.ExcludeFromModel)
                        {
                            report.Write(model[i].Label, alignment: ReportGridAlignment.Right, cellStyles: ReportGridCellStyles.AutoFit);
                            report.Write(utils[i], alignment: ReportGridAlignment.Right);
                            report.Write(pm[i], alignment: ReportGridAlignment.Right);
                            report.Write(utils[i] - pm[i] * 1.96 / Math.Sqrt(averages.SegmentedUtilityReports["Total@INTERNAL"].EffectiveSampleSize), alignment: ReportGridAlignment.Right);
                            report.Write(utils[i] + pm[i] * 1.96 / Math.Sqrt(averages.SegmentedUtilityReports["Total@INTERNAL"].EffectiveSampleSize), alignment: ReportGridAlignment.Right);
                            report.LineFeed();
                        }
                    }
                }
                #endregion
            }
            else
            {
                report.Write("Average Utility Values (by Segment)", fontStyles: ReportGridFontStyles.Bold);
                report.LineFeed();

                // Utility Scaling Method
                report.Write("Utility Scaling Method", alignment: ReportGridAlignment.Right, cellStyles: ReportGridCellStyles.AutoFit);
                report.Write(ScalingMethod);

                report.LineFeed(2);

                // Do not allow other segments with no data
                var segmentabels = averages.SegmentLabels.ToArray();
                // An "Other@INTERNAL" segment with zero respondents is dropped from every column
                // of the segmented tables; the remaining segments keep the order in which
                // SegmentLabels returns them.
                if (segmentabels.Contains("Other@INTERNAL") && averages.SegmentedUtilityReports["Other@INTERNAL"].RespondentCount == 0)
                {
                    segmentabels = segmentabels.Where(l => l != "Other@INTERNAL").ToArray();
                }

                // The leading NextColumn leaves the label column empty in the header row so
                // segment headers sit above their value columns.
                report.NextColumn();
                foreach (var seglabel in segmentabels)
                {
                    report.Write(seglabel.FixSegmentLabel(segmentabels), cellStyles: ReportGridCellStyles.TopRow | ReportGridCellStyles.AutoFit, fontStyles: ReportGridFontStyles.Bold);
                }
                report.LineFeed();

                // Respondent Counts
                report.Write("Respondent Count", alignment: ReportGridAlignment.Right, cellStyles: ReportGridCellStyles.AutoFit);

                foreach (var seglabel in segmentabels)
                {
                    report.Write(averages.SegmentedUtilityReports[seglabel].RespondentCount, alignment: ReportGridAlignment.Right);
                }
                if (respondentWeightProvider is RespondentWeightingProvider)
                {
                    report.LineFeed();
                    // Weighted Respondent Total
                    report.Write("Weighted Respondent Total", alignment: ReportGridAlignment.Right, cellStyles: ReportGridCellStyles.AutoFit);

                    foreach (var seglabel in segmentabels)
                    {
                        report.Write(averages.SegmentedUtilityReports[seglabel].SumWeights, alignment: ReportGridAlignment.Right);
                    }
                    report.LineFeed();
                    // Effective Sample Size
                    report.Write("Effective Sample Size", alignment: ReportGridAlignment.Right, cellStyles: ReportGridCellStyles.AutoFit);

                    foreach (var seglabel in segmentabels)
                    {
                        report.Write(averages.SegmentedUtilityReports[seglabel].EffectiveSampleSize, alignment: ReportGridAlignment.Right);
                    }
                }
                report.LineFeed();
                report.LineFeed();

                // Utility Scores
                var segmentUtilities = new Dictionary<string, double[]>();
                // Each segment's utility array has the same slot layout as the single-segment
                // case, so the attidx walk below indexes every segment's array the same way.
                foreach (var seglabel in segmentabels)
                {
                    averages.SegmentedUtilityReports[seglabel].GetAverageUtilities(_scalingmethod, out var utils, out var pm);
                    // The deviations in pm are discarded. The segmented table therefore shows
                    // utility values only.
                    segmentUtilities[seglabel] = utils;
                }
                report.NextColumn();
                report.Write("Utility", fontStyles: ReportGridFontStyles.Bold);
                report.LineFeed();
                // name
                report.Write("Label", cellStyles: ReportGridCellStyles.TopRow | ReportGridCellStyles.AutoFit, fontStyles: ReportGridFontStyles.Bold);

                foreach (var seglabel in segmentabels)
                {
                    report.Write(seglabel.FixSegmentLabel(segmentabels), cellStyles: ReportGridCellStyles.TopRow | ReportGridCellStyles.AutoFit, fontStyles: ReportGridFontStyles.Bold);
                }
                report.LineFeed();

                // Same slot walk as the single-segment table, but each row writes one value per
                // remaining segment, and categorical attributes get no header row of their own.
                var attidx = 0;
                for (var i = 0; i < model.Count; i++)
                {
                    switch (model.AttributeCodingMethods[i])
                    {
                        case AttributeCodingMethod.Categorical:
                        case AttributeCodingMethod.Piecewise:
                            // Levels
                            for (var lvlidx = 0; lvlidx < model[i].Count; lvlidx++)
                            {
                                report.Write(model[i][lvlidx].Label, alignment: ReportGridAlignment.Right, cellStyles: ReportGridCellStyles.AutoFit);

                                foreach (var seglabel in segmentabels)
                                {
                                    report.Write(segmentUtilities[seglabel][attidx], alignment: ReportGridAlignment.Right);
                                }
                                report.LineFeed();
                                attidx++;
                            }
                            // Add padding after each attribute
                            report.LineFeed();
                            continue;

                        case AttributeCodingMethod.Linear:
                        case AttributeCodingMethod.Log:
                        case AttributeCodingMethod.MustHave:

                            // Attribute/Level
                            report.Write(model[i].Label, alignment: ReportGridAlignment.Right, cellStyles: ReportGridCellStyles.AutoFit);

                            foreach (var seglabel in segmentabels)
                            {
                                report.Write(segmentUtilities[seglabel][attidx],
                                                            alignment: ReportGridAlignment.Right);
                            }
                            // Add double padding after each attribute/level pair
                            report.LineFeed(2);
                            attidx++;
                            continue;
                    }
                }

                for (var i = 0; i < model.InteractionCount; i++)
                {
                    var labels = model.GetInteractionLabels(i).ToList();
                    for (var l = 0; l < labels.Count; l++)
                    {
                        report.Write(labels[l], alignment: ReportGridAlignment.Right, cellStyles: ReportGridCellStyles.AutoFit);

                        foreach (var seglabel in segmentabels)
                        {
                            report.Write(segmentUtilities[seglabel][attidx],
                                                        alignment: ReportGridAlignment.Right);
                        }
                        report.LineFeed();
                        attidx++;
                    }
                    // Pad between interactions
                    report.LineFeed();
                }

                if (none)
                {
                    report.Write("None", alignment: ReportGridAlignment.Right, cellStyles: ReportGridCellStyles.AutoFit);

                    foreach (var seglabel in segmentabels)
                    {
                        report.Write(segmentUtilities[seglabel][attidx],
                                                    alignment: ReportGridAlignment.Right);
                    }
                    report.LineFeed(2);
                }

                #region Add averages importances table

                if (DisplayImportances)
                {
                    report.Write("Average Importances (by Segment)", fontStyles: ReportGridFontStyles.Bold);
                    report.LineFeed(2);

                    report.NextColumn();
                    report.Write("Importance", fontStyles: ReportGridFontStyles.Bold);

                    report.LineFeed();

                    // Attribute
                    report.Write("Attribute", cellStyles: ReportGridCellStyles.TopRow | ReportGridCellStyles.AutoFit, fontStyles: ReportGridFontStyles.Bold);

                    foreach (var seglabel in segmentabels)
                    {
                        report.Write(seglabel.FixSegmentLabel(segmentabels), cellStyles: ReportGridCellStyles.TopRow | ReportGridCellStyles.AutoFit, fontStyles: ReportGridFontStyles.Bold);
                    }
                    report.LineFeed();

                    // Percentages are kept per segment for the table, while the unscaled values go
                    // into _segmentImportances for the chart; the deviations returned in pm are
                    // not used here.
                    var segmentPercentages = new Dictionary<string, double[]>();
                    foreach (var seglabel in segmentabels)
                    {
                        averages.SegmentedUtilityReports[seglabel].GetAverageImportances(out var utils, out var pm);
                        _segmentImportances[seglabel] = utils.Copy();
                        utils = utils.Select(x => x * 100).ToArray();
                        segmentPercentages[seglabel] = utils;
                    }
                    for (var i = 0; i < model.Count; i++)
                    {
                        if (model.AttributeCodingMethods[i] != AttributeCodingMethod.ExcludeFromModel)
                        {
                            report.Write(model[i].Label, alignment: ReportGridAlignment.Right, cellStyles: ReportGridCellStyles.AutoFit);

                            foreach (var seglabel in segmentabels)
                            {
                                report.Write(segmentPercentages[seglabel][i],
                                                            alignment: ReportGridAlignment.Right);
                            }
                            report.LineFeed();
                        }
                    }
                }
                #endregion
            }

            // write all respondent utilities
            await AddIndividualUtilitiesTabAsync(utilityProvider, report).ConfigureAwait(true);

            #endregion Write Utility Tab

            #region Write Data Tabs

            // Layout per segment and histogram: a bold title row, a blank row, one row of bin
            // labels, then one row of frequencies per series, followed by two blank rows.
            report.AddTab("Histogram Data");
            // Titles get a segment suffix only when there is more than one segment label.
            var segmentedHistograms = averages.SegmentLabels.Count() > 1;
            foreach (var orderedset in _histogramsets.Values)
            {
                // If there are no "Other" weights, skip the Other segment
                if (orderedset.Segment == "Other@INTERNAL" && averages.SegmentedUtilityReports["Other@INTERNAL"].RespondentCount == 0) continue;

                foreach (var hist in orderedset.AttributeHistograms)
                {
                    var histname = "None"; // default for no attribute
                    // A negative Attribute index keeps the title "None"; a negative Level gives a
                    // title with the attribute alone; otherwise both labels are quoted, for
                    // example 'Color', 'Red'.
                    if (hist.Attribute >= 0)
                    {
                        if (hist.Level >= 0)
                            histname = $"'{model[hist.Attribute].Label}', '{model[hist.Attribute][hist.Level].Label}'";
                        else
                            histname = $"'{model[hist.Attribute].Label}'";
                    }

                    // Include segment display name if there are multiple
                    if (segmentedHistograms) histname += $" [{orderedset.Segment.FixSegmentLabel(averages.SegmentLabels)}]";
                    report.Write(histname, fontStyles: ReportGridFontStyles.Bold);
                    report.LineFeed(2);
                    // write bins
                    foreach (var bin in hist.Histogram.Labels)
                    {
                        report.Write(bin);
                    }
                    report.LineFeed();
                    foreach (var series in hist.Histogram.SeriesLabels)
                    {
                        for (var freq = 0; freq < hist.Histogram.Values[series].Length; freq++)
                        {
                            report.Write(hist.Histogram.Values[series][freq], alignment: ReportGridAlignment.Right);
                        }
                        report.LineFeed();
                    }
                    report.LineFeed(2);
                }
            }
            #endregion Write Data Tabs

            report.FinishedWriting();

            // The selection properties below are set while the flag is on so their setters skip
            // drawing; the single UpdateSelectedGraph at the end draws once with consistent data.
            _updatingreport = true;
            if(DisplayImportances)
            {
                GraphTypes = new[] { "Box Plots", "Histograms", "Importances" };
            }
            else
            {
                // Importances cannot stay selected once that type is removed from the list, so the
                // selection falls back to box plots before the list is replaced.
                if (SelectedGraphType == "Importances") SelectedGraphType = "Box Plots";
                GraphTypes = new[] { "Box Plots", "Histograms" };
            }

            var graphSegmentLabels = averages.SegmentLabels.AsArray();
            // Without segmentation, or with only one label, the selector is disabled and holds one
            // empty entry, which UpdateSelectedGraph reads as the total sample.
            if (segmentationProvider is null || graphSegmentLabels.Length == 1)
            {
                GraphSegmentsEnabled = false;
                GraphSegments = new[] { string.Empty };
                SelectedGraphSegment = GraphSegments.First();
            }
            else
            {
                // Remove Other@INTERNAL segment if it's empty
                if (graphSegmentLabels.Contains("Other@INTERNAL") && averages.SegmentedUtilityReports["Other@INTERNAL"].RespondentCount == 0) graphSegmentLabels = graphSegmentLabels.Where(l => l != "Other@INTERNAL").ToArray();
                // Display labels become the keys; if two internal labels produce the same display
                // text, the later one overwrites the earlier mapping.
                _segmentDisplayLabelToLabel.Clear();
                foreach (var label in graphSegmentLabels)
                    _segmentDisplayLabelToLabel[label.FixSegmentLabel(graphSegmentLabels)] = label;

                GraphSegmentsEnabled = true;
                GraphSegments = _segmentDisplayLabelToLabel.Keys;
                // An existing selection is kept across regenerations when its display label still
                // exists; otherwise the first segment is chosen.
                if (!GraphSegments.Contains(SelectedGraphSegment))
                    SelectedGraphSegment = GraphSegments.First();
            }

            RaisePropertyChanged(nameof(GraphLevelsEnabled));
            _updatingreport = false;
            UpdateSelectedGraph();
        }

        /// <summary>
        /// Writes one row per respondent: ID, fit, rescaled utilities in the slot order used
        /// elsewhere, then, with importances on, an empty column and one importance per
        /// non-excluded attribute in percent format. Header cells are written in the same order so
        /// the columns line up.
        /// </summary>
        private async Task AddIndividualUtilitiesTabAsync(IConjointUtilityProvider utilityProvider, IReportGrid report)
        {
            var model = Exercise.AttributeInfo.MergeModels(utilityProvider.Model);
            var none = utilityProvider.ContainsNoneParameter;

            report.AddTab("Individual Utilities");

            // Label
            report.Write("ID", fontStyles: ReportGridFontStyles.Bold);
            report.Write("Fit", fontStyles: ReportGridFontStyles.Bold);
            // write each utility type
            for (var i = 0; i < model.Count; i++)
            {
                switch (model.AttributeCodingMethods[i])
                {
                    case AttributeCodingMethod.Categorical:
                    case AttributeCodingMethod.Piecewise:
                        // Levels
                        for (var lvlidx = 0; lvlidx < model[i].Count; lvlidx++)
                        {
                            report.Write(model[i][lvlidx].Label, cellStyles: ReportGridCellStyles.AutoFit, fontStyles: ReportGridFontStyles.Bold);
                        }
                        continue;

                    case AttributeCodingMethod.Linear:
                    case AttributeCodingMethod.Log:
                    case AttributeCodingMethod.MustHave:
                        // Attribute/Level
                        report.Write(model[i].Label, cellStyles: ReportGridCellStyles.AutoFit, fontStyles: ReportGridFontStyles.Bold);
                        continue;
                }
            }

            for (var i = 0; i < model.InteractionCount; i++)
            {
                var labels = model.GetInteractionLabels(i).ToList();
                for (var l = 0; l < labels.Count; l++)
                {
                    report.Write(labels[l], cellStyles: ReportGridCellStyles.AutoFit, fontStyles: ReportGridFontStyles.Bold);
                }
            }

            if (none)
            {
                report.Write("None", cellStyles: ReportGridCellStyles.AutoFit, fontStyles: ReportGridFontStyles.Bold);
            }

            // write each packed importance type
            if (DisplayImportances)
            {
                // NextColumn(1) leaves one empty column between utilities and importances; each
                // data row repeats the same gap so values stay under their headers.
                report.NextColumn(1);
                for (var i = 0; i < model.Count; i++)
                {
                    if (model.AttributeCodingMethods[i] != AttributeCodingMethod.ExcludeFromModel)
                    {
                        report.Write(model[i].Label, cellStyles: ReportGridCellStyles.AutoFit, fontStyles: ReportGridFontStyles.Bold);
                    }
                }
            }

            // Respondent IDs are loaded once; each respondent's utilities are then fetched one
            // await at a time in ID order.
            var respondentIds = (await utilityProvider.GetRespondentIdsAsync().ConfigureAwait(true)).AsArray();
            var respondentCount = respondentIds.Length;

            for (var itemidx = 0; itemidx < respondentCount; itemidx++)
            {
                // The line feed comes first, closing the header row before the first data row and
                // leaving no trailing empty row after the last respondent.
                report.LineFeed();
                var utilities = await utilityProvider.GetUtilitiesAsync(respondentIds[itemidx]).ConfigureAwait(true);

                // write ID
                report.Write(utilities.ID);

                // Utilities are rescaled by the selected method, but importances are computed from
                // the raw utilities, so the scaling choice does not feed into the importance
                // columns.
                var doubles = UtilityConvert.Rescale(_scalingmethod, model, none, utilities.Utilities);
                var importances = UtilityConvert.GetImportances(model, utilities.Utilities);

                // write fit
                report.Write(utilities.Fit);

                // write utility data
                foreach (var double1 in doubles)
                {
                    report.Write(double1);
                }

                if (DisplayImportances)
                {
                    report.NextColumn(1);
                    for (var i = 0; i < model.Count; i++)
                    {
                        if (model.AttributeCodingMethods[i] != AttributeCodingMethod.ExcludeFromModel)
                        {
                            report.Write(importances[i],
                                contentType: ReportGridContentType.Percent);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// async void wrapper so a command delegate can start generation; exceptions are caught and
        /// traced here because one escaping an async void method would be raised on the
        /// synchronization context.
        /// </summary>
        private async void GenerateUtilityReportFireAndForget()
        {
            try
            {
                await GenerateUtilityReportAsync();
            }
            catch (Exception x)
            {
                Trace.WriteLine($"Utility report generation failed: {x}");
            }
        }


        #region Bindable Methods

        /// <summary>
        /// Redraws the graph for the current type, segment, attribute and level from the caches
        /// filled by generation. It returns without drawing during a rebuild, and when the type
        /// needs an attribute that is not yet chosen.
        /// </summary>
        private void UpdateSelectedGraph()
        {
            if (_updatingreport) return;

            BoxPlotVisibility = SelectedGraphType == "Box Plots" ? Visibility.Visible : Visibility.Collapsed;
            HistogramGraphVisibility = SelectedGraphType == "Histograms" ? Visibility.Visible : Visibility.Collapsed;
            ImportancesChartVisibility = SelectedGraphType == "Importances" ? Visibility.Visible : Visibility.Collapsed;

            var attlabel = SelectedGraphAttribute;

            if (SelectedGraphType != "Importances" && string.IsNullOrEmpty(attlabel)) return;

            var seglabel = string.Empty;
            // An empty selection, or an empty map when segments are off, leaves seglabel empty,
            // which the cases below read as "Total@INTERNAL".
            if (!string.IsNullOrWhiteSpace(SelectedGraphSegment) && _segmentDisplayLabelToLabel.Any())
            {
                seglabel = _segmentDisplayLabelToLabel[SelectedGraphSegment];
            }

            var level = SelectedGraphLevel;

            switch (SelectedGraphType)
            {
                case "Box Plots":
                    var title = new StringBuilder();
                    title.AppendFormat("'{0}'", attlabel);

                    if (!string.IsNullOrEmpty(seglabel))
                    {
                        title.AppendFormat(" ({0})", seglabel.FixSegmentLabel(_segmentDisplayLabelToLabel.Values));
                    }
                    GraphTitle = title.ToString();

                    var boxPlots = new Dictionary<string, BoxPlotInfo>();
                    // Key layout: None uses empty attribute and level, linear-type attributes an
                    // empty level, and categorical attributes one plot per level label. Example:
                    // attribute "Color" with levels Red and Blue under segment S reads keys (S,
                    // Color, Red) and (S, Color, Blue).
                    if (attlabel == "None")
                    {
                        // No normalization needed for None attribute
                        // since each box plot is only one attribute and level to begin with

                        if (string.IsNullOrEmpty(seglabel))
                        {
                            boxPlots["None"] = _boxplots["Total@INTERNAL", string.Empty, string.Empty];
                        }
                        else
                        {
                            boxPlots["None"] = _boxplots[seglabel, string.Empty, string.Empty];
                        }
                    }
                    else if (_levelLabels[attlabel].Contains("All [linear]"))
                    {
                        // No normalization needed for linear attributes, since we're only displaying one value

                        if (string.IsNullOrEmpty(seglabel))
                        {
                            boxPlots[attlabel] = _boxplots["Total@INTERNAL", attlabel, string.Empty];
                        }
                        else
                        {
                            boxPlots[attlabel] = _boxplots[seglabel, attlabel, string.Empty];
                        }
                    }
                    else
                    {
                        // Handle SegmentedBoxPlots with and without segment
                        // note: if there is no SegmentationProvider, then seglabel IS Entire Sample
                        foreach (var levelLabel in _levelLabels[attlabel])
                        {
                            if (string.IsNullOrEmpty(seglabel))
                            {
                                boxPlots[levelLabel] = _boxplots["Total@INTERNAL", attlabel, levelLabel];
                            }
                            else
                            {
                                boxPlots[levelLabel] = _boxplots[seglabel, attlabel, levelLabel];
                            }
                        }
                    }
                    BoxPlots = boxPlots;

                    break;

                case "Histograms":
                    {
                        var seriestitle = new StringBuilder();
                        seriestitle.AppendFormat("'{0}'", attlabel);
                        if (attlabel != "None")
                        {
                            seriestitle.AppendFormat(", '{0}'", level);
                        }

                        if (!string.IsNullOrEmpty(seglabel))
                        {
                            seriestitle.AppendFormat(" ({0})", seglabel.FixSegmentLabel(_segmentDisplayLabelToLabel.Values));
                        }
                        GraphTitle = seriestitle.ToString();

                        AttributeHistogram[] hists = null;
                        if (string.IsNullOrEmpty(seglabel))
                        {
                            hists = _histogramsets["Total@INTERNAL"].AttributeHistograms.ToArray();
                        }
                        else
                        {
                            hists = _histogramsets[seglabel].AttributeHistograms.ToArray();
                        }
                        // None is not in _attLabels, so attidx is -1 and the filter keeps
                        // histograms whose Attribute is -1. The local named none is true for
                        // linear-type attributes. In both cases the first match is shown;
                        // otherwise the histogram whose Level equals the selected level's position
                        // in the level list. First throws when nothing matches.
                        var attidx = _attLabels.IndexOf(attlabel);
                        var none = _levelLabels[attlabel].Contains("All [linear]");
                        var filtered = hists.Where(x => x.Attribute == attidx);

                        Histogram chosen = null;

                        if (attidx == -1 || none)
                        {
                            chosen = filtered.First().Histogram;
                        }
                        else
                        {
                            chosen = filtered.Where(x => x.Level == _levelLabels[attlabel].IndexOf(l => l == level)).First().Histogram;
                        }

                        var seriescollection = new ObservableCollection<CategoricalChartSeries>();
                        foreach (var series in chosen.SeriesLabels)
                        {
                            // Each series becomes a column series of frequencies over the
                            // histogram's bin labels, with a Utility category axis and a Frequency
                            // value axis.
                            seriescollection.Add(new CategoricalChartSeries
                            {
                                SeriesLabel = series,
                                Type = ChartType.Column,
                                ValueType = ChartValueType.Frequency,
                                Source = new CategoricalChartDataCollection(ChartValueType.Frequency, chosen.Labels, chosen.Values[series]),
                                ValueAxisLabel = "Frequency",
                                CategoryAxisLabel = "Utility"
                            });
                        }

                        HistogramGraphSeries = seriescollection;
                    }

                    break;
                case "Importances":
                    // The chart pairs _attLabels with the unscaled importance fractions for the
                    // chosen segment; the indexer throws if the key is missing, which is why this
                    // type is offered only when importances were built.
                    if (string.IsNullOrEmpty(seglabel))
                    {
                        GraphTitle = "Attribute Importances";
                        ImportancesChart = new CategoricalChartDataCollection(ChartValueType.Percent,
                            _attLabels, _segmentImportances["Total@INTERNAL"]);
                    }
                    else
                    {
                        GraphTitle = $"Attribute Importances ({seglabel.FixSegmentLabel(_segmentDisplayLabelToLabel.Values)})";
                        ImportancesChart = new CategoricalChartDataCollection(ChartValueType.Percent,
                            _attLabels, _segmentImportances[seglabel]);
                    }

                    break;
            }

            // Every graph output is notified together, including hidden ones, so bindings pick up
            // whichever view has just become visible.
            RaisePropertyChanged(nameof(GraphTitle));
            RaisePropertyChanged(nameof(BoxPlotVisibility));
            RaisePropertyChanged(nameof(BoxPlotPrecision));
            RaisePropertyChanged(nameof(BoxPlots));
            RaisePropertyChanged(nameof(HistogramGraphVisibility));
            RaisePropertyChanged(nameof(HistogramGraphSeries));
            RaisePropertyChanged(nameof(ImportancesChartVisibility));
            RaisePropertyChanged(nameof(ImportancesChart));
        }

        #endregion Bindable Methods

        #region Commands
        /// <summary>
        /// Regenerates the report with the current scaling, bin, segment, weight and importance
        /// settings through the fire-and-forget wrapper.
        /// </summary>
        public DelegateCommand UpdateReportCommand { get; private set; }

        public DelegateCommand ExcelReportCommand { get; private set; }

        /// <summary>
        /// Receives the chart control itself as parameter; see SaveChartImage for the control types
        /// it accepts.
        /// </summary>
        public DelegateCommand<object> SaveChartImageCommand { get; set; }

        #endregion Commands

        #endregion

        #region Command Methods

        /// <summary>
        /// Aggregate runs have a single utility vector, fetched with a null respondent ID, so the
        /// report has no deviations, intervals, box plots or histograms and offers only an
        /// importances chart.
        /// </summary>
        private async Task GenerateAggregateUtilitiesReportAsync(IConjointUtilityProvider utilityProvider, IReportGrid report)
        {
            var model = Exercise.AttributeInfo.MergeModels(utilityProvider.Model);
            var none = utilityProvider.ContainsNoneParameter;

            // If this is the first run, set up some initial labels we'll need later
            if (!_attLabels.Any())
            {
                // Only _attLabels is built here; the box plot, histogram and level lists stay
                // empty, which is why GraphAttributes offers nothing for aggregate runs.
                for (var labelidx = 0; labelidx < model.Count; labelidx++)
                {
                    _attLabels.Add(model[labelidx].Label);
                }
            }

            // A null respondent ID asks the provider for the aggregate utilities; the rescaled
            // values fill the table, while importances come from the raw values.
            var aggregateProvider = await utilityProvider.GetUtilitiesAsync(null).ConfigureAwait(true);
            var utilities = UtilityConvert.Rescale(_scalingmethod, model, none, aggregateProvider.Utilities);
            var importances = UtilityConvert.GetImportances(model, aggregateProvider.Utilities);

            // Stored unscaled for the chart; the table below multiplies into a new array, so the
            // cached values are unchanged.
            _segmentImportances["Total@INTERNAL"] = importances;

            report.BeginWriting(true, "Average Utilities");

            #region Add utility table

            report.Write("Average Utility Values", fontStyles: ReportGridFontStyles.Bold);
            report.LineFeed();

            // Utility Scaling Method
            report.Write("Utility Scaling Method", alignment: ReportGridAlignment.Right, cellStyles: ReportGridCellStyles.AutoFit);
            report.Write(ScalingMethod);
            report.LineFeed(2);

            // Label
            report.Write("Label", cellStyles: ReportGridCellStyles.TopRow | ReportGridCellStyles.AutoFit, fontStyles: ReportGridFontStyles.Bold);
            // Utility
            report.Write("Utility", cellStyles: ReportGridCellStyles.TopRow | ReportGridCellStyles.AutoFit, fontStyles: ReportGridFontStyles.Bold);
            report.LineFeed();

            // write each utility type
            var attidx = 0;
            for (var i = 0; i < model.Count; i++)
            {
                switch (model.AttributeCodingMethods[i])
                {
                    case AttributeCodingMethod.Categorical:
                    case AttributeCodingMethod.Piecewise:
                        // Levels
                        for (var lvlidx = 0; lvlidx < model[i].Count; lvlidx++)
                        {
                            report.Write(model[i][lvlidx].Label, alignment: ReportGridAlignment.Right, cellStyles: ReportGridCellStyles.AutoFit);
                            report.Write(utilities[attidx], alignment: ReportGridAlignment.Right);
                            report.LineFeed();
                            attidx++;
                        }
                        // Add padding after each attribute
                        report.LineFeed();
                        continue;

                    case AttributeCodingMethod.Linear:
                    case AttributeCodingMethod.Log:
                    case AttributeCodingMethod.MustHave:
                        // Attribute/Level
                        report.Write(model[i].Label, alignment: ReportGridAlignment.Right, cellStyles: ReportGridCellStyles.AutoFit);
                        report.Write(utilities[attidx], alignment: ReportGridAlignment.Right);
                        // Add double padding after each attribute/level pair
                        report.LineFeed(2);
                        attidx++;
                        continue;
                }
            }

            for (var i = 0; i < model.InteractionCount; i++)
            {
                var labels = model.GetInteractionLabels(i).ToList();
                for (var l = 0; l < labels.Count; l++)
                {
                    report.Write(labels[l], alignment: ReportGridAlignment.Right, cellStyles: ReportGridCellStyles.AutoFit);
                    report.Write(utilities[attidx], alignment: ReportGridAlignment.Right);
                    report.LineFeed();
                    attidx++;
                }
                // Pad between interactions
                report.LineFeed();
            }
            if (none)
            {
                report.Write("None", alignment: ReportGridAlignment.Right, cellStyles: ReportGridCellStyles.AutoFit);
                report.Write(utilities[attidx], alignment: ReportGridAlignment.Right);
                report.LineFeed(2);
            }

            #endregion

            #region Add importances table
            if (DisplayImportances)
            {
                report.Write("Average Importances", fontStyles: ReportGridFontStyles.Bold);
                report.LineFeed(2);

                // Attribute
                report.Write("Attribute", cellStyles: ReportGridCellStyles.TopRow | ReportGridCellStyles.AutoFit, fontStyles: ReportGridFontStyles.Bold);
                // Importances
                report.Write("Importance", cellStyles: ReportGridCellStyles.TopRow | ReportGridCellStyles.AutoFit, fontStyles: ReportGridFontStyles.Bold);
                report.LineFeed();

                var percentages = importances.Select(x => x * 100).ToArray();
                // This loop writes a row for every model attribute index, whatever its coding
                // method, using the percentages computed just above.
                for (var i = 0; i < model.Count; i++)
                {
                    report.Write(model[i].Label, alignment: ReportGridAlignment.Right, cellStyles: ReportGridCellStyles.AutoFit);
                    report.Write(percentages[i],
                        alignment: ReportGridAlignment.Right);
                    report.LineFeed();
                }

            }
            #endregion


            report.FinishedWriting();

            // The flag keeps the setters below from drawing. SelectedGraphType becomes empty when
            // importances are hidden, leaving no graph type, so AnyGraphsAvailable reports false
            // for this aggregate run.
            _updatingreport = true;
            GraphTypes = new[] { "Importances" };
            SelectedGraphType = DisplayImportances ? "Importances" : string.Empty;
            GraphSegmentsEnabled = false;
            GraphSegments = new[] { string.Empty };
            SelectedGraphSegment = GraphSegments.First();
            RaisePropertyChanged(nameof(GraphLevelsEnabled));
            _updatingreport = false;
            UpdateSelectedGraph();
        }

        private bool _showindividualutilitiesoptions = true;
        public bool ShowIndividualUtilitiesOptions
        {
            get => _showindividualutilitiesoptions;
            private set
            {
                _showindividualutilitiesoptions = value;
                RaisePropertyChanged(nameof(ShowIndividualUtilitiesOptions));
            }
        }

        /// <summary>
        /// Individual runs report graphs as available; aggregate runs only when a graph type is
        /// selected. Notified at the end of each generation run from its finally block.
        /// </summary>
        public bool AnyGraphsAvailable
        {
            get
            {
                if (ShowIndividualUtilitiesOptions) return true;
                return !string.IsNullOrEmpty(SelectedGraphType);
            }
        }

        /// <summary>
        /// Saves the bound workbook. A file name ending in "xls" switches it to the Excel 97–2003
        /// format; any other name, including ".xlsx", which does not end in "xls", uses Excel 2007.
        /// After saving, answering Yes calls Process.Start with the saved path. Any exception is
        /// shown in a message box instead of propagating.
        /// </summary>
        private void ExcelReport()
        {
            try
            {
                // save report and use office automation to view it
                var explorerview = new SaveFileDialog
                {
                    Title = "Export To Excel",
                    DefaultExt = ".xlsx",
                    Filter = "Excel 2007 Workbook (*.xlsx)|*.xlsx|Excel 97-2003 Workbook (*.xls)|*.xls",
                    FileName = "Utility Report.xlsx"
                };

                if (explorerview.ShowDialog() == true)
                {
                    var savefile = explorerview.FileName;
                    if(savefile.EndsWith("xls"))
                    {
                        ReportWorkbook.SetCurrentFormat(Infragistics.Documents.Excel.WorkbookFormat.Excel97To2003);
                    }
                    else
                    {
                        ReportWorkbook.SetCurrentFormat(Infragistics.Documents.Excel.WorkbookFormat.Excel2007);
                    }
                    ReportWorkbook.Save(savefile, null);
                    var aback = MessageBox.Show("The file saved successfully.  Would you like to open it?", "Export successful", MessageBoxButton.YesNo, MessageBoxImage.Question);
                    if (aback == MessageBoxResult.Yes)
                    {
                        Process.Start(savefile);
                    }
                }
            }
            catch (Exception x)
            {
                MessageBox.Show("An error occurred during the export: " + x.Message, "Export failed", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
        }

        /// <summary>
        /// Renders the chart control passed as command parameter into a 96 DPI Pbgra32 bitmap at
        /// its current ActualWidth and ActualHeight, then writes it as PNG to the chosen file. A
        /// null or unsupported parameter returns before any dialog is shown, and the bitmap is
        /// rendered before the dialog opens.
        /// </summary>
        private void SaveChartImage(object parameter)
        {
            if (parameter == null)
            {
                return;
            }

            RenderTargetBitmap bmp;

            if (parameter is XamPieChart pieChart)
            {
                bmp = new RenderTargetBitmap((int)pieChart.ActualWidth, (int)pieChart.ActualHeight, 96, 96, System.Windows.Media.PixelFormats.Pbgra32);
                bmp.Render(pieChart);
            }
            else if (parameter is XamDataChart dataChart)
            {
                bmp = new RenderTargetBitmap((int)dataChart.ActualWidth, (int)dataChart.ActualHeight, 96, 96, System.Windows.Media.PixelFormats.Pbgra32);
                bmp.Render(dataChart);
            }
            else if (parameter is BoxPlotGraph boxplotgraph)
            {
                bmp = new RenderTargetBitmap((int)boxplotgraph.ActualWidth, (int)boxplotgraph.ActualHeight, 96, 96, System.Windows.Media.PixelFormats.Pbgra32);
                bmp.Render(boxplotgraph);
            }
            else
            {
                return;
            }

            var explorerview = new SaveFileDialog
            {
                Title = "Save Image",
                DefaultExt = ".png",
                Filter = "PNG Files (*.png)|*.png"
            };
            explorerview.FileName = Path.Combine(explorerview.InitialDirectory, @"chart.png");
            if (explorerview.ShowDialog() == true)
            {
                // OpenFile opens the chosen file for writing, and the using block closes the
                // stream after the PNG encoder has saved its single frame.
                using (var stream = explorerview.OpenFile())
                {
                    var pngEncoder = new PngBitmapEncoder();
                    pngEncoder.Frames.Add(BitmapFrame.Create(bmp));
                    pngEncoder.Save(stream);
                }
            }
        }

        #endregion
    }
}
