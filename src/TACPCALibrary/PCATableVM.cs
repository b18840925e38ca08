using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using TACLibrary;
using TACLibrary.ARR;
using TACLibrary.Calvin;
using TACLibrary.Config;
using TACLibrary.Table;
using TACResources;
using TACResources.Table;

namespace TACPCALibrary
{
    public class PCATableVM : TableVM
    {
        public const string PCA_TABLE_TYPE = "PCATableType";

        public List<PCADataRow> PCARows { get; private set; }
        public int PCARowCount { get { return PCARows.Count; } }

        private object _view;
        /// <summary>
        /// The view is created on first access and reused afterwards.
        /// </summary>
        public object View
        {
            get
            {
                if (this._view == null)
                    this._view = new PCATableView { DataContext = this };
                return this._view;
            }
        }

        public GenericCommand ImportCELCommand { get; private set; }
        public GenericCommand ImportCHPCommand { get; private set; }
        public GenericCommand ImportTextCommand { get; private set; }

        public GenericCommand RemoveSelectedCommand { get; private set; }

        public GenericCommand RunPCACommand_All { get; private set; }
        public GenericCommand RunPCACommand_Selection { get; private set; }
        public GenericCommand RunPCACommand_Inverse { get; private set; }

        public PCAControlVM Plot { get; set; }

        public PCATableVM() : base(PCA_TABLE_TYPE, new ViewerSetting())
        {
            ShowViewOptions = false;
            ShowAddCommentButton = false;

            PCARows = new List<PCADataRow>();

            ImportCELCommand = new GenericCommand(AddCELFiles);
            ImportCHPCommand = new GenericCommand(AddCHPFiles);
            ImportTextCommand = new GenericCommand(ImportText);

            RemoveSelectedCommand = new GenericCommand(RemoveSelected);

            RunPCACommand_All = new GenericCommand(() => RunPCA(false, false));
            RunPCACommand_Selection = new GenericCommand(() => RunPCA(true, false));
            RunPCACommand_Inverse = new GenericCommand(() => RunPCA(true, true));
        }

        private void ImportText()
        {
            string fileName;
            var fileFilters = "Text Files (*.txt, *.csv)|*.txt;*.csv|All Files (*.*)|*.*";
            if (!DialogService.Instance.ShowSelectFileDialog("Select Text File", fileFilters, out fileName))
                return;

            try
            {
                DialogService.Instance.BeginProcess(false);

                PCARows = PCATextReader.Read(fileName);

                if (Plot != null)
                {
                    // Colour and shape choices are captured before the rebuild and written back
                    // after RunPCA, so they survive the reload.
                    var color = Plot.ColorByColumn;
                    var shape = Plot.ShapeByColumn;
                    UpdateTable();
                    RunPCA(false, false);
                    Plot.ColorByColumn = color;
                    Plot.ShapeByColumn = shape;
                }
                else
                {
                    UpdateTable();
                }
            }
            catch (Exception ex)
            {
                DialogService.Instance.ShowException(ex, "Unable to import text file", $"Unable to import \"{Path.GetFileName(fileName)}\": \n{ex.Message}");

                // On a failed read the table is rebuilt empty, not left with the previous rows.
                PCARows = new List<PCADataRow>(0);
                UpdateTable();
            }
            finally
            {
                DialogService.Instance.EndProcess(false);
            }
        }

        public void RunPCA(bool selectionOnly, bool inverseSelection)
        {
            // Without a Plot this does nothing, including for the import paths that call it.
            if (Plot == null)
                return;

            RowVM[] selRows;
            if (selectionOnly)
            {
                if (!inverseSelection)
                    selRows = Collection.Where(r => r.IsSelected).ToArray();
                else
                    selRows = Collection.Where(r => !r.IsSelected).ToArray();
            }
            else
            {
                selRows = Collection.ToArray();
            }

            // RowIndex is a position in PCARows. It is valid only because every change to PCARows
            // calls UpdateTable before RunPCA.
            Plot.Load(selRows, selRows.Select(r => PCARows[r.RowIndex]).ToArray(), true);
        }

        private void RemoveSelected()
        {
            // Rows are collected before any removal because removing by position would shift the
            // RowIndex of later selected rows.
            var removedRows = new List<PCADataRow>();
            foreach (var row in Collection.SelectedRows)
            {
                removedRows.Add(PCARows[row.RowIndex]);
            }
            foreach (var row in removedRows)
            {
                PCARows.Remove(row);
            }

            if (Plot != null)
            {
                var color = Plot.ColorByColumn;
                var shape = Plot.ShapeByColumn;
                UpdateTable();
                RunPCA(false, false);
                Plot.ColorByColumn = color;
                Plot.ShapeByColumn = shape;
            }
            else
            {
                UpdateTable();
            }
        }

        private void AddCELFiles()
        {
            string[] celFiles;
            if (DialogService.Instance.ShowSelectFilesDialog("Import CEL Files", new[] { "*.CEL" }, out celFiles))
            {
                if (celFiles != null && celFiles.Length > 0)
                {
                    if (Plot == null)
                    {
                        AddCELFiles(celFiles);
                    }
                    else
                    {
                        var color = Plot.ColorByColumn;
                        var shape = Plot.ShapeByColumn;
                        AddCELFiles(celFiles);
                        RunPCA(false, false);
                        Plot.ColorByColumn = color;
                        Plot.ShapeByColumn = shape;
                    }
                }
            }
        }

