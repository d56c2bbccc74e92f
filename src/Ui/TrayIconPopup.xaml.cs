/*
 * User control for the tray icon's popup; its only behaviour is replacing the text of its named
 * text element through UpdateText.
 */
using System.Windows;
using System.Windows.Controls;

namespace Welberel.Ui
{
    /// <summary>
    /// Interaction logic for TrayIconPopup.xaml
    /// </summary>
    public partial class TrayIconPopup : UserControl
    {
        public TrayIconPopup()
        {
            InitializeComponent();
        }

        public void UpdateText(string text)
        {
            this.text.Text = text;
        }
    }
}
