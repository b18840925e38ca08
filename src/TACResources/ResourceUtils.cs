using System.Windows.Input;
using System.Windows.Media;
using TACResources.Table;

namespace TACResources
{
    public static class ResourceUtils
    {
        #region Values

        // The row's value, or defaultValue when there is none.
        public static string GetValue(IValueRetriever<string> retriever, RowVM row, string defaultValue)
        {
            string value;
            if (retriever != null && retriever.TryGetValue(row, out value))
            {
                return value;
            }
            return defaultValue;
        }

        #endregion

        #region Keyboard

        public static bool IsControlPressed
        {
            get { return (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control; }
        }

        public static bool IsShiftPressed
        {
            get { return (Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift; }
        }

        #endregion

        #region Colors

        // Distinct colours for the groups of a legend (magenta is left out: it marks the selection).
        private static readonly Color[] _supportedColors2 = new Color[]
        {
            Color.FromRgb(31, 119, 180),   // blue
            Color.FromRgb(255, 127, 14),   // orange
            Color.FromRgb(44, 160, 44),    // green
            Color.FromRgb(214, 39, 40),    // red
            Color.FromRgb(148, 103, 189),  // purple
            Color.FromRgb(140, 86, 75),    // brown
            Color.FromRgb(227, 119, 194),  // pink
            Color.FromRgb(127, 127, 127),  // grey
            Color.FromRgb(188, 189, 34),   // olive
            Color.FromRgb(23, 190, 207),   // cyan
            Color.FromRgb(0, 0, 128),      // navy
            Color.FromRgb(255, 215, 0),    // gold
            Color.FromRgb(0, 100, 80),     // dark teal
            Color.FromRgb(0, 0, 0),        // black
            Color.FromRgb(174, 199, 232),  // light blue
            Color.FromRgb(128, 0, 0)       // maroon
        };

        public static Color[] SupportedColors2
        {
            get { return _supportedColors2; }
        }

        // The palette colour for a group index, wrapping; a negative index gives the first colour.
        public static Color IndexToColor2(int index)
        {
            if (index < 0)
            {
                return _supportedColors2[0];
            }
            return _supportedColors2[index % _supportedColors2.Length];
        }

        #endregion
    }
}
