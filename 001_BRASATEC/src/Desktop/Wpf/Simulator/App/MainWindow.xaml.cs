/*
 * Runs the simulator's main ribbon window and a small message dialog. The constructor relabels the
 * dock manager's pane-closing texts, maps each dialog window type to its view model type and name
 * through WindowViewLoadService, and registers MVVM handlers. Once the window loads and renders,
 * it requests notification banners, shows the getting-started dialog and reports load errors.
 * Closing asks the project view model to save, which may cancel the close. The remaining handlers
 * open help targets, grow grids before a paste, keep the selected scenario in step with the active
 * pane, and validate scenario label edits.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Navigation;
using System.Windows.Threading;
using Infragistics.Windows.Controls.Events;
using Infragistics.Windows;
using Infragistics.Windows.DataPresenter;
using BRASATEC.Application;
using BRASATEC.Desktop.Application.Abstractions;
using BRASATEC.Desktop.Wpf.Application;
using BRASATEC.Desktop.Wpf.NotificationBanners;
using BRASATEC.Desktop.Wpf.AltSpecRules;

namespace BRASATEC.Desktop.Wpf.Simulator.App
{
	/// <summary>
	/// Interaction logic for MainWindow.xaml
	/// </summary>
	[ExcludeFromCodeCoverage]
	partial class MainWindow : Infragistics.Windows.Ribbon.XamRibbonWindow
	{
		public MainWindow()
		{
			this.InitializeComponent();
			// In the XAML designer the constructor stops once the visual tree is built, so none of
			// the customizations or registrations below run there.
			if (DesignerProperties.GetIsInDesignMode(this)) return;

			// The document panes hold scenarios, so the dock manager's close, close-others and
			// position texts are replaced to read as scenario deletion and a scenario list.
			Infragistics.Windows.DockManager.Resources.Customizer.SetCustomizedString("CloseAllButThisPaneMenuItem", "Delete All But This");
			Infragistics.Windows.DockManager.Resources.Customizer.SetCustomizedString("CloseButtonToolTip", "Delete Current Scenario");
			Infragistics.Windows.DockManager.Resources.Customizer.SetCustomizedString("ClosePaneMenuItem", "Delete Current Scenario");
			Infragistics.Windows.DockManager.Resources.Customizer.SetCustomizedString("PositionMenuToolTip", "Scenario List");

			MainWindowViewModelHelpers.RegisterMainWindow(this);

			// Each Register call pairs a dialog window type with the view model type it shows and
			// a string name.
			WindowViewLoadService.Register(typeof(LevelLabelsAndValuesOverrideWindow), typeof(LevelLabelsAndValuesOverrideViewModel), "LevelLabelsAndValuesOverrideWindow");

			// Ensure mapping of dialog to its viewmodel happens.
			WindowViewLoadService.Register(typeof(IncompatibleUtilityRunWindow), typeof(IncompatibleUtilityRunViewModel), "IncompatibleUtilityRunWindow");
			WindowViewLoadService.Register(typeof(SimpleExponentSettingsWindow), typeof(ExponentViewModel), "SimpleExponentSettingsWindow");
			WindowViewLoadService.Register(typeof(AttributeInfoWindow), typeof(AttributeInfoViewModel), "AttributeInfoWindow");
			WindowViewLoadService.Register(typeof(ConditionalPricingWindow), typeof (ConditionalPricingViewModel),
			                               "ConditionalPricingWindow");
			WindowViewLoadService.Register(typeof(PricingInfoWindow), typeof(PricingInfoViewModel), "PricingInfoWindow");
			WindowViewLoadService.Register(typeof(DesignConstraintsWindow), typeof(DesignConstraintsViewModel), "DesignConstraintsWindow");
			WindowViewLoadService.Register(typeof(ConjointUtilityReportWindow), typeof(ConjointUtilityReportViewModel), "ConjointUtilityReportWindow");
			WindowViewLoadService.Register(typeof(SelectScenariosWindow), typeof(SelectScenariosViewModel), "SelectScenariosWindow");
			WindowViewLoadService.Register(typeof(ExcelReportSettingsWindow), typeof(ExcelReportSettingsViewModel), "ExcelReportSettingsWindow");
			WindowViewLoadService.Register(typeof(PowerPointReportSettingsWindow), typeof(PowerPointReportSettingsViewModel), "PowerPointReportSettingsWindow");
			WindowViewLoadService.Register(typeof(CreateSimPackageWindow), typeof(CreateSimPackageViewModel), "CreateSimPackageWindow");
			WindowViewLoadService.Register(typeof(CreateExcelSimulatorWindow), typeof(CreateExcelSimulatorViewModel), "CreateExcelSimulatorWindow");
			WindowViewLoadService.Register(typeof(CustomCurrencyOptionWindow), typeof(CustomCurrencyOptionViewModel), "CustomCurrencyOptionWindow");
			WindowViewLoadService.Register(typeof(AddCustomPermissionsProfileWindow), typeof(AddCustomPermissionsProfileViewModel), "AddCustomPermissionsProfileWindow");
			WindowViewLoadService.Register(typeof(CreateWtpScenarioWindow), typeof(CreateWtpScenarioViewModel), "CreateWtpScenarioWindow");
			WindowViewLoadService.Register(typeof(NettedSharesWindow), typeof(NettedSharesViewModel), "NettedSharesViewModel");
			WindowViewLoadService.Register(typeof(RandomizedFirstChoiceSettingsWindow), typeof(RandomizedFirstChoiceSettingsViewModel), "RandomizedFirstChoiceSettingsWindow");
			WindowViewLoadService.Register(typeof(ShareOfPreferenceSettingsWindow), typeof(ShareOfPreferenceSettingsViewModel), "ShareOfPreferenceSettingsWindow");
			WindowViewLoadService.Register(typeof(ReportingMetricsWindow), typeof(ReportingMetricsViewModel), "ReportingMetricsWindow");
			WindowViewLoadService.Register(typeof(ShareAdjustmentSettingsWindow), typeof(ShareAdjustmentSettingsViewModel), "ShareAdjustmentSettingsWindow");
			WindowViewLoadService.Register(typeof(MultistoreSettingsWindow), typeof(MultistoreSettingsViewModel), "MultistoreSettingsWindow");
			WindowViewLoadService.Register(typeof(ProductAwarenessSettingsWindow), typeof(ProductAwarenessSettingsViewModel), "ProductAwarenessSettingsWindow");
			WindowViewLoadService.Register(typeof(SensitivitySettingsWindow), typeof(SensitivitySettingsViewModel), "SensitivitySettingsWindow");
			WindowViewLoadService.Register(typeof(SearchSettingsWindow), typeof(SearchSettingsViewModel), "SearchSettingsWindow");
			WindowViewLoadService.Register(typeof(WtpSettingsWindow), typeof(WtpSettingsViewModel), "WtpSettingsWindow");
			WindowViewLoadService.Register(typeof(CustomInitialPopulationWindow), typeof(CustomInitialPopulationViewModel), "CustomInitialPopulationWindow");
			WindowViewLoadService.Register(typeof(GraphOptionsWindow), typeof(GraphOptionsViewModel), "GraphOptionsWindow");
			WindowViewLoadService.Register(typeof(AddConditionalPriceTableWindow), typeof (NewConditionalPricingTableViewModel),
			                               "AddConditionalPriceTableWindow");
			WindowViewLoadService.Register(typeof (AddPricingInfoTableWindow), typeof (NewPricingInfoTableViewModel), "AddPricingInfoTableWindow");
			// The MVVM handlers are registered only after every dialog mapping above is in place.
			RegisterMVVMHandlers.Register();
		}

		private void MainWindow_OnLoaded(object sender, RoutedEventArgs e)
		{
		  // The banner request is skipped in the designer and is otherwise published once per
		  // Loaded event.
		  if (DesignerProperties.GetIsInDesignMode(this)) return;

      SystemEvents.Events.GetEvent<RequestNotificationBannersEvent>().Publish();
		}

    private void MainWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
    {
      
      // A DataContext that is not a ProjectViewModel leaves the close untouched.
      ProjectViewModel project = this.DataContext as ProjectViewModel;
      if (project != null)
      {
				if (project.SaveProjectCommand.CanExecute(this))
			{
				// The save runs with true as its parameter, and the project's CancelViewClosing
				// flag, read after the save returns, decides whether the window stays open.
				project.SaveProjectCommand.Execute(true);
				e.Cancel = project.CancelViewClosing;
			}
      }
    }

		protected override void OnContentRendered(EventArgs e)
		{
			// The getting-started dialog is modal and owned by this window, and Activate brings
			// the main window forward again once it is dismissed.
			if (GlobalApplicationProperties.AppSettings.ShowGettingStarted)
			{
				var gettingStartedWindow = new GettingStartedWindow {Owner = this};
				gettingStartedWindow.ShowDialog();
				Activate();
			}

			// Each load error gets its own modal message box, one after another; the base call
			// runs only after all of them are dismissed.
			foreach (string err in SimulatorApp.LoadErrors)
			{
				Dispatcher.Invoke((Action)(() =>
				{
					MessageBox.Show(this, err, "Valletec Software Choice Simulator", MessageBoxButton.OK, MessageBoxImage.Asterisk);
				}));
			}

			base.OnContentRendered(e);
		}

		private void ViewManual_Click(object sender, RoutedEventArgs e)
		{
		  try
		  {
		    // The manual is looked up next to the executable; a missing file produces a message
		    // instead of an exception.
		    string filePath = Path.Combine(System.Windows.Forms.Application.StartupPath, SimulatorApp.ManualFile);
		    if (!System.IO.File.Exists(filePath))
		    {
		      MessageBox.Show("The manual '" + filePath + "' is missing.  It may have been accidentally deleted.  If you need further assistance, please contact Valletec Software."
		                      , "Manual not found"
		                      , MessageBoxButton.OK
		                      , MessageBoxImage.Asterisk);
		    }
		    else
		    {
		      // Process.Start opens the file through its shell association, so a machine with no
		      // handler for it ends in the catch below.
		      System.Diagnostics.Process.Start(filePath);
		    }
		  }
		  catch
		  {
		    //send back to the user not the exception message
		    MessageBox.Show("An error occurred trying to launch the manual.  There may not be a default .pdf reader set.  If you need further assistance, please contact Valletec Software.", "Product Manual", MessageBoxButton.OK,
		                    MessageBoxImage.Asterisk);
		  }
		}


		private void BrowseValletecSoftware_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				System.Diagnostics.Process.Start("http://www.valletecsoftware.com/");
			}
			catch
			{
				//send back to the user not the exception message
				MessageBox.Show("The Valletec Software website could not be automatically launched.  Please use your web browser to visit http://www.valletecsoftware.com.", "Browse to Valletec Software", MessageBoxButton.OK,
								MessageBoxImage.Asterisk);
			}
		}

		private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
		{
			try
			{
				System.Diagnostics.Process.Start("http://www.valletecsoftware.com");
				e.Handled = true;

			}
			catch
			{
				//send back to the user not the exception message
				MessageBox.Show("The web browser could not be automatically launched.  Please use your web browser to visit http://www.valletecsoftware.com.", "Launch Web Browser", MessageBoxButton.OK,
								MessageBoxImage.Asterisk);
			}
		}

		private void BugReport_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				// The version comes from the executable's assembly name; Version.ToString has no
				// spaces or slashes, so in "Simulator v" plus the version only the space becomes
				// "%20" in the mailto subject.
				string appVersion = Assembly.LoadFile(System.Windows.Forms.Application.ExecutablePath).GetName().Version.ToString();
				string subject = "Simulator v" + appVersion;
				subject = subject.Replace("/", "%2F");
				subject = subject.Replace(" ", "%20");
				System.Diagnostics.Process.Start("mailto:simbugs@valletecsoftware.com?subject=" + subject + "%20Bug%20Report");
			}
			catch
			{
				MessageBox.Show("An email could not be generated.  There may not be an installed email client.  Please email your bugs to simbugs@valletecsoftware.com.", "Submit a Bug Report", MessageBoxButton.OK, MessageBoxImage.Asterisk);
			}
		}

		private void ShareFeedback_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				System.Diagnostics.Process.Start("https://feedback.valletecsoftware.com/s6-choice-simulator");
			}
			catch
			{
				//send back to the user not the exception message
				MessageBox.Show("The Valletec Software Feedback website could not be automatically launched.  Please use your web browser to visit https://feedback.valletecsoftware.com/s6-choice-simulator.", "Share an Idea", MessageBoxButton.OK,
								MessageBoxImage.Asterisk);
			}
		}

		private void DataPresenterBase_OnExecutingCommand(object sender, ExecutingCommandEventArgs e)
		{
			// The busy state is set for every grid command, not just paste.
			UIServices.SetBusyState();

			if (e.Command == DataPresenterCommands.Paste)
			{
				XamDataGrid grid = (XamDataGrid)sender;
				// availableRecords counts the records after the active one: with 10 records and
				// the active index 6 it is 3.
				int clipboardRows = RecordsToPasteInClipboard();
				int availableRecords = (grid.Records.Count - 1) - grid.ActiveRecord.Index;
				if (availableRecords < clipboardRows)
				{
					// With 6 newlines on the clipboard and 3 available records, the loop runs for
					// i = 1 and 2 and adds two empty rows. The cast requires the grid's DataSource
					// to be an ObservableCollection<BindableDynamicDictionary> and the grid to
					// have an active record.
					for (int i = 1; i < clipboardRows - availableRecords; i++)
					{
						((ObservableCollection<BindableDynamicDictionary>)grid.DataSource).Add(new BindableDynamicDictionary());
					}
				}
			}
		}


		private int RecordsToPasteInClipboard()
		{
			// Clipboard content that is not text gives null and a count of 0, so no rows are
			// added.
			var clipString = System.Windows.Clipboard.GetData(System.Windows.DataFormats.Text);

			string s = clipString as string;
			if (s == null) return 0;

			// Only '\n' is counted: "a\r\nb\r\n" gives 2, while text with no trailing newline
			// counts one less than its lines.
			return s.ToCharArray().Count(c => c == '\n');
		}

    private void MRUButton_PreviewMouseLeftButtonUp(object sender, RoutedEventArgs e)
    {
      //  Sometimes, when you select an item from the recent list drop down, selection of the item does not occur.
      // You go back to the App menu and recent item drop down is open. Not sure if the ribbon opens the drop down
      // again but the drop down seems hanging its been observed when the selection of the menu item just done
      // using the mouse and the first design engine prompt is ignored. This behavior has been observed with the
      // ribbon since the start.
      if (_recentprojects.IsEnabled == false)
      {
        // A second click that arrives while the list is disabled is swallowed here.
        e.Handled = true;
        return;
      }
      // The list stays disabled until the dispatcher reaches Background priority, which comes
      // after pending input, so a repeated click from the same selection is dropped.
      _recentprojects.IsEnabled = false;
      Trace.WriteLine("--Recent projects disabled");
      this.Dispatcher.BeginInvoke(DispatcherPriority.Background, (ThreadStart)delegate()
      {
        _recentprojects.IsEnabled = true;
        Trace.WriteLine("--Recent projects enabled");
      });
    }

		private void DocumentContentHost_OnActiveDocumentChanged(object sender, RoutedPropertyChangedEventArgs<Infragistics.Windows.DockManager.ContentPane> e)
    {
		  // Only a ProjectViewModel DataContext can take the new selection.
		  var viewModel = DataContext as ProjectViewModel;

      if (viewModel != null)
      {
        // A pane whose DataContext is not a ScenarioViewModel, or a null new pane, leaves
        // SelectedScenario as it was.
        var newSimulationActive = (e.NewValue as FrameworkElement)?.DataContext as ScenarioViewModel;
        if (newSimulationActive != null)
          viewModel.SelectedScenario = newSimulationActive;
      }
		}

    /// <summary>
    /// Ends the edit of a scenario tab's label, which Rename starts, when its box loses focus or
    /// Enter is pressed; the typed label is checked by the project and written to the scenario first.
    /// A label the project refuses shows its message and the edit stays open.
    /// </summary>
    private void LabelEditor_EndEdit(object sender, RoutedEventArgs e)
    {
      // Key events other than Enter are ignored; LostFocus arguments are not KeyEventArgs and
      // always pass this check.
      if (e is System.Windows.Input.KeyEventArgs key && key.Key != System.Windows.Input.Key.Enter)
        return;
      var editor = (TextBox)sender;
      // A box hidden once its edit ended keeps the window's focus and can still lose it later; its label was checked then.
      if (editor.IsVisible && DataContext is IEditableTextLabelValidationInfoProvider labels && !labels.ValidateText(editor.Text, out string error))
      {
        // The refused label's message is shown modally with this window as owner, and the bound
        // source keeps its old value.
        new MessageBoxUserInteraction().Present(error, SimulatorApp.MessageBoxTitle, UserInteractionOption.Ok, UserInteractionIcon.Exclam, this);
        // The box gets the focus back once the click or key that ended the edit is done.
        Dispatcher.BeginInvoke((Action)(() => editor.Focus()));
        return;
      }
      // The typed text reaches the bound label only after the check passes or is skipped.
      editor.GetBindingExpression(TextBox.TextProperty)?.UpdateSource();
      // Clearing IsEditingLabel is what ends the edit for a ScenarioViewModel; other contexts keep
      // their edit state.
      if (editor.DataContext is ScenarioViewModel scenario)
        scenario.IsEditingLabel = false;
    }

    /// <summary>
    /// Gives the label's edit box the focus when Rename shows it, so that leaving it ends the edit.
    /// </summary>
    private void LabelEditor_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
      // Only the change to visible takes focus; hiding the box does nothing here.
      if ((bool)e.NewValue)
        ((TextBox)sender).Focus();
    }
	}

  /// <summary>
  /// Interaction logic for MessageWindow.xaml
  /// </summary>
  [ExcludeFromCodeCoverage]
  internal partial class MessageWindow : Window
  {
    public string Message
    {
      // Message reads and writes the dialog's text box directly, so it can be set only after
      // InitializeComponent has built the box.
      get { return this.txtMessage.Text; }
      set { this.txtMessage.Text = value; }
    }

    public MessageWindow()
    {
      InitializeComponent();
      // The title is the same constant the simulator uses for its message boxes.
      this.Title = SimulatorApp.MessageBoxTitle;      
    }

    private void OK_Click(object sender, RoutedEventArgs e)
    {
      // OK simply closes the dialog without setting a dialog result.
      this.Close();
    }
  }
}
