/*
 * Holds the data attached to one 3D visual in the bubble chart: an index fixed at construction,
 * text for identification and labelling, a position, a selection cross with its selected flag, and
 * whether the visual may be resized. ViewModel.Scale reads Position, Scaleable and Selected to
 * rescale each bubble and move its cross.
 */
using System;
using System.Windows.Media.Media3D;

namespace TACPCALibrary.BubbleChart
{
    public class ModelVisualAttachment
    {
        #region PROPERTIES =====================================================

        #region core --------------------------------------------------------------------------------
        public int Index { get; private set; }
        public string ID { get; set; }
        public string Label { get; set; }
        #endregion

        #region position ----------------------------------------------------------------------------
        /// <summary>
        /// ViewModel.Scale uses this as the centre of the scale transform, so it must match the
        /// visual's actual centre.
        /// </summary>
        public Point3D Position { get; set; }
        #endregion

        #region selection ---------------------------------------------------------------------------
        public ModelVisual3D SelectionCross { get; set; }
        public bool Selected { get; set; }
        #endregion

        #region scale -------------------------------------------------------------------------------
        /// <summary>
        /// When false, ViewModel.Scale leaves the visual at its own size; set only through the
        /// constructor, where it defaults to true.
        /// </summary>
        public bool Scaleable { get; private set; }
        #endregion
        #endregion

        #region CONSTRUCTOR ====================================================

        public ModelVisualAttachment(int Index, bool Scaleable = true)
        {
            this.Index = Index;
            Selected = false;
            this.Scaleable = Scaleable;
        }
        #endregion
    }
}
