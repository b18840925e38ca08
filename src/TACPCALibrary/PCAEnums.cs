/*
 * Enumerations for the mouse action, the input data type and the PCA mode; only PCAMode is marked
 * serializable.
 */
using System;
using System.Windows;
using System.Windows.Media.Media3D;

namespace TACPCALibrary
{
    public enum PCAMouseAction { Lasso, Rotate, Pan, Zoom, None }

    public enum PCADataType { CEL, CHP, Text, TACResult_CHP, TACResult_CEL, Unknown }

    [Serializable]
    public enum PCAMode { Distributed, Variance }
}
