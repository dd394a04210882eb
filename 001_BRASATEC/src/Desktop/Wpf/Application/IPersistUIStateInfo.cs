using System.Collections.Generic;

namespace BRASATEC.Desktop.Wpf.Application
{
    /// <summary>
    /// A view model that keeps the choices of its window (for example the last options picked)
    /// in a store of settings, under keys that start with the given breadcrumbs.
    /// </summary>
    public interface IPersistUIStateInfo
    {
        void LoadStateInfo(IDictionary<string, string> stateinfostore, params string[] breadcrumbs);

        void SaveStateInfo(IDictionary<string, string> stateinfostore, params string[] breadcrumbs);
    }
}