        private void AddCHPFiles()
        {
            string[] chpFiles;
            if (DialogService.Instance.ShowSelectFilesDialog("Import CHP Files", new[] { "*.chp" }, out chpFiles))
            {
                if (chpFiles != null && chpFiles.Length > 0)
                {
                    if (Plot == null)
                    {
                        AddCHPFiles(chpFiles);
                    }
                    else
                    {
                        var color = Plot.ColorByColumn;
                        var shape = Plot.ShapeByColumn;
                        AddCHPFiles(chpFiles);
                        RunPCA(false, false);
                        Plot.ColorByColumn = color;
                        Plot.ShapeByColumn = shape;
                    }
                }
            }
        }

        /// <summary>
        /// The list is stored by reference, not copied. LoadFiles and RemoveSelected then change
        /// the caller's list in place unless a different data type replaces it.
        /// </summary>
        public void SetRows(List<PCADataRow> rows)
        {
            this.PCARows = rows;
            UpdateTable();
        }

        private void LoadFiles(string[] files, PCADataType dataType)
        {
            var changed = false;
            try
            {
                // CEL and CHP rows are never mixed. Loading a different type discards the existing
                // rows and sets changed, so the table refreshes even if every new file then fails.
                if (this.PCARows.Any(c => c.DataType != dataType))
                {
                    this.PCARows = new List<PCADataRow>();
                    changed = true;
                }

                var rows = new List<PCADataRow>();
                var badFiles = new List<string>();
                var arrReader = new ARRFileReader();

                foreach (var file in files)
                {
                    var row = new PCADataRow(Path.GetFileName(file), dataType);
                    row.FilePath = file;

                    // chipType
                    string chipType;
                    string libFile;
                    string sketch;
                    string attrChipType;
                    CalvinHelper.GetArrayInfo(file, out chipType, out libFile, out sketch);
                    row.Attributes = arrReader.GetAttributes(file, sketch, out attrChipType);
                    row.ArrayType = chipType;

                    // A file with no array type is reported and never reaches the duplicate or
                    // type checks.
                    if (string.IsNullOrEmpty(row.ArrayType))
                    {
                        badFiles.Add(row.ID + ": Bad File");
                        continue;
                    }

                    rows.Add(row);
                }

                foreach (var row in rows)
                {
                    // The check also runs against rows added earlier in this batch, so the same
                    // file name twice in one selection is reported as "Already Added". The
                    // comparison ignores case.
                    if (this.PCARows.Any(r => r.ID.Equals(row.ID, StringComparison.OrdinalIgnoreCase)))
                    {
                        badFiles.Add(row.ID + ": Already Added");
                    }
                    else if (this.PCARows.Count > 0 && !this.PCARows[0].ArrayType.Equals(row.ArrayType, StringComparison.OrdinalIgnoreCase))
                    {
                        badFiles.Add(row.ID + ": Different Array Type");
                    }
                    else
                    {
                        changed = true;
                        this.PCARows.Add(row);
                    }
                }

                if (badFiles.Count > 0)
                    DialogService.Instance.ShowMessage("Unable to import the following file(s): \n" + string.Join("\n", badFiles), "Import Error(s)");
            }
            catch (Exception ex)
            {
                DialogService.Instance.ShowException(ex, "Unable to import file(s)", $"Unable to import file(s): \n{ex.Message}");
            }

            // Runs even after an exception, so rows accepted before the failure still appear.
            if (changed)
                UpdateTable();
        }

        private void UpdateTable()
        {
            // Filters are cleared before the accessor is replaced because the new column set can
            // differ from the old one.
            if (AllColumns.Any(c => c.Filters.Count > 0))
                ClearAllFilters();

            Save();
            OnPropertyChanged(nameof(PCARowCount));
            TableAccessor = new PCATableAccessor(PCARows);
            Reload(true);

            // Every column is forced visible after a reload, overriding any saved hidden state.
            foreach (var col in AllColumns)
            {
                if (!col.IsVisible)
                    col.IsVisible = true;
            }
        }

        public void AddCELFiles(string[] celFiles)
        {
            LoadFiles(celFiles, PCADataType.CEL);
        }

        public void AddCHPFiles(string[] chpFiles)
        {
            LoadFiles(chpFiles, PCADataType.CHP);
        }

        protected override List<TableViewSetting> GetDefaultViewSettings()
        {
            // Only one default view exists: every current column visible, in AllColumns order,
            // with no filter or sort.
            var defaultSettings = new List<TableViewSetting>(1);

            var colSettings = new TableViewSetting("All Columns View", true, false);
            for (int i = 0; i < AllColumns.Count; i++)
            {
                var col = AllColumns[i];

                colSettings.Columns.Add(new ColumnSetting
                {
                    IsVisible = true,
                    ColumnOrderIndex = i,
                    ColumnKey = col.ColumnID.ColumnKey,
                    FilterMode = ColumnFilterMode.None,
                    SortDirection = ColumnSortDirection.None,
                    ColumnWidth = col.DefaultWidth,
                    ContrastIndex = col.ColumnID.ContrastIndex
                });
            }

            defaultSettings.Add(colSettings);

            return defaultSettings;
        }

        protected override void OnDispose()
        {
            base.OnDispose();
        }
    }
}
