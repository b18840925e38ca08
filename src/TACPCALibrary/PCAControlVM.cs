/*
 * Backs a PCA scatter plot that is bound to a table of rows. Load takes table rows and their PCA
 * data rows, then either computes scores or reuses the previous ones, possibly on a background
 * thread with a progress dialog. It then rebuilds parallel per-point arrays (IDs, color and shape
 * group indices, selection flags, labels), all indexed like CurrentRows. Incrementing RefreshFlag
 * makes the bound view redraw everything, while RefreshFlag2 signals selection-only changes.
 * Selection flows both ways: clicks and lasso select table rows, and table selection events
 * rebuild SelectionMap. Settings are read in the constructor, written by Save, and OnDispose
 * cancels pending work and unhooks the table events.
 */
using CenterSpace.NMath.Core;
using CenterSpace.NMath.Stats;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using TACLibrary;
using TACLibrary.Config;
using TACLibrary.Table;
using TACPCALibrary.Legend;
using TACResources;
using TACResources.Table;
using TACResources.ViewModels;

namespace TACPCALibrary
{
	/// <summary>
	/// Every per-point array here is kept the same length and order as CurrentRows, so a point
	/// index from the view is also an index into CurrentRows, _currentPCARows and the rows of
	/// Scores.
	/// </summary>
	public class PCAControlVM : DisposableVM
	{
		#region Properties
		/// <summary>
		/// Row i holds the component coordinates of CurrentRows[i], because GetPCAData and AreSame
		/// both put scores back into the caller's row order; columns are components.
		/// </summary>
		public float[,] Scores { get { return _pca == null ? null : _pca.Scores; } }

        private PCAData _pca;
        public PCAData PCA 
        { 
            get { return _pca; }
            protected set 
            {
                _pca = value;
                // Title, the axis labels and Scores are all derived from _pca, so every binding
                // that reads them is notified together.
                OnPropertyChanged("PCA", "Title", "XLabel", "YLabel", "ZLabel", "Scores");
            }
        }
        /// <summary>
        /// Parallel to CurrentRows; Load throws when the two lengths differ.
        /// </summary>
        protected PCADataRow[] _currentPCARows;
        
        public TableVM Table { get; private set; }
        public RowVM[] CurrentRows { get; protected set; }

		public ShapeLegendVM ShapeLegend { get; private set; }
		public ColorLegendVM ColorLegend { get; private set; }
		/// <summary>
		/// Suffix depends on the rows' data type, e.g. a PCA title "PCA" with CHP or TACResult_CHP
		/// rows reads "PCA (CHP)"; CEL types add " (CEL)", and other types leave the title
		/// unchanged.
		/// </summary>
		public string Title { get { return _pca == null ? string.Empty : CurrentDataType == PCADataType.CEL || CurrentDataType == PCADataType.TACResult_CEL ? _pca.Title + " (CEL)" : (CurrentDataType == PCADataType.CHP || CurrentDataType == PCADataType.TACResult_CHP ? _pca.Title + " (CHP)" : _pca.Title); } }
        public string XLabel { get { return _pca == null ? string.Empty : _pca.XLabel; } }
        public string YLabel { get { return _pca == null ? string.Empty : _pca.YLabel; } }
        public string ZLabel { get { return _pca == null ? string.Empty : _pca.ZLabel; } }
        /// <summary>
        /// Only the first row decides the type; with no rows it is Unknown.
        /// </summary>
        public virtual PCADataType CurrentDataType { get { return _currentPCARows == null || _currentPCARows.Length == 0 ? PCADataType.Unknown : _currentPCARows[0].DataType; } }
        private bool _showPCAOptions = true;
        public bool ShowPCAOptions
        {
            get { return _showPCAOptions; }
            set { SetField(ref _showPCAOptions, value, "ShowPCAOptions"); }
        }
        /// <summary>
        /// Items are (display name, column key) pairs; the leading "&lt;None&gt;" entry carries a
        /// null key, so choosing it sets a by-column to null and clears that map. Only String and
        /// Count columns are offered. The sequence is re-enumerated on each read, and
        /// AllColumnsChanged raises a change for it.
        /// </summary>
        public IEnumerable<Tuple<string, string>> Columns 
        {
			get
			{
                yield return new Tuple<string, string>("<None>", null);
                foreach (ColumnVM columnVM in Table.AllColumns)
                {
                    if (columnVM.ValueType == TableValueType.String || columnVM.ValueType == TableValueType.Count)
                    {
                        yield return new Tuple<string, string>(columnVM.ColumnName, columnVM.ColumnID.ColumnKey);
                    }
                }
			}
        }
        
