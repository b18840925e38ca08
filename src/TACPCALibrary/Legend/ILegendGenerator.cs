/*
 * Contract for legends: a list of groups, and a lookup from a value to its group index.
 */
using System.Collections.Generic;

namespace TACPCALibrary.Legend
{
    public interface ILegendGenerator
    {
        List<LegendGroup> Groups { get; }
        int GetGroupIndex(string value);
    }
}
