/*
 * Supplies the Calvin reader with fixed CEL settings: the Intensity column of the "Default
 * Group"/"Intensity" data set, treated as linear and capped by MaxDataPoints_CEL.
 */
namespace TACPCALibrary
{
  public class PCADataReader_CEL : PCADataReader_Calvin
  {
    protected override void GetInfo(PCADataRow[] files, PCAOptions options, out string dataGroupName, out string dataSetName, out string columnName, out int maxNumDataPoints, out bool isLinear)
    {
      dataGroupName = "Default Group";
      dataSetName = "Intensity";
      columnName = "Intensity";
      maxNumDataPoints = options.MaxDataPoints_CEL;
      isLinear = true;
    }
  }
}
