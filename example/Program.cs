/*
 * Builds a window with a PCA table view model on the left, its plot filling the rest, and a
 * progress bar at the bottom. The table is created first and passed to the plot's constructor,
 * then receives the plot through its Plot property, so each refers to the other. When the window
 * closes, the plot is saved and disposed, and then the table is disposed.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using TACLibrary.Config;
using TACPCALibrary;
using TACResources;

namespace TACPCAExample
{
    public static class Program
    {
        /// <summary>
        /// WPF windows and controls need a single-threaded apartment thread.
        /// </summary>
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

            // the progress of a PCA run, shown while the library reports it
            var progress = new ProgressBar { Maximum = 1, Height = 16 };
            // Maximum = 1 matches the 0..1 range that Progress reports.
            progress.SetBinding(ProgressBar.ValueProperty, new Binding(nameof(DialogService.Progress)) { Source = DialogService.Instance, Mode = BindingMode.OneWay });
            progress.SetBinding(UIElement.VisibilityProperty, new Binding(nameof(DialogService.ShowProgress)) { Source = DialogService.Instance, Converter = new BooleanToVisibilityConverter() });
            DockPanel.SetDock(progress, Dock.Bottom);
            panel.Children.Add(progress);
            // Added last and undocked, the plot takes whatever space the table and the progress
            // bar leave.
            panel.Children.Add(plot.View);

            var window = new Window { Title = "TAC PCA", Width = 1280, Height = 760, Content = panel };
            window.Closed += (s, e) => { plot.Save(); plot.Dispose(); table.Dispose(); };
            new Application().Run(window);
        }
    }
}
