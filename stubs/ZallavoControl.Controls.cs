// Stand-in for ZallavoControl.Controls (the host's WPF controls): its message box hands on to
// WPF's own.
using System;
using System.Windows;

namespace ZallavoControl.Controls
{
    public static class MessageBox
    {
        public static MessageBoxResult Show(string text, string detail, string caption, MessageBoxButton button, MessageBoxImage image)
        {
            return System.Windows.MessageBox.Show(string.IsNullOrEmpty(detail) ? text : text + Environment.NewLine + detail, caption, button, image);
        }
    }
}
