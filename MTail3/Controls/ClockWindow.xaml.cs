/*
 * Shows one analog clock window, kept in a static field, whose hands are redrawn every second.
 * ShowClock creates and shows it only when none exists, HideClock closes it and clears the field,
 * and MoveClock and IsShow act on that instance. Its position is restored from the INI file on
 * load, re-normalized, and saved on closing.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using MTail3.Document;
using System.Windows.Threading;
using MTail3.Commons;
using System.Threading;

namespace MTail3.Controls
{
	/// <summary>
	/// ClockWindow.xaml の相互作用ロジック
	/// </summary>
	public partial class ClockWindow : Window
	{
		private static ClockWindow clock = null;
		public static void ShowClock()
		{
			if (clock == null)
			{
				clock = new ClockWindow(true);
				clock.Show();
			}
		}
		public static void HideClock()
		{
			if (clock != null)
			{
				clock.Close();
				clock = null;
			}
		}
		public static void MoveClock()
		{
			if (clock != null)
			{
				clock.Activate();
			}
		}
		public static bool IsShow
		{
			get
			{
				return clock != null;
			}
		}
		private bool transparent = true;
		private bool firstActivated = true;
		public ClockWindow(bool transparent)
		{
			InitializeComponent();
			this.transparent = transparent;
			this.ToTransparentWindow(transparent);

			// The threading timer fires at once and then every 1000 ms on a pool thread, so the UI
			// update goes through the dispatcher. Exceptions at either level are swallowed.
			var timer = new Timer(x =>
			{
				try
				{
					Application.Current.Dispatcher.Invoke(new Action(() =>
					{
						try
						{
							// At 22:15:30 the minute hand gets 360*930/3600 = 93 degrees and the
							// hour hand gets 360*80130/43200 = 667.75, which draws like 307.75
							// because rotations past 360 wrap.
							DateTime now = DateTime.Now;
							// 分針の角度
							minuteHandRotation.Angle = 360 * (now.Minute * 60 + now.Second) / 3600.0;
							// 時針の角度
							hourHandRotation.Angle = 360 * (now.Hour * 60 * 60 + now.Minute * 60 + now.Second) / (12 * 60 * 60.0);
							// The shapes blink blue on odd seconds only while the window is
							// active; otherwise they stay black.
							var brush = (IsActive && now.Second%2 != 0) ? System.Windows.Media.Brushes.RoyalBlue : System.Windows.Media.Brushes.Black;
							circle.Stroke = hourHand.Background = minuteHand.Background = point.Fill = brush;
						}
						catch (Exception)
						{ }
					}));
				}
				catch (Exception)
				{ }
			}, null, 0, 1000);
			// Disposing the timer here stops further ticks once the window closes.
			Closing += (c, d) =>
			{
				timer.Dispose();
			};

			Activated += ClockWindow_Activated;
			Deactivated += ClockWindow_Deactivated;
			MouseLeftButtonDown += ClockWindow_MouseLeftButtonDown;
			Closing += ClockWindow_Closing;
			Loaded += ClockWindow_Loaded;
			SourceInitialized += ClockWindow_SourceInitialized;
		}
		private void ClockWindow_SourceInitialized(object sender, EventArgs e)
		{
			// This runs on SourceInitialized and again from Loaded. The window bounds pass through
			// Util.NormalizePositionOnMultiMonitor, and only the returned Left and Top are
			// applied.
			System.Drawing.Rectangle rect = new System.Drawing.Rectangle((int)Left, (int)Top, (int)Width, (int)Height);
			rect = Util.NormalizePositionOnMultiMonitor(rect);
			Left = rect.Left;
			Top = rect.Top;
		}

		/// <summary>
		/// Restoring runs after the XAML layout, so the saved values (default 10) take effect
		/// before the same normalization re-checks them.
		/// </summary>
		private void ClockWindow_Loaded(object sender, RoutedEventArgs e)
		{
			// INIから座標を復元
			Top = IniFile.GetInt("ClockWindow", "Top", 10);
			Left = IniFile.GetInt("ClockWindow", "Left", 10);
			// 画面外なら画面内に戻す
			ClockWindow_SourceInitialized(sender, e);
		}

		private void ClockWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// 座標をINIに保存
			IniFile.WriteInt("ClockWindow", "Top", (int)Top);
			IniFile.WriteInt("ClockWindow", "Left", (int)Left);
		}

		private void ClockWindow_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			// DragMove needs the left button to be down, hence the early return.
			if (e.ButtonState != MouseButtonState.Pressed) return;
			DragMove();
		}

		private void ClockWindow_Activated(object sender, EventArgs e)
		{
			if (transparent)
			{
				// In transparent mode the first activation hands focus back to the main window.
				// Later activations raise opacity to 0.2 and call ToTransparentWindow(false),
				// while Deactivated drops it to 0.1 and reapplies the flag.
				if (!firstActivated)
				{
					Opacity = 0.2;
					this.ToTransparentWindow(false);
				}
				else
				{
					Application.Current.MainWindow.Activate();
				}
			}
			firstActivated = false;
		}

		private void ClockWindow_Deactivated(object sender, EventArgs e)
		{
			if (transparent)
			{
				Opacity = 0.1;
				this.ToTransparentWindow(transparent);
			}
		}
	}
}
