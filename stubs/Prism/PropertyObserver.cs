// Part of the stand-in for Prism.Commands (Prism library): follows the property that ObservesProperty names.
using System;
using System.ComponentModel;
using System.Linq.Expressions;

namespace Prism.Commands
{
    /// <summary>
    /// Calls an action when the property named by a member expression such as <c>() => IsDirty</c> changes on its owner.
    /// </summary>
    internal static class PropertyObserver
    {
        internal static void Observe<TType>(Expression<Func<TType>> propertyExpression, Action onChanged)
        {
            if (propertyExpression == null)
                throw new ArgumentNullException(nameof(propertyExpression));
            if (!(propertyExpression.Body is MemberExpression member))
                throw new ArgumentException("The expression must name a property.", nameof(propertyExpression));

            object owner = member.Expression == null
                ? null
                : Expression.Lambda<Func<object>>(Expression.Convert(member.Expression, typeof(object))).Compile()();
            if (owner is INotifyPropertyChanged notifier)
            {
                string name = member.Member.Name;
                notifier.PropertyChanged += (s, e) =>
                {
                    if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == name)
                        onChanged();
                };
            }
        }
    }
}
