/*
 * Code-behind for a window whose button handler closes it.
 */
using System.Windows;
using System.Windows.Controls;

namespace TACPCALibrary.BubbleChart
{
    /// <summary>
    /// Interaction logic for ExtendedControlsWindow.xaml
    /// </summary>
    public partial class ExtendedControlsWindow : Window
    {
        public ExtendedControlsWindow()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Click handler; closing this window is its only action.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
