/*
 * Implements a modal message or progress dialog sized and centred over the main window. The OK and
 * NOK buttons record a result, and closing is then delayed until a fade-out storyboard has played.
 * In loading mode, two timers run: one advances the progress bar from progressValue or a synthetic
 * fallback, and the other refreshes the description text. The cancel button sets the shared
 * cancelPacking flag and swaps in the cancel texts.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using static ModInstallerData.SharedFunctions;
using static ModInstallerData2.MainClass;

namespace FC6ModInstaller
{
	public partial class InfoDialog : Window
	{
		/// <summary>
		/// Stays null until OK or NOK is pressed; only then does closing play the fade-out
		/// animation and report a DialogResult.
		/// </summary>
		private bool? result;
		private bool animStart = true;
		private bool canClose;
		private double progress = 50;

		public string DialogHeader
		{
			get { return dialog_header.Text; }
			set { dialog_header.Text = value; }
		}

		public string DialogDesc
		{
			get { return dialog_desc.Text; }
			set { dialog_desc.Text = value; }
		}

		public string DialogButtonOK
		{
			get { return button_ok.Content.ToString(); }
			set { button_ok.Content = value; }
		}

		public string DialogButtonNOK
		{
			get { return button_nok.Content.ToString(); }
			set { button_nok.Content = value; }
		}

		public Visibility DialogButtonOKVisible
		{
			get { return button_ok.Visibility; }
			// Hidden is turned into Collapsed so that a hidden button gives up its layout space.
			set { if (value == Visibility.Hidden) { button_ok.Visibility = Visibility.Collapsed; } else { button_ok.Visibility = value; } }
		}

		public Visibility DialogButtonNOKVisible
		{
			get { return button_nok.Visibility; }
			set { if (value == Visibility.Hidden) { button_nok.Visibility = Visibility.Collapsed; } else { button_nok.Visibility = value; } }
		}

		public Visibility DialogInputVisible
		{
			get { return dialog_input.Visibility; }
			set { dialog_input.Visibility = value; }
		}

		public string DialogCancelHeader { get; set; }

		public string DialogCancelText { get; set; }

		public string DialogCancelBtn { get; set; }

		public bool DialogLoadingVisible { get; set; }

		public string DialogInput
		{
			get { return dialog_input.Text; }
			set { dialog_input.Text = value; }
		}

		public InfoDialog()
		{
			InitializeComponent();
		}

		private void button_ok_Click(object sender, RoutedEventArgs e)
		{
			result = true;
			this.Close();
		}

		private void button_nok_Click(object sender, RoutedEventArgs e)
		{
			result = false;
			this.Close();
		}

		private void button_cancel_Click(object sender, RoutedEventArgs e)
		{
			// Sets the shared flag read by other code; the dialog stays open and only shows the
			// cancel texts.
			cancelPacking = true;
			dialog_desc.Text = DialogCancelText;
			dialog_header.Text = DialogCancelHeader;
			button_cancel.Visibility = Visibility.Hidden;
		}

		private void button_MouseEnter(object sender, MouseEventArgs e)
		{
			(sender as Button).Focus();
		}

		/// <summary>
		/// Escape and Space map to NOK and OK only when the dialog is not in loading mode, while
		/// Escape can still trigger a visible cancel button.
		/// </summary>
		private void Window_KeyDown(object sender, KeyEventArgs e)
		{
			if (!DialogLoadingVisible)
			{
				if (button_nok.Visibility == Visibility.Visible && e.Key == Key.Escape)
				{
					button_nok.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
				}
				if (button_ok.Visibility == Visibility.Visible && e.Key == Key.Space)
				{
					button_ok.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
				}
			}

			if (button_cancel.Visibility == Visibility.Visible && e.Key == Key.Escape)
			{
				button_cancel.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
			}
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			var mainwin = System.Windows.Application.Current.MainWindow;
			this.Height = mainwin.Height;
			// The width is kept at a fixed ratio of the main window height, and the dialog is then
			// centred over the main window.
			this.Width = this.Height * 2.5454;
			this.Left = mainwin.Left + (mainwin.Width - this.Width) / 2;
			this.Top = mainwin.Top + (mainwin.Height - this.Height) / 2;

			(this.FindResource("fadein") as Storyboard).Begin();

			Keyboard.Focus(this);

			if (DialogLoadingVisible)
			{
				WarnIcon.Visibility = Visibility.Hidden;
				loadingPic1.Visibility = Visibility.Visible;

				System.Windows.Threading.DispatcherTimer dispatcherTimer = new System.Windows.Threading.DispatcherTimer();
				dispatcherTimer.Tick += dispatcherTimer_Tick;
				// When no real progress has been reported yet, the first tick waits 15 seconds, so
				// the synthetic progress does not appear at once.
				dispatcherTimer.Interval = new TimeSpan(0, 0, progressValue > 0 ? 0 : 15);
				dispatcherTimer.Start();

				System.Windows.Threading.DispatcherTimer dispatcherTimer2 = new System.Windows.Threading.DispatcherTimer();
				dispatcherTimer2.Tick += dispatcherTimer2_Tick;
				dispatcherTimer2.Interval = new TimeSpan(0, 0, 5);
				dispatcherTimer2.Start();
				Closed += delegate { dispatcherTimer.Stop(); dispatcherTimer2.Stop(); };

				this.Cursor = Cursors.Wait;

				// The cancel button is shown unless DialogCancelBtn is the empty string.
				if (DialogCancelBtn != "")
				{
					button_cancel.Visibility = Visibility.Visible;
					button_cancel.Content = DialogCancelBtn;
				}
			}
		}

		/// <summary>
		/// The first close attempt after a result is set starts the fade-out and cancels the close.
		/// CloseWindow later sets canClose and assigns DialogResult, which closes the window again
		/// and this time lets it through. Without a result, the window closes immediately without
		/// any animation.
		/// </summary>
		private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			if (result.HasValue)
			{
				if (animStart)
				{
					animStart = false;
					(this.FindResource("fadeout") as Storyboard).Begin();
				}
				if (!canClose)
					e.Cancel = true;
			}
		}

		private void CloseWindow(object sender, EventArgs e)
		{
			canClose = true;
			if (result.HasValue)
				DialogResult = result;
		}

		private void dispatcherTimer_Tick(object sender, EventArgs e)
		{
			((System.Windows.Threading.DispatcherTimer)sender).Interval = new TimeSpan(0, 0, 0, 0, progressValue > 0 ? 100 : 1000);
			progressBar.Value = progressValue > 0 ? progressValue : progress;
			progressBar.Visibility = Visibility.Visible;
			// The fallback value creeps toward 100 with shrinking steps: 50 becomes 51, which
			// becomes about 51.96, and so on.
			progress += (100 / progress) - 1;
			if (updaterFile != "")
			{
				dialog_desc.Text = updaterFile;
			}
		}

		private void dispatcherTimer2_Tick(object sender, EventArgs e)
		{
			if (updaterFile == "")
			{
				// While no update file name is shown, the current text is passed to
				// LoadingTextSelect every 5 seconds and replaced by its return value.
				dialog_desc.Text = LoadingTextSelect(dialog_desc.Text);
			}
		}
	}
}