        private string _colorByColumn;
        /// <summary>
        /// Setting a key rebuilds the map and bumps RefreshFlag. A key that no longer matches a
        /// table column makes UpdateColorMap set this property to null, re-entering the setter: the
        /// map ends up zero-filled and RefreshFlag rises twice.
        /// </summary>
        public string ColorByColumn { get { return _colorByColumn; } set { _colorByColumn = value; OnPropertyChanged("ColorByColumn"); UpdateColorMap(); RefreshFlag++; } }
        private string _shapeByColumn;
        public string ShapeByColumn { get { return _shapeByColumn; } set { _shapeByColumn = value; OnPropertyChanged("ShapeByColumn"); UpdateShapeMap(); RefreshFlag++; } }
        private string _labelByColumn;
        public string LabelByColumn { get { return _labelByColumn; } set { _labelByColumn = value; OnPropertyChanged("LabelByColumn"); UpdateLabelMap(); RefreshFlag++;} }
        
        public ILegendGenerator ColorLegendGenerator { get; private set; }
        public ILegendGenerator ShapeLegendGenerator { get; private set; }

        /// <summary>
        /// ColorMap and ShapeMap hold legend group indices per point and are all zeros when no
        /// column is chosen; LabelMap holds nulls in that case.
        /// </summary>
        public int[] ColorMap { get; private set; }
        public int[] ShapeMap { get; private set; }
        public bool[] SelectionMap { get; private set; }
        public string[] LabelMap { get; private set; }
        public string[] IDMap { get; private set; }

        /// <summary>
        /// Only a change of value matters: the view binds to this counter and redraws when it
        /// moves.
        /// </summary>
        private int _refreshFlag = 0;
        public int RefreshFlag { get { return _refreshFlag; } protected set { _refreshFlag = value; OnPropertyChanged("RefreshFlag"); } }
        private int _refreshFlag2 = 0;
        /// <summary>
        /// Bumped only by UpdateSelectionMap(true), so a selection change can redraw without
        /// recomputing color, shape or label data.
        /// </summary>
        public int RefreshFlag2 { get { return _refreshFlag2; } private set { _refreshFlag2 = value; OnPropertyChanged("RefreshFlag2"); } }


        public GenericCommand PCAOptionsCommand { get; private set; }
        public GenericCommand ClearSelectionCommand { get; private set; }
        public GenericCommand ExportCoordCommand { get; private set; }

        private readonly ViewerSetting _settings;

        /// <summary>
        /// Replaced in the constructor by the options read from settings.
        /// </summary>
        private PCAOptions _pcaOptions = new PCAOptions();
        #endregion

        #region Constructor
        /// <summary>
        /// Every array starts empty rather than null, because the map builders read
        /// CurrentRows.Length without a null check.
        /// </summary>
        public PCAControlVM(TableVM table, ViewerSetting settings)
        {
            CustomButtons = new List<FrameworkElement>();

            _settings = settings;
            CurrentRows = new RowVM[0];
            _currentPCARows = new PCADataRow[0];
            ColorMap = new int[0];
            ShapeMap = new int[0];
            SelectionMap = new bool[0];
            LabelMap = new string[0];
            IDMap = new string[0];

            this.Table = table;
            // Both subscriptions are removed in OnDispose; until then the table keeps this
            // instance reachable.
            this.Table.AllColumnsChanged += AllColumns_CollectionChanged;
			this.Table.Collection.SelectionChanged += Collection_SelectionChanged;

            this.ColorLegend = new ColorLegendVM();
            this.ShapeLegend = new ShapeLegendVM();
            
            this.PCAOptionsCommand = new GenericCommand(OnShowPCAOptions);
			this.ClearSelectionCommand = new GenericCommand(OnClearSelection);
            this.ExportCoordCommand = new GenericCommand(OnExportCoordinates);
            this.RefreshAttributesCommand = new GenericCommand(RefreshColorShapeLabel);

            // Keys are restored into the fields without going through the setters, so no maps are
            // built here. They are matched against table columns only when a map is next rebuilt,
            // and unknown keys are then reset to null.
            _colorByColumn = settings.Get<string>("PCA_ColorBy", null);
            _shapeByColumn = settings.Get<string>("PCA_ShapeBy", null);
            _labelByColumn = settings.Get<string>("PCA_LabelBy", null);

            string val;
            PCAMouseAction action;
            // A stored action is applied only when it exists and parses as a PCAMouseAction name;
            // otherwise the field keeps its initializer value.
            if (settings.Get<string>("PCA_LeftAction", out val) && Enum.TryParse(val, out action))
            {
                _leftAction = action;
            }
            if (settings.Get<string>("PCA_RightAction", out val) && Enum.TryParse(val, out action))
            {
                _rightAction = action;
            }

            // Reads back the string that Save writes with SerializeToBase64.
            _pcaOptions = PCAOptions.Deserialize(settings.Get<string>("PCA_Options", null));
			_showLegend = settings.Get<bool>("PCA_ShowLegend", _showLegend);
		}
		#endregion

