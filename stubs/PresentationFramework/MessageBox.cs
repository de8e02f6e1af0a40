// Stands in for WPF's System.Windows.MessageBox (PresentationFramework), which Mono lacks:
// the message goes to the console and the answer is OK, so a start without a screen goes on.
namespace System.Windows
{
    public enum MessageBoxButton { OK = 0, OKCancel = 1 }
    public enum MessageBoxImage { None = 0, Asterisk = 64 }
    public enum MessageBoxResult { None = 0, OK = 1, Cancel = 2 }

    public static class MessageBox
    {
        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon)
        {
            Console.WriteLine(caption + ": " + messageBoxText);
            return MessageBoxResult.OK;
        }
    }
}
