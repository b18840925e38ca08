/*
 * Contract for turning input rows and options into a float matrix, reporting progress through a
 * callback.
 */
using System;

namespace TACPCALibrary
{
    public interface IPCADataReader
    {
        float[,] GetData(PCADataRow[] files, PCAOptions options, Action<double> progressChanged);
    }
}
