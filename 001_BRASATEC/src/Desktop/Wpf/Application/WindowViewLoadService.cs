using System;
using System.Collections.Generic;
using System.Windows;

namespace BRASATEC.Desktop.Wpf.Application
{
    /// <summary>
    /// Opens the window registered for a view model, with the view model as its DataContext.
    /// </summary>
    public static class WindowViewLoadService
    {
        private static readonly Dictionary<Type, Type> WindowTypes = new Dictionary<Type, Type>();

        /// <summary>
        /// Pairs a window type with the view model type it shows.
        /// </summary>
        public static void Register(Type windowType, Type viewModelType, string name)
        {
            if (!typeof(Window).IsAssignableFrom(windowType))
                throw new ArgumentException("'" + windowType + "' (" + name + ") is not a window.", nameof(windowType));
            WindowTypes[viewModelType] = windowType;
        }

        /// <summary>
        /// Creates the window registered for the view model's type, and shows it, modal or not,
        /// over <paramref name="owner"/>. When a store is given and the view model implements
        /// IPersistUIStateInfo, its state is loaded from the store before the window opens and
        /// saved back after a modal window closes.
        /// </summary>
        public static bool? ShowWindow(object viewModel, bool isModal, Window owner, IDictionary<string, string> stateInfoStore = null, params string[] breadcrumbs)
        {
            Type windowType = null;
            for (Type type = viewModel.GetType(); type != null && windowType == null; type = type.BaseType)
                WindowTypes.TryGetValue(type, out windowType);
            if (windowType == null)
                throw new InvalidOperationException("No window is registered for '" + viewModel.GetType() + "'.");

            var persist = stateInfoStore != null ? viewModel as IPersistUIStateInfo : null;
            persist?.LoadStateInfo(stateInfoStore, breadcrumbs);

            var window = (Window)Activator.CreateInstance(windowType);
            window.DataContext = viewModel;
            if (owner != null && !ReferenceEquals(owner, window))
                window.Owner = owner;

            if (!isModal)
            {
                if (persist != null)
                    window.Closed += (sender, e) => persist.SaveStateInfo(stateInfoStore, breadcrumbs);
                window.Show();
                return null;
            }

            bool? result = window.ShowDialog();
            persist?.SaveStateInfo(stateInfoStore, breadcrumbs);
            return result;
        }
    }
}
