/*
 * Holds the PCA settings (selection mode, point caps for CEL and CHP data, variance scaling and
 * log conversion) and turns them into a compact string and back. The parameterless constructor
 * supplies the defaults that deserialization and the options dialog fall back to.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using TACLibrary;

namespace TACPCALibrary
{
  [Serializable]
  public class PCAOptions
  {
    #region PCAOptions Members

    public PCAMode Mode { get; set; }
    /// <summary>
    /// A cap of zero or below makes the readers use every row.
    /// </summary>
    public int MaxDataPoints_CEL { get; set; }
    public int MaxDataPoints_CHP { get; set; }
    public bool MultiplyByVariance { get; set; }
    public bool EnsureLogScale { get; set; }

    public PCAOptions(PCAMode mode, int maxDataPointsCEL, int maxDataPointsCHP, bool multiplyByVariance, bool ensureLogScale)
    {
      this.Mode = mode;
      this.MaxDataPoints_CEL = maxDataPointsCEL;
      this.MaxDataPoints_CHP = maxDataPointsCHP;
      this.MultiplyByVariance = multiplyByVariance;
      this.EnsureLogScale = ensureLogScale;
    }

    public PCAOptions()
    {
      this.Mode = PCAMode.Distributed;
      this.MaxDataPoints_CEL = 15000;
      this.MaxDataPoints_CHP = 5000;
      this.MultiplyByVariance = false;
      this.EnsureLogScale = false;
    }

    public string SerializeToBase64()
    {
      // Example: the defaults become "Distributed;15000;5000;False;False" before UTF-8 encoding
      // and Utils.EncodeBytes.
      string text = string.Join(";", new string[]
      {
        this.Mode.ToString(),
        this.MaxDataPoints_CEL.ToString(CultureInfo.InvariantCulture),
        this.MaxDataPoints_CHP.ToString(CultureInfo.InvariantCulture),
        this.MultiplyByVariance.ToString(),
        this.EnsureLogScale.ToString()
      });
      return Utils.EncodeBytes(Encoding.UTF8.GetBytes(text));
    }

    public static PCAOptions Deserialize(string base64String)
    {
      try
      {
        if (!string.IsNullOrEmpty(base64String))
        {
          string[] parts = Encoding.UTF8.GetString(Utils.DecodeBytes(base64String)).Split(';');
          PCAMode mode;
          int maxCEL;
          int maxCHP;
          bool multiplyByVariance;
          bool ensureLogScale;
          // Any problem gives the defaults rather than an error: empty input, a decoding
          // exception, a part count other than five, or a part that fails to parse.
          if (parts.Length == 5
            && Enum.TryParse<PCAMode>(parts[0], out mode)
            && int.TryParse(parts[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out maxCEL)
            && int.TryParse(parts[2], NumberStyles.Integer, CultureInfo.InvariantCulture, out maxCHP)
            && bool.TryParse(parts[3], out multiplyByVariance)
            && bool.TryParse(parts[4], out ensureLogScale))
          {
            return new PCAOptions(mode, maxCEL, maxCHP, multiplyByVariance, ensureLogScale);
          }
        }
      }
      catch { }

      return new PCAOptions();
    }
    #endregion
  }
}
