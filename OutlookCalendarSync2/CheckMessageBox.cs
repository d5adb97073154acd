/*
 * Builds a small modal window in code with a wrapped message, one check box and an OK button. It
 * blocks until the window closes, then returns the check box's state.
 */
using System.Windows;
using System.Windows.Controls;

namespace OutlookCalendarSync2
{
    /// <summary>
    /// 附勾選框的訊息框
    /// </summary>
    public static class CheckMessageBox
    {
        /// <summary>
        /// Shows the message with a check box and OK; gives back the check box's state
        /// </summary>
        public static bool? show(string message, string checkText, string title)
        {
            CheckBox check = new CheckBox { Content = checkText, Margin = new Thickness(0, 10, 0, 10) };
            Button ok = new Button { Content = "OK", Width = 80, IsDefault = true, HorizontalAlignment = HorizontalAlignment.Right };
            StackPanel panel = new StackPanel { Margin = new Thickness(15) };
            panel.Children.Add(new TextBlock { Text = message, TextWrapping = TextWrapping.Wrap });
            panel.Children.Add(check);
            panel.Children.Add(ok);

            Window box = new Window
            {
                Title = title,
                Content = panel,
                MaxWidth = 400,
                SizeToContent = SizeToContent.WidthAndHeight,
                ResizeMode = ResizeMode.NoResize,
                WindowStartupLocation = WindowStartupLocation.CenterScreen
            };
            // OK and the title bar's close button both just close the window, so the caller can't
            // tell them apart. Only the check box state comes back.
            ok.Click += (s, e) => box.Close();
            box.ShowDialog();
            // A new CheckBox starts unchecked and is not three-state, so this returns true or
            // false, never null.
            return check.IsChecked;
        }
    }
}