        #region PCA Loaded Event
        public event EventHandler PCALoaded;

		/// <summary>
		/// Load raises this at the end of each completed run, on success or failure, but not on its
		/// early return for fewer than two rows.
		/// </summary>
		protected void RaisePCALoadedEvent()
        {
            if (PCALoaded != null) { PCALoaded(this, EventArgs.Empty); }
        }
        #endregion

        #region Commands/UI Actions

        public List<FrameworkElement> CustomButtons { get; private set; }

        private void OnExportCoordinates()
        {
			// Three coordinates are written per row, so export needs at least three score columns
			// and one score row per current row.
			if (Table == null || PCA == null || CurrentRows == null || CurrentRows.Length == 0 || PCA.Scores == null || PCA.Scores.GetLength(0) != CurrentRows.Length || PCA.Scores.GetLength(1) < 3)
			{
				DialogService.Instance.ShowMessage("There are no data to export.");
				return;
			}
			string file;
			if (!DialogService.Instance.ShowSaveFileDialog("Export Coordinates", ".txt", out file, FolderType.PerfFiles))
			{
                return;
			}
			try
			{
                using (StreamWriter sw = new StreamWriter(file))
                {
					List<string> sa = new List<string>();
					// The first output column is the table's ID column name, or "ID" if none is
					// marked.
					ColumnVM idColumn = Table.AllColumns.FirstOrDefault(c => c.IsIDColumn);
					sa.Add(idColumn == null ? "ID" : idColumn.ColumnName);
					ColumnVM colorByColumn = null;
					ColumnVM shapeByColumn = null;
					if (!string.IsNullOrEmpty(ColorByColumn))
					{
                        colorByColumn = Table.AllColumns.FirstOrDefault(c => c.ColumnID.ColumnKey == ColorByColumn);
					}
					// When shape and color use the same key, the shape column is omitted so the
					// value is not written twice.
					if (!string.IsNullOrEmpty(ShapeByColumn) && ShapeByColumn != ColorByColumn)
					{
						shapeByColumn = Table.AllColumns.FirstOrDefault(c => c.ColumnID.ColumnKey == ShapeByColumn);
					}
                    // A color or shape column that is the ID column is dropped, since IDs already
                    // fill the first column.
                    if (colorByColumn == idColumn)
                    {
                        colorByColumn = null;
                    }
					if (shapeByColumn == idColumn)
					{
						shapeByColumn = null;
					}
                    if (colorByColumn != null)
                    {
                        sa.Add(colorByColumn.ColumnName);
                    }
					if (shapeByColumn != null)
					{
						sa.Add(shapeByColumn.ColumnName);
					}
					sa.Add(PCA.XLabel);
					sa.Add(PCA.YLabel);
					sa.Add(PCA.ZLabel);
                    // The header list is reused as the row buffer. Each row overwrites its slots
                    // in header order, so the field count always matches, e.g. ID, color, X, Y, Z
                    // gives five tab-separated fields per line.
                    sw.WriteLine(string.Join("\t", sa));
					IValueRetriever<string> gcv = colorByColumn == null ? null : colorByColumn.GetStringValueRetriever(false);
					IValueRetriever<string> scv = shapeByColumn == null ? null : shapeByColumn.GetStringValueRetriever(false);
					for (int i = 0; i < CurrentRows.Length; ++i)
                    {
                        RowVM row = CurrentRows[i];
                        int j = 0;
                        sa[j++] = row.ID;
                        if (gcv != null)
                        {
							sa[j++] = ResourceUtils.GetValue(gcv, row, string.Empty);
                        }
						if (scv != null)
						{
							sa[j++] = ResourceUtils.GetValue(scv, row, string.Empty);
						}
						// Scores row i belongs to CurrentRows[i]; floats are formatted with the
						// current culture.
						sa[j++] = PCA.Scores[i, 0].ToString();
						sa[j++] = PCA.Scores[i, 1].ToString();
						sa[j++] = PCA.Scores[i, 2].ToString();
						sw.WriteLine(string.Join("\t", sa));
					}
                }
                // The finished file is shown in Explorer; on any error the partial file is
                // deleted.
                Utils.OpenFilesOrFoldersInExplorer(file);
			}
			catch (Exception ex)
			{
				DialogService.Instance.ShowException(ex, "Export Coordinates Error", ex.Message);
                Utils.TryDelete(file);
			}
		}

