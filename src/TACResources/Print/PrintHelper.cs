using System.Windows;
using System.Windows.Controls;

namespace TACResources.Print
{
    public static class PrintHelper
    {
        #region Print

        // Asks for a printer and prints the element as it is shown.
        public static void Print(FrameworkElement element, string title)
        {
            PrintDialog dialog = new PrintDialog();
            if (dialog.ShowDialog() == true)
            {
                dialog.PrintVisual(element, title);
            }
        }

        #endregion
    }
}
