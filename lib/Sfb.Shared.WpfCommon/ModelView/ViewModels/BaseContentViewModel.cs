using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using CommonLib.Enums;
using CommonWPFLib.Helper;
using CommonWPFLib.ModelView.Controller;
using CommonWPFLib.ModelView.Helper;
using CommonWPFLib.ModelView.Views;
using Sfb.Shared.Communication;

namespace CommonWPFLib.ModelView.ViewModels
{
    /// <summary>
    /// A node of the course tree (course, module, unit, topic or step) with its progress state, shown in the sidebar tree and the description window.
    /// </summary>
    public abstract class BaseContentViewModel : BaseViewModel
    {
        private Status status;

        private bool isSelected;

        private bool isExpanded;

        private bool isPauseOn;

        /// <summary>
        /// Initializes a new instance of the <see cref="BaseContentViewModel"/> class.
        /// </summary>
        /// <param name="content">The content node; null for the course.</param>
        /// <param name="parentContent">The parent node; null for the course.</param>
        /// <param name="controller">The controller.</param>
        protected BaseContentViewModel(ContentDataMessage content, BaseContentViewModel parentContent, IController controller)
            : base(controller)
        {
            this.Content = content;
            this.ParentContent = parentContent;
            if (content != null)
            {
                this.Oid = content.ContentOid;
                this.ContentTitle = content.Title;
                this.MenuTitle = content.MenuTitle;
                this.Description = content.Description;
                this.status = content.Status;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether media are streamed from the media server over https.
        /// </summary>
        public static bool UseSslMediaConnection { get; set; }

        /// <summary>
        /// Gets the content oid.
        /// </summary>
        public int Oid { get; protected set; }

        /// <summary>
        /// Gets the title.
        /// </summary>
        public string ContentTitle { get; protected set; }

        /// <summary>
        /// Gets the title shown in the course tree.
        /// </summary>
        public string MenuTitle { get; protected set; }

        /// <summary>
        /// Gets the text shown in the description window.
        /// </summary>
        public string Description { get; protected set; }

        /// <summary>
        /// Gets the child nodes, in course order.
        /// </summary>
        public List<BaseContentViewModel> ContentChildren { get; } = new List<BaseContentViewModel>();

        /// <summary>
        /// Gets the parent node; null for the course.
        /// </summary>
        public BaseContentViewModel ParentContent { get; }

        /// <summary>
        /// Gets or sets the progress state.
        /// </summary>
        public Status Status
        {
            get => this.status;
            set
            {
                this.status = value;
                this.OnPropertyChanged(() => this.Status);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the node is selected in the course tree.
        /// </summary>
        public bool IsSelected
        {
            get => this.isSelected;
            set
            {
                this.isSelected = value;
                this.OnPropertyChanged(() => this.IsSelected);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the node is expanded in the course tree.
        /// </summary>
        public bool IsExpanded
        {
            get => this.isExpanded;
            set
            {
                this.isExpanded = value;
                this.OnPropertyChanged(() => this.IsExpanded);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the media are paused.
        /// </summary>
        public bool IsPauseOn
        {
            get => this.isPauseOn;
            protected set
            {
                this.isPauseOn = value;
                this.OnPropertyChanged(() => this.IsPauseOn);
            }
        }

        /// <summary>
        /// Gets the command that pauses or resumes the media.
        /// </summary>
        public ICommand PlayPauseCommand => new DelegateCommand(this.PlayPause);

        /// <summary>
        /// Gets the content node; null for the course.
        /// </summary>
        protected ContentDataMessage Content { get; }

        /// <summary>
        /// Gets the description window, the one <see cref="ContentDescriptionView"/> of the application.
        /// </summary>
        protected static ContentDescriptionView DescriptionView => Application.Current?.Windows.OfType<ContentDescriptionView>().FirstOrDefault();

        /// <summary>
        /// Starts the content of this node: its first step plays in the description window.
        /// </summary>
        public virtual void StartContent()
        {
            this.FirstStep()?.StartContent(DescriptionView);
        }

        /// <summary>
        /// Gets the direct child with a content oid.
        /// </summary>
        /// <param name="oid">The content oid.</param>
        /// <returns>The child, or null when there is none.</returns>
        public BaseContentViewModel GetChildByOid(int oid)
        {
            return this.ContentChildren.FirstOrDefault(child => child.Oid == oid);
        }

        /// <summary>
        /// Adds the child nodes, ordered by their position.
        /// </summary>
        /// <param name="children">The child content nodes (may be null).</param>
        /// <param name="create">Makes the view model of a child.</param>
        protected void AddChildren(IEnumerable<ContentDataMessage> children, Func<ContentDataMessage, BaseContentViewModel> create)
        {
            this.ContentChildren.AddRange((children ?? Enumerable.Empty<ContentDataMessage>()).OrderBy(child => child.Order).Select(create));
        }

        /// <summary>
        /// Gets the first step at or below this node, in course order.
        /// </summary>
        /// <returns>The step, or null when there is none.</returns>
        protected BaseContentStepViewModel FirstStep()
        {
            return this as BaseContentStepViewModel ?? this.ContentChildren.Select(child => child.FirstStep()).FirstOrDefault(step => step != null);
        }

        /// <summary>
        /// Gets the first step after this node, in course order.
        /// </summary>
        /// <returns>The step, or null at the end of the course.</returns>
        protected BaseContentStepViewModel NextStep()
        {
            for (var node = this; node.ParentContent != null; node = node.ParentContent)
            {
                var siblings = node.ParentContent.ContentChildren;
                var next = siblings.Skip(siblings.IndexOf(node) + 1).Select(sibling => sibling.FirstStep()).FirstOrDefault(step => step != null);
                if (next != null)
                {
                    return next;
                }
            }

            return null;
        }

        /// <summary>
        /// Sets the state of the parent nodes from their children: done when all are done, in progress when any was begun.
        /// </summary>
        protected void UpdateParentStatus()
        {
            for (var node = this.ParentContent; node != null; node = node.ParentContent)
            {
                node.Status = node.ContentChildren.All(child => child.Status == Status.Done) ? Status.Done
                    : node.ContentChildren.Any(child => child.Status != Status.Open) ? Status.InProgress : Status.Open;
            }
        }

        /// <summary>
        /// Closes the description window: the media stop, the window is hidden and the controller reconnects (back to the course tree).
        /// </summary>
        /// <param name="param">The description window.</param>
        protected override void Close(object param)
        {
            this.Controller.MediaStop();
            base.Close(param);
            this.Controller.Reconnect();
        }

        private void PlayPause()
        {
            if (this.IsPauseOn)
            {
                this.Controller.MediaStart();
            }
            else
            {
                MediaHelper.Instance.Pause();
            }

            this.IsPauseOn = !this.IsPauseOn;
        }
    }
}
