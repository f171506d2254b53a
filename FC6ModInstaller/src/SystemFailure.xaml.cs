/*
 * Shows the crash dialog and passes its work to SystemFailureHelper. When the window has loaded,
 * the three buttons are handed to Init with GameType.FC6. The first button builds a small
 * borderless window that is owned by this one and shows the sending texts, then passes it to
 * SystemFailureSend together with header, desc and the buttons. The second button calls
 * SecondButton, and the third closes the dialog.
 */
using System.Windows;
using System.Windows.Controls;
using ModInstallerData;
using ModInstallerData2;

namespace FC6ModInstaller
{
	/// <summary>The crash dialog: offers to send the log to the author.</summary>
	public partial class SystemFailure : Window
	{
		public SystemFailure()
		{
			InitializeComponent();
		}

		public void SetDesc(string d)
		{
			SystemFailureHelper.SetDesc(desc, d);
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			// This runs on Loaded, after InitializeComponent has created button_1 to button_3, so
			// Init gets the real controls.
			SystemFailureHelper.Init(this, GameType.FC6, button_1, button_2, button_3);
		}

		private void Button_1_Click(object sender, RoutedEventArgs e)
		{
			// The window is only built here, not shown; what happens to it is left to
			// SystemFailureSend.
			Window sending = new Window
			{
				Owner = this,
				WindowStyle = WindowStyle.None,
				ResizeMode = ResizeMode.NoResize,
				ShowInTaskbar = false,
				SizeToContent = SizeToContent.WidthAndHeight,
				WindowStartupLocation = WindowStartupLocation.CenterOwner,
				Content = new TextBlock
				{
					Margin = new Thickness(20),
					Text = SystemFailureHelper.sendingHeader + "\n" + SystemFailureHelper.sendingDesc
				}
			};
			SystemFailureHelper.SystemFailureSend(header, desc, button_1, button_2, button_3, sending);
		}

		private void Button_2_Click(object sender, RoutedEventArgs e)
		{
			SystemFailureHelper.SecondButton();
		}

		private void Button_3_Click(object sender, RoutedEventArgs e)
		{
			Close();
		}
	}
}
