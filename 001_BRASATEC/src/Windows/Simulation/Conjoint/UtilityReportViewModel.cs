/*
 * Builds a conjoint utility summary for one utility run as an Excel workbook, and supplies the
 * chart data a bound view shows next to it. Generation runs from the factory and from the update
 * command. It reads the run's metadata and branches into an aggregate writer or an individual
 * writer. The individual writer also builds box plots, histograms and per-segment importances,
 * which it keeps in fields. The graph selection properties then read those fields through
 * UpdateSelectedGraph. A flag stops that redraw while a report run changes several selections at
 * once, so the chart is rebuilt once at the end.
 */
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Text;
using Infragistics.Controls.Charts;
using Infragistics.Documents.Excel;
using Microsoft.Win32;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media.Imaging;
using Prism.Commands;
using BRASATEC.Analysis.Histograms;
using BRASATEC.Analysis.Simulation.Conjoint;
using BRASATEC.Analysis.Simulation.Conjoint.Abstractions;
using BRASATEC.Analysis.Simulation.Conjoint.Core;
using BRASATEC.Analysis.Utilities.Abstractions;
using BRASATEC.Analysis.Utilities.UtilityConversion.Abstractions;
using BRASATEC.Analysis.Utilities.UtilityConversion.Core;
using BRASATEC.Data.Conjoint.Attributes.Abstractions;
using BRASATEC.Data.Conjoint.Attributes.Core.Extensions;
using BRASATEC.Data.Demographics.Abstractions;
using BRASATEC.Desktop.Wpf.Application;
using BRASATEC.Desktop.Wpf.ReportGrid.Infragistics;
using BRASATEC.Shared.ReportGrid.Abstractions;
using BRASATEC.Shared.SpecializedDictionaries;
using BRASATEC.Desktop.Wpf.Data.Segmentation;
using BRASATEC.Extensions.Core;

namespace BRASATEC.Windows.Simulation.Conjoint {
   /// <summary>
   /// View model behind the utility summary window. Construction goes through Create, so every
   /// instance has an exercise, demographics and a run name before its first report is generated.
   /// </summary>
   public class UtilityReportViewModel : BRASATEC.Desktop.Wpf.Application.ViewModelBase {
      /// <summary>
      /// Demographic source, set once in Create and passed to the segmentation and weighting
      /// providers each time the individual report is rebuilt.
      /// </summary>
      private IDemographicProvider _demographics;
      /// <summary>
      /// Attribute labels in model order. UpdateSelectedGraph uses the index of a label here as the
      /// histogram attribute index and as the category order of the importances chart.
      /// </summary>
      private readonly List<String> _attLabels = new List<String>();
      private readonly List<String> _boxPlotAttLabels = new List<String>();
      private readonly List<String> _histogramAttLabels = new List<String>();
      /// <summary>
      /// Maps an attribute label to its level labels. Linear attributes map to the single entry
      /// "All [linear]", and "None" maps to itself. Box plot and histogram lookups test for that
      /// entry to decide whether an attribute has one plot or one per level.
      /// </summary>
      private readonly Dictionary<String, String[]> _levelLabels = new Dictionary<String, String[]>();
      /// <summary>
      /// Utility run name, used in the window title and to fetch the run's provider on every
      /// generation.
      /// </summary>
      private String _utilityrun = String.Empty;
      private bool _updatingreport;
      /// <summary>
      /// Histogram sets keyed by segment label, with "Total@INTERNAL" for the unsegmented total.
      /// The whole dictionary is replaced on each individual report run.
      /// </summary>
      private Dictionary<String, UtilityHistogramInfo.SegmentHistogramSet> _histogramsets;
      /// <summary>
      /// Box plots keyed by segment, attribute label and level label. The segment key is
      /// "Total@INTERNAL" when there is no segmentation. The attribute key is empty for the None
      /// parameter, and the level key is empty for None and for linear attributes.
      /// </summary>
      private MultiKeyDictionary<String, Analysis.BoxPlots.BoxPlot> _boxplots = new MultiKeyDictionary<String, Analysis.BoxPlots.BoxPlot>(3);
      /// <summary>
      /// Importances per segment as fractions, not yet scaled by 100. The importances chart reads
      /// them with a percentage value type, so 0.25 is shown as 25%.
      /// </summary>
      private readonly Dictionary<String, double[]> _segmentImportances = new Dictionary<String, double[]>();
      private bool _graphsegmentsenabled;
      /// <summary>
      /// Backing field for ReportWorkbook. It stays null until the first generation finishes, which
      /// keeps the export command disabled until then.
      /// </summary>
      private Workbook _reportworkbook;

      /// <summary>
      /// Private so that Create is the only way in; Create fills in the exercise and run before
      /// generation starts.
      /// </summary>
      private UtilityReportViewModel() {
         // The update command reruns the whole generation with the current scaling, bin, precision
         // and segmentation settings.
         this.UpdateReportCommand = new DelegateCommand(GenerateUtilityReportAsync);
         // Export is enabled only while a workbook exists. The command's state is re-raised when
         // ReportWorkbook changes.
         this.ExcelReportCommand = new DelegateCommand(this.ExcelReport, () => this.ReportWorkbook != null);
         // Takes the chart control itself as its parameter; SaveChartImage decides from the
         // control's type whether it can render it.
         this.SaveChartImageCommand = new DelegateCommand<object>(this.SaveChartImage);
         this.DisplayImportances = true;
      }

      /// <summary>
      /// Creates the view model, builds its segmentation view model from the same exercise and
      /// demographics, and starts the first report. The generation method is async void, so Create
      /// returns before the workbook and charts exist; they arrive through property change
      /// notifications.
      /// </summary>
      public static UtilityReportViewModel Create(IConjointExerciseInfo exercise, IDemographicProvider demographics, String utilityrun, ISimulatorPermissions permissions) {
         UtilityReportViewModel result = new UtilityReportViewModel() {
            Exercise = exercise,
            _demographics = demographics,
            _utilityrun = utilityrun,
            PermissionsManager = permissions,
            WindowTitle = String.Format("Utility Summary Report ({0})", utilityrun),
            SegmentationViewModel = SegmentationViewModel.Create(exercise, demographics),
         };

         result.GenerateUtilityReportAsync();

         return result;
      }

      #region display-related properties

      private String _windowtitle = "Utility Summary Report";
      public String WindowTitle {
         get { return this._windowtitle; }
         set {
            if (value != this._windowtitle) {
               this._windowtitle = value;
               this.RaisePropertyChanged("WindowTitle");
            }
         }
      }

      /// <summary>
      /// Flag for the view to show or hide the graph area. It raises its change even when the value
      /// is the same.
      /// </summary>
      private Boolean _showgraphpanel = true;
      public Boolean ShowGraphPanel {
         get { return this._showgraphpanel; }
         set {
            this._showgraphpanel = value;
            this.RaisePropertyChanged("ShowGraphPanel");
         }
      }

      public ISimulatorPermissions PermissionsManager { get; private set; }
      public IConjointExerciseInfo Exercise { get; private set; }

      #endregion display-related properties

      #region report-related properties

      private UtilityScalingMethod _scalingmethod = UtilityScalingMethod.ZeroCentered;
      /// <summary>
      /// Exposed as the enum's description text so that a combo box can bind strings. The setter
      /// converts back through FromDescription and also replaces the explanatory text. Changing it
      /// does not regenerate the report; the new scaling takes effect on the next update command.
      /// </summary>
      public String ScalingMethod {
         get { return this._scalingmethod.ToDescription(); }
         set {
            // An unknown description fails here inside FromDescription, before the switch runs.
            this._scalingmethod = value.FromDescription<UtilityScalingMethod>();
            switch (this._scalingmethod) {
               case UtilityScalingMethod.ZeroCentered:
                  this.ScalingMethodDescription = "Zero-Centered Differences scaling puts the raw utilities on a normalized scale, where for each respondent the utilities are zero-centered within each attribute and the sum of the differences between best and worst utilities across attributes is equal to the number of attributes times 100.";
                  break;
               case UtilityScalingMethod.Points:
                  this.ScalingMethodDescription = "Points scaling puts the raw utilities on a normalized scale, where for each respondent the lowest utility within each attribute is zero and the sum of the utilities across all attributes is equal to the number of attributes times 100.";
                  break;
               case UtilityScalingMethod.Differences:
                  this.ScalingMethodDescription = "Differences scaling puts the raw utilities on a normalized scale, where for each respondent the lowest utility within each attribute is zero and the sum of the differences between best and worst utilities across attributes is equal to the number of attributes times 100.";
                  break;
               case UtilityScalingMethod.None:
                  this.ScalingMethodDescription = "Raw Utilities are the original scores as output by the utility estimation method.";
                  break;
               default:
                  // Reached only for a scaling value that has no description text in this switch.
                  throw new Exception("Unavailable scaling method");
            }

            this.RaisePropertyChanged("ScalingMethod");
         }
      }

      /// <summary>
      /// Starts out matching the default ZeroCentered scaling, so the text is correct before the
      /// setter ever runs.
      /// </summary>
      private String _scalingmethoddescription = "Zero-Centered Differences scaling puts the raw utilities on a normalized scale, where for each respondent the utilities are zero-centered within each attribute and the sum of the differences between best and worst utilities across attributes is equal to the number of attributes times 100.";
      public String ScalingMethodDescription {
         get { return this._scalingmethoddescription; }
         private set {
            this._scalingmethoddescription = value;
            this.RaisePropertyChanged("ScalingMethodDescription");
         }
      }

      private Int32 _precision = 2;
      /// <summary>
      /// Decimal places for report numbers. A change reformats the existing workbook in place,
      /// without regenerating it, and also refreshes the box plot format string.
      /// </summary>
      public Int32 Precision {
         get { return this._precision; }
         set {
            if (value != this._precision) {
               this._precision = value;
               this.RaisePropertyChanged("Precision");
               this.RaisePropertyChanged("BoxPlotPrecision");

               // Before the first report finishes there is no workbook; the precision is then
               // applied when generation ends.
               if (this.ReportWorkbook != null) {
                  ReportGridWorkbook.UpdateWorkbookPrecision(this.ReportWorkbook, this._precision, this.ReportWorkbook.Culture);
               }
            }
         }
      }

