/*
 * Makes color legend items: group index i gets a solid brush of ResourceUtils.IndexToColor2(i),
 * frozen so the brush is read-only and usable from any thread.
 */
using System.Windows.Media;
using TACResources;

namespace TACPCALibrary.Legend
{
    public class ColorLegendItem
    {
        public string Name { get; set; }
        public Brush Brush { get; set; }
    }

    public class ColorLegendVM : LegendVM<ColorLegendItem>
    {
        protected override ColorLegendItem MakeItem(string name, int groupIndex)
        {
            SolidColorBrush brush = new SolidColorBrush(ResourceUtils.IndexToColor2(groupIndex));
            brush.Freeze();
            return new ColorLegendItem { Name = name, Brush = brush };
        }
    }
}
