/*
 * Animates an MdiChild's position, width, height and opacity toward target values, using cubic
 * ease-out timelines of equal length. Each helper animates one dependency property. When its
 * animation completes, the helper drops the animation, writes the target as a local value, asks
 * the container to re-measure and runs an optional callback. A failure while starting an animation
 * is logged and swallowed.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Threading;

namespace WPF.MDI
{
    public static class Extensions
    {
        /// <summary>
        /// The comparison is strict: with the default 0.5, 0.3 vs 0 is equal because 0.3 &lt; 0.5,
        /// but 0.5 vs 0 is not.
        /// </summary>
        public static bool AlmostEqual(this double a, double b, double tolerance = 0.5)
        {
            return Math.Abs(a - b) < tolerance;
        }

        private static void AnimateWidthTo(this MdiChild mdiChild, double to, double ms, Action completed = null)
        {
            try
            {
                // A NaN target, such as an auto width, returns here with no animation and no
                // callback.
                if (double.IsNaN(to)) return;
                var duration = TimeSpan.FromMilliseconds(ms);
                var anim = new DoubleAnimation(mdiChild.Width, to, duration);
                anim.EasingFunction = new CubicEase { EasingMode = EasingMode.EaseOut };
                anim.Completed += (s, e) =>
                {
                    // The animation must be removed first: a finished animation holds its end
                    // value and would mask the local value written next. Removing it also lets
                    // later plain assignments to Width take effect.
                    mdiChild.BeginAnimation(Control.WidthProperty, null);
                    mdiChild.Width = to;
                    mdiChild.Container?.InvalidateSize();
                    completed?.Invoke();
                };

                mdiChild.BeginAnimation(Control.WidthProperty, anim);
            }
            catch (Exception ex)
            {
                // Failures are only logged at debug level, so the caller isn't told and completed
                // is not invoked.
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Debug, "MdiChild", ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Mirrors the width helper for Height, with the same NaN guard and the same clearing of
        /// the animation before the final value is written.
        /// </summary>
        private static void AnimateHeightTo(this MdiChild mdiChild, double to, double ms, Action completed = null)
        {
            try
            {
                if (double.IsNaN(to)) return;
                var duration = TimeSpan.FromMilliseconds(ms);
                var anim = new DoubleAnimation(mdiChild.Height, to, duration);
                anim.EasingFunction = new CubicEase { EasingMode = EasingMode.EaseOut };
                anim.Completed += (s, e) =>
                {
                    mdiChild.BeginAnimation(Control.HeightProperty, null);
                    mdiChild.Height = to;
                    mdiChild.Container?.InvalidateSize();
                    completed?.Invoke();
                };
                mdiChild.BeginAnimation(Control.HeightProperty, anim);
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Debug, "MdiChild", ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        private static void AnimatePositionTo(this MdiChild mdiChild, Point to, double ms, Action completed = null)
        {
            try
            {
                // Unlike the size helpers, this one has no NaN guard; the point animation runs
                // from the current Position.
                var duration = TimeSpan.FromMilliseconds(ms);
                var anim = new PointAnimation(mdiChild.Position, to, duration);
                //cubic ease - ease out
                anim.EasingFunction = new CubicEase { EasingMode = EasingMode.EaseOut };
                anim.Completed += (s, e) =>
                {
                    mdiChild.BeginAnimation(MdiChild.PositionProperty, null);
                    mdiChild.Position = to;
                    mdiChild.Container?.InvalidateSize();
                    completed?.Invoke();
                };
                mdiChild.BeginAnimation(MdiChild.PositionProperty, anim);
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Debug, "MdiChild", ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        private static void AnimateOpacityTo(this MdiChild mdiChild, double to, double ms, Action completed = null)
        {
            try
            {
                if (double.IsNaN(to)) return;
                // The selected tab's content stays hidden while opacity animates, and it is shown
                // again only when the target is not near zero.
                if (mdiChild.PART_TabControl != null)
                {
                    if (mdiChild.PART_TabControl.SelectedContent is UIElement ue)
                    {
                        ue.Visibility = Visibility.Hidden;
                    }
                }
                var duration = TimeSpan.FromMilliseconds(ms);
                var anim = new DoubleAnimation(mdiChild.Opacity, to, duration);

                //cubic ease - ease out
                anim.EasingFunction = new CubicEase { EasingMode = EasingMode.EaseOut };
                anim.Completed += (s, e) =>
                {
                    mdiChild.BeginAnimation(Control.OpacityProperty, null);
                    mdiChild.Opacity = to;
                    // Targets within 0.5 of zero count as a fade-out, so AnimateOpacityTo(0.4)
                    // ends with Opacity 0.4 and the child Hidden.
                    if (to.AlmostEqual(0))
                        mdiChild.Visibility = Visibility.Hidden;
                    if (mdiChild.PART_TabControl != null)
                    {
                        if (mdiChild.PART_TabControl.SelectedContent is UIElement ue)
                        {
                            if (!to.AlmostEqual(0))
                                ue.Visibility = Visibility.Visible;
                        }
                    }
                    mdiChild.Container?.InvalidateSize();
                    completed?.Invoke();
                };
                // For a visible target, the child is made Visible before the fade starts so that
                // the rising opacity can be seen.
                if (!to.AlmostEqual(0))
                    mdiChild.Visibility = Visibility.Visible;
                mdiChild.BeginAnimation(Control.OpacityProperty, anim);
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Debug, "MdiChild", ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }



        /// <summary>
        /// Runs all four animations in parallel over one duration, 400 ms by default. Only the
        /// opacity animation carries completed, so it fires when that animation ends, and never
        /// fires if opacity is NaN.
        /// </summary>
        public static void BeginAnimation(this MdiChild mdiChild, Point position, double width, double height, double opacity = 1, double ms = 400, Action completed = null)
        {
            mdiChild.AnimatePositionTo(position, ms);
            mdiChild.AnimateWidthTo(width, ms);
            mdiChild.AnimateHeightTo(height, ms);
            mdiChild.AnimateOpacityTo(opacity, ms, completed);
        }
    }
}