      /// <summary>
      /// Standard .NET fixed-point format string for the box plot labels; for example, a precision
      /// of 2 gives "F2", so 3.14159 shows as 3.14.
      /// </summary>
      public String BoxPlotPrecision {
         get {
            return String.Format("F{0}", this._precision);
         }
      }

      private bool _displayimportances = true;
      public bool DisplayImportances {
         get { return this._displayimportances; }
         set {
            if (value != this._displayimportances) {
               this._displayimportances = value;
               this.RaisePropertyChanged("DisplayImportances");
            }
         }
      }

      private HistogramBinCreationMethod _binmethod = HistogramBinCreationMethod.FixedWidth;
      /// <summary>
      /// Bin method as description text. A change toggles which of the width and count inputs is
      /// visible. New bins are only computed on the next report generation.
      /// </summary>
      public String BinMethod {
         get { return this._binmethod.ToDescription(); }
         set {
            this._binmethod = value.FromDescription<HistogramBinCreationMethod>();

            this.RaisePropertyChanged("BinMethod");
            this.RaisePropertyChanged("BinWidthVisible");
            this.RaisePropertyChanged("BinCountVisible");
         }
      }

      /// <summary>
      /// Visible only for fixed-width binning; BinCountVisible is its counterpart for fixed-count
      /// binning, and Sturges shows neither.
      /// </summary>
      public Visibility BinWidthVisible {
         get { return (this._binmethod == HistogramBinCreationMethod.FixedWidth ? Visibility.Visible : Visibility.Collapsed); }
      }

      private double _binwidth = 10;
      /// <summary>
      /// Text-bound bin width. Input that fails to parse leaves the stored width unchanged.
      /// </summary>
      public String BinWidth {
         get { return this._binwidth.ToString(); }
         set {
            Double parsedval;
            // Parsed with the application's culture, so the decimal separator follows the app
            // setting and not the thread's culture.
            if (Double.TryParse(value, NumberStyles.Any, GlobalApplicationProperties.AppSettings.CurrentCulture, out parsedval)) {
               if (this._binwidth != parsedval) {
                  this._binwidth = parsedval;
               }
            }

            // Raised even when parsing failed, so the bound text box re-reads the stored value and
            // drops the invalid text.
            this.RaisePropertyChanged("BinWidth");
         }
      }

      public Visibility BinCountVisible {
         get { return (this._binmethod == HistogramBinCreationMethod.FixedCount ? Visibility.Visible : Visibility.Collapsed); }
      }

      private int _bincount = 12;
      /// <summary>
      /// Text-bound bin count, parsed with Int32.TryParse and the current thread culture; on
      /// failure the previous count stays.
      /// </summary>
      public String BinCount {
         get { return this._bincount.ToString(); }
         set {
            Int32 parsedval;
            // Zero or negative counts are not rejected here; the value passes as is to
            // CreateFixedCountAsync.
            if (Int32.TryParse(value, out parsedval)) {
               if (this._bincount != parsedval) {
                  this._bincount = parsedval;
               }
            }

            this.RaisePropertyChanged("BinCount");
         }
      }

      public SegmentationViewModel SegmentationViewModel { get; private set; }

      private List<String> _graphTypes = new List<String>();
      /// <summary>
      /// Chart types offered for this run. The list is set by each generation and is copied into a
      /// new list on assignment.
      /// </summary>
      public IEnumerable<String> GraphTypes {
         get { return this._graphTypes; }
         private set {
            this._graphTypes = value.ToList();
            this.RaisePropertyChanged("GraphTypes");
         }
      }

      private String _selectedgraphtype = "Box Plots";
      /// <summary>
      /// The attribute list depends on the graph type, so the setter re-raises the dependent
      /// properties first. If the current attribute is not in the new list, it moves to the first
      /// one. That attribute change itself redraws the chart, and the chart is redrawn once more
      /// below.
      /// </summary>
      public String SelectedGraphType {
         get { return this._selectedgraphtype; }
         set {
            this._selectedgraphtype = value;

            this.RaisePropertyChanged("SelectedGraphType");
            this.RaisePropertyChanged("GraphAttributesEnabled");
            this.RaisePropertyChanged("GraphAttributes");
            this.RaisePropertyChanged("GraphLevelsEnabled");

            // For aggregate runs the histogram attribute list is empty, so the attribute stays as
            // it is rather than failing on First.
            if (this.GraphAttributes.Any() && !this.GraphAttributes.Contains(this.SelectedGraphAttribute)) {
               this.SelectedGraphAttribute = this.GraphAttributes.First();
            }

            // Returns at once while a report run has _updatingreport set.
            this.UpdateSelectedGraph();
         }
      }

      /// <summary>
      /// Maps the display text of a segment, as given by FixSegmentLabel, back to its internal
      /// segment label, which keys the box plot, histogram and importance data. It is cleared and
      /// refilled only when the report is segmented.
      /// </summary>
      private Dictionary<String, String> _segmentDisplayLabelToLabel = new Dictionary<String, String>();
      private List<String> _graphSegments = new List<String>();
      public IEnumerable<String> GraphSegments {
         get { return this._graphSegments; }
         private set {
            this._graphSegments = value.ToList();
            this.RaisePropertyChanged("GraphSegments");
         }
      }

      private String _selectedgraphsegment = String.Empty;
      /// <summary>
      /// Holds a display label. UpdateSelectedGraph maps it back through
      /// _segmentDisplayLabelToLabel. The empty string means the unsegmented total.
      /// </summary>
      public String SelectedGraphSegment {
         get { return this._selectedgraphsegment; }
         set {
            this._selectedgraphsegment = value;
            this.RaisePropertyChanged("SelectedGraphSegment");
            this.UpdateSelectedGraph();
         }
      }

      public Boolean GraphSegmentsEnabled {
         get { return this._graphsegmentsenabled; }
         private set {
            this._graphsegmentsenabled = value;
            this.RaisePropertyChanged("GraphSegmentsEnabled");
         }
      }

      /// <summary>
      /// Importances use the list without "None", and every other type uses the list that also
      /// holds "None". The None parameter can therefore be chosen for box plots and histograms, but
      /// it has no importance.
      /// </summary>
      public IEnumerable<String> GraphAttributes {
         get {
            return (this.SelectedGraphType == "Importances" ? this._boxPlotAttLabels : this._histogramAttLabels);
         }
      }

      private String _selectedgraphattribute = String.Empty;
      /// <summary>
      /// A new attribute may have a different level list, so the level is reset to the first level
      /// when the old one is not present. FirstOrDefault gives null for an attribute with no
      /// levels.
      /// </summary>
      public String SelectedGraphAttribute {
         get { return this._selectedgraphattribute; }
         set {
            this._selectedgraphattribute = value;
            this.RaisePropertyChanged("SelectedGraphAttribute");
            this.RaisePropertyChanged("GraphLevels");

            // For example, switching from a categorical attribute with levels "Red", "Blue" to a
            // linear one resets the level to "All [linear]".
            if (!this.GraphLevels.Contains(this.SelectedGraphLevel)) {
               this.SelectedGraphLevel = this.GraphLevels.FirstOrDefault();
            }

            this.UpdateSelectedGraph();
         }
      }

      public Boolean GraphAttributesEnabled {
         get { return this.SelectedGraphType != "Importances"; }
      }

      /// <summary>
      /// Empty until the individual report has filled _levelLabels, and empty for an attribute
      /// label that is not in the map, such as the empty string.
      /// </summary>
      public IEnumerable<String> GraphLevels {
         get {
            if (this._levelLabels != null && this._levelLabels.Any() && this._levelLabels.ContainsKey(this.SelectedGraphAttribute)) {
               return this._levelLabels[this.SelectedGraphAttribute];
            }

            return new String[] { };
         }
      }

      private String _selectedgraphlevel = String.Empty;
      public String SelectedGraphLevel {
         get { return this._selectedgraphlevel; }
         set {
            this._selectedgraphlevel = value;
            this.RaisePropertyChanged("SelectedGraphLevel");
            this.UpdateSelectedGraph();
         }
      }

      public Boolean GraphLevelsEnabled {
         get { return (this.SelectedGraphType == "Histograms"); }
      }

      #endregion report-related properties

      #region workbook and charts

      /// <summary>
      /// Setting the workbook also refreshes the export command's enabled state, because its
      /// CanExecute tests this property.
      /// </summary>
      public Workbook ReportWorkbook {
         get { return this._reportworkbook; }
         set {
            this._reportworkbook = value;
            this.RaisePropertyChanged("ReportWorkbook");
            // Without this call the export button would stay disabled after the first workbook was
            // set.
            this.ExcelReportCommand.RaiseCanExecuteChanged();
         }
      }

      public String GraphTitle { get; private set; }

      public Visibility BoxPlotVisibility { get; private set; }
      public Dictionary<String, Analysis.BoxPlots.BoxPlot> BoxPlots { get; private set; }
      public Visibility HistogramGraphVisibility { get; private set; }
      public ObservableCollection<CategoricalChartSeries> HistogramGraphSeries { get; private set; }
      public Visibility ImportancesChartVisibility { get; private set; }
      public CategoricalChartDataCollection ImportancesChart { get; private set; }

      #endregion workbook and charts

      #region event handlers

      public DelegateCommand UpdateReportCommand { get; private set; }
      public DelegateCommand ExcelReportCommand { get; private set; }
      public DelegateCommand<Object> SaveChartImageCommand { get; set; }

