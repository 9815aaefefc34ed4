/*
 * Drives the WinForms front end of the DHM convertor inside the test process. A test builds
 * FormMain, fills its private combo boxes and text boxes through reflection, clicks buttons, and
 * then checks the forms, message boxes and files that result. Boxes polls the open forms on a
 * timer while a click runs, so the modal message boxes a click raises are recorded and closed
 * instead of blocking the test. Open sets the data types before the paths because a change of
 * input type clears the input path. The inputs come from DhmFiles.
 */
extern alias gui;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;
using FormMain = gui::DHM.FormMain;
using FormInfo = gui::DHM.FormInfo;
using FormAbout = gui::DHM.FormAbout;

namespace DHM.Tests
{
    public class GuiTests
    {
        /// <summary>
        /// Looks the field up by name among public and non-public instance fields. A misspelled
        /// name makes GetField return null, and the call then fails with a NullReferenceException.
        /// </summary>
        static T Get<T>(object form, string name) =>
            (T)form.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).GetValue(form);

        /// <summary>Clicks the button and closes every message box it opens, returning their captions.</summary>
        static List<string> Click(Form form, string button) => Boxes(() => Get<Button>(form, button).PerformClick());

        /// <summary>
        /// The action runs on the test thread. A message box it opens runs its own modal loop, and
        /// that loop still dispatches this WinForms timer's ticks, so the handler can close the box
        /// and let the action return.
        /// </summary>
        static List<string> Boxes(Action action)
        {
            List<string> captions = new List<string>();
            Timer timer = new Timer { Interval = 50 };
            timer.Tick += (s, e) =>
            {
                // The open forms are copied to a list first because closing a form changes
                // Application.OpenForms during the loop. Message boxes are recognised only by the
                // type name MessageBoxForm.
                foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
                    if (f.GetType().Name == "MessageBoxForm") { captions.Add(f.Text); f.Close(); }
            };
            timer.Start();
            action();
            // A box that opens after the action returns is neither closed nor counted.
            timer.Stop();
            return captions;
        }

        static FormMain Open(string fileIn, int typeIn, string fileOut, int typeOut)
        {
            // The form is shown before any value is set, so the changes happen on a live window.
            FormMain form = new FormMain();
            form.Show();
            // The types are set before the paths: setting the input type afterwards would clear
            // txtFileIn, as the type-change test shows.
            Get<ComboBox>(form, "comboBoxDataTypeIn").SelectedIndex = typeIn;
            Get<ComboBox>(form, "comboBoxDataTypeOut").SelectedIndex = typeOut;
            Get<TextBox>(form, "txtFileIn").Text = fileIn;
            Get<TextBox>(form, "txtFileOut").Text = fileOut;
            return form;
        }

        [Fact]
        public void WindowOpensWithControlsAndLogo()
        {
            FormMain form = new FormMain();
            Assert.NotNull(Get<PictureBox>(form, "pictureBox1").Image);
            Assert.NotNull(form.Icon);
            // There are five output types, used as indices 0 to 4 in the convert tests: xyz, gml,
            // shp, asc and tif.
            Assert.Equal(5, Get<ComboBox>(form, "comboBoxDataTypeOut").Items.Count);
            // With no paths filled in, the Convert button starts disabled.
            Assert.False(Get<Button>(form, "comConvert").Enabled);
            form.Dispose();
        }

        [Theory]
        [InlineData(true, "Gridded DHM:", "Rows = 3 Columns = 3")]
        [InlineData(false, "Non gridded DHM:", "Number of points = 8")]
        public void InfoShowsExtentAndGrid(bool gml, string header, string cells)
        {
            string dir = DhmFiles.NewFolder();
            // Input type 1 is gridded (gml) and 0 is non-gridded (xyz). The output path stays
            // empty because only Info is clicked.
            FormMain form = Open(gml ? DhmFiles.Gml(dir) : DhmFiles.Xyz(dir), gml ? 1 : 0, "", 0);
            Click(form, "comInfo");
            // The info window is not modal, so it is still open after the click returns, and
            // exactly one is expected.
            FormInfo info = Application.OpenForms.OfType<FormInfo>().Single();
            Assert.Equal(header, info.lblDHMinfoCelHeader.Text);
            Assert.StartsWith(cells, info.lblDHMinfoCel.Text);
            // For the grid, 14.00 is the 1400 cm mean of the eight real cells, so the NODATA
            // centre does not enter it.
            Assert.Contains(gml ? "Zmean = 14.00" : "Zmean = 20.75", info.lblDHMinfoExt.Text);
            info.Close();
            form.Close();
        }

