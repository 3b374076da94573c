/*
 * Title bar control that turns each button click into a named command string passed to the host
 * through titleBarBtnClick, and forwards drag movement through moveTitle. Full-screen state exists
 * only as which of the two full-screen buttons is visible, and IsFullScreenAction reads it back. A
 * double-click on the drag region toggles that state and sets a flag that blocks drag forwarding
 * until a 500 ms timer clears it. Both delegates are called without a null check, so the host must
 * assign them before any click or drag.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using com.dormetro.windows.CustomControlKit;
using com.dormetro.windows.ToolKit;

namespace com.dormetro.windows.Visualizer
{
	public partial class TitleUserControl : UserControl
	{

		#region Properties

		/// <summary>
		/// The host receives the command name; only the "fullScreen" callers read the returned
		/// bool, where true means the switch was accepted.
		/// </summary>
		public delegate bool deleTitleBarBtnClick(string titleBarBtnName);
		public deleTitleBarBtnClick titleBarBtnClick;

		/// <summary>
		/// The host receives the thumb's horizontal and vertical drag change.
		/// </summary>
		public delegate void deleMoveTitle(double deltaX, double deltaY);
		public deleMoveTitle moveTitle = null;


		/// <summary>
		/// Set on a double-click and reset by RecoverStatusTimer_Tick; while true, Thumb_DragDelta
		/// sends no movement to the host.
		/// </summary>
		private bool isDoubleClick = false;
		#endregion

		#region Main Function
		public TitleUserControl()
		{
			InitializeComponent();

			// Both notifications go to one handler, which tells them apart by name.
			NSNotificationCenter.defaultCenter.addNotificationObserver("DisplaySettingsChanged", ReceiveNotification);
			NSNotificationCenter.defaultCenter.addNotificationObserver("LockInterface", ReceiveNotification);
		}
		#endregion

		#region Receive Notification
		void ReceiveNotification(string notificationName, object sender, object userInfo)
		{
			if (notificationName == "DisplaySettingsChanged")
			{
			}
		}
		#endregion

		#region Event Handler
		private void SettingsButton_Click(object sender, RoutedEventArgs e)
		{
			this.titleBarBtnClick("setting");
		}

		private void CloseButton_Click(object sender, RoutedEventArgs e)
		{
			this.titleBarBtnClick("close");
		}

		public void fullScreenButton_Click(object sender, RoutedEventArgs e)
		{
			// The buttons swap only when the host returns true; on false the full-screen button
			// stays visible.
			if (this.titleBarBtnClick("fullScreen") == true)
			{
				this.fullScreenButton.Visibility = Visibility.Collapsed;
				this.unFullScreenButton.Visibility = Visibility.Visible;
			}
		}

		public void unFullScreenButton_Click(object sender, RoutedEventArgs e)
		{
			// Leaving full screen ignores the host's return value and always swaps the buttons
			// back.
			this.titleBarBtnClick("unFullScreen");
			this.fullScreenButton.Visibility = Visibility.Visible;
			this.unFullScreenButton.Visibility = Visibility.Collapsed;
		}

		private void MinimizeButton_Click(object sender, RoutedEventArgs e)
		{
			this.titleBarBtnClick("minScreen");
		}

		public void EnlargerButton_Click(object sender, RoutedEventArgs e)
		{
			this.titleBarBtnClick("toXLmode");
		}

		public void NewWindowButton_Click(object sender, RoutedEventArgs e)
		{
			this.titleBarBtnClick("newWindow");
		}

		private void Thumb_DragDelta(object sender, System.Windows.Controls.Primitives.DragDeltaEventArgs e)
		{

			double dx = e.HorizontalChange;
			double dy = e.VerticalChange;

			// A drag that starts with a double-click would otherwise also move the window during
			// the 500 ms lockout.
			if (!isDoubleClick)
			{
				this.moveTitle(dx, dy);
			}
		}

		public bool IsFullScreenAction()
		{
			// True exactly when the un-full-screen button is showing, i.e. full screen is active.
			if (unFullScreenButton.Visibility == Visibility.Visible)
			{
				return true;
			}
			return false;
		}

		public void CameraStatusButton_Click(object sender, RoutedEventArgs e)
		{
			this.titleBarBtnClick("cameraStatus");
		}

		private void dragRegion_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{

			// A single click does nothing here, so the thumb's drag handling proceeds as usual.
			if (e.ClickCount == 2)
			{
				isDoubleClick = true;

				//full-screen
				if (this.unFullScreenButton.Visibility == Visibility.Visible)
				{
					this.fullScreenButton.Visibility = Visibility.Visible;
					this.unFullScreenButton.Visibility = Visibility.Collapsed;
					this.titleBarBtnClick("unFullScreen");
				}
				else if (this.fullScreenButton.Visibility == Visibility.Visible)
				{
					// This uses the same host-approval rule as fullScreenButton_Click.
					if (this.titleBarBtnClick("fullScreen") == true)
					{
						this.fullScreenButton.Visibility = Visibility.Collapsed;
						this.unFullScreenButton.Visibility = Visibility.Visible;
					}
				}

				//recover status
				System.Windows.Threading.DispatcherTimer RecoverStatusTimer = new System.Windows.Threading.DispatcherTimer();
				// Each double-click creates its own timer, and the tick stops the timer that
				// raised it, so every timer fires once.
				RecoverStatusTimer.Tick += RecoverStatusTimer_Tick;
				RecoverStatusTimer.Interval = new TimeSpan(0, 0, 0, 0, 500);
				RecoverStatusTimer.Start();
			}
		}

		private void RecoverStatusTimer_Tick(object sender, EventArgs e)
		{
			(sender as System.Windows.Threading.DispatcherTimer).Stop();
			// The flag clears about 500 ms after each double-click.
			isDoubleClick = false;
		}

		private void PipFuncBtn_Click(object sender, RoutedEventArgs e)
		{
			this.titleBarBtnClick("pip");
		}

		private void split_snapshotModeBtn_Click(object sender, RoutedEventArgs e)
		{
			this.titleBarBtnClick("splitMode");
		}

		private void shareStreamBtn_Click(object sender, RoutedEventArgs e)
		{
			this.titleBarBtnClick("shareStream");
		}

		private void uploadListBtn_Click(object sender, RoutedEventArgs e)
		{
			this.titleBarBtnClick("uploadList");
		}

		private void logo_Click(object sender, RoutedEventArgs e)
		{
			this.titleBarBtnClick("logo");
		}

		private void koreaLogo_Click(object sender, RoutedEventArgs e)
		{
			// This forwards "koreaLogo" like the other buttons, and the host alone decides what it
			// does.
			this.titleBarBtnClick("koreaLogo");
		}
		#endregion

	}

}