      /// <summary>
      /// Entry point for every report generation. It fetches the run's provider, picks the
      /// aggregate or individual writer from the run's utility type, and only at the end applies
      /// precision and publishes the workbook. The provider is disposed in the finally block
      /// whether generation completes, returns early or throws. As an async void method, its
      /// exceptions go to the UI synchronization context, not back to the caller.
      /// </summary>
      private async void GenerateUtilityReportAsync() {
         // Signals the busy state before the first await, so the indicator is up while the
         // provider loads.
         UIServices.SetBusyState();

         // The provider is fetched again on each generation, so every update reads the run from
         // its source.
         var utilityProvider = await this.Exercise.UtilityManager.GetRunAsync(this._utilityrun);
         var metadata = await utilityProvider.GetProviderMetaDataAsync();

         // A new workbook is built on each run in the app's culture, so number formats follow the
         // app setting. The previous workbook stays visible until the new one is assigned at the
         // end.
         var report = new ReportGridWorkbook(GlobalApplicationProperties.AppSettings.CurrentCulture, WorkbookFormat.Excel2007);

         try {
            switch (metadata.UtilityType) {
               case UtilityType.Aggregate:
                  this.ShowIndividualUtilitiesOptions = false;
                  await this.GenerateAggregateUtilitiesReportAsync(utilityProvider, report);
                  break;

               case UtilityType.Individual:
                  this.ShowIndividualUtilitiesOptions = true;
                  // A zero or negative width makes the fixed-width bins undefined. The method
                  // returns here, and the finally block still disposes the provider. The workbook
                  // is not replaced, so the previous report stays on screen.
                  if (this._binmethod == HistogramBinCreationMethod.FixedWidth && this._binwidth <= 0) {
                     MessageBox.Show("Histograms cannot have a width of zero.", "Histogram Error", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                     return;
                  }
                  await this.GenerateIndividualUtilitiesReportAsync(utilityProvider, report);
                  break;

               default:
                  throw new Exception("Invalid utility type for this report");
            }
         }
         catch (Exception ex) {
            Trace.WriteLine(ex.Message);
            // Logs only the message, then rethrows with the original stack; the finally block
            // still runs before the exception leaves.
            throw;
         }
         finally {
            (utilityProvider as IDisposable)?.Dispose();
            // Raised after either branch has set ShowIndividualUtilitiesOptions and
            // SelectedGraphType, which AnyGraphsAvailable reads.
            this.RaisePropertyChanged("AnyGraphsAvailable");
         }

         // Applies the chosen decimal places to the freshly written cells before the workbook is
         // published.
         ReportGridWorkbook.UpdateWorkbookPrecision(report.Workbook, this.Precision, report.Workbook.Culture);

         // Publishing last means the view and the export command never see a half-written
         // workbook.
         this.ReportWorkbook = report.Workbook;
      }

      private Boolean _showindividualutilitiesoptions = true;
      public Boolean ShowIndividualUtilitiesOptions {
         get { return this._showindividualutilitiesoptions; }
         private set {
            this._showindividualutilitiesoptions = value;
            this.RaisePropertyChanged("ShowIndividualUtilitiesOptions");
         }
      }

      /// <summary>
      /// Writes the individual run's report and fills every graph source. It first builds the label
      /// tables, then segmentation and weighting providers from the user's choices. It then
      /// computes averages, box plots and histograms. Next it writes the average utilities and
      /// importances tab, the individual utilities tab and a histogram data tab. Last it resets the
      /// graph selectors. Averages and importances are walked with a running index j that follows
      /// the flat utility order described at the loops below.
      /// </summary>
      private async Task GenerateIndividualUtilitiesReportAsync(IConjointUtilityProvider utilityProvider, IReportGrid report) {
         var metadata = await utilityProvider.GetConjointMetaDataAsync();
         // Merges the exercise's attribute definitions with the run's model, so labels and coding
         // methods line up with the utility vector.
         var model = this.Exercise.AttributeInfo.MergeModels(metadata.Model);
         var none = metadata.ContainsNoneParameter;

         // attribute and level labels for the graphs
         if (this._levelLabels.Count == 0) {
            // Runs only on the first generation, because _levelLabels is filled once. Later runs
            // of the same run reuse the same label tables.
            for (Int32 i = 0; i < model.Count; i++) {
               this._attLabels.Add(model[i].Label);

               switch (model.AttributeCodingMethods[i]) {
                  case AttributeCodingMethod.Categorical:
                  case AttributeCodingMethod.Nominal:
                     this._boxPlotAttLabels.Add(model[i].Label);
                     // Categorical and nominal attributes get one box plot and one histogram per
                     // level, so their real level labels are stored.
                     this._levelLabels[model[i].Label] = model[i].GetLevelLabels().ToArray();
                     break;

                  case AttributeCodingMethod.Ordinal:
                  case AttributeCodingMethod.Ranking:
                  case AttributeCodingMethod.Continuous:
                     this._boxPlotAttLabels.Add(model[i].Label);
                     // Linear attributes have one utility, so they get one pseudo-level.
                     // UpdateSelectedGraph tests for this exact text to pick a single plot.
                     this._levelLabels[model[i].Label] = new String[] { "All [linear]" };
                     break;
               }
            }

            // Histogram labels are the box plot list plus "None" when the run has a None
            // parameter.
            this._histogramAttLabels.AddRange(this._boxPlotAttLabels);

            // "None" is not added to _attLabels, so its index there is -1. That matches the
            // Attribute value of -1 the histogram writer and UpdateSelectedGraph use for the None
            // parameter.
            if (none) {
               this._histogramAttLabels.Add("None");
               this._levelLabels["None"] = new String[] { "None" };
            }
         }

         // Cleared because segment labels can change between runs. It is refilled only when
         // importances are displayed.
         this._segmentImportances.Clear();

         // segmentation provider
         ISegmentationProvider segmentationProvider = null;

         // A segment option counts as selected unless IsChecked is exactly false, so an
         // indeterminate (null) option also enables segmentation.
         if (this.SegmentationViewModel.SegmentOptions != null && this.SegmentationViewModel.SegmentOptions.Any(v => v.IsChecked != false)) {
            // Each selected category maps to the names of its explicitly checked subcategories; a
            // null subcategory check counts as unchecked here.
            var filters = this.SegmentationViewModel.SegmentOptions.Where(o => o.IsChecked != false).ToDictionary(
               k => k.Name,
               v => v.SubCategories.Where(c => c.IsChecked.GetValueOrDefault()).Select(c => c.Name).ToArray()
            );
            // The analysis method comes from the segmentation panel and is passed as is to the
            // provider.
            var method = this.SegmentationViewModel.SegmentAnalysisMethod;
            segmentationProvider = SegmentationProvider.Create(this._demographics, filters, GlobalApplicationProperties.AppSettings.CurrentCulture, method);
         }

         // weighting provider
         IRespondentWeightingProvider respondentWeighterProvider = null;

         // Single requires exactly one checked weight option and throws when none or several are
         // checked. Choosing "None" leaves the weighting provider null, so results are unweighted.
         if (this.SegmentationViewModel.WeightOptions != null && this.SegmentationViewModel.WeightOptions.Any() && this.SegmentationViewModel.WeightOptions.Single(v => v.IsChecked).Name != "None") {
            respondentWeighterProvider = RespondentWeightingProvider.Create(this._demographics, this.SegmentationViewModel.WeightOptions.Single(v => v.IsChecked).Name, GlobalApplicationProperties.AppSettings.CurrentCulture);
         }

         // process individual utilities
         var individualinfo = await AverageUtilityReportInfo.CreateAsync(utilityProvider, CancellationToken.None, this.Exercise.AttributeInfo, segmentationProvider, respondentWeighterProvider);

         // process boxplot data
         this._boxplots = await UtilityBoxPlotInfo.CreateAsync(utilityProvider, CancellationToken.None, this._scalingmethod, this.Exercise.AttributeInfo, segmentationProvider);

         // process utility histogram data
         if (this._binmethod == HistogramBinCreationMethod.FixedWidth && this._binwidth <= 0) {
            MessageBox.Show("Histograms cannot have a width of zero.", "Histogram Error", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            return;
         }

         // Histogram input is prepared once and then binned by whichever method is selected below.
         // The first argument false is passed to all three binning calls alike.
         var histInfo = await UtilityHistogramInfo.CreateAsync(utilityProvider, CancellationToken.None, this.Exercise.AttributeInfo, segmentationProvider, respondentWeighterProvider);

         // Sturges binning ignores the width and count fields; the other two use the values the
         // user typed.
         switch (this._binmethod) {
            case HistogramBinCreationMethod.Sturges:
               this._histogramsets = await histInfo.CreateAutomaticAsync(false, CancellationToken.None, this._scalingmethod);
               break;

            case HistogramBinCreationMethod.FixedWidth:
               this._histogramsets = await histInfo.CreateFixedWidthAsync(false, this._binwidth, CancellationToken.None, this._scalingmethod);
               break;

            case HistogramBinCreationMethod.FixedCount:
               this._histogramsets = await histInfo.CreateFixedCountAsync(false, this._bincount, CancellationToken.None, this._scalingmethod);
               break;
         }

         // too many bins for a worksheet row, so fall back to automatic binning
         if (this._histogramsets
            .Any(x => x.Value.AttributeHistograms.Any(h => h.Histogram.Labels.Count() > 16380))) {
            // Falls back to Sturges binning when any histogram's bin labels would not fit across a
            // worksheet row, which an .xlsx sheet caps at 16,384 columns. Setting BinMethod also
            // switches the UI selection, so the fallback is visible to the user.
            this.BinMethod = HistogramBinCreationMethod.Sturges.ToDescription();
            this._histogramsets = await histInfo.CreateAutomaticAsync(false, CancellationToken.None, this._scalingmethod);
         }

         // Clears any earlier content and starts the first tab; every later write and tab goes
         // into this same grid.
         report.BeginWriting(clearPreviousData: true, tabName: "Average Utilities");

         // A single segment label means no segmentation, so the summary has one column with
         // deviations and confidence bounds. More labels switch to a layout with one column per
         // segment and averages only.
         if (individualinfo.SegmentLabels.Count() == 1) {
            // The total is stored under the internal label "Total@INTERNAL", which is never shown
            // to the user.
            var total = individualinfo.SegmentedUtilityReports["Total@INTERNAL"];
            double[] averages = null, deviations = null;
            // Fills averages and deviations in the flat utility order for the chosen scaling; both
            // arrays start null and are supplied by the call.
            total.GetAverageUtilities(this._scalingmethod, ref averages, ref deviations);

            // Report Header Information
            report.Write("Average Utility Values", ReportGridContentType.String, null, ReportGridAlignment.Left, ReportGridCellStyles.None, null, ReportGridFontStyles.Bold);
            report.LineFeed(1);
            report.Write("Utility Scaling Method", ReportGridContentType.String, null, ReportGridAlignment.Right, ReportGridCellStyles.ReverseIndent);
            report.Write(this.ScalingMethod);
            report.LineFeed(1);
            report.Write("Respondent Count", ReportGridContentType.String, null, ReportGridAlignment.Right, ReportGridCellStyles.ReverseIndent);
            report.Write(total.RespondentCount, ReportGridContentType.String, null, ReportGridAlignment.Right);

            // Weighted totals and effective sample size are only written when a weighting provider
            // was created.
            if (respondentWeighterProvider is RespondentWeightingProvider) {
               report.LineFeed(1);
               report.Write("Weighted Respondent Total", ReportGridContentType.String, null, ReportGridAlignment.Right, ReportGridCellStyles.ReverseIndent);
               report.Write(total.SumWeights, ReportGridContentType.String, null, ReportGridAlignment.Right);
               report.LineFeed(1);
               report.Write("Effective Sample Size", ReportGridContentType.String, null, ReportGridAlignment.Right, ReportGridCellStyles.ReverseIndent);
               report.Write(total.EffectiveSampleSize, ReportGridContentType.String, null, ReportGridAlignment.Right);
            }

            // A blank line separates the header block from the table.
            report.LineFeed(2);

            // Write header labels
            report.Write("Label", ReportGridContentType.String, null, ReportGridAlignment.Left, ReportGridCellStyles.ReverseIndent | ReportGridCellStyles.BottomBorder, null, ReportGridFontStyles.Bold);
            report.Write("Utility", ReportGridContentType.String, null, ReportGridAlignment.Left, ReportGridCellStyles.ReverseIndent | ReportGridCellStyles.BottomBorder, null, ReportGridFontStyles.Bold);
            report.Write("Std Deviation", ReportGridContentType.String, null, ReportGridAlignment.Left, ReportGridCellStyles.ReverseIndent | ReportGridCellStyles.BottomBorder, null, ReportGridFontStyles.Bold);
            report.Write("Lower 95% CI", ReportGridContentType.String, null, ReportGridAlignment.Left, ReportGridCellStyles.ReverseIndent | ReportGridCellStyles.BottomBorder, null, ReportGridFontStyles.Bold);
            report.Write("Upper 95% CI", ReportGridContentType.String, null, ReportGridAlignment.Left, ReportGridCellStyles.ReverseIndent | ReportGridCellStyles.BottomBorder, null, ReportGridFontStyles.Bold);
            report.LineFeed(1);

            // level/attribute/interaction utilities
            Int32 j = 0;
            // j indexes the flat utility vector in this order: each level of a categorical
            // attribute, one value for each linear attribute, each interaction label, then None
            // last. For example, a 3-level attribute, one continuous attribute and a 2-label
            // interaction give indices 0–2, 3, and 4–5, with None at 6.
            for (Int32 i = 0; i < model.Count; i++) {
               switch (model.AttributeCodingMethods[i]) {
                  case AttributeCodingMethod.Categorical:
                  case AttributeCodingMethod.Nominal:
                     report.Write(model[i].Label, ReportGridContentType.String, null, ReportGridAlignment.Left, ReportGridCellStyles.ReverseIndent, null, ReportGridFontStyles.Bold);
                     report.LineFeed(1);

                     for (Int32 k = 0; k < model[i].Count; k++) {
                        report.Write(model[i][k].Label, ReportGridContentType.String, null, ReportGridAlignment.Right, ReportGridCellStyles.ReverseIndent);
                        report.Write(averages[j], ReportGridContentType.String, null, ReportGridAlignment.Right);
                        report.Write(deviations[j], ReportGridContentType.String, null, ReportGridAlignment.Right);
                        // A 95% interval is average ± 1.96 × deviation / √(effective sample size).
                        // With an average of 10, a deviation of 20 and a sample size of 100, it is
                        // 10 ± 3.92, from 6.08 to 13.92.
                        report.Write(averages[j] - deviations[j] * 1.96 / Math.Sqrt(total.EffectiveSampleSize), ReportGridContentType.String, null, ReportGridAlignment.Right);
                        report.Write(averages[j] + deviations[j] * 1.96 / Math.Sqrt(total.EffectiveSampleSize), ReportGridContentType.String, null, ReportGridAlignment.Right);
                        report.LineFeed(1);
                        ++j;
                     }
                     report.LineFeed(1);

                     break;

                  case AttributeCodingMethod.Ordinal:
                  case AttributeCodingMethod.Ranking:
                  case AttributeCodingMethod.Continuous:
                     report.Write(model[i].Label, ReportGridContentType.String, null, ReportGridAlignment.Right, ReportGridCellStyles.ReverseIndent);
                     report.Write(averages[j], ReportGridContentType.String, null, ReportGridAlignment.Right);
                     report.Write(deviations[j], ReportGridContentType.String, null, ReportGridAlignment.Right);
                     report.Write(averages[j] - deviations[j] * 1.96 / Math.Sqrt(total.EffectiveSampleSize), ReportGridContentType.String, null, ReportGridAlignment.Right);
                     report.Write(averages[j] + deviations[j] * 1.96 / Math.Sqrt(total.EffectiveSampleSize), ReportGridContentType.String, null, ReportGridAlignment.Right);
                     report.LineFeed(2);
                     ++j;
                     break;
               }
            }

            // Interaction terms come after all attribute terms in the utility vector, so j carries
            // on from where the attribute loop stopped.
            for (Int32 i = 0; i < model.Interactions.Count; i++) {
               var labels = model.GetInteractionLabels(i).ToList();

               for (Int32 k = 0; k < labels.Count; k++) {
                  report.Write(labels[k], ReportGridContentType.String, null, ReportGridAlignment.Right, ReportGridCellStyles.ReverseIndent);
                  report.Write(averages[j], ReportGridContentType.String, null, ReportGridAlignment.Right);
                  report.Write(deviations[j], ReportGridContentType.String, null, ReportGridAlignment.Right);
                  report.Write(averages[j] - deviations[j] * 1.96 / Math.Sqrt(total.EffectiveSampleSize), ReportGridContentType.String, null, ReportGridAlignment.Right);
                  report.Write(averages[j] + deviations[j] * 1.96 / Math.Sqrt(total.EffectiveSampleSize), ReportGridContentType.String, null, ReportGridAlignment.Right);
                  report.LineFeed(1);
                  ++j;
               }

               report.LineFeed(1);
            }

            // None utility
            if (none) {
               // The None parameter is the last element, so j points to it after the interaction
               // loop.
               report.Write("None", ReportGridContentType.String, null, ReportGridAlignment.Right, ReportGridCellStyles.ReverseIndent);
               report.Write(averages[j], ReportGridContentType.String, null, ReportGridAlignment.Right);
               report.Write(deviations[j], ReportGridContentType.String, null, ReportGridAlignment.Right);
               report.Write(averages[j] - deviations[j] * 1.96 / Math.Sqrt(total.EffectiveSampleSize), ReportGridContentType.String, null, ReportGridAlignment.Right);
               report.Write(averages[j] + deviations[j] * 1.96 / Math.Sqrt(total.EffectiveSampleSize), ReportGridContentType.String, null, ReportGridAlignment.Right);
               report.LineFeed(2);
            }

            // Write Importances
            if (this.DisplayImportances) {
               // The importance table and the importance chart data are both produced only when
               // importances are displayed. The chart type list later offers "Importances" on the
               // same condition.
               report.Write("Average Importances", ReportGridContentType.String, null, ReportGridAlignment.Left, ReportGridCellStyles.None, null, ReportGridFontStyles.Bold);
               report.LineFeed(2);

               // Write header labels
               report.Write("Attribute", ReportGridContentType.String, null, ReportGridAlignment.Left, ReportGridCellStyles.ReverseIndent | ReportGridCellStyles.BottomBorder, null, ReportGridFontStyles.Bold);
               report.Write("Importance", ReportGridContentType.String, null, ReportGridAlignment.Left, ReportGridCellStyles.ReverseIndent | ReportGridCellStyles.BottomBorder, null, ReportGridFontStyles.Bold);
               report.Write("Std Deviation", ReportGridContentType.String, null, ReportGridAlignment.Left, ReportGridCellStyles.ReverseIndent | ReportGridCellStyles.BottomBorder, null, ReportGridFontStyles.Bold);
               report.Write("Lower 95% CI", ReportGridContentType.String, null, ReportGridAlignment.Left, ReportGridCellStyles.ReverseIndent | ReportGridCellStyles.BottomBorder, null, ReportGridFontStyles.Bold);
               report.Write("Upper 95% CI", ReportGridContentType.String, null, ReportGridAlignment.Left, ReportGridCellStyles.ReverseIndent | ReportGridCellStyles.BottomBorder, null, ReportGridFontStyles.Bold);
               report.LineFeed(1);

               // Importances are indexed by attribute, not by utility term, so this table uses i
               // rather than j.
               double[] importances = null, importanceDeviations = null;
               total.GetAverageImportances(ref importances, ref importanceDeviations);
               // A copy of the unscaled fractions is kept for the chart before the arrays are
               // scaled below.
               this._segmentImportances["Total@INTERNAL"] = importances.Copy();

               // The table shows percentage points, so a fraction of 0.25 is written as 25.
               importances = importances.Select(x => x * 100).ToArray();
               importanceDeviations = importanceDeviations.Select(x => x * 100).ToArray();

               for (Int32 i = 0; i < model.Count; i++) {
                  // Attributes with coding method None are left out of the table; their slots in
                  // the importance array are skipped, not removed.
                  if (model.AttributeCodingMethods[i] != AttributeCodingMethod.None) {
                     report.Write(model[i].Label, ReportGridContentType.String, null, ReportGridAlignment.Right, ReportGridCellStyles.ReverseIndent);
                     report.Write(importances[i], ReportGridContentType.String, null, ReportGridAlignment.Right);
                     report.Write(importanceDeviations[i], ReportGridContentType.String, null, ReportGridAlignment.Right);
                     report.Write(importances[i] - importanceDeviations[i] * 1.96 / Math.Sqrt(total.EffectiveSampleSize), ReportGridContentType.String, null, ReportGridAlignment.Right);
                     report.Write(importances[i] + importanceDeviations[i] * 1.96 / Math.Sqrt(total.EffectiveSampleSize), ReportGridContentType.String, null, ReportGridAlignment.Right);
                     report.LineFeed(1);
                  }
               }
            }
         }
         else {
            // Report Header Information
            report.Write("Average Utility Values (by Segment)", ReportGridContentType.String, null, ReportGridAlignment.Left, ReportGridCellStyles.None, null, ReportGridFontStyles.Bold);
            report.LineFeed(1);
            report.Write("Utility Scaling Method", ReportGridContentType.String, null, ReportGridAlignment.Right, ReportGridCellStyles.ReverseIndent);
            report.Write(this.ScalingMethod);
            report.LineFeed(2);

            // The segment labels in the order they are written as columns.
            var reportSegments = individualinfo.SegmentLabels.ToArray();

            // we need to strip these internal labels
            if (reportSegments.Contains("Other@INTERNAL") && individualinfo.SegmentedUtilityReports["Other@INTERNAL"].RespondentCount == 0) {
               // The internal catch-all segment is dropped when it is empty. The same rule is
               // applied to the histogram tab and to the graph segment list below.
               reportSegments = reportSegments.Where(l => l != "Other@INTERNAL").ToArray();
            }

            // The leading blank cell keeps the segment headers above the value columns, leaving
            // the first column for row labels.
            report.NextColumn();
            foreach (var segment in reportSegments) {
               report.Write(segment.FixSegmentLabel(reportSegments), ReportGridContentType.String, null, ReportGridAlignment.Left, ReportGridCellStyles.ReverseIndent | ReportGridCellStyles.BottomBorder, null, ReportGridFontStyles.Bold);
            }
            report.LineFeed(1);

            report.Write("Respondent Count", ReportGridContentType.String, null, ReportGridAlignment.Right, ReportGridCellStyles.ReverseIndent);
            foreach (var segment in reportSegments) {
               report.Write(individualinfo.SegmentedUtilityReports[segment].RespondentCount, ReportGridContentType.String, null, ReportGridAlignment.Right);
            }

            if (respondentWeighterProvider is RespondentWeightingProvider) {
               report.LineFeed(1);
               report.Write("Weighted Respondent Total", ReportGridContentType.String, null, ReportGridAlignment.Right, ReportGridCellStyles.ReverseIndent);
               foreach (var segment in reportSegments) {
                  report.Write(individualinfo.SegmentedUtilityReports[segment].SumWeights, ReportGridContentType.String, null, ReportGridAlignment.Right);
               }

               report.LineFeed(1);
               report.Write("Effective Sample Size", ReportGridContentType.String, null, ReportGridAlignment.Right, ReportGridCellStyles.ReverseIndent);
               foreach (var segment in reportSegments) {
                  report.Write(individualinfo.SegmentedUtilityReports[segment].EffectiveSampleSize, ReportGridContentType.String, null, ReportGridAlignment.Right);
               }
            }

            report.LineFeed(2);

            // Averages are collected per segment before writing, so each row can write one value
            // per segment column.
            var segmentAverages = new Dictionary<String, double[]>();
            double[] averages = null, deviations = null;
            foreach (var segment in reportSegments) {
               // Deviations are filled as well but not written in the segmented layout, which
               // shows averages only.
               individualinfo.SegmentedUtilityReports[segment].GetAverageUtilities(this._scalingmethod, ref averages, ref deviations);
               segmentAverages[segment] = averages;
            }

            // Write header labels
            report.NextColumn();
            // A caption above the segment columns, offset by one column so it sits over the first
            // segment.
            report.Write("Utility", ReportGridContentType.String, null, ReportGridAlignment.Left, ReportGridCellStyles.None, null, ReportGridFontStyles.Bold);
            report.LineFeed(1);
            report.Write("Label", ReportGridContentType.String, null, ReportGridAlignment.Left, ReportGridCellStyles.ReverseIndent | ReportGridCellStyles.BottomBorder, null, ReportGridFontStyles.Bold);
            foreach (var segment in reportSegments) {
               report.Write(segment.FixSegmentLabel(reportSegments), ReportGridContentType.String, null, ReportGridAlignment.Left, ReportGridCellStyles.ReverseIndent | ReportGridCellStyles.BottomBorder, null, ReportGridFontStyles.Bold);
            }
            report.LineFeed(1);

            // level/attribute/interaction utilities
            Int32 j = 0;
            // Walks the same flat utility order as the single-segment branch, writing one value
            // per segment instead of the deviation and interval columns.
            for (Int32 i = 0; i < model.Count; i++) {
               switch (model.AttributeCodingMethods[i]) {
                  case AttributeCodingMethod.Categorical:
                  case AttributeCodingMethod.Nominal:
                     for (Int32 k = 0; k < model[i].Count; k++) {
                        report.Write(model[i][k].Label, ReportGridContentType.String, null, ReportGridAlignment.Right, ReportGridCellStyles.ReverseIndent);
                        foreach (var segment in reportSegments) {
                           report.Write(segmentAverages[segment][j], ReportGridContentType.String, null, ReportGridAlignment.Right);
                        }
                        report.LineFeed(1);
                        ++j;
                     }
                     report.LineFeed(1);

                     break;

                  case AttributeCodingMethod.Ordinal:
                  case AttributeCodingMethod.Ranking:
                  case AttributeCodingMethod.Continuous:
                     report.Write(model[i].Label, ReportGridContentType.String, null, ReportGridAlignment.Right, ReportGridCellStyles.ReverseIndent);
                     foreach (var segment in reportSegments) {
                        report.Write(segmentAverages[segment][j], ReportGridContentType.String, null, ReportGridAlignment.Right);
                     }
                     report.LineFeed(2);
                     ++j;
                     break;
               }
            }

            // Interaction rows continue the running index j after the attribute rows.
            for (Int32 i = 0; i < model.Interactions.Count; i++) {
               var labels = model.GetInteractionLabels(i).ToList();

               for (Int32 k = 0; k < labels.Count; k++) {
                  report.Write(labels[k], ReportGridContentType.String, null, ReportGridAlignment.Right, ReportGridCellStyles.ReverseIndent);
                  foreach (var segment in reportSegments) {
                     report.Write(segmentAverages[segment][j], ReportGridContentType.String, null, ReportGridAlignment.Right);
                  }
                  report.LineFeed(1);
                  ++j;
               }

               report.LineFeed(1);
            }

            // None utility
            if (none) {
               // j now points at the None parameter, the last term.
               report.Write("None", ReportGridContentType.String, null, ReportGridAlignment.Right, ReportGridCellStyles.ReverseIndent);
               foreach (var segment in reportSegments) {
                  report.Write(segmentAverages[segment][j], ReportGridContentType.String, null, ReportGridAlignment.Right);
               }
               report.LineFeed(2);
            }

            // Write Importances
            if (this.DisplayImportances) {
               // Same importance rules as the single-segment table: percentages, attributes with
               // coding method None left out, one column per segment.
               report.Write("Average Importances (by Segment)", ReportGridContentType.String, null, ReportGridAlignment.Left, ReportGridCellStyles.None, null, ReportGridFontStyles.Bold);
               report.LineFeed(2);
               // Offsets the "Importance" caption over the segment columns.
               report.NextColumn();
               report.Write("Importance", ReportGridContentType.String, null, ReportGridAlignment.Left, ReportGridCellStyles.None, null, ReportGridFontStyles.Bold);
               report.LineFeed(1);

               // Write header labels
               report.Write("Attribute", ReportGridContentType.String, null, ReportGridAlignment.Left, ReportGridCellStyles.ReverseIndent | ReportGridCellStyles.BottomBorder, null, ReportGridFontStyles.Bold);
               foreach (var segment in reportSegments) {
                  report.Write(segment.FixSegmentLabel(reportSegments), ReportGridContentType.String, null, ReportGridAlignment.Left, ReportGridCellStyles.ReverseIndent | ReportGridCellStyles.BottomBorder, null, ReportGridFontStyles.Bold);
               }
               report.LineFeed(1);

               // Holds the scaled percentage values for the table, while _segmentImportances keeps
               // the unscaled fractions for the chart.
               var segmentImportances = new Dictionary<String, double[]>();
               double[] importances = null;
               foreach (var segment in reportSegments) {
                  // The deviation array is reused here only as an output argument; importance
                  // deviations are not written in the segmented table.
                  individualinfo.SegmentedUtilityReports[segment].GetAverageImportances(ref importances, ref deviations);
                  // The copy is stored before scaling, so the chart gets fractions and not
                  // percentages.
                  this._segmentImportances[segment] = importances.Copy();
                  importances = importances.Select(x => x * 100).ToArray();
                  segmentImportances[segment] = importances;
               }

               // Rows follow attribute order, and i indexes each segment's importance array
               // directly.
               for (Int32 i = 0; i < model.Count; i++) {
                  if (model.AttributeCodingMethods[i] != AttributeCodingMethod.None) {
                     report.Write(model[i].Label, ReportGridContentType.String, null, ReportGridAlignment.Right, ReportGridCellStyles.ReverseIndent);
                     foreach (var segment in reportSegments) {
                        report.Write(segmentImportances[segment][i], ReportGridContentType.String, null, ReportGridAlignment.Right);
                     }
                     report.LineFeed(1);
                  }
               }
            }
         }

         // The per-respondent tab is written into the same grid after the summary tab.
         await this.AddIndividualUtilitiesTabAsync(utilityProvider, report);

         // histogram data
         report.AddTab("Histogram Data");

         // Segment suffixes are added to histogram titles only when there is more than one segment
         // label.
         var segmented = individualinfo.SegmentLabels.Count() > 1;

         // Writes one block per segment and histogram: a title, a row of bin labels, then one row
         // of frequencies per series.
         foreach (var histogramSet in this._histogramsets.Values) {
            // Skips the empty catch-all segment, matching the summary tab.
            if (histogramSet.Segment == "Other@INTERNAL" && individualinfo.SegmentedUtilityReports["Other@INTERNAL"].RespondentCount == 0) {
               continue;
            }

            foreach (var attributeHistogram in histogramSet.AttributeHistograms) {
               var title = "None";

               // A negative attribute index marks the None parameter, and a negative level marks a
               // linear attribute's single histogram. The title is "None", 'Attribute' or
               // 'Attribute', 'Level'.
               if (attributeHistogram.Attribute >= 0) {
                  if (attributeHistogram.Level >= 0) {
                     title = "'" + model[attributeHistogram.Attribute].Label + "', '" + model[attributeHistogram.Attribute][attributeHistogram.Level].Label + "'";
                  }
                  else {
                     title = "'" + model[attributeHistogram.Attribute].Label + "'";
                  }
               }

               // For example, 'Price', 'Low' [Segment A] when the report is segmented.
               if (segmented) {
                  title = title + " [" + histogramSet.Segment.FixSegmentLabel(individualinfo.SegmentLabels) + "]";
               }

               report.Write(title, ReportGridContentType.String, null, ReportGridAlignment.Left, ReportGridCellStyles.None, null, ReportGridFontStyles.Bold);
               report.LineFeed(2);

               // Bin labels go across one row; the earlier check keeps their count within the
               // sheet's column limit.
               foreach (var binLabel in attributeHistogram.Histogram.Labels) {
                  report.Write(binLabel);
               }
               report.LineFeed(1);

               // Each series gets its own row, with values in the same column order as the bin
               // labels above.
               foreach (var seriesLabel in attributeHistogram.Histogram.SeriesLabels) {
                  for (Int32 i = 0; i < attributeHistogram.Histogram.Values[seriesLabel].Length; i++) {
                     report.Write(attributeHistogram.Histogram.Values[seriesLabel][i], ReportGridContentType.String, null, ReportGridAlignment.Right);
                  }
                  report.LineFeed(1);
               }

               report.LineFeed(2);
            }
         }

         // Closes the grid before the graph controls are updated.
         report.FinishedWriting();

         ////
         //// Update graphing components
         ////
         this._updatingreport = true;

         // The flag set above suppresses the redraw in the selection setters below, so the chart
         // is rebuilt once, by the final UpdateSelectedGraph call.
         if (this.DisplayImportances) {
            this.GraphTypes = new String[] { "Box Plots", "Histograms", "Importances" };
         }
         else {
            // When importances are hidden, the selection moves off "Importances" before the type
            // list drops that option. The setter runs with the flag set, so it does not redraw.
            if (this.SelectedGraphType == "Importances") {
               this.SelectedGraphType = "Box Plots";
            }

            this.GraphTypes = new String[] { "Box Plots", "Histograms" };
         }

         // Segment labels for the graph selector, taken from the same report results as the
         // tables.
         var segments = individualinfo.SegmentLabels.AsArray();

         // Without segmentation the selector is disabled and holds one empty entry.
         // UpdateSelectedGraph reads the empty entry as the total segment.
         if (segmentationProvider == null || segments.Length == 1) {
            this.GraphSegmentsEnabled = false;
            this.GraphSegments = new string[] { String.Empty };
            this.SelectedGraphSegment = this.GraphSegments.First();
         }
         else {

            // we need to strip these internal labels
            if (segments.Contains("Other@INTERNAL") && individualinfo.SegmentedUtilityReports["Other@INTERNAL"].RespondentCount == 0) {
               // Drops the empty catch-all segment, as in the tables.
               segments = segments.Where(x => x != "Other@INTERNAL").ToArray();
            }

            // Rebuilt on each segmented run, so display labels always map to the current segments.
            this._segmentDisplayLabelToLabel.Clear();

            foreach (var segment in segments) {
               this._segmentDisplayLabelToLabel[segment.FixSegmentLabel(segments)] = segment;
            }

            // The display labels become the choices, and the map turns a choice back into the key
            // used by the graph data.
            this.GraphSegmentsEnabled = true;
            this.GraphSegments = this._segmentDisplayLabelToLabel.Keys;

            // Keeps the user's segment when it still exists after regeneration, and otherwise
            // falls back to the first one.
            if (!this.GraphSegments.Contains(this.SelectedGraphSegment)) {
               this.SelectedGraphSegment = this.GraphSegments.First();
            }
         }

         // The level selector's state depends on the graph type, which may have changed above.
         this.RaisePropertyChanged("GraphLevelsEnabled");

         // The flag is cleared before the final redraw so that it is not suppressed.
         this._updatingreport = false;

         // One redraw with all new selections and data in place.
         this.UpdateSelectedGraph();
      }

      /// <summary>
      /// Writes one row per respondent: ID, fit, every rescaled utility in flat utility order, and
      /// then, when importances are displayed, a blank column and one importance per attribute. The
      /// header row repeats the same column order so that the values line up beneath it.
      /// </summary>
      private async Task AddIndividualUtilitiesTabAsync(IConjointUtilityProvider utilityProvider, IReportGrid report) {
         var metadata = await utilityProvider.GetConjointMetaDataAsync();
         var model = this.Exercise.AttributeInfo.MergeModels(metadata.Model);
         var none = metadata.ContainsNoneParameter;

         // Adds a new tab after the summary, so later writes go to this sheet.
         report.AddTab("Individual Utilities");

         // write headers

         report.Write((Object)"ID", ReportGridContentType.String, null, ReportGridAlignment.Left, ReportGridCellStyles.None, null, ReportGridFontStyles.Bold);  // ID
         // The Object casts select the overload that takes content type and styling, as for the
         // other header cells.
         report.Write((Object)"Fit", ReportGridContentType.String, null, ReportGridAlignment.Left, ReportGridCellStyles.None, null, ReportGridFontStyles.Bold); // Fit

         // level/attribute/interaction labels
         Int32 colcount = 0;
         // Headers follow the flat utility order: level labels for categorical attributes, one
         // attribute label for linear ones, then interaction labels and None.
         for (Int32 i = 0; i < model.Count; i++) {
            switch (model.AttributeCodingMethods[i]) {
               case AttributeCodingMethod.Categorical:
               case AttributeCodingMethod.Nominal:
                  for (Int32 j = 0; j < model[i].Count; j++) {
                     report.Write(model[i][j].Label, ReportGridContentType.String, null, ReportGridAlignment.Left, ReportGridCellStyles.ReverseIndent, null, ReportGridFontStyles.Bold);
                     ++colcount;
                  }
                  break;

               case AttributeCodingMethod.Ordinal:
               case AttributeCodingMethod.Ranking:
               case AttributeCodingMethod.Continuous:
                  report.Write(model[i].Label, ReportGridContentType.String, null, ReportGridAlignment.Left, ReportGridCellStyles.ReverseIndent, null, ReportGridFontStyles.Bold);
                  ++colcount;
                  break;
            }
         }

         // Interaction headers follow all attribute headers, matching the utility vector.
         for (Int32 i = 0; i < model.Interactions.Count; i++) {
            var labels = model.GetInteractionLabels(i).ToList();

            for (Int32 j = 0; j < labels.Count; j++) {
               report.Write(labels[j], ReportGridContentType.String, null, ReportGridAlignment.Left, ReportGridCellStyles.ReverseIndent, null, ReportGridFontStyles.Bold);
               ++colcount;
            }
         }

         // The None header is the last utility column, matching the last rescaled value.
         if (none) {
            report.Write("None", ReportGridContentType.String, null, ReportGridAlignment.Left, ReportGridCellStyles.ReverseIndent, null, ReportGridFontStyles.Bold);
         }

         // The empty column separates utilities from importances, in both the header row and every
         // data row.
         if (this.DisplayImportances) {
            report.NextColumn();

            for (Int32 i = 0; i < model.Count; i++) {
               if (model.AttributeCodingMethods[i] != AttributeCodingMethod.None)
                  report.Write(model[i].Label, ReportGridContentType.String, null, ReportGridAlignment.Left, ReportGridCellStyles.ReverseIndent, null, ReportGridFontStyles.Bold);
            }
         }

         // The IDs are loaded once, and each respondent's utilities are then fetched one at a time
         // in this order.
         var respondentIds = (await utilityProvider.GetRespondentIdsAsync()).AsArray();

         Int32 respondentCount = respondentIds.Length;

         for (Int32 i = 0; i < respondentCount; i++) {
            // Starts each respondent on a new row under the header row.
            report.LineFeed();

            // grab the utilities and computed importances
            var record = await utilityProvider.GetUtilitiesAsync(respondentIds[i]);
            // Rescales with the scaling method chosen at generation time, so this tab matches the
            // summary tab.
            var utils = UtilityRescaler.Rescale(this._scalingmethod, model, none, record.Utilities);
            // Importances are computed from the raw utilities, so they are the same for every
            // scaling method.
            var imps = UtilityRescaler.GetImportances(model, record.Utilities);

            // Values are written without explicit content types, apart from importances, which use
            // the percentage type.
            report.Write(record.ID);
            report.Write(record.Fit);

            foreach (var utility in utils) {
               report.Write(utility);
            }

            // Importances are written as fractions with a percentage cell type, unlike the summary
            // tab, which multiplies by 100.
            if (this.DisplayImportances) {
               report.NextColumn();

               for (Int32 j = 0; j < model.Count; j++) {
                  if (model.AttributeCodingMethods[j] != AttributeCodingMethod.None)
                     report.Write(imps[j], ReportGridContentType.Percentage);
               }
            }
         }
      }

      /// <summary>
      /// Writes the report for a run that has a single aggregate utility vector. It writes one tab
      /// with rescaled utilities and, optionally, importances. It then limits the graph choices to
      /// the importances chart. There is no segmentation, deviation, box plot or histogram in this
      /// path.
      /// </summary>
      private async Task GenerateAggregateUtilitiesReportAsync(IConjointUtilityProvider utilityProvider, IReportGrid report) {
         var metadata = await utilityProvider.GetConjointMetaDataAsync();
         var model = this.Exercise.AttributeInfo.MergeModels(metadata.Model);
         var none = metadata.ContainsNoneParameter;

         // Attribute Labels
         if (!this._attLabels.Any()) {
            // Filled only once; these labels are the category axis of the importances chart.
            for (Int32 i = 0; i < model.Count; i++) {
               this._attLabels.Add(model[i].Label);
            }
         }

         ////
         //// Convert raw utility values and compute importances
         ////
         var utilRecord = await utilityProvider.GetUtilitiesAsync();
         // Without respondent IDs the provider returns the single aggregate record.
         var average = UtilityRescaler.Rescale(this._scalingmethod, model, none, utilRecord.Utilities);
         // Importances come from the raw utilities, whatever the scaling method.
         var importances = UtilityRescaler.GetImportances(model, utilRecord.Utilities);
         // Stored as fractions under the total key, which is the key UpdateSelectedGraph reads
         // when no segment is selected.
         this._segmentImportances["Total@INTERNAL"] = importances;


         ////
         //// Write information to the utility export worksheet
         ////
         report.BeginWriting(clearPreviousData: true, tabName: "Average Utilities");

         // Report Header Information
         report.Write("Average Utility Values", ReportGridContentType.String, null, ReportGridAlignment.Left, ReportGridCellStyles.None, null, ReportGridFontStyles.Bold);
         report.LineFeed(1);
         report.Write("Utility Scaling Method", ReportGridContentType.String, null, ReportGridAlignment.Right, ReportGridCellStyles.ReverseIndent);
         report.Write(this.ScalingMethod);
         report.LineFeed(2);

         // Write header labels
         report.Write("Label", ReportGridContentType.String, null, ReportGridAlignment.Left, ReportGridCellStyles.ReverseIndent | ReportGridCellStyles.BottomBorder, null, ReportGridFontStyles.Bold);
         report.Write("Utility", ReportGridContentType.String, null, ReportGridAlignment.Left, ReportGridCellStyles.ReverseIndent | ReportGridCellStyles.BottomBorder, null, ReportGridFontStyles.Bold);
         report.LineFeed();

         // level/attribute/interaction utilities
         Int32 j = 0;
         // Same flat utility order and running index j as the individual writer, with only the
         // average column.
         for (Int32 i = 0; i < model.Count; i++) {
            switch (model.AttributeCodingMethods[i]) {
               case AttributeCodingMethod.Categorical:
               case AttributeCodingMethod.Nominal:
                  for (Int32 k = 0; k < model[i].Count; k++) {
                     report.Write(model[i][k].Label, ReportGridContentType.String, null, ReportGridAlignment.Right, ReportGridCellStyles.ReverseIndent);
                     report.Write(average[j], ReportGridContentType.String, null, ReportGridAlignment.Right);
                     report.LineFeed();
                     ++j;
                  }
                  report.LineFeed();

                  break;

               case AttributeCodingMethod.Ordinal:
               case AttributeCodingMethod.Ranking:
               case AttributeCodingMethod.Continuous:
                  report.Write(model[i].Label, ReportGridContentType.String, null, ReportGridAlignment.Right, ReportGridCellStyles.ReverseIndent);
                  report.Write(average[j], ReportGridContentType.String, null, ReportGridAlignment.Right);
                  report.LineFeed(2);
                  ++j;
                  break;
            }
         }

         for (Int32 i = 0; i < model.Interactions.Count; i++) {
            var labels = model.GetInteractionLabels(i).ToList();

            for (Int32 k = 0; k < labels.Count; k++) {
               report.Write(labels[k], ReportGridContentType.String, null, ReportGridAlignment.Right, ReportGridCellStyles.ReverseIndent);
               report.Write(average[j], ReportGridContentType.String, null, ReportGridAlignment.Right);
               report.LineFeed();
               ++j;
            }

            report.LineFeed();
         }

         // None utility
         if (none) {
            report.Write("None", ReportGridContentType.String, null, ReportGridAlignment.Right, ReportGridCellStyles.ReverseIndent);
            report.Write(average[j], ReportGridContentType.String, null, ReportGridAlignment.Right);
            report.LineFeed(2);
         }

         // Write Importances
         if (this.DisplayImportances) {
            report.Write("Average Importances", ReportGridContentType.String, null, ReportGridAlignment.Left, ReportGridCellStyles.None, null, ReportGridFontStyles.Bold);
            report.LineFeed(2);

            // Write header labels
            report.Write("Attribute", ReportGridContentType.String, null, ReportGridAlignment.Left, ReportGridCellStyles.ReverseIndent | ReportGridCellStyles.BottomBorder, null, ReportGridFontStyles.Bold);
            report.Write("Importance", ReportGridContentType.String, null, ReportGridAlignment.Left, ReportGridCellStyles.ReverseIndent | ReportGridCellStyles.BottomBorder, null, ReportGridFontStyles.Bold);
            report.LineFeed();

            // The table shows percentage points, while the chart uses the unscaled values kept in
            // _segmentImportances.
            var temp = importances.Select(x => x * 100).ToArray();

            // Unlike the individual tables, this loop writes every attribute, including those with
            // coding method None.
            for (Int32 i = 0; i < model.Count; i++) {
               report.Write(model[i].Label, ReportGridContentType.String, null, ReportGridAlignment.Right, ReportGridCellStyles.ReverseIndent);
               report.Write(temp[i], ReportGridContentType.String, null, ReportGridAlignment.Right);
               report.LineFeed();
            }
         }

         // Closes the grid before the graph controls are updated.
         report.FinishedWriting();

         ////
         //// Update graphing components
         ////
         this._updatingreport = true;

         // Importances are the only chart for an aggregate run.
         this.GraphTypes = new String[] { "Importances" };
         // An empty type hides all charts. Together with ShowIndividualUtilitiesOptions being
         // false, it also makes AnyGraphsAvailable false.
         this.SelectedGraphType = (this.DisplayImportances ? "Importances" : String.Empty);

         // Aggregate runs have no segments, so the selector holds one disabled empty entry and the
         // chart uses the total.
         this.GraphSegmentsEnabled = false;
         this.GraphSegments = new string[] { String.Empty };
         this.SelectedGraphSegment = this.GraphSegments.First();
         this.RaisePropertyChanged("GraphLevelsEnabled");

         // The flag is cleared before the single redraw below.
         this._updatingreport = false;

         // With an empty graph type this only collapses all chart panels and then returns early,
         // because no attribute is selected.
         this.UpdateSelectedGraph();
      }

      #endregion

      #region MISC METHODS

      /// <summary>
      /// Rebuilds the visible chart from the selected type, segment, attribute and level. It reads
      /// data that a report run left in fields, so it must not run while that run is still setting
      /// selections. Each branch sets the title and its chart source, and all chart properties are
      /// raised at the end so the view refreshes together.
      /// </summary>
      private void UpdateSelectedGraph() {
         // Set during generation, so the many setter calls made while selections are reset do not
         // each rebuild a chart.
         if (this._updatingreport) {
            return;
         }

         // Exactly one panel is visible for a known type; an empty type collapses all three.
         this.BoxPlotVisibility = (this.SelectedGraphType == "Box Plots" ? Visibility.Visible : Visibility.Collapsed);
         this.HistogramGraphVisibility = (this.SelectedGraphType == "Histograms" ? Visibility.Visible : Visibility.Collapsed);
         this.ImportancesChartVisibility = (this.SelectedGraphType == "Importances" ? Visibility.Visible : Visibility.Collapsed);

         var attlabel = this.SelectedGraphAttribute;

         // Box plots and histograms need an attribute; importances do not.
         if (this.SelectedGraphType != "Importances" && String.IsNullOrEmpty(attlabel)) {
            return;
         }

         var label = String.Empty;

         // An empty selection, or an unsegmented report whose map is empty, leaves the label
         // empty. The branches below then use "Total@INTERNAL".
         if (!String.IsNullOrWhiteSpace(this.SelectedGraphSegment) && this._segmentDisplayLabelToLabel.Any()) {
            label = this._segmentDisplayLabelToLabel[this.SelectedGraphSegment];
         }


         var level = this.SelectedGraphLevel;

         // Any other type string leaves the chart sources unchanged, but the visibility and title
         // notifications below still run.
         switch (this.SelectedGraphType) {
            case "Box Plots":

               var sb = new StringBuilder();
               sb.AppendFormat("'{0}'", attlabel);
               if (!String.IsNullOrEmpty(label)) {
                  sb.AppendFormat(" ({0})", label.FixSegmentLabel(this._segmentDisplayLabelToLabel.Values));
               }

               this.GraphTitle = sb.ToString();

               // One entry per box drawn, keyed by the label shown under it.
               var set = new Dictionary<String, Analysis.BoxPlots.BoxPlot>();
               // The None parameter's box plot has empty attribute and level keys.
               if (attlabel == "None") {
                  if (String.IsNullOrEmpty(label)) {
                     set["None"] = this._boxplots["Total@INTERNAL", String.Empty, String.Empty];
                  }
                  else {
                     set["None"] = this._boxplots[label, String.Empty, String.Empty];
                  }
               }
               else if (this._levelLabels[attlabel].Contains("All [linear]")) {
                  // A linear attribute has one box plot, stored with an empty level key.
                  if (String.IsNullOrEmpty(label)) {
                     set[attlabel] = this._boxplots["Total@INTERNAL", attlabel, String.Empty];
                  }
                  else {
                     set[attlabel] = this._boxplots[label, attlabel, String.Empty];
                  }
               }
               else {
                  // A categorical attribute gets one box per level, in the level order kept in
                  // _levelLabels.
                  foreach (var l in this._levelLabels[attlabel]) {
                     if (String.IsNullOrEmpty(label)) {
                        set[l] = this._boxplots["Total@INTERNAL", attlabel, l];
                     }
                     else {
                        set[l] = this._boxplots[label, attlabel, l];
                     }
                  }
               }

               // A new dictionary each time, so the binding sees a new object rather than an
               // edited one.
               this.BoxPlots = set;

               break;

            case "Histograms":
               var sb2 = new StringBuilder();
               sb2.AppendFormat("'{0}'", attlabel);
               // The title for None has no level, because None has only one histogram.
               if (attlabel != "None") {
                  sb2.AppendFormat(", '{0}'", level);
               }
               if (!String.IsNullOrEmpty(label)) {
                  sb2.AppendFormat(" ({0})", label.FixSegmentLabel(this._segmentDisplayLabelToLabel.Values));
               }

               this.GraphTitle = sb2.ToString();

               UtilityHistogramInfo.AttributeHistogram[] set2 = null;
               // Picks the histograms of the selected segment, or of the total when no segment is
               // selected.
               if (String.IsNullOrEmpty(label)) {
                  set2 = this._histogramsets["Total@INTERNAL"].AttributeHistograms.ToArray();
               }
               else {
                  set2 = this._histogramsets[label].AttributeHistograms.ToArray();
               }

               // "None" is not in _attLabels, so it gets -1. This matches the Attribute value the
               // None histogram carries.
               var attidx = this._attLabels.IndexOf(attlabel);
               // True when the attribute is linear, which means it has a single histogram and no
               // per-level choice.
               var layout = this._levelLabels[attlabel].Contains("All [linear]");

               // All histograms of the chosen attribute; for a categorical attribute there is one
               // per level.
               var temp = set2.Where(x => x.Attribute == attidx);

               Analysis.Histograms.Histogram q = null;
               // The None parameter and linear attributes have exactly one histogram, so the level
               // selection is not used.
               if (attidx == -1 | layout) {
                  q = temp.First().Histogram;
               }
               else {
                  // Matches the histogram whose Level equals the position of the selected level
                  // label. For levels "Low", "Mid", "High" with "Mid" selected, it takes Level 1.
                  q = temp.Where(x => x.Level == this._levelLabels[attlabel].IndexOf(l => l == level)).First().Histogram;
               }

               // One column series per histogram series, each with the same bin labels as
               // categories.
               var coll = new ObservableCollection<CategoricalChartSeries>();
               foreach (var histseriesname in q.SeriesLabels) {
                  coll.Add(new CategoricalChartSeries {
                     SeriesLabel = histseriesname,
                     Type = ChartType.Column,
                     ValueType = ChartValueType.Utility,
                     Source = new CategoricalChartDataCollection(q.Labels, q.Values[histseriesname], ChartValueType.Utility),
                     ValueAxisLabel = "Frequency",
                     CategoryAxisLabel = "Utility",
                  });
               }

               this.HistogramGraphSeries = coll;

               break;

            case "Importances":
               // With no segment the chart shows the total importances and a plain title.
               if (String.IsNullOrEmpty(label)) {
                  this.GraphTitle = "Attribute Importances";
                  this.ImportancesChart = new CategoricalChartDataCollection(this._attLabels, this._segmentImportances["Total@INTERNAL"], ChartValueType.Percentage);
               }
               else {
                  // The segment label is mapped back to its display form for the title, while the
                  // data uses the internal label.
                  this.GraphTitle = String.Format("Attribute Importances ({0})", label.FixSegmentLabel(this.GraphSegments));
                  this.ImportancesChart = new CategoricalChartDataCollection(this._attLabels, this._segmentImportances[label], ChartValueType.Percentage);
               }

               break;
         }

         // Raised for every branch, so visibilities also update when the chart data is left
         // unchanged.
         this.RaisePropertyChanged("GraphTitle");

         this.RaisePropertyChanged("BoxPlotVisibility");
         this.RaisePropertyChanged("BoxPlotPrecision");
         this.RaisePropertyChanged("BoxPlots");

         this.RaisePropertyChanged("HistogramGraphVisibility");
         this.RaisePropertyChanged("HistogramGraphSeries");

         this.RaisePropertyChanged("ImportancesChartVisibility");
         this.RaisePropertyChanged("ImportancesChart");
      }

      /// <summary>
      /// True for individual runs, and for aggregate runs only while a graph type is selected,
      /// which is while importances are displayed.
      /// </summary>
      public Boolean AnyGraphsAvailable {
         get { return this.ShowIndividualUtilitiesOptions || !String.IsNullOrEmpty(this.SelectedGraphType); }
      }

      #endregion MISC METHODS

      #region excel

      /// <summary>
      /// Saves the current workbook to a file the user picks. The format is chosen from the file
      /// extension just before saving. Any failure while saving or opening is reported in a message
      /// box instead of being thrown.
      /// </summary>
      private void ExcelReport() {
         try {
            // Offers both Excel formats; the chosen file name, not the chosen filter, decides the
            // format below.
            var d = new SaveFileDialog() { Title = "Export To Excel", DefaultExt = ".xlsx", Filter = "Excel 2007 Workbook (*.xlsx)|*.xlsx|Excel 97-2003 Workbook (*.xls)|*.xls", FileName = "Utility Report.xlsx" };
            if (d.ShowDialog() ?? false) {

               var filename = d.FileName;
               // "report.xls" ends with "xls" and gets the 97–2003 format, while "report.xlsx"
               // ends with "xlsx" and is saved as Excel 2007.
               if (filename.EndsWith("xls")) {
                  this.ReportWorkbook.SetCurrentFormat(WorkbookFormat.Excel97To2003);
               }
               else {
                  this.ReportWorkbook.SetCurrentFormat(WorkbookFormat.Excel2007);
               }

               // The format set above changes the workbook object itself, so later saves start
               // from that format.
               this.ReportWorkbook.Save(filename);

               if (MessageBox.Show("The file saved successfully.  Would you like to open it?", "Export successful", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes) {
                  // Opens the saved file with the program the shell associates with it.
                  Process.Start(filename);
               }
            }
         }
         catch (Exception ex) {
            // Errors from the dialog, the save or the open all end here with their message.
            MessageBox.Show("An error occurred during the export: " + ex.Message, "Export failed", MessageBoxButton.OK, MessageBoxImage.Asterisk);
         }
      }

      #endregion excel

      #region save visualization stuff

      /// <summary>
      /// Renders a pie chart, data chart or box plot control to a bitmap at its current on-screen
      /// size and saves it as PNG. A null parameter or any other control type returns without
      /// showing a dialog. The bitmap is rendered before the dialog opens, so it captures the chart
      /// as it was when the command ran.
      /// </summary>
      private void SaveChartImage(object parameter) {
         if (parameter == null) {
            return;
         }

         RenderTargetBitmap bmp;

         if (parameter is Infragistics.Controls.Charts.XamPieChart) {
            var chart = parameter as Infragistics.Controls.Charts.XamPieChart;
            // Renders at 96 DPI, so one device-independent unit is one pixel; a 600×400 chart
            // becomes a 600×400 image.
            bmp = new RenderTargetBitmap((Int32)chart.ActualWidth, (Int32)chart.ActualHeight, 96, 96, System.Windows.Media.PixelFormats.Pbgra32);
            bmp.Render(chart);
         }
         else if (parameter is Infragistics.Controls.Charts.XamDataChart) {
            var chart = parameter as Infragistics.Controls.Charts.XamDataChart;
            bmp = new RenderTargetBitmap((Int32)chart.ActualWidth, (Int32)chart.ActualHeight, 96, 96, System.Windows.Media.PixelFormats.Pbgra32);
            bmp.Render(chart);
         }
         else if (parameter is Desktop.Wpf.BoxPlots.BoxPlotGraph) {
            var chart = parameter as Desktop.Wpf.BoxPlots.BoxPlotGraph;
            bmp = new RenderTargetBitmap((Int32)chart.ActualWidth, (Int32)chart.ActualHeight, 96, 96, System.Windows.Media.PixelFormats.Pbgra32);
            bmp.Render(chart);
         }
         else {
            // Other controls cannot be rendered here, so no save dialog is shown.
            return;
         }

         var d = new SaveFileDialog() {
            Title = "Save Image",
            DefaultExt = ".png",
            Filter = "PNG Files (*.png)|*.png",
         };

         // Suggests "chart.png" as the default file name.
         d.FileName = Path.Combine(d.InitialDirectory, "chart.png");
         if (d.ShowDialog() ?? false) {
            // OpenFile opens the chosen file for writing, and the using block closes it after the
            // PNG is encoded.
            using (var fileStream = d.OpenFile()) {
               var encoder = new System.Windows.Media.Imaging.PngBitmapEncoder();
               encoder.Frames.Add(System.Windows.Media.Imaging.BitmapFrame.Create(bmp));
               encoder.Save(fileStream);
            }
         }
      }

      #endregion
   }
}
