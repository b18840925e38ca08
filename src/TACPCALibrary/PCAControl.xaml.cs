/*
 * Shows a PCA result in the bubbleChart element, taking all data (scores, id, colour, shape,
 * selection and label maps, axis labels) from a PCAControlVM set as DataContext. Two integer
 * dependency properties act as triggers: changing RefreshFlag redraws the whole chart, and
 * changing RefreshFlag2 only refreshes the selection. Chart clicks and lasso selections go back to
 * the view model as integer ids. The view model's custom buttons are added once to the bottom
 * panel, and print and save act on the VisualControl element.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using TACResources.Print;

namespace TACPCALibrary
{
    /// <summary>
    /// Interaction logic for PCAControl.xaml
    /// </summary>
    public partial class PCAControl : UserControl
    {
        // constructor, load XAML
        public PCAControl()
        {
            this.InitializeComponent();
        }

        #region RefreshFlag - trigger re-display

        // RefreshFlag dependency property
        public static readonly DependencyProperty RefreshFlagProperty =
            DependencyProperty.Register("RefreshFlag",
                typeof(int), typeof(PCAControl),
                new FrameworkPropertyMetadata(-1,
                            FrameworkPropertyMetadataOptions.AffectsRender,
                    new PropertyChangedCallback(OnRefreshFlagChanged)));

        // RefreshFlag property
        public int RefreshFlag
        {
            get { return (int)GetValue(RefreshFlagProperty); }
            set { SetValue(RefreshFlagProperty, value); }
        }

        // handle refresh flag changes to trigger re-display
        private static void OnRefreshFlagChanged(DependencyObject d,
                            DependencyPropertyChangedEventArgs e)
        {
            if (d is PCAControl)
            {
                PCAControl pcaControl = (PCAControl)d;
                // A full redraw that rebuilds points and axis labels from the current view model.
                pcaControl.DrawPCA();
            }
        }
        #endregion

        #region RefreshFlag2 - trigger re-selection display

        // RefreshFlag2 dependency property
        public static readonly DependencyProperty RefreshFlag2Property =
            DependencyProperty.Register("RefreshFlag2",
                typeof(int), typeof(PCAControl),
                new FrameworkPropertyMetadata(-1,
                            FrameworkPropertyMetadataOptions.AffectsRender,
                    new PropertyChangedCallback(OnRefreshFlag2Changed)));

        // RefreshFlag2 property
        public int RefreshFlag2
        {
            get { return (int)GetValue(RefreshFlag2Property); }
            set { SetValue(RefreshFlag2Property, value); }
        }

        // handle refresh flag changes to trigger re-selection display
        private static void OnRefreshFlag2Changed(DependencyObject d,
                            DependencyPropertyChangedEventArgs e)
        {
            if (d is PCAControl)
            {
                PCAControl pcaControl = (PCAControl)d;
                pcaControl.UpdateSelection();
            }
        }
        #endregion

        // private flag
        private bool _addedCustomButtons = false;

        // update selection display
        private void UpdateSelection()
        {
            PCAControlVM vm = this.DataContext as PCAControlVM;
            // Selection is only drawn once a PCA result exists, so a selection map set before the
            // result is ignored.
            if (vm != null && vm.PCA != null && vm.SelectionMap != null)
            {
                bubbleChart.UpdateSelection(vm.SelectionMap);
            }
        }

        // event handler for chart's loaded event
        private void bubbleChart_Loaded(object sender, RoutedEventArgs e)
        {
            if (e != null) e.Handled = true;
            // Drawing on load as well means data already in the view model appears without waiting
            // for a RefreshFlag change.
            DrawPCA();
        }

        // build pca chart from pca result
        private void DrawPCA()
        {
            // Until InitializeComponent has run, the named chart element may not exist yet.
            if (!this.IsInitialized) return;

            PCAControlVM vm = this.DataContext as PCAControlVM;
            // With no view model or no result, the chart is cleared rather than left showing an
            // earlier result.
            if (vm == null || bubbleChart == null || vm.PCA == null)
            {
                if (bubbleChart != null)
                {
                    bubbleChart.Clear(true);
                }
                return;
            }

            bubbleChart.Draw(
                vm.Scores, vm.IDMap, vm.ColorMap, vm.ShapeMap, 
                vm.SelectionMap, vm.LabelMap, true);

            // Fresh bold black labels are made on each draw, one per axis in X, Y, Z order, from
            // the view model's label strings.
            TextBlock[] txts = new TextBlock[]{
                new TextBlock(), new TextBlock(), new TextBlock()};
            for (int i = 0; i < 3; i++)
            {
                txts[i].FontWeight = FontWeights.Bold;
                txts[i].Foreground = Brushes.Black;
            }
            txts[0].Text = vm.XLabel;
            txts[1].Text = vm.YLabel;
            txts[2].Text = vm.ZLabel;
            bubbleChart.AddXYZLabels(txts[0], txts[1], txts[2]);
        }

        // event handler to pass chart's object clicked/tapped event to vm
        private void bubbleChart_ObjectClicked(object sender, RoutedEventArgs e)
        {
            PCAControlVM vm = this.DataContext as PCAControlVM;
            // OriginalSource carries the clicked object's integer id rather than a visual element,
            // and any other type is ignored.
            if (vm != null && e.OriginalSource != null &&
                e.OriginalSource is Int32)
            {
                vm.OnObjectClicked((int)e.OriginalSource);
            }
        }

        // event handler to pass chart's lasso completed event to vm
        private void bubbleChart_LassoCompleted(object sender, RoutedEventArgs e)
        {
            PCAControlVM vm = this.DataContext as PCAControlVM;
            // For a lasso, OriginalSource carries the list of enclosed ids, and anything other
            // than a List<int> is ignored.
            if (vm != null && e.OriginalSource != null &&
                e.OriginalSource is List<Int32>)
            {
                vm.OnLassoCompleted((List<int>)e.OriginalSource);
            }
        }

        // default display button event handler
        private void DefaultView_Click(object sender, RoutedEventArgs e)
        {
            if (bubbleChart != null)
            {
                bubbleChart.DefaultView();
            }
        }

        // add vm custom buttons to bottom panel
        private void WrapPanel_Loaded(object sender, RoutedEventArgs e)
        {
            WrapPanel panel = sender as WrapPanel;
            PCAControlVM vm = this.DataContext as PCAControlVM;
            if (!_addedCustomButtons && panel != null && vm != null && 
                    vm.CustomButtons != null && vm.CustomButtons.Count > 0)
            {
                foreach (FrameworkElement item in vm.CustomButtons)
                {
                    // A left and top margin of 4 spaces the buttons apart from each other and from
                    // the panel's existing items.
                    item.Margin = new Thickness(4, 4, 0, 0);
                    panel.Children.Add(item);
                }
                _addedCustomButtons = true;
            }
        }

        #region Print, save buttons
        // print button event handler
        private void Print_Click(object sender, RoutedEventArgs e)
        {
            // Only the VisualControl element is printed, not the whole user control with its
            // buttons.
            PrintHelper.Print(this.VisualControl, "TAC");
        }
        // save button event handler
        private void Save_Click(object sender, RoutedEventArgs e)
        {
            MenuItem item = sender as MenuItem;
            if (item == null) return;

            // The clicked menu item's Tag string is passed on as the extension argument, and a Tag
            // that is not a string yields null.
            String ext = item.Tag as string;
            SaveImageHelper.SaveImage(this.VisualControl, ext);
        }
        #endregion

    }
}