		private void OnClearSelection()
		{
			if (Table != null)
			{
                Table.Collection.ClearSelection();
			}
		}
        /// <summary>
        /// New options are kept only if the dialog is confirmed. PCA is cleared before reloading
        /// because AreSame returns false when PCA is null, which forces a recompute with the new
        /// options instead of reusing the old scores.
        /// </summary>
        private void OnShowPCAOptions()
        {
            using (PCAOptionsVM vm = new PCAOptionsVM(_pcaOptions, CurrentDataType))
            {
                if (vm.ShowDialog() == true)
                {
                    _pcaOptions = vm.GetOptions();
                    if (CurrentRows != null && CurrentRows.Length >= 2)
                    {
                        PCA = null;
                        Load(CurrentRows, _currentPCARows);
                    }
                }
            }
        }

		/// <summary>
		/// These three actions are the choices offered for the left and right mouse buttons.
		/// </summary>
		private readonly PCAMouseAction[] _mouseActions = new PCAMouseAction[] { PCAMouseAction.Rotate, PCAMouseAction.Lasso, PCAMouseAction.Pan };
		public PCAMouseAction[] MouseActions { get { return _mouseActions; } }
		private PCAMouseAction _leftAction = PCAMouseAction.Rotate;
		public PCAMouseAction LeftAction { get { return _leftAction; } set { if (_leftAction == value) { return; } _leftAction = value; OnPropertyChanged("LeftAction"); } }

		private PCAMouseAction _rightAction;
		public PCAMouseAction RightAction { get { return _rightAction; } set { if (_rightAction == value) { return; } _rightAction = value; OnPropertyChanged("RightAction"); } }

        /// <summary>
        /// index is a point index, equal to the row's position in CurrentRows. With Ctrl or Shift a
        /// click toggles that row within the existing selection. Without a modifier, clicking a
        /// selected row clears all selection and clicking an unselected row selects only it. The
        /// table's SelectionChanged event then rebuilds SelectionMap.
        /// </summary>
        public void OnObjectClicked(int index)
        {
            if (CurrentRows != null && Table != null && index >= 0 && index < CurrentRows.Length)
            {
                RowVM row = CurrentRows[index];
                if (row.IsSelected)
                {
                    if (ResourceUtils.IsControlPressed || ResourceUtils.IsShiftPressed)
                    {
                        List<RowVM> rows = Table.Collection.SelectedRows.ToList();
                        rows.Remove(row);
                        Table.Collection.Select(rows);
                    }
                    else
                    {
                        Table.Collection.ClearSelection();
                    }
                }
                else
                {
                    if (ResourceUtils.IsControlPressed || ResourceUtils.IsShiftPressed)
                    {
                        List<RowVM> rows = Table.Collection.SelectedRows.ToList();
                        rows.Add(row);
                        Table.Collection.Select(rows);
                    }
                    else
                    {
                        Table.Collection.Select(row);
                    }
                }
                Table.RowToScrollTo = row;
            }

        }

        /// <summary>
        /// An empty or null lasso clears the selection. Out-of-range indices are skipped and the
        /// HashSet drops repeats, e.g. items {0, 0, 7} with five rows selects only row 0. Ctrl or
        /// Shift unions the lasso with the current selection, and if no valid row remains the
        /// selection is left unchanged.
        /// </summary>
        public void OnLassoCompleted(List<int> items)
        {
            if (items == null || items.Count == 0)
            {
                Table.Collection.ClearSelection();
            }
            else
            {
                HashSet<RowVM> rows = new HashSet<RowVM>();
                foreach (var index in items)
                {
                    if (index >= 0 && index < CurrentRows.Length)
                    {
                        rows.Add(CurrentRows[index]);
                    }
                }
                if (ResourceUtils.IsControlPressed || ResourceUtils.IsShiftPressed)
                {
                    foreach (var row in Table.Collection.SelectedRows)
                    {
                        rows.Add(row);
                    }
                }
                if (rows.Count > 0)
                {
                    Table.Collection.Select(rows);
                    Table.ScrollToSelection();
                }
            }
        }

