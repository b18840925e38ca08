using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Media;
using TACResources;

namespace TACPCALibrary.Legend
{
    public class ColorLegendItem
    {
        public string Name { get; set; }
        public Brush Brush { get; set; }
    }

    public class ColorLegendVM : INotifyPropertyChanged
    {
        #region Properties

        public string Title { get; private set; }

        public List<ColorLegendItem> Items { get; private set; } = new List<ColorLegendItem>();

        #endregion

        #region Methods

        public void SetData(string title, ILegendGenerator generator)
        {
            List<ColorLegendItem> items = new List<ColorLegendItem>();
            if (generator != null)
            {
                for (int i = 0; i < generator.Groups.Count; ++i)
                {
                    SolidColorBrush brush = new SolidColorBrush(ResourceUtils.IndexToColor2(i));
                    brush.Freeze();
                    items.Add(new ColorLegendItem { Name = generator.Groups[i].Name, Brush = brush });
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
