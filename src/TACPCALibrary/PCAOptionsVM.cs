/*
 * View model for the PCA options dialog. It copies a PCAOptions into editable fields and keeps the
 * two point caps as text, so that any typed input can be held and checked. Each cap setter
 * validates its text and raises change notices for the value and its error. Closing with OK is
 * cancelled while either error is set, and GetOptions rebuilds a PCAOptions from the fields.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using TACResources;
using TACResources.ViewModels;
using TACLibrary.Config;

namespace TACPCALibrary
{
  public class PCAOptionsVM : DialogVM
  {

    public bool ShowAdvanceOptions { get; private set; }
    public bool HasCELOption { get; private set; }
    public bool HasCHPOption { get; private set; }
    public PCAOptionsVM(PCAOptions options, PCADataType dataType)
      : base("PCA Options", new Size(350, 230), new DialogWindowOptions(DialogButton.OKCancel, null, false, true, false, true, true, true))
    {
      // CEL, Text and TACResult_CEL data use the CEL cap, while CHP and TACResult_CHP data use the
      // CHP cap.
      this.HasCELOption = dataType == PCADataType.CEL || dataType == PCADataType.Text || dataType == PCADataType.TACResult_CEL;
      this.HasCHPOption = dataType == PCADataType.CHP || dataType == PCADataType.TACResult_CHP;

      // Fields are set directly, bypassing the setters, so no validation runs and both error
      // messages start as null.
      this._mode = options.Mode;
      this._maxCEL = options.MaxDataPoints_CEL.ToString();
      this._maxCHP = options.MaxDataPoints_CHP.ToString();
      this._multiplyByVariance = options.MultiplyByVariance;
      this._ensureLogScale = options.EnsureLogScale;
      this.DefaultCommand = new GenericCommand(SetToDefault);
      // Advanced options stay hidden unless the ShowAdvancePCAOptions configuration value is true.
      this.ShowAdvanceOptions = TACLibrary.Config.ConfigService.Instance.GetConfigValueBool("ShowAdvancePCAOptions", null, false);
    }

    /// <summary>
    /// Goes through the property setters so the view is notified and both cap errors are
    /// recomputed.
    /// </summary>
    private void SetToDefault()
    {
      var options = new PCAOptions();
      this.Mode = options.Mode;
      this.MaxCEL = options.MaxDataPoints_CEL.ToString();
      this.MaxCHP = options.MaxDataPoints_CHP.ToString();
      this.MultiplyByVariance = options.MultiplyByVariance;
      this.EnsureLogScale = options.EnsureLogScale;
    }

    /// <summary>
    /// Each entry pairs a short mode name and a description with the PCAMode it selects.
    /// </summary>
    readonly Tuple<string, string, PCAMode>[] _modes = new Tuple<string, string, PCAMode>[]
    {
      new Tuple<string, string, PCAMode>("Variance", "Use datapoints with highest variance", PCAMode.Variance),
      new Tuple<string, string, PCAMode>("Distributed","Use evenly distributed datapoints ", PCAMode.Distributed),
    };

    #region Properties

    public GenericCommand DefaultCommand { get; private set; }

    private PCAMode _mode;
    public PCAMode Mode
    {
      get { return _mode; }
      set
      {
        _mode = value;
        OnPropertyChanged("Mode");
      }
    }

    private string _maxCEL;
    public string MaxCEL
    {
      get { return _maxCEL; }
      set
      {
        _maxCEL = value;
        OnMaxCELChanged();
        OnPropertyChanged("MaxCEL");
      }
    }

    private string _maxCHP;
    public string MaxCHP
    {
      get { return _maxCHP; }
      set
      {
        _maxCHP = value;
        OnMaxCHPChanged();
        OnPropertyChanged("MaxCHP");
      }
    }

    public string MaxCELError { get; private set; }
    public bool HasMaxCELError { get { return this.MaxCELError != null; } }

    public string MaxCHPError { get; private set; }
    public bool HasMaxCHPError { get { return this.MaxCHPError != null; } }

    private bool _ensureLogScale;
    public bool EnsureLogScale
    {
      get { return _ensureLogScale; }
      set
      {
        SetField(ref _ensureLogScale, value, "EnsureLogScale");
      }
    }

    public Tuple<string, string, PCAMode>[] Modes
    {
      get { return _modes; }
    }

    private bool _multiplyByVariance;
    public bool MultiplyByVariance
    {
      get { return _multiplyByVariance; }
      set
      {
        SetField(ref _multiplyByVariance, value, "MultiplyByVariance");
      }
    }
    #endregion

    public PCAOptions GetOptions()
    {
      // int.Parse throws on text that validation would reject.
      return new PCAOptions(this._mode, int.Parse(this.MaxCEL), int.Parse(this.MaxCHP), this.MultiplyByVariance, this.EnsureLogScale);
    }

    #region Verification

    /// <summary>
    /// Empty or whitespace text gives "Enter a value", and text that int.TryParse rejects gives
    /// "Invalid Number". Zero and negative numbers pass, and the readers treat them as all rows.
    /// </summary>
    private void OnMaxCELChanged()
    {
      if (string.IsNullOrWhiteSpace(this.MaxCEL))
        this.MaxCELError = "Enter a value";
      else
      {
        int val;
        if (!int.TryParse(this.MaxCEL, out val))
          this.MaxCELError = "Invalid Number";
        else
          this.MaxCELError = null;
      }

      this.OnPropertyChanged(new string[] { "MaxCELError", "HasMaxCELError" });
    }

    /// <summary>
    /// Only an OK result is checked. The CEL error is shown first, and the CHP error only when the
    /// CEL cap is valid.
    /// </summary>
    public override void OnWindowClosing(System.ComponentModel.CancelEventArgs e)
    {
      if (this.DialogResult == true)
      {
        if (this.MaxCELError != null)
        {
          DialogService.Instance.ShowMessage(this.MaxCELError, null, DialogButton.OK);
          e.Cancel = true;
        }
        else if (this.MaxCHPError != null)
        {
          DialogService.Instance.ShowMessage(this.MaxCHPError, null, DialogButton.OK);
          e.Cancel = true;
        }
      }

      base.OnWindowClosing(e);
    }

    private void OnMaxCHPChanged()
    {
      if (string.IsNullOrWhiteSpace(this.MaxCHP))
        this.MaxCHPError = "Enter a value";
      else
      {
        int val;
        if (!int.TryParse(this.MaxCHP, out val))
          this.MaxCHPError = "Invalid Number";
        else
          this.MaxCHPError = null;
      }

      this.OnPropertyChanged(new string[] { "MaxCHPError", "HasMaxCHPError" });
    }
    #endregion

    /// <summary>
    /// Supplies PCAOptionsView as the dialog's content.
    /// </summary>
    protected override FrameworkElement CreateNewView()
    {
      return new PCAOptionsView();
    }
  }
}