		#endregion

		#region Data Updates
		private void Collection_SelectionChanged(object sender, EventArgs e)
        {
            // true bumps RefreshFlag2 so the view redraws only selection highlighting.
            UpdateSelectionMap(true);
        }

        private void AllColumns_CollectionChanged(object sender, EventArgs e)
        {
            OnPropertyChanged("Columns");
        }

        /// <summary>
        /// AreSame runs before CurrentRows and _currentPCARows are overwritten, since it compares
        /// the new rows against the previous load.
        /// </summary>
        public virtual void Load(RowVM[] rows, PCADataRow[] pcaRows, bool loadInBackground = true)
        {
            if (rows.Length != pcaRows.Length)
            {
                throw new Exception("rows length don't match pca rows length");
            }

            PCAData previousPCAData;
            bool areSame = AreSame(rows, pcaRows, out previousPCAData);

            CurrentRows = rows;
            _currentPCARows = pcaRows;

            PCAData pcaData = null;

            // Fewer than two rows clears the plot and returns without starting work or raising
            // PCALoaded.
            if (CurrentRows.Length <= 1)
            {
                Error = "Unable to run PCA: Must have at least two rows";
                ClearPCA();
                return;
            }

            // Reuse only reorders existing scores, so it skips the background thread and progress
            // dialog.
            if (areSame)
            {
                loadInBackground = false;
            }
			// A cancellation source exists only for background runs; OnDispose cancels it if the
			// run is still pending.
			_cancellationSource = null;
			if (loadInBackground)
			{
				_cancellationSource = new System.Threading.CancellationTokenSource();
				DialogService.Instance.ShowProgress = true;
				DialogService.Instance.Progress = 0;
				DialogService.Instance.BeginProcess(true);
			}

			Error = null;

			// The first delegate produces pcaData through the closure; the second receives the
			// exception, or null on success.
			TaskHelper.RunWithCancellableThread(delegate()
			{
				if (areSame)
				{
                    pcaData = previousPCAData;
				}
				else
				{
                    pcaData = GetPCAData(rows, pcaRows, _pcaOptions);
				}
            },
            delegate (Exception ex)
            {
				// Progress UI is closed before the Disposed check, so the busy state ends even if
				// the view model was disposed meanwhile.
				if (loadInBackground)
				{
					DialogService.Instance.Progress = 1;
					DialogService.Instance.ShowProgress = false;
					DialogService.Instance.EndProcess(true);
					if (_cancellationSource != null)
					{
						_cancellationSource.Dispose();
						_cancellationSource = null;
					}
				}
				if (Disposed)
				{
                    return;
				}

                if (ex == null)
                {
                    // PCA is assigned before the maps are rebuilt, and RefreshFlag is bumped last,
                    // so the view redraws once with consistent arrays. UpdateSelectionMap(false)
                    // avoids an extra RefreshFlag2 change.
                    PCA = pcaData;
                    UpdateIDMap();
                    UpdateColorMap();
                    UpdateShapeMap();
                    UpdateSelectionMap(false);
                    UpdateLabelMap();
                    ++RefreshFlag;
                }
                else
                {
                    // On failure the rows are emptied, so every map becomes empty and export
                    // reports no data.
                    CurrentRows = new RowVM[0];
                    _currentPCARows = new PCADataRow[0];
                    ClearPCA();
                    Error = "Unable to run PCA: " + ex.Message;
                    DialogService.Instance.ShowException(ex, "PCA Error", "Unable to run PCA: " + ex.Message);
                }
                RaisePCALoadedEvent();
            },
			_cancellationSource,
			loadInBackground);
        }

