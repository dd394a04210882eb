/*
 * Two multi-value converters bundle the separate values of a WPF MultiBinding into one object,
 * which holds a pricing view model and a Window as its two properties. Each Convert call scans the
 * bound values, picks out each one by its runtime type and ignores anything else, so an unresolved
 * binding leaves that property null. Both converters work one way only.
 */
namespace BRASATEC.Desktop.Wpf.Simulator.App
{
    using BRASATEC;
    using System;
    using System.Globalization;
    using System.Diagnostics.CodeAnalysis;

    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using Microsoft.Win32;

    using BRASATEC.Analysis.Simulation.Conjoint.Abstractions;
    using BRASATEC.Analysis.Simulation.Conjoint;

    using Prism.Commands;
    using Prism.Mvvm;

    using BRASATEC.Desktop.Wpf.Application;
    using BRASATEC.Extensions.Core;
    using BRASATEC.Application;

    //aggregating converter
    [ExcludeFromCodeCoverage]
    class PricingTableVMAggregator
    {
        public PricingInfoTableViewModel TableVM { get; set; }
        public Window Window { get; set; }
    }

    [ExcludeFromCodeCoverage]
    class PricingTableVMAggregatorConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            PricingTableVMAggregator pb = new PricingTableVMAggregator();

            foreach (var v in values)
            {
                // Matching is by type, not by position, so binding order does not matter; if two
                // values share a type, the later one wins.
                if (v is PricingInfoTableViewModel)
                {
                    pb.TableVM = (PricingInfoTableViewModel)v;
                }
                else if (v is Window)
                {
                    pb.Window = (Window)v;
                }
            }

            // A fresh aggregator is returned on every call, even when nothing matched and both
            // properties are null.
            return pb;
        }
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            // Reverse conversion is refused, so bindings using this converter must be one-way.
            throw new NotSupportedException();
        }
    }

    [ExcludeFromCodeCoverage]
    class PricingInfoVMAggregator
    {
        public PricingInfoViewModel InfoVM { get; set; }
        public Window Window { get; set; }
    }

    [ExcludeFromCodeCoverage]
    class PricingInfoVMAggregatorConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            PricingInfoVMAggregator pb = new PricingInfoVMAggregator();

            foreach (var v in values)
            {
                if (v is PricingInfoViewModel)
                {
                    pb.InfoVM = (PricingInfoViewModel)v;
                }
                else if (v is Window)
                {
                    pb.Window = (Window)v;
                }
            }

            return pb;
        }
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
