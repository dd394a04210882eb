// Stand-in for Infragistics.Windows.Controls, Infragistics.Windows.Controls.Events and Infragistics.Windows
// (Infragistics WPF shared controls): comparison conditions of record filters, the executing-command event arguments
// and the visual tree helper the app uses.
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace Infragistics.Windows.Controls
{
    /// <summary>
    /// How a <see cref="ComparisonCondition"/> compares a value with its operand.
    /// </summary>
    public enum ComparisonOperator
    {
        /// <summary>The value equals the operand.</summary>
        Equals
    }

    /// <summary>
    /// A condition of a record filter: a value compared with an operand.
    /// </summary>
    public class ComparisonCondition
    {
        public ComparisonCondition()
        {
        }

        public ComparisonCondition(ComparisonOperator comparisonOperator, object compareValue)
        {
            ComparisonOperator = comparisonOperator;
            CompareValue = compareValue;
        }

        /// <summary>How the value is compared.</summary>
        public ComparisonOperator ComparisonOperator { get; set; }

        /// <summary>The operand.</summary>
        public object CompareValue { get; set; }
    }
}

namespace Infragistics.Windows.Controls.Events
{
    /// <summary>
    /// Arguments of a control's ExecutingCommand routed event, raised before one of its commands runs.
    /// </summary>
    public class ExecutingCommandEventArgs : RoutedEventArgs
    {
        public ExecutingCommandEventArgs(RoutedCommand command)
        {
            Command = command;
        }

        /// <summary>The command about to run.</summary>
        public RoutedCommand Command { get; }

        /// <summary>Set to stop the command from running.</summary>
        public bool Cancel { get; set; }
    }
}

namespace Infragistics.Windows
{
    /// <summary>
    /// Visual tree helpers.
    /// </summary>
    public static class Utilities
    {
        /// <summary>
        /// The first descendant of <paramref name="parent"/> of the given type (or derived from it when
        /// <paramref name="allowSubclass"/> is set), searched depth first; null when there is none.
        /// </summary>
        public static DependencyObject GetDescendantFromType(DependencyObject parent, Type type, bool allowSubclass)
        {
            if (parent == null)
                return null;
            int count = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < count; i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                var childType = child.GetType();
                if (childType == type || (allowSubclass && type.IsAssignableFrom(childType)))
                    return child;
                var found = GetDescendantFromType(child, type, allowSubclass);
                if (found != null)
                    return found;
            }
            return null;
        }
    }
}