        /// <summary>
        /// Takes the caller's rows in any order and returns scores in that same order, with
        /// progress reported through DialogService.
        /// </summary>
        private static PCAData GetPCAData(RowVM[] rows, PCADataRow[] pcaRows, PCAOptions pcaOptions)
		{
			Action<double> reportProgress = delegate(double progress)
			{
				DialogService.Instance.Progress = progress;
			};

			PCAData pcaData;
			float[,] scoreData;

			// Always sort by the same criteria (ID) to make PCA results consistent. Sort local copies;
			// do not modify the given arrays.
			rows = (RowVM[])rows.Clone();
			pcaRows = (PCADataRow[])pcaRows.Clone();

			var arr = new Tuple<RowVM, PCADataRow, int>[rows.Length];
			for (int i = 0; i < rows.Length; ++i) { arr[i] = new Tuple<RowVM, PCADataRow, int>(rows[i], pcaRows[i], i); }
			// Sorting by row ID with AlphaNumericComparer makes the PCA input order independent of
			// the caller's order. Item3 keeps each row's original index for the restore step
			// below.
			arr = arr.OrderBy(t => t.Item1.ID, new AlphaNumericComparer(1, -1)).ToArray();
			for (int i = 0; i < rows.Length; ++i) { rows[i] = arr[i].Item1; pcaRows[i] = arr[i].Item2; }

			// Only the first sorted row's type selects the reader; both TACResult types use the
			// TACResult reader.
			PCADataType dataType = pcaRows[0].DataType;
			if (dataType == PCADataType.CEL || dataType == PCADataType.CHP || dataType == PCADataType.TACResult_CHP || dataType == PCADataType.TACResult_CEL)
			{
				IPCADataReader reader;
				int maxDataPoints;
				if (dataType == PCADataType.CEL)
				{
					reader = new PCADataReader_CEL();
					maxDataPoints = pcaOptions.MaxDataPoints_CEL;
				}
				else if (dataType == PCADataType.CHP)
				{
					reader = new PCADataReader_CHP();
					maxDataPoints = pcaOptions.MaxDataPoints_CHP;
				}
				else
				{
					reader = new PCADataReader_TACResult();
					maxDataPoints = pcaOptions.MaxDataPoints_CHP;
				}
				if (maxDataPoints < 2)
				{
					maxDataPoints = int.MaxValue;
				}
				scoreData = reader.GetData(pcaRows, pcaOptions, reportProgress);
			}
			else if (dataType == PCADataType.Text)
			{
				// Each row must be a PCADataRow_Text or the cast throws. Matrix width is fixed by
				// the first row's value count, and a shorter row leaves its remaining cells at 0.
				var txtRows = pcaRows.Select(r => (PCADataRow_Text)r).ToArray();
				// PCA needs at least two variables per row.
				if (txtRows[0].Data.Count < 2)
				{
					throw new Exception("Not enough data points to run PCA");
				}
				scoreData = new float[pcaRows.Length, txtRows[0].Data.Count];
				for (int i = 0; i < pcaRows.Length; i++)
				{
					var d = txtRows[i].Data;
					for (int j = 0; j < d.Count; j++)
					{
						scoreData[i, j] = d[j];
					}
				}
			}
			else
			{
				throw new Exception("The dataType is not supported for PCA: " + dataType);
			}

			// Rows of the matrix are samples in sorted order and columns are variables, so the
			// resulting scores are also in sorted order.
			pcaData = new PCAData(new FloatPCA(new FloatMatrix(scoreData)));

			// Restore the original row order
			int dim = pcaData.Scores.GetLength(1);
			float[,] d2 = new float[rows.Length, dim];
			for (int i = 0; i < rows.Length; ++i)
			{
				int j = arr[i].Item3;
				for (int d = 0; d < dim; ++d)
				{
					d2[j, d] = pcaData.Scores[i, d];
				}
			}

			// The reordered scores keep the computed labels and title.
			return new PCAData(d2, pcaData.XLabel, pcaData.YLabel, pcaData.ZLabel, pcaData.Title);
		}

		/// <summary>
		/// Returns true when the new rows are the current rows in a possibly different order,
		/// matched by row ID with equal PCA row ID, FilePath and DataType. In that case it outputs
		/// the old scores rearranged into the new order, e.g. current [A, B] and new [B, A] gives
		/// rows [sB, sA]. Duplicate new IDs, any mismatch or any exception gives false with null
		/// data. Options are not compared.
		/// </summary>
		private bool AreSame(RowVM[] rows, PCADataRow[] pcaRows, out PCAData pcaData)
		{
			try
			{
				pcaData = null;
				if (CurrentRows == null || CurrentRows.Length != rows.Length || _currentPCARows == null || _currentPCARows.Length != pcaRows.Length || PCA == null)
				{
					return false;
				}
				int dim = PCA.Scores.GetLength(1);
				var arr = new float[rows.Length, dim];
				var dict = new Dictionary<string, Tuple<RowVM, PCADataRow, int>>(CurrentRows.Length);
				for (int i = 0; i < rows.Length; ++i)
				{
					RowVM row = rows[i];
					if (dict.ContainsKey(row.ID))
					{
						return false; 
					}
					dict.Add(row.ID, new Tuple<RowVM, PCADataRow, int>(row, pcaRows[i], i));
				}
				for (int i = 0; i < CurrentRows.Length; ++i)
				{
					RowVM row = CurrentRows[i];
					PCADataRow pcaRow = _currentPCARows[i];
					Tuple<RowVM, PCADataRow, int> value;
					if (!dict.TryGetValue(row.ID, out value) || pcaRow.ID != value.Item2.ID || pcaRow.FilePath != value.Item2.FilePath || pcaRow.DataType != value.Item2.DataType)
					{
						return false;
					}
					for (int d = 0; d < dim; ++d)
					{
						arr[value.Item3, d] = PCA.Scores[i, d];
					}
				}
				pcaData = new PCAData(arr, PCA.XLabel, PCA.YLabel, PCA.ZLabel, PCA.Title);
				return true;
			}
			catch
			{
				pcaData = null;
				return false;
			}
        }

