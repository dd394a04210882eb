using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using Infragistics.Windows.DataPresenter.Events;
using BRASATEC.Desktop.Wpf.Application;

namespace BRASATEC.Desktop.Wpf.Simulator.App
{
    /// <summary>
    /// Interaction logic for PricingInfoWindow.xaml
    /// </summary>
    [ExcludeFromCodeCoverage]
    internal partial class PricingInfoWindow : Window
    {
        /// <summary>
        /// Only loads the XAML; the pricing tables inside it get their columns from
        /// PricingInfoTableViewBehavior.
        /// </summary>
        public PricingInfoWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Hands a click on an add-table menu item, whose Tag names the kind of table, to the view
        /// model's AddTableCommand together with this window.
        /// </summary>
        private void AddTableMenuItem_OnClick(object sender, RoutedEventArgs e)
        {
            ((PricingInfoViewModel)DataContext).AddTableCommand.Execute(new EventToCommandArgs(sender, e, this));
        }

        /// <summary>
        /// Hands the deletion of user-defined variables to the view model's DeleteVariableCommand,
        /// which asks the user first and cancels the deletion on No.
        /// </summary>
        private void UserDefinedVariables_OnRecordsDeleting(object sender, RecordsDeletingEventArgs e)
        {
            ((PricingInfoViewModel)DataContext).DeleteVariableCommand.Execute(new EventToCommandArgs(sender, e, this));
        }
    }
}
