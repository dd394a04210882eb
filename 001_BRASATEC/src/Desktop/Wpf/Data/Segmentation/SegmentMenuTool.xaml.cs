/*
 * Code-behind for a ribbon MenuTool whose handlers react to segment check boxes, a filter-clearing
 * button and a settings button. It exposes commands and parameters that XAML can bind. Its click
 * handlers mainly keep the element named SegmentsMenuTool open while the user works inside it.
 * Clicking a segment or parent check box runs SegmentsChangedCommand with its parameter when a
 * command is set and allows it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Infragistics.Windows.Ribbon;

namespace BRASATEC.Desktop.Wpf.Data.Segmentation
{
    /// <summary>
    /// Interaction logic for SegmentMenuTool.xaml
    /// </summary>
    public partial class SegmentMenuTool : MenuTool
    {
        #region Dependency Properties
        #region SettingsCommand
        /// <summary>
        /// Registered with no metadata, so the value is null until a binding or setter supplies a
        /// command.
        /// </summary>
        public static readonly DependencyProperty SettingsCommandProperty =
             DependencyProperty.Register(
                    "SettingsCommand",
                    typeof(ICommand),
                    typeof(SegmentMenuTool)
                );

        public ICommand SettingsCommand
        {
            get { return (ICommand)GetValue(SettingsCommandProperty); }
            set { this.SetValue(SettingsCommandProperty, value); }
        }
        #endregion
        #region SettingsCommandParameter

        public static DependencyProperty SettingsCommandParameterProperty =
             DependencyProperty.Register(
                    "SettingsCommandParameter",
                    typeof(object),
                    typeof(SegmentMenuTool)
                );

        public object SettingsCommandParameter
        {
            get { return GetValue(SettingsCommandParameterProperty); }
            set { this.SetValue(SettingsCommandParameterProperty, value); }
        }
        #endregion
        #region SegmentsChangedCommand
        /// <summary>
        /// Runs after each segment check box click; if it is left null, clicks only keep the menu
        /// open.
        /// </summary>
        public static readonly DependencyProperty SegmentsChangedCommandProperty =
             DependencyProperty.Register(
                    "SegmentsChangedCommand",
                    typeof(ICommand),
                    typeof(SegmentMenuTool)
                );

        public ICommand SegmentsChangedCommand
        {
            get { return (ICommand)GetValue(SegmentsChangedCommandProperty); }
            set { this.SetValue(SegmentsChangedCommandProperty, value); }
        }
        #endregion
        #region SegmentsChangedCommandParameter

        public static DependencyProperty SegmentsChangedCommandParameterProperty =
             DependencyProperty.Register(
                    "SegmentsChangedCommandParameter",
                    typeof(object),
                    typeof(SegmentMenuTool)
                );

        public object SegmentsChangedCommandParameter
        {
            get { return GetValue(SegmentsChangedCommandParameterProperty); }
            set { this.SetValue(SegmentsChangedCommandParameterProperty, value); }
        }
        #endregion

        /// <summary>
        /// Holds any object, with no type check or change callback in this class.
        /// </summary>
        public static DependencyProperty ExerciseProperty =
           DependencyProperty.Register(
                  "Exercise",
                  typeof(object),
                  typeof(SegmentMenuTool)
              );

        public object Exercise
        {
            get { return GetValue(ExerciseProperty); }
            set { this.SetValue(ExerciseProperty, value); }
        }

        #endregion

        public SegmentMenuTool()
        {
            InitializeComponent();
        }

        private void SegmentsMenuTool_OnClick(object sender, RoutedEventArgs e)
        {
            // Closes the menu if it is open; when it is already closed the handler leaves it
            // alone.
            if (SegmentsMenuTool.IsOpen)
            {
                SegmentsMenuTool.IsOpen = false;
            }
        }

        private void ClearFilterButton_OnClick(object sender, RoutedEventArgs e)
        {
            // The button's Tag must hold the filter TextBox. Emptying its Text and focusing it
            // lets the user type a new filter at once. Any other Tag makes the casts yield null,
            // and the next lines throw NullReferenceException.
            SegmentsMenuTool.IsOpen = true;
            (((sender as Button).Tag) as TextBox).Text = string.Empty;
            (((sender as Button).Tag) as TextBox).Focus();
        }

        private void SettingsButton_Click(object sender, RoutedEventArgs e)
        {
            // Only forces the menu open; nothing here runs SettingsCommand.
            SegmentsMenuTool.IsOpen = true;
        }

        private void SegmentsCheckBox_OnClick(object sender, RoutedEventArgs e)
        {
            SegmentsMenuTool.IsOpen = true;

            // CanExecute gets the same parameter that Execute receives, so the command can refuse
            // based on it.
            if (SegmentsChangedCommand != null && SegmentsChangedCommand.CanExecute(SegmentsChangedCommandParameter))
            {
                SegmentsChangedCommand.Execute(SegmentsChangedCommandParameter);
            }
        }

        private void SegmentsParentCheckBox_OnClick(object sender, RoutedEventArgs e)
        {
            SegmentsMenuTool.IsOpen = true;

            var checkbox = (CheckBox)sender;
            // A click can leave a three-state box indeterminate (null). It is set to unchecked, so
            // the parent ends either checked or unchecked.
            if (checkbox.IsChecked == null)
            {
                checkbox.IsChecked = false;
            }

            if (SegmentsChangedCommand != null && SegmentsChangedCommand.CanExecute(SegmentsChangedCommandParameter))
            {
                SegmentsChangedCommand.Execute(SegmentsChangedCommandParameter);
            }
        }
    }
}