        /// <summary>
        /// The three by-columns are reset through their setters, so each rebuilds an empty map and
        /// bumps RefreshFlag. The user's column choices are lost, and SelectionMap is not rebuilt
        /// here.
        /// </summary>
        protected void ClearPCA()
        {
            PCA = null;
            UpdateIDMap();
            ColorByColumn = null;
            ShapeByColumn = null;
            LabelByColumn = null;
            RefreshFlag++;
        }

        /// <summary>
        /// Rebuilt wholesale from each row's IsSelected flag; a null CurrentRows gives an empty
        /// map.
        /// </summary>
        public void UpdateSelectionMap(bool refresh)
        {
            if (CurrentRows != null)
            {
                SelectionMap = new bool[CurrentRows.Length];
                for (int i = 0; i < CurrentRows.Length; ++i)
                {
                    SelectionMap[i] = CurrentRows[i].IsSelected;
                }
            }
            else
            {
                SelectionMap = new bool[0];
            }
            if (refresh)
            {
                RefreshFlag2++;
            }
		}


		/// <summary>
		/// With no column every label is null. Values the retriever cannot supply become empty
		/// strings, and an unknown key resets LabelByColumn through its setter, which runs this
		/// method again.
		/// </summary>
		protected void UpdateLabelMap()
		{
            if (LabelByColumn == null)
            {
                LabelMap = new string[CurrentRows.Length];
            }
            else
            {
                ColumnVM column = Table.AllColumns.FirstOrDefault(c => c.ColumnID.ColumnKey == LabelByColumn);
                if (column == null)
                {
                    LabelByColumn = null;
                }
                else
                {
                    IValueRetriever<string> retriever = column.GetStringValueRetriever(false);
                    LabelMap = new string[CurrentRows.Length];
                    for (int i = 0; i < CurrentRows.Length; i++)
                    {
                        string val;
                        if (!retriever.TryGetValue(CurrentRows[i], out val))
                        {
                            val = string.Empty;
                        }
                        LabelMap[i] = val;
                    }
                }
			}
		}
		#endregion

		#region UI Updates
		/// <summary>
		/// IDs are copied in CurrentRows order, keeping point index and row index aligned.
		/// </summary>
		protected void UpdateIDMap()
		{
			IDMap = new string[CurrentRows.Length];
			for (int i = 0; i < CurrentRows.Length; ++i)
			{
                IDMap[i] = CurrentRows[i].ID;
			}
		}

        /// <summary>
        /// Rows without a value stay null; these values seed the legend generator's groups.
        /// </summary>
        private string[] GetValues(IValueRetriever<string> retriever)
        {
            string[] arr = new string[CurrentRows.Length];
            for (int i = 0; i < CurrentRows.Length; ++i)
            {
                string val;
                if (retriever.TryGetValue(CurrentRows[i], out val))
                {
                    arr[i] = val;
                }
            }
            return arr;
        }
        /// <summary>
        /// val is null when TryGetValue fails, and the legend decides that row's group index.
        /// </summary>
        private int[] GetValuesMap(ILegendGenerator legend, IValueRetriever<string> retriever)
        {
            int[] arr = new int[CurrentRows.Length];
            for (int i = 0; i < CurrentRows.Length; ++i)
            {
                string val;
                retriever.TryGetValue(CurrentRows[i], out val);
                arr[i] = legend.GetGroupIndex(val);
            }
            return arr;
        }

