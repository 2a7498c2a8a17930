using System;
using CommonLib.Enums;
using CommonWPFLib.ModelView.Controller;
using CommonWPFLib.ModelView.Views;
using Sfb.Shared.Communication;

namespace CommonWPFLib.ModelView.ViewModels
{
    /// <summary>
    /// A step of the course tree: shows its text in the description window, plays its content, reports its progress and, when finished, lets the controller move on to the next step.
    /// </summary>
    public abstract class BaseContentStepViewModel : BaseContentViewModel
    {
        /// <summary>
        /// The step started last, until it finishes or its window is closed.
        /// </summary>
        private static BaseContentStepViewModel playing;

        private DateTime started;

        /// <summary>
        /// Initializes a new instance of the <see cref="BaseContentStepViewModel"/> class.
        /// </summary>
        /// <param name="content">The step.</param>
        /// <param name="parentContent">The parent node.</param>
        /// <param name="controller">The controller.</param>
        protected BaseContentStepViewModel(ContentDataMessage content, BaseContentViewModel parentContent, IController controller)
            : base(content, parentContent, controller)
        {
        }

        /// <summary>
        /// Starts this step in the description window.
        /// </summary>
        public override void StartContent()
        {
            this.StartContent(DescriptionView);
        }

        /// <summary>
        /// Starts this step: shows it in the description window, records it as begun (in the offline data in offline modes) and plays it.
        /// </summary>
        /// <param name="view">The description window.</param>
        public void StartContent(ContentDescriptionView view)
        {
            if (view != null)
            {
                view.DataContext = this;
                if (!view.IsVisible)
                {
                    view.Show();
                }
            }

            this.IsPauseOn = false;
            this.started = DateTime.UtcNow;
            if (this.Status == Status.Open)
            {
                this.Status = Status.InProgress;
                this.UpdateParentStatus();
            }

            if (this.IsOfflineMode || this.IsOfflineUsbMode)
            {
                this.Controller.LogStepProgress(this.Oid);
            }

            playing = this;
            this.Play();
        }

        /// <summary>
        /// Starts the step after this one, in course order; at the end of the course nothing more is played.
        /// </summary>
        /// <param name="view">The description window.</param>
        public void PlayNextContent(ContentDescriptionView view)
        {
            this.NextStep()?.StartContent(view);
        }

        /// <summary>
        /// Plays the content of the step.
        /// </summary>
        protected abstract void Play();

        /// <summary>
        /// Finishes the step that plays when its media end.
        /// </summary>
        /// <param name="sender">The media player.</param>
        /// <param name="e">The event data.</param>
        protected static void OnMediaEnded(object sender, EventArgs e)
        {
            playing?.Finish();
        }

        /// <summary>
        /// Finishes the step: it is done (recorded in the offline data in offline modes) and the controller moves on to the next step.
        /// </summary>
        protected void Finish()
        {
            if (playing == this)
            {
                playing = null;
            }

            this.Status = Status.Done;
            this.UpdateParentStatus();
            if (this.IsOfflineMode || this.IsOfflineUsbMode)
            {
                this.Controller.LogStepCompletition(this.Oid, this.started);
            }

            this.Controller.StepFinished();
        }

        /// <summary>
        /// Closes the description window; the step no longer plays.
        /// </summary>
        /// <param name="param">The description window.</param>
        protected override void Close(object param)
        {
            playing = null;
            base.Close(param);
        }
    }
}
