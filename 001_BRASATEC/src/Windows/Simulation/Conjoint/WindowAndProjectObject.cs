/*
 * Plain holder that pairs a window with its project view model.
 */
using System.Windows;

namespace BRASATEC.Windows.Simulation.Conjoint
{
    internal class WindowAndProjectObject
    {
        public Window Window { get; set; }
        public ProjectViewModel ProjectVM { get; set; }
    }
}
