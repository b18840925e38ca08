/*
 * Describes one input sample for PCA. The base row has an ID, a data type and an optional file
 * path, array type and attributes. Subclasses add text samples that carry their own values and
 * samples held inside a TAC result.
 */
using System.Collections.Generic;
using TACLibrary;

namespace TACPCALibrary
{
  public class PCADataRow
  {
    public string FilePath { get; set; }

    public string ID { get; private set; }

    public Dictionary<string, string> Attributes { get; set; }

    public PCADataType DataType { get; private set; }

    public string ArrayType { get; set; }

    public PCADataRow(string id, PCADataType dataType)
    {
      this.ID = id;
      this.DataType = dataType;
    }
  }

  public class PCADataRow_Text : PCADataRow
  {
    public List<float> Data { get; private set; }

    public PCADataRow_Text(string id) : base(id, PCADataType.Text)
    {
      this.Data = new List<float>();
    }
  }

  public class PCADataRow_TACResult : PCADataRow
  {
    public TACResult Result { get; private set; }

    /// <summary>
    /// Index into each probeset's Samples array where this sample's value sits.
    /// </summary>
    public int RowIndex { get; private set; }

    public PCADataRow_TACResult(string id, int rowIndex, TACResult tacResult, bool isCHP)
      : base(id, isCHP ? PCADataType.TACResult_CHP : PCADataType.TACResult_CEL)
    {
      this.Result = tacResult;
      this.RowIndex = rowIndex;
    }
  }
}
