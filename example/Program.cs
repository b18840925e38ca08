using System;
using System.Windows;
using System.Windows.Controls;
using TACLibrary.Config;
using TACPCALibrary;

namespace TACPCAExample
{
    public static class Program
    {
        [STAThread]
        public static void Main()
        {
            var table = new PCATableVM();
            var plot = new PCAControlVM(table, new ViewerSetting());
            table.Plot = plot;

            var tableView = (FrameworkElement)table.View;
            tableView.Width = 420;
            var panel = new DockPanel();
            DockPanel.SetDock(tableView, Dock.Left);
            panel.Children.Add(tableView);
            panel.Children.Add(plot.View);

            var window = new Window { Title = "TAC PCA", Width = 1280, Height = 760, Content = panel };
            window.Closed += (s, e) => { plot.Save(); plot.Dispose(); table.Dispose(); };
            new Application().Run(window);
        }
    }
}
