/*
 * A modal wait window that starts the delegate's version check once its content has rendered. It
 * forwards the cancel button to the delegate and disables the button so a second click cannot
 * cancel again.
 */
using System.Windows;
using Ralleria.VOCALOID.Properties;

namespace Ralleria.VOCALOID.VSGKit
{
	public partial class VSGWaitWindow : Window
	{
		private readonly IVSGWaitWindowDelegate windowDelegate;

		public VSGWaitWindow(IVSGWaitWindowDelegate windowDelegate)
		{
			this.windowDelegate = windowDelegate;
			InitializeComponent();

			messageLabel.Content = Properties.Resources.CheckUpdate_Waiting;

			ContentRendered += (s, e) =>
			{
				windowDelegate?.WaitWindowContentRendered(this);
			};
		}

		private void ButtonCancel_Click(object sender, RoutedEventArgs e)
		{
			buttonCancel.IsEnabled = false;
			windowDelegate?.WaitWindowDidCancelByUser(this);
		}
	}
}
