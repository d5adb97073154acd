/*
 * A page that shows one line of text, set through the constructor or later through sText, which
 * reads and writes the text block directly.
 */
using System.Windows;
using System.Windows.Controls;


namespace OutlookCalendarSync2
{
    /// <summary>
    /// PageLoading.xaml 的互動邏輯
    /// </summary>
    public partial class PageLoading : System.Windows.Controls.Page
    {
        public string sText { get { return textBlock.Text; } set { textBlock.Text = value; } }
        public PageLoading()
        {
            this.InitializeComponent();
        }

        public PageLoading(string text)
        {
            this.InitializeComponent();
            this.sText = text;
        }
    }
}
