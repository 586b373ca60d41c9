/*
 * Wraps the draw element inside scroll and exposes a text-box-like API, forwarding text,
 * selection, highlight pattern and index lookups to draw. scroll reports offsets and viewport size
 * to draw, load and resize make draw recompute line info, and the mouse wheel sets FontSize from
 * draw's result. The key handler extends the selection with Shift+arrows, treating
 * draw.MouseDownIndex as the fixed anchor and draw.MouseUpIndex as the moving end, then scrolls
 * moved ends into view. While the left button is held, moving past an edge scrolls toward it.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MTail3.Commons;
using System.Threading;

namespace MTail3.Controls
{
	/// <summary>
	/// CustomTextBox.xaml の相互作用ロジック
	/// </summary>
	public partial class CustomTextBox : UserControl
	{
		/// <summary>
		/// The default is true. The callback routes values set by binding or style through the CLR
		/// setter, where the scrollbar and draw are updated. It does not loop, because it fires
		/// only on an actual change.
		/// </summary>
		public static readonly DependencyProperty TextWrappingProperty =
		   DependencyProperty.Register
			   ("TextWrapping", typeof(bool), typeof(CustomTextBox),
			   new UIPropertyMetadata(
				   (true),
				   new PropertyChangedCallback(
					   (DependencyObject d, DependencyPropertyChangedEventArgs e) =>
					   {
						   if (d is CustomTextBox && e.NewValue is bool) ((CustomTextBox)d).TextWrapping = (bool)e.NewValue;
					   })
				   ));
		public bool TextWrapping
		{
			get { return (bool)GetValue(TextWrappingProperty); }
			set { SetValue(TextWrappingProperty, value); 
				// Wrapping hides the horizontal bar; without wrapping the bar appears when needed.
				scroll.HorizontalScrollBarVisibility = value ? System.Windows.Controls.ScrollBarVisibility.Hidden: System.Windows.Controls.ScrollBarVisibility.Auto;
				draw.TextWrapping = value; }
		}
		private Timer scrollToEndTimer = null;
		private bool scrollToEnd = false;

		public CustomTextBox()
		{
			InitializeComponent();

			Loaded += (c, d) =>
			{
				draw.UpdateLineInfo();
			};
			SizeChanged += (c, d) =>
			{
				draw.UpdateLineInfo();
			};

			scroll.PreviewMouseWheel += (s, e) =>
				{
					// draw decides how the wheel changes the size, and its return value becomes
					// this control's FontSize.
					FontSize = draw.MouseWheelProc(e);
				};
			scroll.ScrollChanged += (s, e) =>
				{
					draw.SetScrollInfo(e.HorizontalOffset, e.VerticalOffset, e.ViewportWidth, e.ViewportHeight);
				};
			draw.PreviewMouseMove += draw_PreviewMouseMove;
		}

		/// <summary>
		/// Each added line scrolls the view to the bottom, so the newest line stays visible.
		/// </summary>
		public void AddLine(string str, object tag = null)
		{
			draw.AddLine(str, tag);
			scroll.ScrollToEnd();
		}

		protected override void OnPreviewKeyDown(System.Windows.Input.KeyEventArgs e)
		{
			if ((Keyboard.Modifiers & ModifierKeys.Control) != 0)
			{
				if (e.Key == Key.A)
				{
					draw.SelectAll();
					e.Handled = true;
				}
				else if (e.Key == Key.C)
				{
					draw.Copy();
					e.Handled = true;
				}
				else if (e.Key == Key.Up)
				{
					// Ctrl+Up/Down page-scroll but leave the event unhandled, so it keeps routing.
					scroll.PageUp();
				}
				else if (e.Key == Key.Down)
				{
					scroll.PageDown();
				}
			}
			else if ((Keyboard.Modifiers & ModifierKeys.Shift) != 0)
			{
				// start and end record the selection before the key, so the code below can tell
				// which end moved.
				var start = draw.SelectionStart;
				var end = draw.SelectionStart + draw.SelectionLength;
				if (e.Key == Key.Left)
				{
					// ←
					if (draw.SelectionStart < draw.MouseUpIndex)
					{
						draw.SelectionLength --;
						draw.MouseUpIndex = draw.SelectionStart + draw.SelectionLength;
					}
					else 
					{
						if (draw.SelectionStart > 0)
						{
							draw.SelectionStart--;
							draw.MouseUpIndex = draw.SelectionStart;
							draw.SelectionLength++;
						}
					}
					e.Handled = true;
				}
				else if (e.Key == Key.Right)
				{
					// →
					
					if (draw.SelectionStart < draw.MouseUpIndex || draw.SelectionLength == 0)
					{
						// When the moving end is the right edge or nothing is selected, the
						// selection grows by one, but never past Text.Length.
						if (draw.SelectionStart + draw.SelectionLength < draw.Text.Length)
						{
							draw.SelectionLength++;
							draw.MouseUpIndex = draw.SelectionStart + draw.SelectionLength;
						}
					}
					else
					{
						// Otherwise the left edge is moving, so start shifts right. For example,
						// start 5, length 3, moving end 5 becomes start 6, length 2.
						draw.SelectionStart ++;
						draw.MouseUpIndex = draw.SelectionStart;
						draw.SelectionLength --;
					}
					e.Handled = true;
				}
				else if (e.Key == Key.Up || e.Key == Key.Down)
				{
					// ↑,↓
					var rect = draw.GetCharRectByCharIndex(draw.MouseUpIndex);
					// A point one pixel inside the moving end's character is shifted one character
					// height up or down, then mapped back to an index.
					var pos = new Point(rect.X + 1.0, rect.Y + 1.0);
					if (e.Key == Key.Up) pos.Y -= draw.GetCharHeight();
					else pos.Y += draw.GetCharHeight();
					// 注：　下キーを押したときに文末の範囲外にポイントがいくと選択できず止まってしまい、
					// それらを回避するために文末にポイントをもっていく必要がある。
					// ただし、上キーで上に行くときは文頭を含むようにしたいので1行上と同じインデックスになるようにしている。
					// 本当は面倒。上手い方法が無いかなぁ。
					// 文末の直後の場合はそこから次の行の文頭には行けない(ポイントがどこを指すか決まらない)ので
					// それを回避している…。
					var index = Math.Min(draw.GetCharIndexFromPoint(pos, false), draw.Text.Length - 1);

					// The selection is rebuilt between the anchor and the new index in either
					// order. Anchor 10 with index 40 gives start 10, length 30; with index 4 it
					// gives start 4, length 6.
					draw.SelectionStart = Math.Min(index, draw.MouseDownIndex);
					draw.SelectionLength = Math.Abs(index - draw.MouseDownIndex);
					draw.MouseUpIndex = index;

					e.Handled = true;
				}

				if (draw.SelectionStart >= 0)
				{
					// 現在まで移動しているようであれば可視範囲に移動する。
					if (start != draw.SelectionStart)
					{
						// A moved start is scrolled into view at the top or left edge.
						var rect = draw.GetCharRectByCharIndex(draw.SelectionStart);
						if (rect.Y < scroll.ContentVerticalOffset) scroll.ScrollToVerticalOffset(rect.Y);
						if (rect.X < scroll.ContentHorizontalOffset) scroll.ScrollToHorizontalOffset(rect.X);
					}
					if (end != draw.SelectionStart+draw.SelectionLength)
					{
						// A moved end scrolls so its last character's bottom and right edges fit
						// the viewport. For example, Y 500, height 16 and viewport 400 need an
						// offset of at least 116.
						var rect = draw.GetCharRectByCharIndex(draw.SelectionStart+draw.SelectionLength-1);
						if (rect.Y + rect.Height - scroll.ViewportHeight > scroll.ContentVerticalOffset) scroll.ScrollToVerticalOffset(rect.Y + rect.Height- scroll.ViewportHeight);
						if (rect.X + rect.Width - scroll.ViewportWidth > scroll.ContentHorizontalOffset) scroll.ScrollToHorizontalOffset(rect.X + rect.Width - scroll.ViewportWidth);
					}
				}
			}
			// Base handling runs for every key, including keys already marked handled.
			base.OnPreviewKeyDown(e);
		}

		void draw_PreviewMouseMove(object sender, MouseEventArgs e)
		{
			if (e.LeftButton == MouseButtonState.Pressed)
			{
				// While dragging, the usable area excludes visible scrollbars. A pointer beyond it
				// scrolls by 1.5 times the overshoot plus one pixel, so Y = -10 scrolls up 16.5.
				// Scrolling advances only on mouse-move events.
				var w = this.ActualWidth;
				if ((scroll.ComputedVerticalScrollBarVisibility == System.Windows.Visibility.Visible))
				{
					w -= SystemParameters.VerticalScrollBarWidth;
				}
				var h = this.ActualHeight;
				if (scroll.ComputedHorizontalScrollBarVisibility == System.Windows.Visibility.Visible)
				{
					h -= SystemParameters.HorizontalScrollBarHeight;
				}
				var pt = e.GetPosition(this);
				if (pt.Y <= 0)
				{
					scroll.ScrollToVerticalOffset(scroll.VerticalOffset + (pt.Y-1) * 1.5);
				}
				else if (h <= pt.Y)
				{
					scroll.ScrollToVerticalOffset(scroll.VerticalOffset + (pt.Y-h+1) * 1.5);
				}
				if (pt.X <= 0)
				{
					scroll.ScrollToHorizontalOffset(scroll.HorizontalOffset + (pt.X - 1) * 1.5);
				}
				else if (w <= pt.X)
				{
					scroll.ScrollToHorizontalOffset(scroll.HorizontalOffset + (pt.X - w + 1) * 1.5);
				}
			}
		}

		public void SuspendUpdate()
		{
		}
		public void ResumeUpdate()
		{
			draw.ResumeUpdate();
		}

		/// <summary>
		/// The selection properties pass straight to draw, without the scroll-into-view step the
		/// key handler does.
		/// </summary>
		public int SelectionStart
		{
			get
			{
				return draw.SelectionStart;
			}
			set
			{
				draw.SelectionStart = value;
			}
		}
		public int SelectionLength
		{
			get
			{
				return draw.SelectionLength;
			}
			set
			{
				draw.SelectionLength = value;
			}
		}
		/// <summary>
		/// Text is read-only here; it changes only through AddLine and Clear.
		/// </summary>
		public string Text
		{
			get
			{
				return draw.Text;
			}
		}
		public string HighlightPattern
		{
			get
			{
				return draw.HighlightPattern;
			}
			set
			{
				draw.HighlightPattern = value;
			}
		}
		/// <summary>
		/// These lookups take a character offset into Text and are answered by draw.
		/// </summary>
		public object GetLineTagByCharIndex(int index)
		{
			return draw.GetLineTagByCharIndex(index);
		}
		public object GetCharTagByCharIndex(int index)
		{
			return draw.GetCharTagByCharIndex(index);
		}
		public string GetLineByCharIndex(int index)
		{
			return draw.GetLineByCharIndex(index);
		}
		public int GetLineFirstCharIndexByCharIndex(int index)
		{
			return draw.GetLineFirstCharIndexByCharIndex(index);
		}
		internal void Clear()
		{
			draw.Clear();
		}
	}
}
