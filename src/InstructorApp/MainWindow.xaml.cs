/*
 * The main instructor window hosts a Stage driven by the Instructor singleton. It forwards sidebar
 * events (course item selection, mode switching, help, exit, full-screen toggle, back to courses)
 * to that singleton. The constructor creates the Stage and subscribes the handlers. Init then
 * applies the current order's mode states, binds course content, sizes and resets the Stage, and
 * restores windowed mode from the stored setting. Show hands the window, its handle and the frame
 * buffer presenter to the shared WindowHelper. Full-screen state is switched by swapping the
 * window style and is saved back to the registry setting.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using CommonLib.Enums;
using CommonWPFLib.ModelView.Controller;
using Sfb.Configuration.Ext;
using CommonWPFLib.Components;
using CommonWPFLib.Components.SidebarControl;
using CommonWPFLib.Helper;
using System.Windows.Data;

using Sfb.Shared.Communication;
using Sfb.Shared.Logging;
using Sfb.Shared.Wpf.Helper;
using CommonWpfLib.Positioning;
using Binding = System.Windows.Data.Binding;
using Forms = System.Windows.Forms;
using MessageBox = System.Windows.MessageBox;
using CommonLib.Helper;

namespace InstructorApp {
	public partial class MainWindow {
		public Stage Stage { get; private set; }

		public Image FrameBufferPresenter {
			get { return frameBufferPresenter; }
		}

		public SidebarControl SidebarControl {
			get { return SideBarControl; }
		}

		private readonly Log Log = Log.GetLog<MainWindow>();

		/// <summary>
		/// Sets a fixed 1680x1050 initial size. The sidebar starts collapsed and is only expanded
		/// in Show.
		/// </summary>
		public MainWindow() {
			InitializeComponent();
			Width = 1680;
			Height = 1050;

			SideBarControl.CourseContent.SelectedItemChanged += SideBarControlContentControl_MenuItemSelected;
			SideBarControl.ApplicationExit += SidebarControl_ApplicationExit;
			SideBarControl.HelpRequested += SidebarControl_HelpRequested;
			SideBarControl.ModeSwitcher.ModeSwitching += SideBarModeSwitcher_ModeSwitching;
			SideBarControl.ToggleFullscreen += SideBarControl_ToggleFullscreen;
			SidebarControl.BackToCourses += SidebarControl_BackToCourses;

            SideBarControl.Collapse();

			// The Stage is created here, added to StageContainer and given the Instructor
			// singleton as its controller, so Init and InitStage can use it afterwards.
			if (Stage == null) {
				Stage = new Stage {
					Controller = Instructor.Instance
				};
				StageContainer.Children.Add(Stage);

				Stage.OnCompleted += StageCompleted;
			}

			frameBufferPresenter.Cursor = CursorHelper.GetDotCursor();
		}

		public void Init() {
			// A mode the order leaves null is shown as Hidden.
			SideBarControl.ModeSwitcher.SetModeState(InstructorMode.GuideMe,
                Instructor.Instance.Order.GuideMe ?? FunctionStatus.Hidden);

			SideBarControl.ModeSwitcher.SetModeState(InstructorMode.FreePlay,
                Instructor.Instance.Order.Freeplay ?? FunctionStatus.Hidden);

            SideBarControl.ModeSwitcher.SetModeState(InstructorMode.QuizMe,
                Instructor.Instance.Order.QuizMe ?? FunctionStatus.Hidden);

            SideBarControl.ModeSwitcher.SetModeState(InstructorMode.TestMe,
                Instructor.Instance.Order.TestMe ?? FunctionStatus.Hidden);

            // Course content is bound and shown only when GuideMe is Enabled. Any other status,
            // including a null one, leaves placeholder text in the sidebar.
            if (Instructor.Instance.Order.GuideMe == FunctionStatus.Enabled) {
                try
                {
                    SideBarControl.CourseContent.DataContext = Instructor.Instance.ContentCourseViewModel;
                    SideBarControl.DataContext = Instructor.Instance.ContentCourseViewModel;
                }
                catch (NullReferenceException)
                {
                    SideBarControl.CourseContent.DataContext = Instructor.Instance.ContentCourseViewModel;
                    SideBarControl.DataContext = Instructor.Instance.ContentCourseViewModel;
                }
                
                SideBarControl.ShowCourseContent();
			} else {
				SideBarControl.SetContentText("Course content not available");
			}

			SideBarControl.CourseTitle = Instructor.Instance.Course.Title;

			InitStage();
			// InitStage runs before StageReset, so the reset works with the sizes and DataContext
			// just set.
			Stage.StageReset();

            // The window is only forced into windowed mode when the stored flag is false. When the
            // flag is true, the current style is left as it is.
            if (!new Registry(ApplicationType.Sfb, PlatformConfig.Target).MainWindowFullScreen)
            {
                this.Log.Debug("Restoring Window State to Windowed Mode");
				ChangeWindowState(false);
            }
		}

		private void InitStage() {
			var screen = Forms.Screen.FromHandle(
				WindowManagerHelper.WindowToHandle(this));
			// Passes the presenter's rendered size truncated to int, a fixed 1680x1050 pair, and
			// the pixel bounds of the monitor that currently holds the window.
			Stage.Init((int)frameBufferPresenter.ActualWidth, (int)frameBufferPresenter.ActualHeight,
				1680, 1050,
				screen.Bounds.Width, screen.Bounds.Height,
				true);

			Stage.DataContext = Instructor.Instance.ContentCourseViewModel;
		}

		private void SidebarControl_BackToCourses(object sender, EventArgs e)
		{
			Log.Debug("Back to Course List Event Captured, execute Back To Course List");
			Instructor.Instance.BackToCourseList();
		}

		private void SideBarControl_ToggleFullscreen(object sender, EventArgs e) {
			ChangeWindowState(null);
		}

		/// <summary>
		/// Null means toggle: a SingleBorderWindow (windowed) request becomes true, and any other
		/// style becomes false.
		/// </summary>
		public void ChangeWindowState(bool? fullScreen) {
			if (!fullScreen.HasValue) fullScreen = WindowStyle == WindowStyle.SingleBorderWindow;

			// Returns early when the window already matches the request, e.g. false while already
			// SingleBorderWindow. In that case the registry is not written.
			if (!(fullScreen ?? false) && WindowStyle == WindowStyle.SingleBorderWindow ||
				(fullScreen ?? false) && WindowStyle != WindowStyle.SingleBorderWindow) {
				return;
			}

			// Past the guard, the current style always disagrees with the request, so flipping on
			// the current style applies the requested state.
			if (WindowStyle == WindowStyle.SingleBorderWindow) {
				WindowStyle = WindowStyle.None;
				WindowState = WindowState.Maximized;

			} else {
				WindowState = WindowState.Normal;
				WindowStyle = WindowStyle.SingleBorderWindow;
				WindowStartupLocation = WindowStartupLocation.CenterScreen;
			}


            // The requested state is saved so that Init can restore windowed mode on the next
            // start.
            Registry reg = new Registry(ApplicationType.Sfb, PlatformConfig.Target);
            reg.MainWindowFullScreen = fullScreen ?? true;
        }


		private void SideBarModeSwitcher_ModeSwitching(object sender, ModeSwitchControl.ModeSwitchingEventArgs e) {
			Instructor.Instance.ChangeInstructorMode(e);
		}

		private void SidebarControl_HelpRequested(object sender, EventArgs e) {
			Instructor.Instance.Help();
		}

		private void SidebarControl_ApplicationExit(object sender, EventArgs e) {
			Instructor.Instance.ExitApplication(false);
		}

		/// <summary>
		/// Declared with new, so this hides Window.Show. Only calls made through a MainWindow
		/// reference run the sidebar expansion and the WindowHelper registration.
		/// </summary>
		new public void Show() {
			base.Show();

			SideBarControl.Expand();

			Application.Current.MainWindow = this;
			WindowHelper.Instance.MainWindow = this;
			WindowHelper.Instance.MainWindowHandle = WindowManagerHelper.WindowToHandle(this);
			WindowHelper.Instance.FrameBufferPresenter = frameBufferPresenter;
		}

		// Debug event
		private void StageCompleted(object sender, EventArgs e) {
			Log.Debug("Stage Completed");
		}

		private void SideBarControlContentControl_MenuItemSelected(object sender, CourseContentControl.SelectedItemChangedEventArgs e) {
			// Picking a course item switches to GuideMe, starting at the selected item.
			SideBarControl.ModeSwitcher.ChangeMode(InstructorMode.GuideMe, e.SelectedItem);
		}

		/// <summary>
		/// Determines whether it is safe to close the application. Users can cancel the closing here.
		/// </summary>
		private void Window_Closing(object sender, CancelEventArgs e) {
			// Closing is cancelled when ExitApplication(false) returns false. The sidebar exit
			// button calls the same method but ignores its result.
			if (!Instructor.Instance.ExitApplication(false)) {
				e.Cancel = true;
			}
		}
	}
}
