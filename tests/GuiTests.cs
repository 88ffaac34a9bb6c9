/*
 * Exercises the clsGuiUtil helpers on real WinForms controls. It covers grid column and row
 * handling, focus and button colours, label formatting and file-dialog filter text. It also covers
 * clipboard cell splitting, and finding and restoring a shown form by its window handle.
 */
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace clsImgAggrPrj.Tests
{
    public class GuiTests
    {
        [Fact]
        public void GridComboColumnAndControlColours()
        {
            DataGridView dgv = new DataGridView();
            dgv.Columns.Add("a", "a");
            dgv.Columns.Add("b", "b");
            clsGuiUtil.dgv_setCmbItem(dgv, new[] { "x", "y" }, 1, "Kind", 80, Color.White);
            // Column 1 is replaced by a combo column that carries the given items and header text,
            // not appended, so the column count stays at 2.
            DataGridViewComboBoxColumn col = Assert.IsType<DataGridViewComboBoxColumn>(dgv.Columns[1]);
            Assert.Equal(new object[] { "x", "y" }, col.Items.Cast<object>());
            Assert.Equal("Kind", col.HeaderText);
            Assert.Equal(2, dgv.Columns.Count);
            dgv.Rows.Add("1", "x");
            clsGuiUtil.dgv_Clear(dgv);
            // After clearing, the only row left is the grid's new-row placeholder.
            Assert.True(dgv.Rows.Cast<DataGridViewRow>().Single().IsNewRow);

            TextBox txt = new TextBox();
            clsGuiUtil.control_Enter(txt, null);
            Assert.Equal(Color.LemonChiffon, txt.BackColor);
            clsGuiUtil.control_Leave(txt, null);
            Assert.Equal(SystemColors.Window, txt.BackColor);

            Button btn = new Button();
            clsGuiUtil.btn_SetActive(btn, true);
            Assert.Equal(Color.Tomato, btn.BackColor);
            clsGuiUtil.btn_SetActive(btn, false);
            Assert.Equal(Color.Black, btn.ForeColor);

            Label lbl = new Label();
            clsGuiUtil.lbl_SetTextDouble(lbl, 2.0, "0.00", false);
            // The expected text uses the current culture's number format, so the check holds under
            // any culture.
            Assert.Equal((2.0).ToString("0.00"), lbl.Text);
            Assert.Equal("tif file(*.tif)|*.tif|cbf file(*.cbf)|*.cbf", clsGuiUtil.getFileFilter(new[] { ".tif", ".cbf" }));
        }

        [Fact]
        public void ClipboardCellsAndOpenForms()
        {
            Clipboard.SetText("a\tb\r\nc");
            // Tabs and line breaks both separate cells, which gives one flat list in reading
            // order.
            Assert.Equal(new[] { "a", "b", "c" }, clsGuiUtil.getClipboardTextSingle());

            using (Form frm = new Form())
            {
                frm.Show();
                clsGuiUtil.BeginUpdate(frm);
                clsGuiUtil.EndUpdate(frm);
                Assert.Same(frm, clsGuiUtil.getForm(frm.Handle));
                frm.WindowState = FormWindowState.Minimized;
                clsGuiUtil.activeForm(frm.Handle);
                // Activating the form through its handle is expected to bring it back from
                // Minimized to Normal.
                Assert.Equal(FormWindowState.Normal, frm.WindowState);
            }
        }
    }
}
