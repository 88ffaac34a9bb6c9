/*
 * Static helpers shared by the Windows Forms screens. Some are event handlers that attach directly
 * to controls for focus colouring, drag feedback and grid deselection. Others fill labels, list
 * boxes and grid combo columns, check combo selections, and open file, folder and save dialogs.
 * Labels and combos share the "---" placeholder in DEF_STR: the label setters write it when a
 * value is marked as default, and checkFacilityColEntry treats it the same as no selection. Redraw
 * suspension, panel dragging and form activation go through user32 calls or Application.OpenForms.
 * The dialog helpers return the user's choice through ref outputs or a return value, with a
 * fallback when the dialog is cancelled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;
using System.Runtime.InteropServices;
using System.ComponentModel;

namespace clsImgAggrPrj
{
    public class clsGuiUtil
    {
        /// <summary>
        /// Windows message that turns a window's redrawing off (wParam 0) or back on (wParam 1);
        /// BeginUpdate and EndUpdate send it.
        /// </summary>
        public const int WM_SETREDRAW = 11;
        private const int WM_SYSCOMMAND = 274;
        private const int SC_MOVE = 61456;
        private const int SC_SIZE = 61440;
        /// <summary>
        /// Placeholder text written by the label setters when bDef is true; checkFacilityColEntry
        /// treats a combo item with this text as unselected.
        /// </summary>
        private const string DEF_STR = "---";

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern IntPtr SendMessage(IntPtr hWnd, int msg, int wParam, int lParam);

        [DllImport("User32.dll")]
        public static extern bool SetCapture(IntPtr hWnd);

        [DllImport("user32.dll")]
        public static extern bool ReleaseCapture();

        /// <summary>
        /// Suspends painting of the control until EndUpdate is called on it. The two calls must be
        /// paired, or the control stays frozen on screen.
        /// </summary>
        public static void BeginUpdate(Control control)
        {
            SendMessage(control.Handle, WM_SETREDRAW, 0, 0);
        }

        public static void EndUpdate(Control control)
        {
            SendMessage(control.Handle, WM_SETREDRAW, 1, 0);
            // Redraw is turned back on first, so that Refresh can repaint everything that changed
            // while painting was off.
            control.Refresh();
        }

        /// <summary>
        /// Attach to Enter events, with control_Leave on Leave, to tint the focused control. The
        /// sender must be a Control or the cast throws.
        /// </summary>
        public static void control_Enter(object sender, EventArgs e)
        {
            Control wCtrl = (Control)sender;
            wCtrl.BackColor = Color.LemonChiffon;
        }
        public static void control_Leave(object sender, EventArgs e)
        {
            Control wCtrl = (Control)sender;
            wCtrl.BackColor = SystemColors.Window;
        }

        /// <summary>
        /// Shows the copy cursor only when files are dragged from the shell and refuses any other
        /// data.
        /// </summary>
        public static void control_DragEnter(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                e.Effect = DragDropEffects.Copy;
            }
            else
            {
                e.Effect = DragDropEffects.None;
            }
        }

        /// <summary>
        /// Clears the grid's highlighted cells and its current cell through dgv_ClearSelection when
        /// focus leaves.
        /// </summary>
        public static void dgv_Leave(object sender, EventArgs e)
        {
            DataGridView wDgv = (DataGridView)sender;
            clsGuiUtil.dgv_ClearSelection(wDgv);
        }

        /// <summary>
        /// Unlike control_DragEnter, this accepts every effect whatever the dragged data is.
        /// </summary>
        public static void dgv_DragEnter(object sender, DragEventArgs e)
        {
            e.Effect = DragDropEffects.All;
        }

        public static void ntb_Leave(object sender, EventArgs e)
        {
            NumericUpDown wNtb = (NumericUpDown)sender;
            // If the user erased the text, the current Value is written back so the box does not
            // stay blank. The focus colour is then reset as for any other control.
            if (wNtb.Text.Trim().Length == 0)
            {
                wNtb.Text = wNtb.Value.ToString();
            }
            control_Leave(sender, e);
        }

        /// <summary>
        /// Starts a system move of the window with the given handle, so the panel follows the
        /// mouse. Mouse capture is taken and released before the move command is sent through
        /// SendMessage.
        /// </summary>
        public static void movePanel(IntPtr pPnlHandle)
        {
            // Pick up Panel when clicking
            clsGuiUtil.SetCapture(pPnlHandle);
            clsGuiUtil.ReleaseCapture();

            // Move Panel
            clsGuiUtil.SendMessage(pPnlHandle, clsGuiUtil.WM_SYSCOMMAND,
                                   clsGuiUtil.SC_MOVE + 2, 0);
        }

        /// <summary>
        /// Right-aligns a label on x = iRight. Text is set first so that an auto-sized label
        /// already has its new Width; for example, iRight 200 and a width of 45 give Left 155.
        /// </summary>
        public static void lblAlighRight_SetLeft(Label lbl, string sText, int iRight)
        {
            lbl.Text = sText;
            lbl.Left = iRight - lbl.Width;
        }

        /// <summary>
        /// A null grid is ignored. Setting CurrentCell to null removes the current-cell focus as
        /// well as the highlighted selection.
        /// </summary>
        public static void dgv_ClearSelection(DataGridView dgv)
        {
            if (dgv != null)
            {
                dgv.ClearSelection();
                dgv.CurrentCell = null;
            }
        }

        public static void dgv_Clear(DataGridView dg)
        {
            if (dg != null)
            {
                if (dg.Rows.Count > 0)
                {
                    // Rows are removed from the last index down, so the lower indices stay valid
                    // as rows go. The uncommitted new row is skipped because the grid does not
                    // allow it to be removed.
                    for (int iR = dg.Rows.Count - 1; iR >= 0; iR--)
                    {
                        if (dg.Rows[iR].IsNewRow) { continue; }
                        dg.Rows.RemoveAt(iR);
                    }
                }
            }
        }

        /// <summary>
        /// Replaces the column at iColIdx with a combo column built by getDgvCmbColumn, inserting
        /// it at the same index so the column order is kept. iColIdx must be a valid index, or
        /// RemoveAt throws.
        /// </summary>
        public static void dgv_setCmbItem(DataGridView dgv, string[] arrItems, int iColIdx, string sColHeader, int iColWidth, Color clrDefBack)
        {
            DataGridViewComboBoxColumn dgvcmb = null;
            dgvcmb = getDgvCmbColumn(arrItems, sColHeader, iColWidth, clrDefBack);
            dgv.Columns.RemoveAt(iColIdx);
            dgv.Columns.Insert(iColIdx, dgvcmb);
        }

        /// <summary>
        /// Builds an editable, fixed-width combo column whose Name, HeaderText and DataPropertyName
        /// are all sColHeader, so a data-bound grid binds it to a field of that name. Items are
        /// added in array order; an empty array gives a combo with no choices.
        /// </summary>
        private static DataGridViewComboBoxColumn getDgvCmbColumn(string[] arrItems, string sColHeader, int iColWidth, Color clrBack)
        {
            DataGridViewComboBoxColumn wCombo = new DataGridViewComboBoxColumn();

            if (arrItems.Length > 0)
            {
                for (int iR = 0; iR < arrItems.Length; iR++)
                {
                    wCombo.Items.Add(arrItems[iR]);
                }
            }

            wCombo.Name = sColHeader;
            wCombo.Width = iColWidth;
            wCombo.HeaderText = sColHeader;
            // Every cell shows the combo box, not only the current one, so the drop-down shape is
            // always visible.
            wCombo.DisplayStyle = DataGridViewComboBoxDisplayStyle.ComboBox;
            wCombo.DisplayStyleForCurrentCellOnly = false;
            wCombo.FlatStyle = FlatStyle.Flat;
            wCombo.DefaultCellStyle.BackColor = clrBack;
            wCombo.DataPropertyName = sColHeader;
            wCombo.ReadOnly = false;
            wCombo.Resizable = DataGridViewTriState.False;

            return wCombo;
        }

        /// <summary>
        /// Colours a cell by whether it holds text: a null value or an empty string gets clrNonVal,
        /// and anything else gets clrValue. For example, a value of 0 becomes "0" with length 1, so
        /// it counts as a value.
        /// </summary>
        public static void dgv_setBackColorToValue(DataGridViewCell dgc, Color clrValue, Color clrNonVal)
        {
            string sVal = "";
            if (dgc.Value != null) { sVal = dgc.Value.ToString(); }
            Color wColor = clrNonVal;
            if (sVal.Length > 0) { wColor = clrValue; }
            dgc.Style.BackColor = wColor;
        }

        public static void dgv_setBackColorToEnabled(DataGridViewCell dgc, bool bEnabled, Color clrEnabled, Color clrNotEnabled)
        {
            Color wColor = clrNotEnabled;
            if (bEnabled) { wColor = clrEnabled; }
            dgc.Style.BackColor = wColor;
        }

        /// <summary>
        /// Writes the text from clsCommonUtil.getFileNumStr, or "---" when bDef is true; in that
        /// case iFileNum is not used.
        /// </summary>
        public static void lblFileNum_SetText(Label lbl, int iFileNum, bool bDef)
        {
            string sLabel = DEF_STR;
            if (!bDef)
            {
                sLabel = clsCommonUtil.getFileNumStr(iFileNum);
            }

            lbl.Text = sLabel;
        }
        /// <summary>
        /// After setting the text, also right-aligns the label so its right edge sits at iLeftEnd.
        /// </summary>
        public static void lblFileNum_SetText(Label lbl, int iLeftEnd, int iFileNum, bool bDef)
        {
            lblFileNum_SetText(lbl, iFileNum, bDef);
            lbl.Left = iLeftEnd - lbl.Width;
        }
        /// <summary>
        /// Uses the right edge of ctrlLeftEnd as the alignment point. For example, Left 100 and
        /// Width 50 give 150, so a 30-pixel label gets Left 120.
        /// </summary>
        public static void lblFileNum_SetText(Label lbl, Control ctrlLeftEnd, int iFileNum, bool bDef)
        {
            int iLeftEnd = ctrlLeftEnd.Left + ctrlLeftEnd.Width;
            lblFileNum_SetText(lbl, iLeftEnd, iFileNum, bDef);
        }

        /// <summary>
        /// Refills the list box from arrFile in order; a null array just leaves it empty. With
        /// bPath false, each entry is reduced by clsCommonUtil.getFileName before it is added.
        /// </summary>
        public static void lstFile_SetItem(ListBox lst, string[] arrFile, bool bPath)
        {
            lst.Items.Clear();
            if (arrFile != null)
            {
                string sFileName = "";
                for (int iR = 0; iR < arrFile.Length; iR++)
                {
                    sFileName = arrFile[iR];
                    if (!bPath) { sFileName = clsCommonUtil.getFileName(sFileName); }
                    lst.Items.Add( sFileName );
                }
            }
        }

        /// <summary>
        /// Checks all three combos and returns false if any is unselected or set to "---". It
        /// collects every message in retErr instead of stopping at the first. For example, no
        /// facility and I1 on "---" give "- Please select the facility.\r\n- Please select the col
        /// target.[I1]\r\n". If both I0 and I1 are missing, the bracket reads "[I0, I1]".
        /// </summary>
        public static bool checkFacilityColEntry(ComboBox cmbFacility, ComboBox cmbColI0, ComboBox cmbColI1,
                                                 ref string retErr)
        {
            bool ret = true;
            retErr = "";

            string sFacility = "";
            string sI0 = "";
            string sI1 = "";

            if (cmbFacility.SelectedIndex != -1) { sFacility = cmbFacility.SelectedItem.ToString(); }
            if (cmbColI0.SelectedIndex != -1) { sI0 = cmbColI0.SelectedItem.ToString(); }
            if (cmbColI1.SelectedIndex != -1) { sI1 = cmbColI1.SelectedItem.ToString(); }

            if (sFacility.Length == 0 || sFacility.Equals(DEF_STR))
            {
                ret = false;
                retErr = "- Please select the facility.\r\n";
            }

            bool bCol = false;
            string sMsg = "";
            if (sI0.Length == 0 || sI0.Equals(DEF_STR))
            {
                bCol = true;
                sMsg = "I0";
            }
            if (sI1.Length == 0 || sI1.Equals(DEF_STR))
            {
                bCol = true;
                if (sMsg.Length > 0) { sMsg += ", "; }
                sMsg += "I1";
            }
            if (bCol)
            {
                retErr += "- Please select the col target." + "[" + sMsg + "]" + "\r\n";
                ret = false;
            }

            return ret;
        }

        /// <summary>
        /// Call this inside a DoWork loop. It returns true to keep working, or sets e.Cancel and
        /// returns false once a cancel is pending, so the worker completes as cancelled.
        /// </summary>
        public static bool checkRunProcCancel(BackgroundWorker bw, DoWorkEventArgs e)
        {
            bool ret = false;
            if (bw.CancellationPending == true)
            {
                e.Cancel = true;
            }
            else
            {
                ret = true;
            }
            return ret;
        }

        /// <summary>
        /// Shows a multi-select open dialog. On OK it returns true with the chosen paths in
        /// retFiles; on cancel it returns false and leaves retFiles as passed in. Exceptions are
        /// caught, and their message is returned in retErr.
        /// </summary>
        public static bool selectFileMulti(string filter, string path, ref string[] retFiles, ref string retErr)
        {
            OpenFileDialog dlgOpen = new OpenFileDialog();
            retErr = "";
            bool ret = false;

            try
            {
                dlgOpen.Filter = filter;
                dlgOpen.Title = "select the file.";
                dlgOpen.Multiselect = true;
                // An empty path keeps the dialog's default starting folder.
                if (path.Length > 0)
                {
                    dlgOpen.InitialDirectory = path;
                }
                dlgOpen.CheckFileExists = true;
                dlgOpen.CheckPathExists = true;
                if (dlgOpen.ShowDialog() == DialogResult.OK)
                {
                    ret = true;
                    retFiles = dlgOpen.FileNames;
                }
            }
            catch (Exception e)
            {
                retErr = e.Message;
                ret = false;
            }
            finally
            {
                // The dialog is disposed on every way out of the try, including after an
                // exception.
                if (dlgOpen != null) { dlgOpen.Dispose(); dlgOpen = null; }
            }

            return ret;
        }

        /// <summary>
        /// Single-file form of selectFileMulti. retFile is reset to "" first, so a cancel gives
        /// false with an empty name. Unlike the multi version, path is assigned to InitialDirectory
        /// even when it is empty.
        /// </summary>
        public static bool selectFileOne(string filter, string path, ref string retFile, ref string retErr)
        {
            bool ret = false;
            retErr = "";
            retFile = "";

            OpenFileDialog dlgOpen = new OpenFileDialog();
            try
            {
                dlgOpen.InitialDirectory = path;
                dlgOpen.Filter = filter;
                dlgOpen.Title = "Select the file.";
                dlgOpen.Multiselect = false;
                dlgOpen.CheckFileExists = true;
                dlgOpen.CheckPathExists = true;
                if (dlgOpen.ShowDialog() == DialogResult.OK)
                {
                    retFile = dlgOpen.FileName;
                    ret = true;
                }
            }
            catch (Exception e)
            {
                retErr = e.Message;
                ret = false;
            }
            finally
            {
                if (dlgOpen != null) { dlgOpen.Dispose(); dlgOpen = null; }
            }
            return ret;
        }

        /// <summary>
        /// Lets the user pick a folder, starting at sInit; retPath keeps sInit when the dialog is
        /// cancelled.
        /// </summary>
        public static void selectFolder(string sInit, ref string retPath)
        {
            retPath = sInit;
            FolderBrowserDialog dlgFld = new FolderBrowserDialog();
            dlgFld.SelectedPath = sInit;
            dlgFld.Description = "Select the data folder.";
            dlgFld.ShowNewFolderButton = true;
            if (dlgFld.ShowDialog() == DialogResult.OK)
            {
                retPath = dlgFld.SelectedPath;
            }

            dlgFld.Dispose(); dlgFld = null;
        }

        /// <summary>
        /// Builds an open-dialog filter with one description|pattern pair per extension, joined by
        /// "|". Each entry must include its dot: {".csv", ".txt"} gives "csv file(*.csv)|*.csv|txt
        /// file(*.txt)|*.txt".
        /// </summary>
        public static string getFileFilter(string[] arrExtension)
        {
            string ret = "";
            for (int idx = 0; idx < arrExtension.Length; idx++)
            {
                string ext = arrExtension[idx].Replace(".", "");
                if (ret.Length > 0) { ret += "|"; }
                ret += ext + " file(*" + arrExtension[idx] + ")|*" + arrExtension[idx];
            }
            return ret;
        }

        /// <summary>
        /// Shows a save dialog and returns the chosen path, or "" when cancelled. AddExtension
        /// appends defext when the user types a name without an extension, and RestoreDirectory
        /// puts the current directory back after the dialog closes.
        /// </summary>
        public static string getSaveFile(string filter, string defext, string title, string defDir = "", string initfile = "")
        {
            string retfile = "";
            SaveFileDialog dlgSave = new SaveFileDialog();
            dlgSave.DefaultExt = defext;
            dlgSave.AddExtension = true;
            dlgSave.RestoreDirectory = true;
            dlgSave.Filter = filter;
            dlgSave.FilterIndex = 1;
            dlgSave.InitialDirectory = defDir;
            dlgSave.FileName = initfile;
            dlgSave.Title = title;
            if (dlgSave.ShowDialog() == DialogResult.OK)
            {
                retfile = dlgSave.FileName;
            }
            dlgSave.Dispose(); dlgSave = null;

            return retfile;
        }

        /// <summary>
        /// Shows the enum name of emMode on the label and hides the label when the mode is None.
        /// </summary>
        public static void lblConversionFactorFlg_setText(Label lbl, emAbsBaseType emMode)
        {
            bool bVisible = true;
            if (emMode.Equals(emAbsBaseType.None)) { bVisible = false; }

            string sLabel = emMode.ToString();
            lbl.Text = sLabel;
            lblConversionFactorFlg_setVisible(lbl, bVisible);
        }
        public static void lblConversionFactorFlg_setVisible(Label lbl, bool bVisible)
        {
            lbl.Visible = bVisible;
        }

        /// <summary>
        /// Formats dValue with sFormat, or shows "---" when bDef is true; for example, 1.23456 with
        /// "0.00" gives "1.23".
        /// </summary>
        public static void lbl_SetTextDouble(Label lbl, double dValue, string sFormat, bool bDef)
        {
            string sLabel = DEF_STR;
            if (!bDef)
            {
                sLabel = dValue.ToString(sFormat);
            }

            lbl.Text = sLabel;
        }

        /// <summary>
        /// Only the number of entries in arrCounterFile matters; the file names are not read. For
        /// three files it passes "1", "2" and "3" to clsCommonUtil.getDisitNumPadding with pad "0"
        /// and width 2, and returns the results in that order.
        /// </summary>
        public static string[] getCounterCmbItemArr(string[] arrCounterFile)
        {
            List<string> lst = new List<string>();
            lst.Clear();
            for (int idx = 0; idx < arrCounterFile.Length; idx++ )
            {
                string sNum = clsCommonUtil.getDisitNumPadding((idx + 1).ToString(), "0", 2);
                lst.Add(sNum);
            }

            return lst.ToArray();
        }

        /// <summary>
        /// Enables ctrl exactly while the radio button is checked; a null ctrl is ignored.
        /// </summary>
        public static void rdb_CheckedChanged(RadioButton rdb, Control ctrl)
        {
            if (ctrl != null)
            {
                ctrl.Enabled = rdb.Checked;
            }
        }

        /// <summary>
        /// Marks an active button with white text on a tomato background; otherwise restores black
        /// text on a transparent background.
        /// </summary>
        public static void btn_SetActive(Button btn, bool bActive)
        {
            Color clrBack = Color.Empty;
            Color clrFore = Color.Empty;

            Color clrActiveBack = Color.Tomato;
            Color clrInactiveBack = Color.Transparent;
            Color clrActiveFore = Color.White;
            Color clrInactiveFore = Color.Black;

            if (bActive)
            {
                clrBack = clrActiveBack;
                clrFore = clrActiveFore;
            }
            else
            {
                clrBack = clrInactiveBack;
                clrFore = clrInactiveFore;
            }

            btn.BackColor = clrBack;
            btn.ForeColor = clrFore;
        }

        /// <summary>
        /// Returns the first open form whose window handle equals hWnd, or null if none matches.
        /// </summary>
        public static Form getForm(IntPtr hWnd)
        {
            Form ret = null;

            FormCollection wFmcol = Application.OpenForms;
            foreach (Form frm in wFmcol)
            {
                if (hWnd.Equals(frm.Handle))
                {
                    ret = frm;
                    break;
                }
            }
            wFmcol = null;

            return ret;
        }

        /// <summary>
        /// Brings the form with handle hWnd to the front. TopMost is cleared on every open form
        /// first, so no other form stays pinned above it.
        /// </summary>
        public static void activeForm(IntPtr hWnd)
        {
            Form wFm = null;
            FormCollection wFmcol = Application.OpenForms;
            foreach (Form frm in wFmcol)
            {
                if (hWnd.Equals(frm.Handle))
                {
                    wFm = frm;
                }
                frm.TopMost = false;
            }

            if (wFm != null)
            {
                // A minimized form is restored before it is activated.
                if (wFm.WindowState == FormWindowState.Minimized)
                {
                    wFm.WindowState = FormWindowState.Normal;
                }
                wFm.Activate();

                // Setting TopMost to true and then back to false raises the form to the top of the
                // z-order without leaving it always on top.
                wFm.TopMost = true;
                wFm.TopMost = false;
                wFm = null;
            }
            wFmcol = null;
        }

        /// <summary>
        /// クリップボードのテキストを行とタブで分割し、全セルを配列にして返す。
        /// </summary>
        public static string[] getClipboardTextSingle()
        {
            List<string> retArr = new List<string>();
            retArr.Clear();

            // Returns an empty array when the clipboard holds no text or only empty text.
            if (Clipboard.ContainsText())
            {
                String sText = Clipboard.GetText();
                if (sText.Length > 0)
                {
                    // Only "\r\n" splits rows, and empty pieces are kept, so "a\tb\r\nc\r\n" gives
                    // {"a","b","c",""}; the trailing line break adds one empty cell. Rows are
                    // flattened into one array, so the caller cannot tell where a row ended.
                    string[] arrLines = sText.Split(new string[] {"\r\n"}, StringSplitOptions.None);
                    for (int iR = 0; iR < arrLines.Length; iR++)
                    {
                        string[] arrCells = arrLines[iR].Split(new string[] { "\t" }, StringSplitOptions.None);
                        for ( int iC = 0; iC < arrCells.Length; iC++)
                        {
                            retArr.Add( arrCells[iC] );
                        }
                    }
                }
            }


            return retArr.ToArray();
        }

        /// <summary>
        /// DragDropでTxtファイルの貼付け対応
        /// </summary>
        public static void txtFile_DragDrop(TextBox txt, string[] sFileName, string sExt)
        {
            // Takes a drop of exactly one file; with several files the text box is left unchanged.
            if (sFileName.Length == 1)
            {
                bool bCheck = true;
                // An empty sExt accepts any extension; otherwise clsCommonUtil.checkFileExtension
                // decides.
                if (sExt.Length > 0)
                {
                    bCheck = false;
                    if (clsCommonUtil.checkFileExtension(sFileName[0], sExt))
                    {
                        bCheck = true;
                    }
                }

                if (bCheck)
                {
                    txt.Text = sFileName[0].Trim();
                }
            }
        }

        /// <summary>
        /// DragDropでFolderの貼付け対応
        /// </summary>
        public static void txtDir_DragDrop(TextBox txt, string[] sFileDir)
        {
            // Takes a single dropped path only if clsCommonUtil.checkEntryPath accepts it, and its
            // message is discarded. The trimmed path goes through clsCommonUtil.chkPathEnd before
            // it is shown.
            if (sFileDir.Length == 1)
            {
                string sMsg = "";
                if (clsCommonUtil.checkEntryPath(sFileDir[0], ref sMsg))
                {
                    txt.Text = clsCommonUtil.chkPathEnd(sFileDir[0].Trim());
                }
            }
        }

    }
}
