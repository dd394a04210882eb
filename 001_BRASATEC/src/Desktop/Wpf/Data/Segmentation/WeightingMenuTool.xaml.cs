/*
 * Wraps a ribbon MenuTool so markup can bind a settings command, a weights-changed command, their
 * parameters and an exercise object to it through dependency properties. The click handlers manage
 * only whether the WeightMenuTool popup stays open: a click on the tool closes an open menu, and
 * the inner handlers set IsOpen back to true, so a choice inside does not dismiss it. None of the
 * handlers here run either command, so any command execution has to come from bindings on the
 * owning element.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Infragistics.Windows.Ribbon;

namespace BRASATEC.Desktop.Wpf.Data.Segmentation
{
    /// <summary>
    /// Interaction logic for WeightingMenuTool.xaml
    /// </summary>
    public partial class WeightingMenuTool : MenuTool
    {
        #region Dependency Properties
        #region SettingsCommand
        /// <summary>
        /// Registered without metadata, so the default is null until a binding or caller sets a
        /// command.
        /// </summary>
        public static readonly DependencyProperty SettingsCommandProperty =
             DependencyProperty.Register(
                    "SettingsCommand",
                    typeof(ICommand),
                    typeof(WeightingMenuTool)
                );

        public ICommand SettingsCommand
        {
            get { return (ICommand)GetValue(SettingsCommandProperty); }
            set { this.SetValue(SettingsCommandProperty, value); }
        }
        #endregion
        #region SettingsCommandParameter

        /// <summary>
        /// Typed as object, so any binding value is stored and returned as is, including null.
        /// </summary>
        public static DependencyProperty SettingsCommandParameterProperty =
             DependencyProperty.Register(
                    "SettingsCommandParameter",
                    typeof(object),
                    typeof(WeightingMenuTool)
                );

        public object SettingsCommandParameter
        {
            get { return GetValue(SettingsCommandParameterProperty); }
            set { this.SetValue(SettingsCommandParameterProperty, value); }
        }
        #endregion
        #region WeightsChangedCommand
        /// <summary>
        /// Like SettingsCommand, this defaults to null, so code that reads it must allow for a
        /// missing command.
        /// </summary>
        public static readonly DependencyProperty WeightsChangedCommandProperty =
             DependencyProperty.Register(
                    "WeightsChangedCommand",
                    typeof(ICommand),
                    typeof(WeightingMenuTool)
                );

        public ICommand WeightsChangedCommand
        {
            get { return (ICommand)GetValue(WeightsChangedCommandProperty); }
            set { this.SetValue(WeightsChangedCommandProperty, value); }
        }
        #endregion
        #region WeightsChangedCommandParameter

        public static DependencyProperty WeightsChangedCommandParameterProperty =
             DependencyProperty.Register(
                    "WeightsChangedCommandParameter",
                    typeof(object),
                    typeof(WeightingMenuTool)
                );

        public object WeightsChangedCommandParameter
        {
            get { return GetValue(WeightsChangedCommandParameterProperty); }
            set { this.SetValue(WeightsChangedCommandParameterProperty, value); }
        }
        #endregion

        /// <summary>
        /// Accepts any object, because nothing in this class reads or checks its value.
        /// </summary>
        public static DependencyProperty ExerciseProperty =
           DependencyProperty.Register(
                  "Exercise",
                  typeof(object),
                  typeof(WeightingMenuTool)
              );

        public object Exercise
        {
            get { return GetValue(ExerciseProperty); }
            set { this.SetValue(ExerciseProperty, value); }
        }

        #endregion

        /// <summary>
        /// This must run first, because it builds the markup and assigns the WeightMenuTool element
        /// that every handler below dereferences.
        /// </summary>
        public WeightingMenuTool()
        {
            InitializeComponent();
        }

        /// <summary>
        /// A click on the tool itself closes an open menu; item and header handlers reopen it.
        /// </summary>
        private void WeightMenuTool_OnClick(object sender, RoutedEventArgs e)
        {
            // Only an open menu is changed, so a click on a closed tool leaves IsOpen as the
            // tool's own behaviour set it.
            if (WeightMenuTool.IsOpen)
            {
                WeightMenuTool.IsOpen = false;
            }
        }

        private void ClearFilterButton_OnClick(object sender, RoutedEventArgs e)
        {
            // The Tag holds the filter TextBox from the header template; clearing it and
            // refocusing lets the user type a new filter right away.
            WeightMenuTool.IsOpen = true;
            (((sender as Button).Tag) as TextBox).Text = string.Empty;
            (((sender as Button).Tag) as TextBox).Focus();
        }

        /// <summary>
        /// Only reopens the menu; this handler does not execute SettingsCommand itself.
        /// </summary>
        private void SettingsButton_Click(object sender, RoutedEventArgs e)
        {
            WeightMenuTool.IsOpen = true;
        }

        /// <summary>
        /// Only keeps the menu open; the radio choice itself goes through the IsChecked binding,
        /// and WeightsChangedCommand is never invoked here.
        /// </summary>
        private void WeightRadioButton_OnClick(object sender, RoutedEventArgs e)
        {
            WeightMenuTool.IsOpen = true;
        }
    }
}
