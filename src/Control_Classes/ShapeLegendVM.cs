using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace TACPCALibrary.Legend
{
    public class ShapeLegendItem
    {
        public string Name { get; set; }
        public string Shape { get; set; }
    }

    public class ShapeLegendVM : INotifyPropertyChanged
    {
        #region Constants

        // The shapes BubbleChart.Draw draws by shape index; 4 and above are pyramids.
        private static readonly string[] ShapeNames = { "Sphere", "Cube", "Cylinder", "Cone", "Pyramid" };

        #endregion

        #region Properties

        public string Title { get; private set; }

        public List<ShapeLegendItem> Items { get; private set; } = new List<ShapeLegendItem>();

        #endregion

        #region Methods

        public void SetData(string title, ILegendGenerator generator)
        {
            List<ShapeLegendItem> items = new List<ShapeLegendItem>();
            if (generator != null)
            {
                for (int i = 0; i < generator.Groups.Count; ++i)
                {
                    string shape = ShapeNames[Math.Min(i, ShapeNames.Length - 1)];
                    items.Add(new ShapeLegendItem { Name = generator.Groups[i].Name, Shape = shape });
                }
            }
            this.Title = title;
            this.Items = items;
            this.OnPropertyChanged("Title");
            this.OnPropertyChanged("Items");
        }

        #endregion

        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion
    }
}
