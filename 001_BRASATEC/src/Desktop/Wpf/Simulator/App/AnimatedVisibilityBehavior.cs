/*
 * Fades a FrameworkElement in and out whenever a binding on it updates its Visibility. A change to
 * Visible starts an opacity animation to 1. A change from Visible to Collapsed first forces the
 * element back to Visible, fades it to 0, and collapses it only when that fade completes.
 * InitialState sets the starting visibility and seeds the last-seen state, and updates arrive only
 * through the TargetUpdated event, which WPF raises only for bindings that set
 * NotifyOnTargetUpdated.
 */
using System;
using System.Windows;
using System.Windows.Data;
using Microsoft.Xaml.Behaviors;
using System.Windows.Media.Animation;
using Window = System.Windows.Window;

namespace BRASATEC.Desktop.Wpf.Simulator.App
{
    internal class AnimatedVisibilityBehavior : Behavior<FrameworkElement>
    {
        /// <summary>
        /// Both animations use the same 200 ms duration.
        /// </summary>
        private readonly Duration _animationduration = new Duration(TimeSpan.FromMilliseconds(200));

        private readonly DoubleAnimation _animationin;
        private readonly DoubleAnimation _animationout;
        private Visibility _initialstate;
        private Visibility _laststate;

        public AnimatedVisibilityBehavior()
        {
            // HoldEnd keeps the final opacity after each animation, so a faded-out element stays
            // at 0 until the next fade-in.
            _animationin = new DoubleAnimation(1, _animationduration, FillBehavior.HoldEnd);
            _animationout = new DoubleAnimation(0, _animationduration, FillBehavior.HoldEnd);
            // The collapse waits for the fade-out to finish, which lets the animation be seen.
            _animationout.Completed += (sender, args) =>
            {
                // Use coerced value to play nice with MarkupExtensions
                AssociatedObject.SetCurrentValue(UIElement.VisibilityProperty, Visibility.Collapsed);
            };
        }

        public Visibility InitialState
        {
            get => _initialstate;
            // Also resets _laststate, so the first update is compared against the initial state.
            set
            {
                _initialstate = value;
                _laststate = value;
            }
        }

        protected override void OnAttached()
        {
            base.OnAttached();
            // Use coerced value to play nice with MarkupExtensions
            AssociatedObject.SetCurrentValue(UIElement.VisibilityProperty, (InitialState == Visibility.Collapsed) ? Visibility.Collapsed : Visibility.Visible);
            Binding.AddTargetUpdatedHandler(AssociatedObject, Updated);
        }

        private void Updated(object sender, DataTransferEventArgs e)
        {
            // Read after the binding has written its new value.
            var value = (Visibility)AssociatedObject.GetValue(UIElement.VisibilityProperty);

            switch (value)
            {
                case Visibility.Visible:
                    // Starts the fade-in on every Visible update, even when the opacity is already
                    // 1.
                    AssociatedObject.BeginAnimation(UIElement.OpacityProperty, _animationin);
                    break;

                // Hidden, and Collapsed when the last state was not Visible, change nothing here
                // and run no animation.
                default:
                    // see if this is a visible to collapsed case so we can animate it
                    if ((value == Visibility.Collapsed) &&
                        (_laststate == Visibility.Visible))
                    {
                        // Use coerced value to play nice with MarkupExtensions
                        AssociatedObject.SetCurrentValue(UIElement.VisibilityProperty, Visibility.Visible);
                        AssociatedObject.BeginAnimation(UIElement.OpacityProperty, _animationout);
                    }
                    break;
            }

            // Records the bound value rather than the temporary Visible set above, so a repeated
            // Collapsed update does not restart the fade.
            _laststate = value;
        }
    }
}
