/*
 * Drives the Windows Forms simulator from end to end. Each test's constructor opens the form
 * through the non-public Program.Open on the example attributes and utilities, shows it, and finds
 * its toolbar, scenario grid and report. Tests act only through toolbar items, grid selection,
 * mouse events and modal dialogs, then read back the scenario labels and the text of the report
 * tabs. A modal dialog blocks the click that opens it, so Answer arms a timer before the click,
 * and its handlers run inside the dialog's own message loop. xUnit builds a new instance for each
 * test, and Dispose closes that test's form.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using BRASATEC.Data.Simulation;
using BRASATEC.Forms.Controls.Simulation;
using BRASATEC.Forms.Simulator;
using DocumentFormat.OpenXml.Packaging;
using Xunit;

namespace BRASATEC.Tests
{
    /// <summary>
    /// The Windows Forms simulator as its Program opens it on the example project beside it, driven
    /// through the form's own toolbar and dialogs. Needs an X display (run under xvfb-run -a).
    /// </summary>
    public class WinFormsSimulatorTests : IDisposable
    {
        /// <summary>
        /// Rows of text for the edit dialog. In the range test, a range in the third column gives
        /// the report's "Price = ..." headers.
        /// </summary>
        private static readonly string[] Products = { "1", "2", "100" };
        private static readonly string[] Products2 = { "2", "1", "150" };

        private readonly SimulatorForm form;
        private readonly ToolStrip toolbar;
        private readonly BRASATEC.Forms.Controls.DataGridView scenarios;
        private readonly SimulationReportGrid report;

        /// <summary>
        /// Resolved from the repository root, so the tests do not depend on the working directory.
        /// </summary>
        private static readonly string example = Path.Combine(RepositoryFolder(), "004_BRASATEC", "src", "Data", "Simulation", "Example");
        /// <summary>
        /// Fetched by reflection because Program.Open is not public. If the type is renamed,
        /// GetType returns null, the static initializer throws, and every test fails.
        /// </summary>
        private static readonly MethodInfo open = typeof(SimulatorForm).Assembly.GetType("BRASATEC.Data.Simulation.Program").GetMethod("Open", BindingFlags.NonPublic | BindingFlags.Static);

        public WinFormsSimulatorTests()
        {
            // Reflection wraps anything Open throws in a TargetInvocationException, which the
            // duplicate-respondent test unwraps.
            form = (SimulatorForm)open.Invoke(null, new object[] { Path.Combine(example, "Attributes.xml"), Path.Combine(example, "Utilities.csv"), CultureInfo.InvariantCulture });
            // Showing the form lays out its controls, which the cell display rectangles used by
            // Tick depend on.
            form.Show();
            // Single throws unless the form holds exactly one control of each kind, so a layout
            // change fails here first.
            toolbar = Find<SimulatorView>(form).Single().ToolBar;
            scenarios = Find<BRASATEC.Forms.Controls.DataGridView>(form).Single();
            report = Find<SimulationReportGrid>(form).Single();
        }

        public void Dispose()
        {
            form.Close();
            form.Dispose();
        }

        [Fact]
        public void AddScenarioListsANewScenario()
        {
            AddScenario();
            AddScenario();

            // Labels are numbered from 1 in the order the scenarios are added.
            Assert.Equal(new[] { "Scenario1", "Scenario2" }, ScenarioLabels());
        }

        [Fact]
        public void DuplicateCopiesTheSelectedScenario()
        {
            AddScenario();
            Edit(0, Products, Products2);

            SelectRows(0);
            // This item lives under a drop-down, and Items recurses into drop-downs to reach it.
            Click("menuItemAddDuplicate2");

            Assert.Equal(2, ScenarioLabels().Length);
            Assert.NotEqual(ScenarioLabels()[0], ScenarioLabels()[1]);
            // The copy must show the same non-empty product rows as the original.
            Assert.Equal(new[] { Products, Products2 }, EditedValues(1));
        }

        [Fact]
        public void EditSetsProductsLevelsAndARange()
        {
            AddScenario();

            Edit(0, Products, new[] { "2", "1", "=RANGE(100,200,50)" });

            // The dialog gives the range back with a space after each comma.
            Assert.Equal(new[] { Products, new[] { "2", "1", "=RANGE(100, 200, 50)" } }, EditedValues(0));
            Simulate();
            // The range makes one run per price, each a column of shares.
            Assert.Equal(new[] { "Product", "Price = 100", "Price = 150", "Price = 200" }, Sheet(0)[0].Take(4));
        }

        [Fact]
        public void SimulateWritesTheSharesOfEachCheckedScenarioOnATab()
        {
            AddScenario();
            AddScenario();
            Edit(0, Products, Products2);
            Edit(1, Products2);
            // Column 0 holds the tick box; here it is set directly, while Tick goes through mouse
            // events.
            scenarios[0, 0].Value = true;
            scenarios[0, 1].Value = true;

            Simulate();

            Assert.Equal(new[] { "Scenario1", "Scenario2" }, Find<TabPage>(report).Select(p => p.Text));
            string[][] sheet = Sheet(0);
            Assert.Equal(new[] { "Product", "Share" }, sheet[0].Take(2));
            Assert.Equal(new[] { "Product 1", "Product 2", "None" }, sheet.Skip(1).Take(3).Select(r => r[0]));
            // The three shares are compared to 1 after rounding to one decimal place.
            Assert.Equal(1.0, sheet.Skip(1).Take(3).Sum(r => double.Parse(r[1], CultureInfo.InvariantCulture)), 1);
            Assert.Equal(new[] { "Product 1", "None" }, Sheet(1).Skip(1).Take(2).Select(r => r[0]));
        }

        [Fact]
        public void SimulateWritesATabForEachScenarioTickedByAClick()
        {
            AddScenario();
            AddScenario();
            AddScenario();

            // Scenario1 keeps the tick it had while it was alone; the other two are clicked in turn.
            Tick(1);
            // Simulate runs only after both clicks have changed the cells.
            Tick(2);
            Simulate();

            Assert.Equal(new[] { "Scenario1", "Scenario2", "Scenario3" }, Find<TabPage>(report).Select(p => p.Text));
        }

        [Fact]
        public void PrecisionSetsTheDecimalsOfTheNextSimulation()
        {
            AddScenario();
            Edit(0, Products, Products2);

            Click("menuItemPrecision0");
            Simulate();
            // With precision 0 the share shows digits only; with precision 4 it shows exactly four
            // decimals.
            Assert.Matches(@"^\d+$", Sheet(0)[1][1]);

            Click("menuItemPrecision4");
            Simulate();
            Assert.Matches(@"^\d+\.\d{4}$", Sheet(0)[1][1]);
        }

        [Fact]
        public void ClearEmptiesTheReport()
        {
            AddScenario();
            Edit(0, Products);
            Simulate();

            Click("tsbtClear");

            Assert.Empty(Find<TabPage>(report));
            // With no result left to save, the save button is disabled again.
            Assert.False(Item("tsbtSaveResults").Enabled);
        }

        [Fact]
        public void SaveWritesTheSharesToAnExcelWorkbook()
        {
            AddScenario();
            Edit(0, Products, Products2);
            Simulate();
            // A unique name keeps parallel or repeated runs from sharing a file.
            string file = Path.Combine(Path.GetTempPath(), "brasatec-forms-" + Guid.NewGuid().ToString("N") + ".xlsx");

            try
            {
                // The save dialog gets the file name, then the offer to open the file is declined.
                Answer(dialog => SetText(dialog, "Simulation Results.xlsx", file) && Press(dialog, "Save"), dialog => Press(dialog, "No"));
                Click("tsbtSaveResults");

                using (SpreadsheetDocument document = SpreadsheetDocument.Open(file, false))
                {
                    WorkbookPart workbook = document.WorkbookPart;
                    // One scenario was simulated, so the workbook holds exactly one sheet.
                    DocumentFormat.OpenXml.Spreadsheet.Sheet sheet = workbook.Workbook.Descendants<DocumentFormat.OpenXml.Spreadsheet.Sheet>().Single();
                    Assert.Equal("Scenario1", sheet.Name.Value);
                    var cells = ((WorksheetPart)workbook.GetPartById(sheet.Id)).Worksheet.Descendants<DocumentFormat.OpenXml.Spreadsheet.Cell>();
                    // Only column B cells that carry a value are read as the saved shares.
                    double[] saved = cells.Where(c => c.CellReference.Value.StartsWith("B") && c.CellValue != null).Select(c => double.Parse(c.CellValue.Text, CultureInfo.InvariantCulture)).ToArray();
                    // The saved numbers must equal the numeric cells of the first report tab, in
                    // the same order.
                    Assert.Equal(ShareValues(), saved);
                }
            }
            finally
            {
                // The file is deleted even when an assertion fails.
                File.Delete(file);
            }
        }

        [Fact]
        public void RemoveDeletesTheSelectedScenarios()
        {
            AddScenario();
            AddScenario();
            AddScenario();

            SelectRows(0, 2);
            Click("tsbtRemoveScenarios");

            // Removing rows 0 and 2 of three leaves only the middle scenario.
            Assert.Equal(new[] { "Scenario2" }, ScenarioLabels());
        }

        [Fact]
        public void SimulateWithoutProductsShowsTheEngineFailure()
        {
            AddScenario();

            Simulate();

            // The engine's failure appears as the first cell of the report, not as an exception.
            Assert.Equal("The scenario has no defined options or products.", Sheet(0)[0][0]);
        }

        [Fact]
        public void OpenRefusesAUtilityFileThatRepeatsARespondent()
        {
            string file = Path.Combine(Path.GetTempPath(), "brasatec-forms-" + Guid.NewGuid().ToString("N") + ".csv");
            string[] lines = File.ReadAllLines(Path.Combine(example, "Utilities.csv"));
            // The third data row (line 4) takes the first one's ID.
            lines[3] = "1" + lines[3].Substring(lines[3].IndexOf(','));
            File.WriteAllLines(file, lines);

            try
            {
                // EndsWith allows for any prefix that Open adds to the engine's message.
                Exception error = Assert.Throws<TargetInvocationException>(() => open.Invoke(null, new object[] { Path.Combine(example, "Attributes.xml"), file, CultureInfo.InvariantCulture })).InnerException;

                Assert.EndsWith("There is a duplicate respondent number in the utility data.", error.Message);
            }
            finally
            {
                File.Delete(file);
            }
        }

        #region Helpers

        private static string RepositoryFolder([CallerFilePath] string file = "")
        {
            // CallerFilePath is this source file's path at compile time, and two levels up from
            // its folder is the repository root.
            return Path.GetFullPath(Path.Combine(Path.GetDirectoryName(file), "..", ".."));
        }

        /// <summary>
        /// Depth first: each child is yielded before its descendants, and a matching child is still
        /// searched, so Find&lt;Control&gt; yields every control.
        /// </summary>
        private static IEnumerable<T> Find<T>(Control parent) where T : Control
        {
            foreach (Control child in parent.Controls)
            {
                if (child is T)
                    yield return (T)child;
                foreach (T found in Find<T>(child))
                    yield return found;
            }
        }

        private ToolStripItem Item(string name)
        {
            // Single throws when the name is missing or appears twice anywhere in the toolbar.
            return Items(toolbar.Items).Single(i => i.Name == name);
        }

        private static IEnumerable<ToolStripItem> Items(ToolStripItemCollection items)
        {
            foreach (ToolStripItem item in items)
            {
                yield return item;
                // Recursing into drop-down items makes menu entries such as the precision choices
                // reachable by name.
                if (item is ToolStripDropDownItem)
                    foreach (ToolStripItem child in Items(((ToolStripDropDownItem)item).DropDownItems))
                        yield return child;
            }
        }

        private void Click(string name)
        {
            Item(name).PerformClick();
        }

        /// <summary>
        /// PerformButtonClick fires the main part of the split button, not its drop-down.
        /// </summary>
        private void AddScenario()
        {
            ((ToolStripSplitButton)Item("btAddScenario")).PerformButtonClick();
        }

        private void Simulate()
        {
            Click("tsbtSimulate");
        }

        private string[] ScenarioLabels()
        {
            // Column 1 of the scenario grid holds the label.
            return scenarios.Rows.Cast<DataGridViewRow>().Select(r => (string)r.Cells[1].Value).ToArray();
        }

        private void SelectRows(params int[] rows)
        {
            // Clearing first makes the listed rows the only selection, which editing, duplicating
            // and removing act on.
            scenarios.ClearSelection();
            foreach (int row in rows)
                scenarios.Rows[row].Selected = true;
        }

        /// <summary>
        /// Clicks the tick box of a scenario as the mouse does: down, up and click at its centre.
        /// </summary>
        private void Tick(int row)
        {
            // The rectangle of the tick-box cell, in grid coordinates.
            Rectangle box = scenarios.GetCellDisplayRectangle(0, row, false);
            // The click lands at the cell's centre. For a box at (10, 20) sized 20 by 16, that is
            // (20, 28).
            MouseEventArgs click = new MouseEventArgs(MouseButtons.Left, 1, box.X + box.Width / 2, box.Y + box.Height / 2, 0);
            // These handlers are protected, so reflection calls them in the order a real click
            // raises them.
            foreach (string step in new[] { "OnMouseDown", "OnMouseUp", "OnMouseClick" })
                typeof(Control).GetMethod(step, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(scenarios, new object[] { click });
        }

        /// <summary>
        /// Enters the products of a scenario in the edit dialog and confirms it.
        /// </summary>
        private void Edit(int row, params string[][] products)
        {
            // The edit button opens the dialog for the selected row.
            SelectRows(row);
            // The handler returns true so it is dequeued; accepting closes the dialog and ends
            // Click.
            Answer(dialog =>
            {
                ((ScenarioSpecForm)dialog).Values = products;
                dialog.AcceptButton.PerformClick();
                return true;
            });
            Click("tsbtEditScenario");
        }

        /// <summary>
        /// The non-empty rows the edit dialog shows for a scenario; the dialog is cancelled.
        /// </summary>
        private string[][] EditedValues(int row)
        {
            string[][] values = null;
            SelectRows(row);
            Answer(dialog =>
            {
                // Rows whose cells are all empty are dropped, so only entered rows are compared.
                values = ((ScenarioSpecForm)dialog).Values.Where(v => v.Any(s => s != string.Empty)).ToArray();
                // Cancelling leaves the scenario unchanged.
                dialog.CancelButton.PerformClick();
                return true;
            });
            Click("tsbtEditScenario");
            return values;
        }

        /// <summary>
        /// Answers the modal dialogs that open next, in turn, from a timer of the message loop.
        /// </summary>
        private void Answer(params Func<Form, bool>[] answers)
        {
            // Handlers are used in the order the dialogs are expected to open.
            Queue<Func<Form, bool>> pending = new Queue<Func<Form, bool>>(answers);
            // Remembers the last dialog answered, so a dialog that is closing but still listed is
            // not given to the next handler.
            Form answered = null;
            // A Windows Forms timer ticks on the UI thread, including while a modal dialog runs
            // its own loop.
            Timer timer = new Timer() { Interval = 50 };
            timer.Tick += (sender, e) =>
            {
                // Takes the most recently opened visible form that is neither the simulator nor
                // the dialog just answered.
                Form dialog = System.Windows.Forms.Application.OpenForms.Cast<Form>().LastOrDefault(f => f != form && f != answered && f.Visible);
                // A handler that returns false stays at the head of the queue and is tried again
                // on the next tick.
                if (dialog != null && pending.Peek()(dialog))
                {
                    answered = dialog;
                    pending.Dequeue();
                    // Disposing after the last answer stops the ticks, so Peek never runs on an
                    // empty queue.
                    if (pending.Count == 0)
                        timer.Dispose();
                }
            };
            timer.Start();
        }

        private static bool SetText(Form dialog, string current, string text)
        {
            // The box is found by its current text, so false means the dialog has not filled in
            // its default yet.
            Control box = Find<Control>(dialog).FirstOrDefault(c => (c is ComboBox || c is TextBox) && c.Text == current);
            if (box != null)
                box.Text = text;
            return box != null;
        }

        private static bool Press(Form dialog, string text)
        {
            // Removing "&" lets a button captioned "&Save" match "Save".
            Button button = Find<Button>(dialog).FirstOrDefault(b => b.Text.Replace("&", "") == text);
            if (button != null)
                button.PerformClick();
            return button != null;
        }

        /// <summary>
        /// The text each cell of a report tab shows, row by row.
        /// </summary>
        private string[][] Sheet(int tab)
        {
            System.Windows.Forms.DataGridView grid = Find<System.Windows.Forms.DataGridView>(report).ElementAt(tab);
            // FormattedValue gives the text shown, so the chosen precision can be checked.
            return grid.Rows.Cast<DataGridViewRow>().Select(r => r.Cells.Cast<DataGridViewCell>().Select(c => Convert.ToString(c.FormattedValue)).ToArray()).ToArray();
        }

        /// <summary>
        /// The share values of the first report tab.
        /// </summary>
        private double[] ShareValues()
        {
            System.Windows.Forms.DataGridView grid = Find<System.Windows.Forms.DataGridView>(report).First();
            // OfType<double> keeps only numeric cells, which skips header and text rows.
            return grid.Rows.Cast<DataGridViewRow>().Select(r => r.Cells[1].Value).OfType<double>().ToArray();
        }

        #endregion
    }
}
