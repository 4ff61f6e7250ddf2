// Stand-in for WPF's MessageBox (assembly PresentationFramework), which Mono lacks: without it Mono cannot
// compile any add-in method that may show a message, e.g. ThisAddIn.RegisterFunction. It holds only
// MessageBox.Show(text, caption, button, icon) and its enums; the message goes to standard error and
// is answered OK. The rest of WPF is not here.
using System.Reflection;

[assembly: AssemblyVersion("4.0.0.0")]

namespace System.Windows
{
	public enum MessageBoxButton { OK = 0 }

	public enum MessageBoxImage { Error = 16 }

	public enum MessageBoxResult { OK = 1 }

	public static class MessageBox
	{
		public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon)
		{
			Console.Error.WriteLine(caption + ": " + messageBoxText);
			return MessageBoxResult.OK;
		}
	}
}
