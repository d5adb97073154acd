/*
 * A control built in code that stacks a caption over a thin 0 to 100 progress bar for one calendar
 * during a sync. It carries that calendar's ID and type so the caller can find the row that
 * belongs to a calendar.
 */
using System.Windows.Controls;
using System.Windows.Media;
using Utility;

namespace OutlookCalendarSync2
{
    /// <summary>
    /// 同步畫面中一個行事曆的進度列
    /// </summary>
    public class progressText : UserControl
    {
        private readonly TextBlock _text = new TextBlock();
        private readonly ProgressBar _bar = new ProgressBar { Height = 8, Minimum = 0, Maximum = 100 };

        public progressText()
        {
            StackPanel panel = new StackPanel();
            panel.Children.Add(_text);
            panel.Children.Add(_bar);
            Content = panel;
        }

        public string sGALLALIACalendarID { get; set; }

        public GALLALIACalendarType stCalendarType { get; set; }

        public string Text
        {
            get { return _text.Text; }
            set { _text.Text = value; }
        }

        // 0 - 100
        public int Progress
        {
            get { return (int)_bar.Value; }
            // The bar keeps its value within 0 to 100, so setting 150 shows a full bar and reads
            // back as 100.
            set { _bar.Value = value; }
        }

        // a calendar whose sync didn't finish shows in red
        public bool bErrorStatus
        {
            // This property is write-only; setting false turns the caption black again.
            set { _text.Foreground = value ? Brushes.Red : Brushes.Black; }
        }
    }
}
