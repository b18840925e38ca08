/*
 * Code-behind for the PCA options view; its constructor only loads the XAML-defined content.
 */
using System.Windows;
using System.Windows.Controls;
using TACResources;
using TACResources.ViewModels;
using TACLibrary.Config;

namespace TACPCALibrary
{
  public partial class PCAOptionsView : System.Windows.Controls.UserControl
  {
    public PCAOptionsView()
    {
      InitializeComponent();
    }
  }
}