        [Theory]
        [InlineData(0, "out.xyz")]
        [InlineData(1, "out.gml")]
        [InlineData(2, "out.shp")]
        [InlineData(3, "out.asc")]
        public void ConvertWritesEachOutputType(int typeOut, string name)
        {
            string dir = DhmFiles.NewFolder(), output = Path.Combine(dir, name);
            FormMain form = Open(DhmFiles.Gml(dir), 1, output, typeOut);
            // Success shows exactly one message box with this caption; any extra box, such as an
            // error, fails the comparison.
            Assert.Equal(new[] { "Conversion done..." }, Click(form, "comConvert"));
            Assert.True(new FileInfo(output).Length > 0);
            form.Close();
        }

        [Theory]
        [InlineData(false, 0, -99999)]
        [InlineData(true, 0, 1400)]
        [InlineData(true, 1, 300)]
        public void ConvertToTiffWithEachNodataChoice(bool replace, int method, int centre)
        {
            string dir = DhmFiles.NewFolder(), tif = Path.Combine(dir, "out.tif");
            FormMain form = Open(DhmFiles.Gml(dir), 1, tif, 4);
            // The centre pixel is checked three ways. Without replacement it stays -99999. Method
            // 0 gives 1400, the mean of its eight neighbours. Method 1 gives 300, the value 3 set
            // below times 100, like the grid's cm values.
            Get<CheckBox>(form, "checkBoxReplaceNoData").Checked = replace;
            Get<ComboBox>(form, "comboNodataReplaceMethods").SelectedIndex = method;
            Get<NumericUpDown>(form, "numUpDownReplaceValue").Value = 3;
            Assert.Equal(new[] { "Conversion done..." }, Click(form, "comConvert"));
            // Index 4 is the centre of the 3 by 3 grid in row-major order.
            Assert.Equal(centre, DhmFiles.TiffPixels(tif, out int w, out int h)[4]);
            form.Close();
        }

        [Fact]
        public void ATypedPathIsKeptAndATypeChangeDisablesTheButtons()
        {
            string dir = DhmFiles.NewFolder(), gml = DhmFiles.Gml(dir);
            FormMain form = Open("", 1, Path.Combine(dir, "out.asc"), 3);
            TextBox input = Get<TextBox>(form, "txtFileIn");
            input.Focus();
            // Typing a partial path into the focused box must raise no message box and must keep
            // the text as typed, with Info still disabled.
            Assert.Empty(Boxes(() => input.Text = gml.Substring(0, 4)));
            Assert.Equal(gml.Substring(0, 4), input.Text);
            Assert.False(Get<Button>(form, "comInfo").Enabled);
            // A path to an existing gml file enables Info.
            input.Text = gml;
            Assert.True(Get<Button>(form, "comInfo").Enabled);

            // Changing the input type clears the path and so disables Info again.
            Get<ComboBox>(form, "comboBoxDataTypeIn").SelectedIndex = 0;
            Assert.Equal("", input.Text);
            Assert.False(Get<Button>(form, "comInfo").Enabled);
            form.Close();
        }

        [Fact]
        public void NonGriddedInputIsNotConvertedToGrid()
        {
            string dir = DhmFiles.NewFolder(), asc = Path.Combine(dir, "out.asc");
            FormMain form = Open(DhmFiles.Xyz(dir), 0, asc, 3);
            // An xyz input cannot become an asc grid, so the only message is this one and no file
            // is written.
            Assert.Equal(new[] { "Wrong DHM type" }, Click(form, "comConvert"));
            Assert.False(File.Exists(asc));
            form.Close();
        }

        [Fact]
        public void AboutOpensAndExitCloses()
        {
            FormMain form = Open("", 1, "", 0);
            Click(form, "buttonAbout");
            FormAbout about = Application.OpenForms.OfType<FormAbout>().Single();
            about.Close();
            // Cancel closes the main form, and closing a shown form disposes it, which IsDisposed
            // checks.
            Click(form, "comCancel");
            Assert.True(form.IsDisposed);
        }
    }
}
