/*
 * Dialog that shows the Text dependency property and records in DialogResult whether the user
 * pressed OK or Cancel.
 */
using System.Windows;
using System.Windows.Controls;

namespace Samples.Bookshelf.Admin
{
    public partial class ConfirmActionWindow : ChildWindow
    {
        public ConfirmActionWindow()
        {
            this.InitializeComponent();
            // Binding the window to itself lets the markup read Text from it.
            this.DataContext = this;
        }

        public string Text
        {
            get { return (string)this.GetValue(TextProperty); }
            set { this.SetValue(TextProperty, value); }
        }

        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof(string), typeof(ConfirmActionWindow), null);

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult on a ChildWindow also closes it, which raises Closed for any
            // waiting listener.
            this.DialogResult = true;
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }
    }
}
