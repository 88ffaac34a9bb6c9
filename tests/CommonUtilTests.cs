/*
 * Exercises clsDblRange and the clsGuiUtil helpers that fill WinForms labels, list boxes, combo
 * items and text boxes, or check combo selections. Each test builds bare controls without a form,
 * calls a helper, and reads back Text, Items or the returned error string.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace clsImgAggrPrj.Tests
{
    /// <summary>
    /// clsCommonUtil through its callers.
    /// </summary>
    public class CommonUtilTests
    {
        [Fact]
        public void DblRangeSwapsReversedValuesAndKeepsNaN()
        {
            // Reversed bounds are swapped so that Min is at most Max.
            clsDblRange cRange = new clsDblRange(5.0, 1.0);
            Assert.Equal(new[] { 1.0, 5.0 }, new[] { cRange.Min, cRange.Max });
            cRange = new clsDblRange(1.0, 5.0);
            Assert.Equal(new[] { 1.0, 5.0 }, new[] { cRange.Min, cRange.Max });
            // With one argument only Min is set, and Max stays NaN.
            cRange = new clsDblRange(5.0);
            Assert.Equal(5.0, cRange.Min);
            Assert.True(double.IsNaN(cRange.Max));
            // Infinity paired with 1.0 is kept in the given order, not swapped.
            cRange = new clsDblRange(double.PositiveInfinity, 1.0);
            Assert.Equal(new[] { double.PositiveInfinity, 1.0 }, new[] { cRange.Min, cRange.Max });
        }

        [Fact]
        public void FileLabelsListsAndDrops()
        {
            Label lbl = new Label();
            // A count of 1 uses the singular, and passing true shows "---" instead of the count.
            clsGuiUtil.lblFileNum_SetText(lbl, 3, false);
            Assert.Equal("3 files", lbl.Text);
            // This overload right-aligns the label so that its right edge ends at 200.
            clsGuiUtil.lblFileNum_SetText(lbl, 200, 1, false);
            Assert.Equal("1 file", lbl.Text);
            Assert.Equal(200, lbl.Left + lbl.Width);
            clsGuiUtil.lblFileNum_SetText(lbl, 3, true);
            Assert.Equal("---", lbl.Text);

            string sFile = Path.Combine("data", "run1", "img_0001.tif");
            ListBox lst = new ListBox();
            // Passing false lists only the file name, and passing true lists the full path.
            clsGuiUtil.lstFile_SetItem(lst, new[] { sFile }, false);
            Assert.Equal("img_0001.tif", lst.Items[0]);
            clsGuiUtil.lstFile_SetItem(lst, new[] { sFile }, true);
            Assert.Equal(sFile, lst.Items[0]);

            // Items are one-based and two digits wide: index 0 gives "01" and index 9 gives "10".
            Assert.Equal(new[] { "01", "02", "10" }, clsGuiUtil.getCounterCmbItemArr(new string[10]).Where((s, i) => i == 0 || i == 1 || i == 9));

            TextBox txt = new TextBox();
            // A drop is taken only when the extension matches. The match ignores case and a
            // leading dot, and an empty filter takes any file.
            clsGuiUtil.txtFile_DragDrop(txt, new[] { "a.cbf" }, ".tif");
            Assert.Equal("", txt.Text);
            clsGuiUtil.txtFile_DragDrop(txt, new[] { "b.TIF" }, "tif");
            Assert.Equal("b.TIF", txt.Text);
            clsGuiUtil.txtFile_DragDrop(txt, new[] { "c.dat" }, "");
            Assert.Equal("c.dat", txt.Text);

            string sDir = TestFiles.NewDir();
            // A missing directory leaves the text unchanged. An existing one is shown with exactly
            // one trailing separator, whether or not the dropped path had one.
            clsGuiUtil.txtDir_DragDrop(txt, new[] { Path.Combine(sDir, "none") });
            Assert.Equal("c.dat", txt.Text);
            clsGuiUtil.txtDir_DragDrop(txt, new[] { sDir });
            Assert.Equal(sDir + Path.DirectorySeparatorChar, txt.Text);
            clsGuiUtil.txtDir_DragDrop(txt, new[] { sDir + Path.DirectorySeparatorChar });
            Assert.Equal(sDir + Path.DirectorySeparatorChar, txt.Text);
        }

        [Fact]
        public void FacilityColEntryNeedsSelections()
        {
            ComboBox cmbFacility = new ComboBox();
            ComboBox cmbI0 = new ComboBox();
            ComboBox cmbI1 = new ComboBox();
            string sErr = "";
            Assert.False(clsGuiUtil.checkFacilityColEntry(cmbFacility, cmbI0, cmbI1, ref sErr));
            // With nothing selected, both messages are collected in sErr, each ending in CRLF.
            Assert.Equal("- Please select the facility.\r\n- Please select the col target.[I0, I1]\r\n", sErr);

            cmbFacility.Items.AddRange(new object[] { "---", "BL40" });
            cmbI0.Items.Add("I0");
            cmbI1.Items.Add("I1");
            cmbFacility.SelectedIndex = 1;
            cmbI0.SelectedIndex = 0;
            cmbI1.SelectedIndex = 0;
            Assert.True(clsGuiUtil.checkFacilityColEntry(cmbFacility, cmbI0, cmbI1, ref sErr));
            // On success sErr is reset to "".
            Assert.Equal("", sErr);
        }
    }
}
