// Stand-in for Infragistics.Windows.Themes (Infragistics WPF themes): the editor resource set whose styles the app
// uses as BasedOn styles. There is no theme here, so each style is a plain style for its editor type.
using System;
using System.Windows;
using Infragistics.Windows.Editors;

namespace Infragistics.Windows.Themes
{
    /// <summary>
    /// The editor styles of the theme named by <typeparamref name="TLocator"/>.
    /// </summary>
    public static class EditorsResourceSet<TLocator>
    {
        /// <summary>The base style of <see cref="Editors.XamNumericEditor"/>.</summary>
        public static readonly Style XamNumericEditor = new Style(typeof(XamNumericEditor));

        /// <summary>The base style of <see cref="Editors.XamTextEditor"/>.</summary>
        public static readonly Style XamTextEditor = new Style(typeof(XamTextEditor));
    }

    /// <summary>
    /// The Office 2013 editors theme.
    /// </summary>
    public static class EditorsOffice2013
    {
        /// <summary>Names the theme in <see cref="EditorsResourceSet{TLocator}"/>.</summary>
        public sealed class Locator
        {
        }
    }
}
