using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using CommonLib.Enums;

namespace CommonWPFLib.Components.SidebarControl
{
    /// <summary>
    /// The mode buttons (GuideMe, FreePlay, QuizMe, TestMe). Choosing a mode raises <see cref="ModeSwitching"/>; the mode changes unless a handler cancels.
    /// </summary>
    public partial class ModeSwitchControl : UserControl
    {
        private readonly Dictionary<InstructorMode, Button> buttons;

        /// <summary>
        /// Initializes a new instance of the <see cref="ModeSwitchControl"/> class.
        /// </summary>
        public ModeSwitchControl()
        {
            this.InitializeComponent();
            this.buttons = new Dictionary<InstructorMode, Button>
            {
                { InstructorMode.GuideMe, this.guideMeButton },
                { InstructorMode.FreePlay, this.freePlayButton },
                { InstructorMode.QuizMe, this.quizMeButton },
                { InstructorMode.TestMe, this.testMeButton }
            };

            foreach (var pair in this.buttons)
            {
                var mode = pair.Key;
                pair.Value.Click += (sender, e) => this.ChangeMode(mode);
            }

            this.ShowCurrentMode();
        }

        /// <summary>
        /// Occurs before the mode changes; a handler may cancel the change or set the mode it changes to.
        /// </summary>
        public event EventHandler<ModeSwitchingEventArgs> ModeSwitching;

        /// <summary>
        /// Gets the current mode.
        /// </summary>
        public InstructorMode CurrentMode { get; private set; }

        /// <summary>
        /// Changes the mode: raises <see cref="ModeSwitching"/> and, unless cancelled, makes its new mode the current one.
        /// </summary>
        /// <param name="mode">The mode wanted.</param>
        /// <param name="argument">What the mode starts with (e.g. the course content chosen), if anything.</param>
        public void ChangeMode(InstructorMode mode, object argument = null)
        {
            var e = new ModeSwitchingEventArgs(this.CurrentMode, mode, argument);
            this.ModeSwitching?.Invoke(this, e);
            if (e.Cancel)
            {
                return;
            }

            this.CurrentMode = e.NewMode;
            this.ShowCurrentMode();
        }

        /// <summary>
        /// Sets the state of a mode's button: enabled, disabled (shown greyed) or hidden.
        /// </summary>
        /// <param name="mode">The mode.</param>
        /// <param name="state">The state.</param>
        public void SetModeState(InstructorMode mode, FunctionStatus state)
        {
            var button = this.buttons[mode];
            button.IsEnabled = state == FunctionStatus.Enabled;
            button.Visibility = state == FunctionStatus.Hidden ? Visibility.Collapsed : Visibility.Visible;
        }

        private void ShowCurrentMode()
        {
            foreach (var pair in this.buttons)
            {
                pair.Value.FontWeight = pair.Key == this.CurrentMode ? FontWeights.Bold : FontWeights.Normal;
            }
        }

        /// <summary>
        /// The data of <see cref="ModeSwitching"/>.
        /// </summary>
        public class ModeSwitchingEventArgs : CancelEventArgs
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="ModeSwitchingEventArgs"/> class.
            /// </summary>
            /// <param name="currentMode">The mode now.</param>
            /// <param name="newMode">The mode wanted.</param>
            /// <param name="argument">What the mode starts with, if anything.</param>
            public ModeSwitchingEventArgs(InstructorMode currentMode, InstructorMode newMode, object argument)
            {
                this.CurrentMode = currentMode;
                this.NewMode = newMode;
                this.Argument = argument;
            }

            /// <summary>
            /// Gets or sets the mode switched from.
            /// </summary>
            public InstructorMode CurrentMode { get; set; }

            /// <summary>
            /// Gets or sets the mode switched to.
            /// </summary>
            public InstructorMode NewMode { get; set; }

            /// <summary>
            /// Gets what the mode starts with, if anything.
            /// </summary>
            public object Argument { get; }
        }
    }
}