        /// <summary>
        /// Rebuilds all three attribute maps, then bumps RefreshFlag once for a single redraw.
        /// </summary>
        public void RefreshColorShapeLabel() 
        {
			UpdateColorMap();
			UpdateShapeMap();
			UpdateLabelMap();
			++RefreshFlag;
		}
        protected void UpdateColorMap()
        {
            if (ColorByColumn == null)
            {
                ColorLegendGenerator = null;
                ColorMap = new int[CurrentRows.Length];
                ColorLegend.SetData(null, null);
            }
            else
            {
                ColumnVM column = Table.AllColumns.FirstOrDefault(c => c.ColumnID.ColumnKey == ColorByColumn);
                if (column == null)
                {
                    ColorByColumn = null;
                }
                else
                {
                    // The legend is built from all current values first, then each row is looked
                    // up in it, so ColorMap indices refer to that legend's groups.
                    IValueRetriever<string> retriever = column.GetStringValueRetriever(false);
                    ColorLegendGenerator = LegendFactory.MakeLegendGenerator(GetValues(retriever), 14, true);
                    ColorMap = GetValuesMap(ColorLegendGenerator, retriever);
                    ColorLegend.SetData(column.ColumnName, ColorLegendGenerator);
                }
            }
        }
        protected void UpdateShapeMap()
        {
            if (ShapeByColumn == null)
            {
                ShapeLegendGenerator = null;
                ShapeMap = new int[CurrentRows.Length];
                ShapeLegend.SetData(null, null);
            }
            else
            {
                ColumnVM column = Table.AllColumns.FirstOrDefault(c => c.ColumnID.ColumnKey == ShapeByColumn);
                if (column == null)
                {
                    ShapeByColumn = null;
                }
                else
                {
                    // Same pattern as the color map, using a separate generator and legend.
                    IValueRetriever<string> retriever = column.GetStringValueRetriever(false);
                    ShapeLegendGenerator = LegendFactory.MakeLegendGenerator(GetValues(retriever), 5, true);
                    ShapeMap = GetValuesMap(ShapeLegendGenerator, retriever);
                    ShapeLegend.SetData(column.ColumnName, ShapeLegendGenerator);
                }
            }
        }

        #endregion

        #region UserControl
        private FrameworkElement _view;
        /// <summary>
        /// Created lazily once with this instance as DataContext; the two flag bindings let the
        /// control react to each counter change.
        /// </summary>
        public FrameworkElement View
        {
            get
            {
                if (_view == null)
                {
					var pcaControl = new PCAControl();
                    pcaControl.DataContext = this;
                    pcaControl.SetBinding(PCAControl.RefreshFlagProperty, "RefreshFlag");
                    pcaControl.SetBinding(PCAControl.RefreshFlag2Property, "RefreshFlag2");
                    _view = pcaControl;
                }
                return _view;
            }
        }
        #endregion

        public ICommand RefreshAttributesCommand { get; private set; }

		#region Settings
		private bool _showLegend = true;

		public bool ShowLegend
		{
			get { return _showLegend; }
			set { SetField(ref _showLegend, value, "ShowLegend"); }
		}

        private string _error;
        public string Error 
        { 
            get 
            { 
                return _error; 
            }
            private set
            {
                SetField(ref _error, value, "Error");
            }
        }

        /// <summary>
        /// A null color key is written as an empty string, while the shape and label keys are
        /// written as they are; options go out in the Base64 form the constructor reads.
        /// </summary>
        public void Save()
        {
			_settings.Set("PCA_LeftAction", _leftAction.ToString());
			_settings.Set("PCA_RightAction", _rightAction.ToString());
			_settings.Set("PCA_ColorBy", _colorByColumn == null ? string.Empty : _colorByColumn);
            _settings.Set("PCA_ShapeBy", _shapeByColumn);
            _settings.Set("PCA_LabelBy", _labelByColumn);
            _settings.Set("PCA_Options", _pcaOptions.SerializeToBase64());
            _settings.Set("PCA_ShowLegend", ShowLegend);
        }
		#endregion

		#region dispose
		private System.Threading.CancellationTokenSource _cancellationSource;

        /// <summary>
        /// Cancels a pending background load, unhooks the table events, then clears Table; Load's
        /// completion checks Disposed and skips updates afterwards.
        /// </summary>
        protected override void OnDispose()
		{
			if (_cancellationSource != null)
			{
				_cancellationSource.Cancel();
				_cancellationSource.Dispose();
				_cancellationSource = null;
			}
			if (Table != null)
			{
                Table.AllColumnsChanged -= AllColumns_CollectionChanged;
                Table.Collection.SelectionChanged -= Collection_SelectionChanged;
                Table = null;
			}
			base.OnDispose();
		}
		#endregion
	}
}
