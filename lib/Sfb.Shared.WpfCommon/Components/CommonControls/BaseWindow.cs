using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media.Animation;

namespace CommonWPFLib.Components.CommonControls
{
    /// <summary>
    /// The base of the application's windows. Managed windows can be hidden, blocked and listed together.
    /// </summary>
    public class BaseWindow : Window
    {
        private static readonly List<WeakReference<BaseWindow>> Windows = new List<WeakReference<BaseWindow>>();

        /// <summary>
        /// Initializes a new instance of the <see cref="BaseWindow"/> class.
        /// </summary>
        public BaseWindow()
        {
            lock (Windows)
            {
                Windows.Add(new WeakReference<BaseWindow>(this));
            }

            this.IsVisibleChanged += (sender, e) =>
            {
                if (this.IsVisible && this.IsZOrderManaged)
                {
                    this.Activate();
                }
            };
        }

        /// <summary>
        /// Gets the managed windows that are still open.
        /// </summary>
        public static IEnumerable<Window> CurrentWindows => ManagedWindows();

        /// <summary>
        /// Gets or sets a value indicating whether hiding fades the window out.
        /// </summary>
        public bool AnimateHideClose { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the window is hidden, blocked and listed with the others.
        /// </summary>
        public bool IsManaged { get; set; } = true;

        /// <summary>
        /// Gets or sets a value indicating whether the window is brought to the front when shown.
        /// </summary>
        public bool IsZOrderManaged { get; set; } = true;

        /// <summary>
        /// Hides all managed windows.
        /// </summary>
        public static void HideAll()
        {
            foreach (var window in ManagedWindows())
            {
                window.Hide(false);
            }
        }

        /// <summary>
        /// Blocks the input of all managed windows.
        /// </summary>
        public static void BlockAll()
        {
            foreach (var window in ManagedWindows())
            {
                window.IsEnabled = false;
            }
        }

        /// <summary>
        /// Unblocks the input of all managed windows.
        /// </summary>
        public static void UnBlockAll()
        {
            foreach (var window in ManagedWindows())
            {
                window.IsEnabled = true;
            }
        }

        /// <summary>
        /// Hides the window.
        /// </summary>
        /// <param name="defaultBehaviour">if set to <c>true</c> the window is hidden at once as any window is; otherwise it fades out when <see cref="AnimateHideClose"/> is set.</param>
        public void Hide(bool defaultBehaviour)
        {
            if (defaultBehaviour || !this.AnimateHideClose || !this.IsVisible)
            {
                this.Hide();
                return;
            }

            var fade = new DoubleAnimation(0, new Duration(TimeSpan.FromMilliseconds(200)));
            fade.Completed += (sender, e) =>
            {
                this.Hide();
                this.BeginAnimation(OpacityProperty, null);
            };
            this.BeginAnimation(OpacityProperty, fade);
        }

        private static List<BaseWindow> ManagedWindows()
        {
            lock (Windows)
            {
                Windows.RemoveAll(reference => !reference.TryGetTarget(out _));
                return Windows.Select(reference => reference.TryGetTarget(out var window) ? window : null)
                    .Where(window => window != null && window.IsManaged && window.IsLoaded)
                    .ToList();
            }
        }
    }
}
