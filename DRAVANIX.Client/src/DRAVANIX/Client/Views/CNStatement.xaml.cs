/*
 * Shows a modal-style statement window centered over the main window, with a help link carrying
 * the UI culture and the title-bar system menu removed once the window is loaded.
 */
using System;
using System.Windows;
using DRAVANIX.Client.Shared.Resources;
using System.Runtime.InteropServices;
using System.Windows.Interop;
using System.Windows.Markup;
using System.Threading;

namespace DRAVANIX.Client.Views
{
	/// <summary>
	/// CNStatement.xaml 的互動邏輯
	/// </summary>
	public partial class CNStatement : Window
	{
		private const int GWL_STYLE = -16;
		private const int WS_SYSMENU = 0x80000;

		[DllImport("user32.dll", SetLastError = true)]
		private static extern int GetWindowLong(IntPtr hWnd, int nIndex);

		[DllImport("user32.dll")]
		private static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

		public CNStatement()
		{
			InitializeComponent();
			this.Owner = Application.Current.MainWindow;
			double owner_left = Application.Current.MainWindow.Left;
			double owner_top = Application.Current.MainWindow.Top;
			double owner_width = Application.Current.MainWindow.Width;
			double owner_height = Application.Current.MainWindow.Height;

			// Centers horizontally over the owner: owner Left 100, Width 800 and this Width 400
			// give Left 100 + (800 - 400)/2 = 300.
			this.Left = owner_left + (owner_width - this.Width)/2;
			this.Top = owner_top + (owner_height - this.Height)/2;
		}
		private void Hyperlink_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
		{
			string lcid = Thread.CurrentThread.CurrentUICulture.Name;
			// The current UI culture name, e.g. "zh-TW", is passed as the lang query value.
			string url = string.Format("https://support.vendor.example/faq/location-confirmation?lang={0}", lcid);
			System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(url));
			// Marks the navigation handled so the hyperlink does not also try to navigate itself.
			e.Handled = true;
		}

		private void RegionSelectWindow_Loaded(object sender, RoutedEventArgs e)
		{
			// The native handle exists only after the window is loaded, which is why the style is
			// changed here rather than in the constructor.
			IntPtr hwnd = new WindowInteropHelper(this).Handle;
			// Clears WS_SYSMENU from the window style, removing the title-bar system menu and its
			// close button.
			SetWindowLong(hwnd, GWL_STYLE, GetWindowLong(hwnd, GWL_STYLE) & ~WS_SYSMENU);
		}
	}
}
