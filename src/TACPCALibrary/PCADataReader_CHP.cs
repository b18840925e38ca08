/*
 * Supplies the Calvin reader with CHP settings. The point cap comes from MaxDataPoints_CHP. The
 * signal data group, data set, column and linearity come from CalvinHelper, which reads only the
 * first file, so that file's layout is applied to all files.
 */
using Affymetrix.Data.Calvin;
using System.IO;
using TACLibrary.Calvin;

namespace TACPCALibrary
{
  public class PCADataReader_CHP : PCADataReader_Calvin
  {
    protected override void GetInfo(PCADataRow[] files, PCAOptions options, out string dataGroupName, out string dataSetName, out string columnName, out int maxNumDataPoints, out bool isLinear)
    {
      maxNumDataPoints = options.MaxDataPoints_CHP;

      using (var stream = File.OpenRead(files[0].FilePath))
      {
        CalvinData calvinData;
        CalvinProcessor.OpenCalvinData(stream, out calvinData);
        CalvinHelper.GetSignalDatasetInfo(calvinData, out dataGroupName, out dataSetName, out columnName, out isLinear);
      }
    }
  }
}
