// Stand-in for WPF's MessageBox (PresentationFramework), which does not load under Mono, so that
// the tests can build FirmwareUpdater. It shows nothing and answers Yes to a yes/no question, as a
// user who confirms the update does. Only the tests build it.
namespace System.Windows
{
    public enum MessageBoxButton
    {
        OK,
        YesNo
    }

    public enum MessageBoxResult
    {
        OK,
        Yes,
        No
    }

    static class MessageBox
    {
        public static MessageBoxResult Show(string text, string caption = "", MessageBoxButton button = MessageBoxButton.OK)
        {
            return button == MessageBoxButton.YesNo ? MessageBoxResult.Yes : MessageBoxResult.OK;
        }
    }
}
