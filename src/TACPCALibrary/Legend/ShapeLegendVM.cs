/*
 * Makes shape legend items, naming each group's shape from a fixed table by its group index;
 * Math.Min keeps large indices in range, so index 7 gets entry 4.
 */
using System;

namespace TACPCALibrary.Legend
{
    public class ShapeLegendItem
    {
        public string Name { get; set; }
        public string Shape { get; set; }
    }

    public class ShapeLegendVM : LegendVM<ShapeLegendItem>
    {
        // The shapes BubbleChart.Draw draws by shape index; 4 and above are pyramids.
        private static readonly string[] ShapeNames = { "Sphere", "Cube", "Cylinder", "Cone", "Pyramid" };

        protected override ShapeLegendItem MakeItem(string name, int groupIndex)
        {
            return new ShapeLegendItem { Name = name, Shape = ShapeNames[Math.Min(groupIndex, ShapeNames.Length - 1)] };
        }
    }
}
