/*
 * Provides app-wide start-up behaviour plus shared WPF helpers for the installer windows. The App
 * constructor allows only one running instance by means of a named mutex, and routes any unhandled
 * UI-thread exception to a log write, a failure dialog and process termination. Value converters
 * turn a numeric width into a negative scroll offset, and turn an angle into a point on a circle
 * and an arc-size flag. CircularProgressBar converts its Value into an animated Angle that those
 * angle converters can consume. NavButton supplies attached image properties, and MITextBlock
 * reformats bound strings into spaced capitals or title case.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using static ModInstallerData.DataStorage;
using static ModInstallerData.SharedFunctions;
using static ModInstallerData2.MainClass;

namespace FC6ModInstaller
{
	public partial class App : Application
	{
		private const int SW_SHOWNORMAL = 1;
		
		[DllImport("User32.dll", EntryPoint = "SetForegroundWindow")]
		static extern bool SetForegroundWindow(IntPtr hWnd);

		[DllImport("user32.dll")]
		static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

		/// <summary>
		/// Created with initial ownership under a fixed name, so it is shared across processes; in
		/// a second process the constructor does not gain ownership because the first instance
		/// already holds it.
		/// </summary>
		readonly Mutex _mutex = new Mutex(true, "FC6ModInstallerInstance");

		public App()
		{
			// if mutex couldn't be aquired, presume other instance is already running, show the other window, and leave
			if (!_mutex.WaitOne(TimeSpan.Zero))
			{
				ShowExistingWindow();
				Shutdown();
			}
			
			// intercept unhandled error here
			this.Dispatcher.UnhandledException += OnDispatcherUnhandledException;
		}
		/// <summary>
		/// Logs the full exception text, shows its message in a modal SystemFailure dialog, and
		/// then kills the process once the dialog closes, so the app never continues after an
		/// unhandled dispatcher error.
		/// </summary>
		private void OnDispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
		{
			ModInstallerData.Logging.Write(e.Exception.ToString());

			SystemFailure msgFail = new SystemFailure();
			msgFail.SetDesc(e.Exception.Message);
			msgFail.ShowDialog();
			
			Process.GetCurrentProcess().Kill();

			e.Handled = true;
		}
	}
}

/////////////////////////////
// CONVERTER
/////////////////////////////

namespace FC6ModInstaller
{
	public class MarqueeConverter : System.Windows.Data.IValueConverter
	{
		/// <summary>
		/// Values below 510 give no offset; larger values give 490 minus the value, e.g. 600 gives
		/// -110. ConvertBack only negates its input and does not reverse the 490 shift.
		/// </summary>
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			double derived = System.Convert.ToDouble(value);
			return derived < 510 ? 0 : (derived * -1) + 490;
		}
		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			return System.Convert.ToDouble(value) * -1;
		}
	}

	public class MarqueeConverterSelectButton : System.Windows.Data.IValueConverter
	{
		/// <summary>
		/// Same scheme with 530 as both threshold and shift: 700 gives -170, while anything under
		/// 530 gives 0.
		/// </summary>
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			double derived = System.Convert.ToDouble(value);
			return derived < 530 ? 0 : (derived * -1) + 530;
		}
		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			return System.Convert.ToDouble(value) * -1;
		}
	}

	public class MarqueeConverterDependencyButton : System.Windows.Data.IValueConverter
	{
		/// <summary>
		/// Same scheme with 610 as both threshold and shift: 800 gives -190, while anything under
		/// 610 gives 0.
		/// </summary>
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			double derived = System.Convert.ToDouble(value);
			return derived < 610 ? 0 : (derived * -1) + 610;
		}
		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			return System.Convert.ToDouble(value) * -1;
		}
	}

	class AngleToPointConverter : System.Windows.Data.IValueConverter
	{
		/// <summary>
		/// Maps degrees clockwise from the top onto a circle of radius 50 centred at (50,50): 0
		/// gives (50,0), 90 gives (100,50) and 180 gives (50,100). The value must be a boxed double
		/// or the cast throws.
		/// </summary>
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			double angle = (double)value;
			double radius = 50;
			double radAngle = angle * (Math.PI / 180.0);

			double x = Math.Sin(radAngle) * radius + (radius);
			double y = -Math.Cos(radAngle) * radius + (radius);
			return new System.Windows.Point(x, y);
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}

	class AngleToIsLargeConverter : System.Windows.Data.IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// True once the angle exceeds half a turn, e.g. 270 gives true and 180 gives false.
			return (double)value > 180;
		}

		public object ConvertBack(object value, Type targetTypes, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}

////////////////////////////////
// PROGRESS CIRCLE
////////////////////////////////

namespace FC6ModInstaller
{
	public class CircularProgressBar : ProgressBar
	{
		public static readonly DependencyProperty AngleProperty =
		DependencyProperty.Register(nameof(Angle), typeof(double),
		  typeof(CircularProgressBar), new PropertyMetadata(0d));

		public static readonly DependencyProperty StrokeThicknessProperty =
		DependencyProperty.Register(nameof(StrokeThickness), typeof(double),
		  typeof(CircularProgressBar),
		  new PropertyMetadata(10d));


		public CircularProgressBar() : base()
		{
			this.ValueChanged += CircularProgressBar_ValueChanged;
		}

		/// <summary>
		/// Scales Value into 0 to 359.999 degrees, e.g. 50 of a Maximum of 100 gives 179.9995, and
		/// animates Angle there over 100 ms. Stopping short of 360 matters because 360 would map to
		/// the same point as 0 in AngleToPointConverter. SnapshotAndReplace starts the new
		/// animation from the current animated angle, so rapid updates do not jump.
		/// </summary>
		private void CircularProgressBar_ValueChanged(object sender,
		  RoutedPropertyChangedEventArgs<double> e)
		{
			CircularProgressBar circularProgressBar = sender as CircularProgressBar;
			double oldAngle = circularProgressBar.Angle;
			double newAngle = (e.NewValue / circularProgressBar.Maximum) * 359.999d;
			System.Windows.Media.Animation.DoubleAnimation animation
			  = new System.Windows.Media.Animation.DoubleAnimation(oldAngle, newAngle, TimeSpan.FromMilliseconds(100));
			circularProgressBar.BeginAnimation(AngleProperty, animation,
			  System.Windows.Media.Animation.HandoffBehavior.SnapshotAndReplace);
		}

		public double Angle
		{
			get { return (double)GetValue(AngleProperty); }
			set { SetValue(AngleProperty, value); }
		}

		public double StrokeThickness
		{
			get { return (double)GetValue(StrokeThicknessProperty); }
			set { SetValue(StrokeThicknessProperty, value); }
		}
	}
}

/////////////////////////////////
// SUBCLASS
/////////////////////////////////

namespace FC6ModInstaller
{
	public class NavButton
	{
		/// <summary>
		/// Image that replaces the original button
		/// </summary>
		public static readonly DependencyProperty ImageProperty = DependencyProperty.RegisterAttached("Image", typeof(ImageSource), typeof(NavButton), new FrameworkPropertyMetadata((ImageSource)null));

		/// <summary>
		/// Image of the Mask to toggle opacity
		/// </summary>
		public static readonly DependencyProperty ImageMaskProperty = DependencyProperty.RegisterAttached("ImageMask", typeof(ImageSource), typeof(NavButton), new FrameworkPropertyMetadata((ImageSource)null));

		public static ImageSource GetImage(DependencyObject obj)
		{
			return (ImageSource)obj.GetValue(ImageProperty);
		}

		public static ImageSource GetImageMask(DependencyObject obj)
		{
			return (ImageSource)obj.GetValue(ImageMaskProperty);
		}

		public static void SetImage(DependencyObject obj, ImageSource value)
		{
			obj.SetValue(ImageProperty, value);
		}

		public static void SetImageMask(DependencyObject obj, ImageSource value)
		{
			obj.SetValue(ImageMaskProperty, value);
		}
	}

	public class MITextBlock : TextBlock
	{
		public string SpaceText
		{
			get { return (string)GetValue(SpaceTextProperty); }
			set { SetValue(SpaceTextProperty, value); }
		}
		public static readonly DependencyProperty SpaceTextProperty = DependencyProperty.Register(
			"SpaceText", typeof(string), typeof(TextBlock), new PropertyMetadata(string.Empty, OnChangedSpace));
		/// <summary>
		/// Upper-cases each character with the invariant culture and separates characters with a
		/// single space, while each source space becomes two spaces. For example, "ab c" gives "A B
		/// C". A null value shows "N/A".
		/// </summary>
		private static void OnChangedSpace(DependencyObject obj, DependencyPropertyChangedEventArgs args)
		{
			TextBlock text_block = (TextBlock)obj;
			if (args.NewValue != null)
			{
				char[] chars = args.NewValue.ToString().ToCharArray();
				string new_text = "";
				foreach (char c in chars)
				{
					if (c == ' ')
					{
						new_text += "  ";
					}
					else
					{
						if (new_text != "")
							new_text += " ";
						new_text += char.ToUpper(c, System.Globalization.CultureInfo.InvariantCulture).ToString();
					}
				}
				text_block.Text = new_text;
			}
			else
			{
				text_block.Text = "N/A";
			}
		}
		public string CapitalText
		{
			get { return (string)GetValue(CapitalTextProperty); }
			set { SetValue(CapitalTextProperty, value); }
		}
		public static readonly DependencyProperty CapitalTextProperty = DependencyProperty.Register(
			"CapitalText", typeof(string), typeof(TextBlock), new PropertyMetadata(string.Empty, OnChangedCapital));
		/// <summary>
		/// Lower-cases the text and then title-cases it with the current thread culture, e.g.
		/// "hELLO wORLD" gives "Hello World". A null value shows "N/A".
		/// </summary>
		private static void OnChangedCapital(DependencyObject obj, DependencyPropertyChangedEventArgs args)
		{
			TextBlock text_block = (TextBlock)obj;
			if (args.NewValue != null)
			{
				string old_text = args.NewValue.ToString();
				text_block.Text = System.Threading.Thread.CurrentThread.CurrentCulture.TextInfo.ToTitleCase(old_text.ToLower());
			}
			else
			{
				text_block.Text = "N/A";
			}
		}
	}
}
