/*
 * Shows a drop-down of attribute levels beside a cell in a XamDataPresenter scenario grid and
 * writes the chosen level back into that cell. Initialize fills the level list either from the
 * attribute's own levels or, for attributes with conditional pricing, from the price set that
 * matches the row's other values, then appends optional N/A and [All levels] entries. Keystrokes
 * passed to ProcessKeyStroke either move the selection or, on Return or Tab, turn the selected or
 * typed text into a level, commit it through SetValueAndClose and move to the next cell. A 100 ms
 * timer, started on Loaded and stopped on Unloaded, calls UpdateDynamicElements on the UI thread
 * to refresh the formula helper, the blank-text help and the grid of label matches. Panel
 * visibility and the last match list sit in static fields, so the next adorner instance opens in
 * the same state.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Infragistics.Controls.Grids;
using Infragistics.Windows.DataPresenter;
using BRASATEC.Desktop.Wpf.InfragisticsExtensions;
using BRASATEC.Data.Conjoint;
using BRASATEC.Extensions.Core;
using BRASATEC.Desktop.Wpf.Application;
using BRASATEC.Analysis.ScenarioScript.Core;
using BRASATEC.Analysis.Simulation.Conjoint.Abstractions;
using BRASATEC.Analysis.Simulation.Conjoint;
using BRASATEC.Analysis.Simulation.Conjoint.Core;
using BRASATEC.Analysis.Simulation;
using System.Collections.ObjectModel;

namespace BRASATEC.Desktop.Wpf.Simulator.App;

[ExcludeFromCodeCoverage]
internal partial class AttributeLevelCellAdorner : XamDataPresenterFieldAdorner
{
    /// <summary>
    /// One entry in the level grids: Label is the text shown to the user, and Value is the level
    /// value formatted in the application culture or one of the N/A and [All levels] markers. The
    /// class is its own equality comparer, so a throwaway instance can be passed wherever an
    /// IEqualityComparer&lt;LevelInfoItem&gt; is needed.
    /// </summary>
    public class LevelInfoItem : IEqualityComparer<LevelInfoItem>
    {
        public string Label { get; set; }
        public string Value { get; set; }

        /// <summary>
        /// Two items are equal when both Label and Value match by ordinal string equality. The
        /// first check is reference equality, so the same instance or two nulls compare equal,
        /// while a single null compares unequal.
        /// </summary>
        public bool Equals(LevelInfoItem x, LevelInfoItem y)
        {
            if (x == y)
                return true;
            if (x == null || y == null)
                return false;
            if (x.Label != y.Label)
                return false;
            if (x.Value != y.Value)
                return false;
            return true;
        }

        /// <summary>
        /// Combines the two string hashes with the 17/31 scheme and treats a null string as 0. For
        /// example, an item with both fields null hashes to (17 * 31 + 0) * 31 + 0 = 16337. The
        /// unchecked block lets the multiplication wrap rather than throw, even in a checked build.
        /// </summary>
        public int GetHashCode(LevelInfoItem obj)
        {
            if (obj == null)
                return 0;

            unchecked
            {
                var hashCode = 17;
                hashCode = hashCode * 31 + (obj.Label?.GetHashCode() ?? 0);
                hashCode = hashCode * 31 + (obj.Value?.GetHashCode() ?? 0);
                return hashCode;
            }
        }
    }

    /// <summary>
    /// Fires every 100 ms on a thread-pool thread; the handler set in the constructor marshals each
    /// tick to the UI thread.
    /// </summary>
    private readonly Timer _timer;
    /// <summary>
    /// Set once the user moves the selection with Up or Down. From then on, Return or Tab commits
    /// the selected row, and the dynamic match grid stays hidden.
    /// </summary>
    private bool _manualSelection = false;
    /// <summary>
    /// True for a continuous real attribute. It makes the commit text the level value and lets
    /// typed numbers pass through without matching.
    /// </summary>
    private bool _isContinuous;
    private ObservableCollection<LevelInfoItem> _levelList = new ObservableCollection<LevelInfoItem>();
    private bool _allowFunctions = true;
    /// <summary>
    /// Whether typed text is matched against level labels; it is loaded from and saved to the
    /// ScenarioEntryMethod setting.
    /// </summary>
    private bool _matchToLabel = true;
    /// <summary>
    /// Dirty flag set by keystrokes and on load. UpdateDynamicElements does nothing until the flag
    /// is set and clears it after a full refresh, so idle ticks cost almost nothing.
    /// </summary>
    private bool _somethingHappened = false;

    public AttributeLevelCellAdorner()
    {
        InitializeComponent();

        // In the designer, no timer is created and the saved panel state is not applied.
        if (DesignerProperties.GetIsInDesignMode(this))
            return;
        _timer = new Timer(100);
        // Dispatcher.Invoke blocks the timer thread until the UI work finishes. Both handlers
        // swallow exceptions, so a failed refresh or invoke never escapes onto the pool thread.
        _timer.Elapsed += (sender, e) =>
        {
            try
            {
                this.Dispatcher.Invoke(new Action(() =>
                {
                    try
                    {
                        UpdateDynamicElements();
                    }
                    catch { }

                }));
            }
            catch { }
        };
        // Restores the panel visibility and match list left by an earlier adorner instance,
        // because these fields are static and outlive each instance.
        if (_functionPanelVisibility.HasValue)
            functionwrappanel.Visibility = _functionPanelVisibility.Value;
        if (_dynamicPanelVisibility.HasValue)
            dynamicgridpanel.Visibility = _dynamicPanelVisibility.Value;
        if (_dynamicMatches != null)
            dynamicgrid.ItemsSource = _dynamicMatches;
    }

    /// <summary>
    /// Fills _levelList and binds it to the static grid; a second call appends to the existing list
    /// instead of replacing it. attributeIndex indexes exercise.AttributeInfo, and row supplies the
    /// current values of the other attributes, keyed by attribute label.
    /// </summary>
    public void Initialize(IConjointExerciseInfo exercise, BindableDynamicDictionary row, int attributeIndex, bool allowNA, bool allowAllLevels, bool allowFunctions)
    {
        var atti = exercise.AttributeInfo;

        _isContinuous = atti[attributeIndex].VariableType == BRASATEC.Data.VariableDataType.ContinuousReal;

        // A null result means the attribute has no conditional pricing, so its fixed levels are
        // listed. Otherwise the levels come from the price set that matches the row.
        var cpi = exercise.GetConditionalPriceInfo(attributeIndex);

        if (cpi == null)
        {
            for (int i = 0; i < atti[attributeIndex].Count; i++)
            {
                _levelList.Add(new LevelInfoItem { Label = atti[attributeIndex][i].Label, Value = atti[attributeIndex][i].Value.ToString(GlobalApplicationProperties.AppSettings.CurrentCulture) });
            }
        }
        else
        {
            var majorindexlist = cpi.PriceAttributes.ToList();

            // Position of the first PriceAttributes entry equal to attributeIndex. The same
            // position indexes the price set in cpi, which lets the loop below move it forward to
            // a later enabled set for this attribute.
            var majorindex = cpi.PriceAttributes.IndexOf(v => v == attributeIndex);

            // Each pass scans forward from the current index for the next price set that includes
            // this attribute; if none is found the index stays put and the loop ends.
            while (!cpi[majorindex].Enabled)
            {
                var previousindex = majorindex;
                for (int i = majorindex + 1; i < majorindexlist.Count; i++)
                {
                    if (majorindexlist[i] == attributeIndex)
                    {
                        majorindex = i;
                        break;
                    }
                }
                if (majorindex == previousindex)
                    break;
            }

            // Builds one string per attribute, in attribute order, from the row's cell values
            // keyed by label; missing or null cells become empty strings. For example, with three
            // attributes and only the first two filled, the array is {v0, v1, ""}.
            var checkvals = new string[exercise.AttributeInfo.Count];
            for (var j = 0; j < checkvals.Length; j++)
            {
                var label = exercise.AttributeInfo[j].Label;
                checkvals[j] = (row != null && row.ContainsKey(label) && row[label] != null) ? row[label].ToString() : string.Empty;
            }
            // Wraps the row values in an unnamed scenario option and converts it to the lookup
            // tuple for this attribute. A null tuple leaves the list holding only the optional
            // extra entries.
            var primarylist = (new ScenarioOption()
            {
                Label = string.Empty,
                Variables = checkvals
            }).ToConditionalTuple(attributeIndex, exercise, GlobalApplicationProperties.AppSettings.CurrentCulture);

            if (primarylist != null)
            {
                // Each match pairs a label (Item1) with a numeric level (Item2). Both arrays are
                // read from the same Values sequence, so index x refers to the same match in each.
                var levellists = cpi[majorindex].GetTupleMatches(exercise, primarylist);

                var labellist = levellists.Values.Select(x => x.Item1).ToArray();
                var valuelist = levellists.Values.Select(x => x.Item2).ToArray();

                if (valuelist != null && valuelist.Length > 0)
                {
                    for (var x = 0; x < valuelist.Length; x++)
                    {
                        // Matches whose value is exactly double.Epsilon are not listed, and a
                        // match with an empty label shows its number as the label.
                        if (valuelist[x] != double.Epsilon)
                        {
                            _levelList.Add(new LevelInfoItem { Label = string.IsNullOrEmpty(labellist[x]) ? valuelist[x].ToString() : labellist[x], Value = valuelist[x].ToString(GlobalApplicationProperties.AppSettings.CurrentCulture) });
                        }
                    }
                }
            }
        }

        // The extra entries are added after the real levels, so they are the last grid rows and
        // the last candidates for partial matching.
        if (allowNA)
            _levelList.Add(new LevelInfoItem { Label = "N/A", Value = "N/A" });

        if (allowAllLevels)
            _levelList.Add(new LevelInfoItem { Label = "[All levels]", Value = "[All levels]" });

        _allowFunctions = allowFunctions;

        staticgrid.ItemsSource = _levelList;
    }

    /// <summary>
    /// Handles a key from the edited cell and returns true when the adorner consumed it. Returning
    /// false leaves the key to the grid's normal handling.
    /// </summary>
    public bool ProcessKeyStroke(Key key)
    {
        // Marks the display dirty so the next timer tick recomputes the helper panels for the new
        // text.
        _somethingHappened = true;

        if (key == Key.Down || key == Key.Up)
        {
            _manualSelection = true;

            if (staticgrid.SelectionSettings.SelectedRows != null)
            {
                if (staticgrid.SelectionSettings.SelectedRows.Count == 0)
                {
                    // The first Up or Down selects row 0 when the grid has any rows.
                    if (staticgrid.Rows.Count > 0)
                        staticgrid.SelectionSettings.SelectedRows.Add(staticgrid.Rows[0]);
                }
                else
                {
                    // Only the first selected row is used as the current position. Down on the
                    // last row or Up on row 0 leaves the selection unchanged; for example, with 3
                    // rows, Down from index 2 does nothing.
                    int index = staticgrid.SelectionSettings.SelectedRows[0].Index;

                    if (key == Key.Down)
                    {
                        if (index + 1 <= staticgrid.Rows.Count - 1)
                        {
                            staticgrid.SelectionSettings.SelectedRows.Clear();
                            staticgrid.SelectionSettings.SelectedRows.Add(staticgrid.Rows[index + 1]);
                        }
                    }
                    else
                    {
                        if (index - 1 >= 0)
                        {
                            staticgrid.SelectionSettings.SelectedRows.Clear();
                            staticgrid.SelectionSettings.SelectedRows.Add(staticgrid.Rows[index - 1]);
                        }
                    }
                }
            }

            // Arrow keys are reported as handled even when the selection could not move.
            return true;
        }
        else if (key == Key.Return || key == Key.Tab)
        {
            // Shift is read now, so the navigation closures below use the modifier state of this
            // keystroke.
            bool shiftkeydown = Keyboard.Modifiers.HasFlag(ModifierKeys.Shift);

            var datapresenter = this.AdornedCell.DataPresenter;

            // After Up or Down, the selected row takes priority over typed text. With no row
            // selected, the method falls through and returns false.
            if (_manualSelection)
            {
                var list = staticgrid.SelectionSettings.SelectedRows;

                if (list != null && list.Any())
                {
                    var item = list[0].Data as LevelInfoItem;
                    // On commit, the record is saved, a pending add-new record is committed, and
                    // focus moves: Return goes to the cell below, Shift+Tab to the left and Tab to
                    // the right. If the cell already holds the text, edits are discarded and focus
                    // moves the same way.
                    SetValueAndClose(item,
                        () =>
                        {
                            datapresenter.ExecuteCommand(DataPresenterCommands.EndEditModeAndCommitRecord);
                            if (datapresenter.ActiveRecord.IsSpecialRecord)
                                datapresenter.RecordManager.CommitAddRecord();

                            datapresenter.ExecuteCommand((key == Key.Return) ? DataPresenterCommands.CellBelow : (shiftkeydown) ? DataPresenterCommands.CellLeft : DataPresenterCommands.CellRight);
                        },
                        () =>
                        {
                            datapresenter.ExecuteCommand(DataPresenterCommands.EndEditModeAndDiscardChanges);
                            datapresenter.ExecuteCommand((key == Key.Return) ? DataPresenterCommands.CellBelow : (shiftkeydown) ? DataPresenterCommands.CellLeft : DataPresenterCommands.CellRight);
                        });
                    return true;
                }
            }
            else if (!_isContinuous && _matchToLabel)
            {
                // Label matching commits the first level whose label contains the typed text,
                // ignoring case. For example, typing "arg" against "Small", "Large" and "Extra
                // large" commits "Large", the earliest match in list order.
                var valueeditor = CellValuePresenter.FromCell(AdornedCell).Editor;
                string partialtext = valueeditor.Text;
                if (!string.IsNullOrEmpty(partialtext))
                {
                    var items = _levelList.Where(x => x.Label.Contains(partialtext, StringComparison.InvariantCultureIgnoreCase));
                    if (items.Any())
                    {
                        SetValueAndClose(items.First().Label,
                            () =>
                            {
                                datapresenter.ExecuteCommand(DataPresenterCommands.EndEditModeAndCommitRecord);
                                if (datapresenter.ActiveRecord.IsSpecialRecord)
                                    datapresenter.RecordManager.CommitAddRecord();

                                datapresenter.ExecuteCommand((key == Key.Return) ? DataPresenterCommands.CellBelow : (shiftkeydown) ? DataPresenterCommands.CellLeft : DataPresenterCommands.CellRight);
                            },
                            () =>
                            {
                                datapresenter.ExecuteCommand(DataPresenterCommands.EndEditModeAndDiscardChanges);
                                datapresenter.ExecuteCommand((key == Key.Return) ? DataPresenterCommands.CellBelow : (shiftkeydown) ? DataPresenterCommands.CellLeft : DataPresenterCommands.CellRight);
                            });
                        return true;
                    }

                    // If no label matches, the values are searched, but the matching item's label
                    // is still what gets written to the cell.
                    items = _levelList.Where(x => x.Value.Contains(partialtext, StringComparison.InvariantCultureIgnoreCase));
                    if (items.Any())
                    {
                        SetValueAndClose(items.First().Label,
                            () =>
                            {
                                datapresenter.ExecuteCommand(DataPresenterCommands.EndEditModeAndCommitRecord);
                                if (datapresenter.ActiveRecord.IsSpecialRecord)
                                    datapresenter.RecordManager.CommitAddRecord();

                                datapresenter.ExecuteCommand((key == Key.Return) ? DataPresenterCommands.CellBelow : (shiftkeydown) ? DataPresenterCommands.CellLeft : DataPresenterCommands.CellRight);
                            },
                            () =>
                            {
                                datapresenter.ExecuteCommand(DataPresenterCommands.EndEditModeAndDiscardChanges);
                                datapresenter.ExecuteCommand((key == Key.Return) ? DataPresenterCommands.CellBelow : (shiftkeydown) ? DataPresenterCommands.CellLeft : DataPresenterCommands.CellRight);
                            });
                        return true;
                    }
                }
            }
            else if (_isContinuous)
            {
                // For a continuous attribute, text that parses as a number in the application
                // culture returns false, leaving the typed number to the grid. Only non-numeric
                // text is matched against labels.
                var valueeditor = CellValuePresenter.FromCell(AdornedCell).Editor;
                string partialtext = valueeditor.Text;
                if (!string.IsNullOrEmpty(partialtext) && !partialtext.IsNumber(GlobalApplicationProperties.AppSettings.CurrentCulture, false))
                {
                    var items = _levelList.Where(x => x.Label.Contains(partialtext, StringComparison.InvariantCultureIgnoreCase));
                    if (items.Any())
                    {
                        SetValueAndClose(items.First().Label,
                            () =>
                            {
                                datapresenter.ExecuteCommand(DataPresenterCommands.EndEditModeAndCommitRecord);
                                if (datapresenter.ActiveRecord.IsSpecialRecord)
                                    datapresenter.RecordManager.CommitAddRecord();

                                datapresenter.ExecuteCommand((key == Key.Return) ? DataPresenterCommands.CellBelow : (shiftkeydown) ? DataPresenterCommands.CellLeft : DataPresenterCommands.CellRight);
                            },
                            () =>
                            {
                                datapresenter.ExecuteCommand(DataPresenterCommands.EndEditModeAndDiscardChanges);
                                datapresenter.ExecuteCommand((key == Key.Return) ? DataPresenterCommands.CellBelow : (shiftkeydown) ? DataPresenterCommands.CellLeft : DataPresenterCommands.CellRight);
                            });
                        return true;
                    }
                }
            }
        }
        // Reached for any other key, for Return or Tab with nothing to match, and when label
        // matching is off for a discrete attribute.
        return false;
    }

    /// <summary>
    /// Static, so every adorner instance shares them. They hold the last helper panel state and
    /// match list, which the constructor reapplies.
    /// </summary>
    private static Visibility? _functionPanelVisibility = null;
    private static Visibility? _dynamicPanelVisibility = null;
    private static List<LevelInfoItem> _dynamicMatches = null;

    /// <summary>
    /// Clears that shared state, so the next adorner constructed starts with the XAML defaults.
    /// </summary>
    public void Reset()
    {
        _functionPanelVisibility = null;
        _dynamicPanelVisibility = null;
        _dynamicMatches = null;
    }

    /// <summary>
    /// Runs on the UI thread from the timer and redraws, for the editor's current text, the formula
    /// helper, the blank-text help and the dynamic match grid. The order matters because the match
    /// grid only shows when the formula helper panel ends up collapsed.
    /// </summary>
    private void UpdateDynamicElements()
    {
        if (AdornedCell == null)
            return;

        // Skipping unchanged ticks avoids re-running the helper and the match search every 100 ms
        // while the user is not typing.
        if (!_somethingHappened)
            return;

        var valueeditor = CellValuePresenter.FromCell(AdornedCell).Editor;
        string partialtext = valueeditor.Text;

        Visibility newFunctionPanelVisibility = Visibility.Collapsed;

        //function helpers
        try
        {
            //check to see if we should be [partially] highlighting
            if (_allowFunctions && !string.IsNullOrWhiteSpace(partialtext))
            {
                // Maps labels to numeric values for the formula highlighter; duplicate labels keep
                // the first value, and N/A and "[All levels]" are left out because they cannot be
                // converted.
                var ld = new Dictionary<string, double>();
                foreach (var li in _levelList.Where(x => x.Value != "N/A" && x.Value != "[All levels]"))
                {
                    if (!ld.ContainsKey(li.Label))
                    {
                        ld[li.Label] = Convert.ToDouble(li.Value, GlobalApplicationProperties.AppSettings.CurrentCulture);
                    }
                }

                // Returns three sections, shown in the pre, highlight and post text blocks. A null
                // section hides its block, and the level map lets the helper work with level
                // labels.
                var sections = ScenarioScriptSyntaxHighlighting.GetHelperHighlighting(ScenarioScriptSyntaxHighlighting.HelperTexts, partialtext, ScenarioScriptSyntaxHighlighting.NoMatchText,
                                                                                      ld, GlobalApplicationProperties.AppSettings.CurrentCulture);

                System.Diagnostics.Trace.WriteLine("highlighting <" + (sections[0] ?? "null") + ">,<" + (sections[1] ?? "null") + ">,<" + (sections[2] ?? "null") + ">");

                // The helper panel is shown only when at least one section is non-null; otherwise
                // it stays collapsed.
                if (sections != null && sections.Where(x => x != null).Any())
                {
                    prefunctiontextblock.Text = sections[0];
                    prefunctiontextblock.Visibility = sections[0] != null ? Visibility.Visible : Visibility.Collapsed;

                    highlightfunctiontextblock.Text = sections[1];
                    highlightfunctiontextblock.Visibility = sections[1] != null ? Visibility.Visible : Visibility.Collapsed;

                    postfunctiontextblock.Text = sections[2];
                    postfunctiontextblock.Visibility = sections[2] != null ? Visibility.Visible : Visibility.Collapsed;

                    newFunctionPanelVisibility = Visibility.Visible;
                }
            }
        }
        catch
        {
            newFunctionPanelVisibility = Visibility.Collapsed;
        }
        finally
        {
            // The panel and the shared static are written only on a change, so repeated ticks with
            // the same result do not touch the layout.
            if (functionwrappanel.Visibility != newFunctionPanelVisibility)
            {
                functionwrappanel.Visibility = newFunctionPanelVisibility;
                _functionPanelVisibility = newFunctionPanelVisibility;
                System.Diagnostics.Trace.WriteLine($"functionpanelvisibility:{newFunctionPanelVisibility}");
            }
        }

        //tool tip
        if (string.IsNullOrWhiteSpace(partialtext))
        {
            blankhelppanel.Visibility = Visibility.Visible;
        }
        else
        {
            blankhelppanel.Visibility = Visibility.Collapsed;
        }

        //dynamic grid (similar entries)
        //if the function helpers are visible then we don't want to also show dynamic match grid
        var newvisibillity = Visibility.Collapsed;
        // The match grid is suppressed after arrow-key navigation, in value-only entry mode, while
        // the formula helper is visible, and for blank text.
        if (!_manualSelection && _matchToLabel && functionwrappanel.Visibility == Visibility.Collapsed && !string.IsNullOrWhiteSpace(partialtext))
        {
            var potentiallist = _levelList?.Where(x => !string.IsNullOrWhiteSpace(x.Label) && x.Label.Contains(partialtext, StringComparison.InvariantCultureIgnoreCase));
            if (potentiallist != null && potentiallist.Any())
            {
                // The grid is rebound only when CompareTo returns false against the cached list,
                // so an unchanged set keeps the grid's current state. The new LevelInfoItem serves
                // only as the comparer, because Equals and GetHashCode read their arguments, not
                // the instance.
                if (!potentiallist.CompareTo(_dynamicMatches, new LevelInfoItem()))
                {
                    dynamicgrid.ItemsSource = potentiallist;
                    // A materialised copy is cached for the next comparison and for the
                    // constructor of the next instance.
                    _dynamicMatches = potentiallist.ToList();
                }
                newvisibillity = Visibility.Visible;
            }
        }

        if (dynamicgridpanel.Visibility != newvisibillity)
        {
            dynamicgridpanel.Visibility = newvisibillity;
            _dynamicPanelVisibility = newvisibillity;
        }
        _somethingHappened = false;
    }

    /// <summary>
    /// A stored ScenarioEntryMethod of "Default" enables label matching, any other stored value
    /// disables it, and a missing key enables it.
    /// </summary>
    private void OnLoaded(object sender, RoutedEventArgs e)
    {
        if (GlobalApplicationProperties.AppSettings.AdditionalSettings.ContainsKey("ScenarioEntryMethod"))
            _matchToLabel = GlobalApplicationProperties.AppSettings.AdditionalSettings["ScenarioEntryMethod"] == "Default";
        else
            _matchToLabel = true;

        // Starting the timer with the dirty flag set makes the first tick draw the panels for the
        // cell's initial text.
        _timer.Start();
        _somethingHappened = true;

        usepatternmatching.IsChecked = _matchToLabel;

        System.Diagnostics.Trace.WriteLine("adorner loaded");
    }
    /// <summary>
    /// Stops the ticks once the adorner is unloaded, so they no longer refresh it.
    /// </summary>
    private void OnUnloaded(object sender, RoutedEventArgs e)
    {
        _timer.Stop();
    }

    private void OnCellClicked(object sender, Infragistics.Controls.Grids.CellClickedEventArgs e)
    {
        SelectActiveItem(sender as XamGrid);
    }

    /// <summary>
    /// Saves the checkbox state as "Default" (match labels) or "LevelValuesOnly", which the next
    /// adorner's OnLoaded reads back.
    /// </summary>
    private void UsePatternMatching_Click(object sender, System.EventArgs e)
    {
        _matchToLabel = usepatternmatching.IsChecked == true;

        if (GlobalApplicationProperties.AppSettings.AdditionalSettings.ContainsKey("ScenarioEntryMethod"))
            GlobalApplicationProperties.AppSettings.AdditionalSettings["ScenarioEntryMethod"] = _matchToLabel ? "Default" : "LevelValuesOnly";
        else
            GlobalApplicationProperties.AppSettings.AdditionalSettings.Add("ScenarioEntryMethod", _matchToLabel ? "Default" : "LevelValuesOnly");
    }

    /// <summary>
    /// Clicking a row commits the grid's active item with the default actions, without moving to
    /// another cell.
    /// </summary>
    private void SelectActiveItem(XamGrid xamgrid)
    {
        var item = xamgrid.ActiveItem as LevelInfoItem;
        SetValueAndClose(item);
    }

    /// <summary>
    /// Discrete attributes in label mode write the label, falling back to the value if the label is
    /// null; otherwise the value is written, falling back to the label. For example, {Label
    /// "Small", Value "1"} writes "Small" in label mode and "1" in value mode or for a continuous
    /// attribute.
    /// </summary>
    private void SetValueAndClose(LevelInfoItem item)
    {
        string seletedtext;
        if (_matchToLabel && !_isContinuous)
        {
            seletedtext = item.Label ?? item.Value;
        }
        else
        {
            seletedtext = item.Value ?? item.Label;
        }
        SetValueAndClose(seletedtext);
    }

    /// <summary>
    /// Makes the same text choice as the one-argument overload, but the caller supplies the commit
    /// and cancel actions; this is how keyboard commits also move focus.
    /// </summary>
    private void SetValueAndClose(LevelInfoItem item, Action closeaction, Action cancelaction)
    {
        string seletedtext;
        if (_matchToLabel && !_isContinuous)
        {
            seletedtext = item.Label ?? item.Value;
        }
        else
        {
            seletedtext = item.Value ?? item.Label;
        }
        SetValueAndClose(seletedtext, closeaction, cancelaction);
    }

    /// <summary>
    /// The commit action ends edit mode and saves the record, also committing a pending add-new
    /// record. The cancel action ends edit mode and discards changes. Neither action moves focus.
    /// </summary>
    private void SetValueAndClose(string text)
    {
        var datapresenter = this.AdornedCell.DataPresenter;

        SetValueAndClose(text,
            () =>
            {
                datapresenter.ExecuteCommand(DataPresenterCommands.EndEditModeAndCommitRecord);
                if (datapresenter.ActiveRecord.IsSpecialRecord)
                    datapresenter.RecordManager.CommitAddRecord();
            },
            () =>
            {
                datapresenter.ExecuteCommand(DataPresenterCommands.EndEditModeAndDiscardChanges);
            });
    }

    /// <summary>
    /// Writes the text and runs the commit action when the cell is empty or holds different text.
    /// When the text equals the current value, nothing is written and the cancel action runs.
    /// Dispatcher.Invoke runs the chosen action on the UI thread before the adorner closes.
    /// </summary>
    private void SetValueAndClose(string text, Action closeaction, Action cancelaction)
    {
        var datapresenter = this.AdornedCell.DataPresenter;

        if (this.AdornedCell.Value == null || text != (string)this.AdornedCell.Value)
        {
            this.AdornedCell.Value = text;
            Dispatcher.Invoke(closeaction);
        }
        else if (text == (string)this.AdornedCell.Value)
        {
            Dispatcher.Invoke(cancelaction);
        }

        // The adorner closes in every case, after the chosen action has finished.
        this.Close();
    }
}
