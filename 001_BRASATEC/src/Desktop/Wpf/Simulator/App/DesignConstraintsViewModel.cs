/*
 * Drives the WPF dialog for editing a conjoint exercise's design constraints: alternative-specific
 * rules through a child view model, and prohibited attribute-level combinations shown as grid
 * rows. Create reads the exercise's stored prohibitions into a read-only collection and an
 * editable one. Each between-concept prohibition becomes a run of adjacent rows sharing one brush,
 * and each within-concept prohibition becomes a single uncolored row. The link, unlink and delete
 * commands reshape those runs by rewriting each row's GroupColor, IsFirst and IsLast. Edits set
 * IsDirty, save is gated by validation in HasErrors, and ToModel turns the rows back into
 * ProhibitedCombination entries and settings strings.
 */
using BRASATEC.Analysis.Simulation.Conjoint.Abstractions;
using BRASATEC.Analysis.Simulation.Conjoint;
using BRASATEC.Analysis.Simulation.Conjoint.Core;
using BRASATEC.Data.Conjoint;
using BRASATEC.Data.Conjoint.Attributes.Core.Extensions;
using BRASATEC.Desktop.Application.Abstractions;
using BRASATEC.Desktop.Wpf.Application;
using BRASATEC.Desktop.Wpf.AltSpecRules;
using BRASATEC.Extensions.Core;
using BRASATEC.Analysis.Simulation;
using Prism.Commands;
using Prism.Mvvm;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Dynamic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using CE = System.Collections;

namespace BRASATEC.Desktop.Wpf.Simulator.App
{
    /// <summary>
    /// Instances come only from Create, because the private constructor leaves ExerciseInfo,
    /// AltSpecVM and both prohibition collections unset. In a grouped row, IsFirst true means
    /// another row of the group follows and IsLast true means one precedes. A three-row group
    /// therefore reads (IsFirst, IsLast) = (true,false), (true,true), (false,true), and ungrouped
    /// rows have a null GroupColor with both flags false.
    /// </summary>
    internal class DesignConstraintsViewModel : BindableBase, IPersistUIStateInfo
    {
        #region Private Fields
        /// <summary>
        /// Palette cycled through by _currentColorIdx; each between-concept group takes the next
        /// entry, and after five groups the colors repeat.
        /// </summary>
        private readonly Color[] _headerColors = new Color[] { Colors.SteelBlue, Colors.SandyBrown, Colors.Tomato, Colors.PaleVioletRed, Colors.MediumAquamarine };
        /// <summary>
        /// Cursor into _headerColors shared by both GetProhibitions calls and by
        /// LinkBetweenConceptProhibition, so colors keep cycling across the read-only and editable
        /// collections. It always stays in 0..4 because every advance wraps it with the modulo.
        /// </summary>
        private int _currentColorIdx;
        private string _errortext = string.Empty;
        private bool _isReadOnly;
        /// <summary>
        /// Backs IsDirty, which CloseWindowSaveCommand observes, so every write re-queries whether
        /// saving is allowed.
        /// </summary>
        private bool _isdirty;
        private ObservableCollection<ProhibitionRowItem> _selectedProhibitionItems;
        private bool _showerroronprohibitednonsearch;
        /// <summary>
        /// Starts true, but Create overwrites it from the exercise settings.
        /// </summary>
        private bool _excludeprohibitedfromsearch = true;
        #endregion

        #region Private ctor
        private DesignConstraintsViewModel()
        {
            // The link, unlink and delete commands depend on SelectedProhibitionItems, so
            // UpdateCanExecute refreshes them whenever that collection is replaced.
            LinkBetweenConceptProhibitionCommand = new DelegateCommand(LinkBetweenConceptProhibition, CanLinkBetweenConceptProhibition);
            UnlinkBetweenConceptProhibitionCommand = new DelegateCommand(UnlinkBetweenConceptProhibition, CanUnlinkBetweenConceptProhibition);
            DeleteProhibitionCommand = new DelegateCommand<Window>(DeleteProhibition, CanDeleteProhibition);
            // ObservesProperty re-runs CanCloseWindowSave on every IsDirty change, which also
            // refreshes ErrorText as a side effect of that check.
            CloseWindowSaveCommand = new DelegateCommand<Window>(CloseWindowSave, CanCloseWindowSave).ObservesProperty(() => IsDirty);
            CloseWindowCancelCommand = new DelegateCommand<Window>(CloseWindowCancel);
            SelectedProhibitionItems = new ObservableCollection<ProhibitionRowItem>();
        }
        #endregion Private Ctor

        #region Public Static Members

        #region Factory
        /// <summary>
        /// Builds the view model from the exercise. The editable prohibitions are read from
        /// exercise.DesignConstraintInfo without a null check, so that object must be present,
        /// while the read-only constraint info may be null. When isreadonly is true,
        /// CanCloseWindowSave refuses to save.
        /// </summary>
        public static DesignConstraintsViewModel Create(IConjointExerciseInfo exercise, bool isreadonly)
        {
            // _isReadOnly is set in the initializer, before any command can query it.
            var vm = new DesignConstraintsViewModel() { ExerciseInfo = exercise, _isReadOnly = isreadonly };

            //Alternative Specific Designs
            IAlternativeSpecificRuleInfo readonlyruleinfo = exercise.ReadOnlyDesignConstraintInfo?.AlternativeSpecificRuleInfo;
            // Either rule info may be null; both go to AltSpecRulesViewModel.Create together with
            // the AltSpecVMDirty callback, so changes in the child view model can mark this one
            // dirty.
            IAlternativeSpecificRuleInfo ruleinfo = exercise.DesignConstraintInfo?.AlternativeSpecificRuleInfo;

            //Create VM from existing DB model
            vm.AltSpecVM = AltSpecRulesViewModel.Create(readonlyruleinfo, ruleinfo, exercise.AttributeInfo, new MessageBoxUserInteraction(), vm.AltSpecVMDirty);

            //Prohibitions
            //Read only
            if (vm.ExerciseInfo.ReadOnlyDesignConstraintInfo?.ProhibitionInfo.Count > 0)
            {
                // Runs after the null-conditional check above, so it is reached only when
                // read-only prohibitions exist; otherwise ReadOnlyProhibitions stays null.
                vm.ReadOnlyProhibitions = new ProhibitionRowItemCollection(vm.GetProhibitions(vm.ExerciseInfo.ReadOnlyDesignConstraintInfo.ProhibitionInfo));
            }
            //Read/write
            List<ProhibitionRowItem> readwritePrm = vm.GetProhibitions(vm.ExerciseInfo.DesignConstraintInfo.ProhibitionInfo).ToList();

            // Add blank row
            var blankrow = new ProhibitionRowItem();
            // The blank row has one empty cell per attribute label, giving the grid a row where
            // the user can type a new prohibition.
            for (int i = 0; i < vm.ExerciseInfo.AttributeInfo.Count; i++)
            {
                blankrow[vm.ExerciseInfo.AttributeInfo[i].Label] = string.Empty;
            }

            // The blank row goes in as a separate argument from the converted rows, so the
            // collection itself decides where it sits.
            vm.Prohibitions = new ProhibitionRowItemCollection(readwritePrm, blankrow);
            // A cell edit whose old and new values differ marks the view model dirty; because of
            // the OR, an edit never clears the flag.
            vm.Prohibitions.DictionaryValueChanged += (object o, DictionaryValueChangedEventArgs e) => { vm.IsDirty |= e.OldValue != e.NewValue; };
            // Both property setters below set IsDirty to true, which is why the flag is reset to
            // false once loading is done. The second read passes no explicit default.
            vm.ExcludeProhibitedFromSearch = vm.ExerciseInfo.AdditionalSettings.GetValueAsType<bool>("ExcludeProhibitionsFromSearch", true);
            vm.ShowErrorOnProhibitedNonSearch = vm.ExerciseInfo.AdditionalSettings.GetValueAsType<bool>("ShowErrorForProhibitions");

            // Clears the dirtiness raised by the loading steps above, so a freshly opened dialog
            // has no unsaved changes.
            vm.IsDirty = false;
            return vm;
        }

        /// <summary>
        /// Expands each ProhibitedCombination into one row per concept, with every attribute column
        /// present and empty unless the combination names it. Attributes are 1-based in the model
        /// and are shifted to 0-based to index AttributeInfo. Level codes become cell text through
        /// GetTextFromLevelIndex. A null info yields an empty list.
        /// </summary>
        private IEnumerable<ProhibitionRowItem> GetProhibitions(IProhibitedCombinationInfo prohibitioninfo)
        {
            var ret = new List<ProhibitionRowItem>();

            //Get prohibitions
            if (prohibitioninfo != null)
            {
                for (int i = 0; i < prohibitioninfo.Count; i++)
                {
                    //Get prohibited combination of concepts
                    ProhibitedCombination pc = prohibitioninfo.GetProhibition(i);

                    //Get concepts
                    for (int con = 0; con < pc.Concepts.Length; con++)
                    {
                        //Get attribute/level pairs for a concept
                        var prohibitedpairs = pc.Concepts[con];

                        //Create prohibition row item
                        ProhibitionRowItem row = new ProhibitionRowItem();

                        //Add all attributes to entry
                        for (int col = 0; col < AttributeInfo.Count; col++)
                        {
                            // All columns are created first, so each row exposes every attribute
                            // label even when the prohibition involves only some of them.
                            row[AttributeInfo[col].Label] = string.Empty;
                        }

                        //Populate "between-concept" prohibitions
                        if (pc.ConceptCount > 1)
                        {
                            // A combination with more than one concept becomes a colored run. For
                            // three concepts, con 0 gets IsFirst=true and IsLast=false, con 1 gets
                            // both true, and con 2 gets IsFirst=false and IsLast=true. All rows of
                            // the combination share the color at _currentColorIdx.
                            for (int pair = 0; pair < prohibitedpairs.Length; pair++)
                            {
                                // Get content from the attribute/level pairs and insert into the prohibition row item
                                var data = this.GetTextFromLevelIndex(prohibitedpairs[pair].Attribute - 1, prohibitedpairs[pair].Level, prohibitedpairs);
                                row[AttributeInfo[prohibitedpairs[pair].Attribute - 1].Label] = data;
                            }

                            // First should not be last in "between-concept" prohibited rules
                            row.IsLast = con != 0;

                            // Last should not be first in "between-concept" prohibited rules
                            row.IsFirst = con != pc.ConceptCount - 1;

                            // Assign a new color
                            row.GroupColor = new SolidColorBrush(_headerColors[_currentColorIdx]);

                            // Prepare the next color in line, if we are the last in a series
                            if (row.IsLast && !row.IsFirst)
                            {
                                // The row with IsLast set and IsFirst clear is the final one of a
                                // run, so the color advances only once per combination, e.g. from
                                // 4 to 0 with five colors.
                                _currentColorIdx = ++_currentColorIdx % _headerColors.Length;
                            }
                        }
                        //Populate "within-concept" prohibitions
                        else
                        {
                            // A single-concept combination keeps a null GroupColor and both flags
                            // false, which is how ToModel and HasErrors recognise a within-concept
                            // row.
                            for (int pair = 0; pair < prohibitedpairs.Length; pair++)
                            {
                                // Get content from the attribute/level pairs and insert into the prohibition row item
                                var data = this.GetTextFromLevelIndex(prohibitedpairs[pair].Attribute - 1, prohibitedpairs[pair].Level, prohibitedpairs);
                                row[AttributeInfo[prohibitedpairs[pair].Attribute - 1].Label] = data;
                            }
                        }

                        // Add the prohibition row to the return list
                        ret.Add(row);
                    }
                }
            }

            return ret;
        }
        #endregion

        #endregion Public Static Members
        #region Public Bindable Properties
        public IConjointExerciseInfo ExerciseInfo { get; private set; }

        /// <summary>
        /// Callback handed to AltSpecRulesViewModel. It can only raise this view model's dirty
        /// flag, never clear it.
        /// </summary>
        public void AltSpecVMDirty()
        {
            if ((AltSpecVM != null) && AltSpecVM.IsDirty)
                IsDirty = true;
        }

        /// <summary>
        /// The setter raises PropertyChanged even when the value does not change, so
        /// CloseWindowSaveCommand re-evaluates on every assignment.
        /// </summary>
        public bool IsDirty
        {
            get { return _isdirty; }
            internal set
            {
                _isdirty = value;
                base.RaisePropertyChanged(nameof(IsDirty));
            }
        }

        /// <summary>
        /// Written by CanCloseWindowSave and HasErrors. An empty string means the last check found
        /// no problem.
        /// </summary>
        public string ErrorText
        {
            get { return _errortext; }
            private set { _errortext = value; base.RaisePropertyChanged(nameof(ErrorText)); }
        }

        /// <summary>
        /// Restored and saved only through the IPersistUIStateInfo members at the end of the class.
        /// </summary>
        public int SelectedTabIndex { get; set; }

        /// <summary>
        /// Reads through ExerciseInfo, so it cannot be used before Create has assigned the
        /// exercise.
        /// </summary>
        public IAttributeTable AttributeInfo
        {
            get { return (ExerciseInfo.AttributeInfo); }
        }

        public AltSpecRulesViewModel AltSpecVM
        {
            get; set;
        }
        /// <summary>
        /// CanExecuteChanged is raised only when the collection is replaced, not when items are
        /// added or removed inside it. The link and delete actions replace it with a sorted copy,
        /// which triggers that refresh.
        /// </summary>
        public ObservableCollection<ProhibitionRowItem> SelectedProhibitionItems
        {
            get { return _selectedProhibitionItems; }
            set { _selectedProhibitionItems = value; UpdateCanExecute(); }
        }

        /// <summary>
        /// Re-queries the three selection-dependent commands; CloseWindowSaveCommand is refreshed
        /// through its IsDirty observation instead.
        /// </summary>
        private void UpdateCanExecute()
        {
            DeleteProhibitionCommand.RaiseCanExecuteChanged();
            LinkBetweenConceptProhibitionCommand.RaiseCanExecuteChanged();
            UnlinkBetweenConceptProhibitionCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Remains null unless the stored read-only constraints contain at least one prohibition.
        /// </summary>
        public ProhibitionRowItemCollection ReadOnlyProhibitions { get; private set; }

        /// <summary>
        /// Editable rows, including the blank entry row, in grid order. Group membership is read
        /// from adjacent rows, so their order carries meaning.
        /// </summary>
        public ProhibitionRowItemCollection Prohibitions { get; private set; }

        public DelegateCommand LinkBetweenConceptProhibitionCommand { get; private set; }
        /// <summary>
        /// Linking needs at least two selected rows; a null selection disables the command.
        /// </summary>
        private bool CanLinkBetweenConceptProhibition()
        {
            if (SelectedProhibitionItems == null)
                return false;

            return SelectedProhibitionItems.Count() > 1;
        }
        /// <summary>
        /// Turns the selected rows into one new between-concept group. Neighbouring groups that the
        /// selection cuts into are trimmed first. The selection is first replaced with a copy
        /// sorted by grid position, so index 0 is the topmost selected row.
        /// </summary>
        private void LinkBetweenConceptProhibition()
        {
            if (SelectedProhibitionItems == null || SelectedProhibitionItems.Count() < 2)
                return;

            // The sort makes index 0 the topmost and the final index the bottommost row, which the
            // neighbour checks and the flag assignment below depend on.
            SelectedProhibitionItems = Sort(SelectedProhibitionItems);

            //If the first item is contiguous with the last item in a series, and if the last item in the series is the only item. Un-group.
            var firstIndex = Prohibitions.IndexOf(SelectedProhibitionItems[0]);
            // The row just above the selection belongs to a group, so it becomes that group's
            // final row (IsLast=true, IsFirst=false).
            if (firstIndex > 0 && Prohibitions[firstIndex - 1].GroupColor != null)
            {
                Prohibitions[firstIndex - 1].IsLast = true;
                Prohibitions[firstIndex - 1].IsFirst = false;

                // If that row is at the top, or the row above it is ungrouped or is itself a final
                // row (IsFirst false), it would be a group of one, so its grouping is removed.
                if (firstIndex - 1  == 0 || Prohibitions[firstIndex - 2].GroupColor == null || Prohibitions[firstIndex - 2].IsFirst == false)
                {
                    Prohibitions[firstIndex - 1].GroupColor = null;
                    Prohibitions[firstIndex - 1].IsLast = false;
                    Prohibitions[firstIndex - 1].IsFirst = false;
                }
            }

            //If the last item is contiguous with the first item in a series, and if the first item in the series is the only item. Un-group.
            var lastIndex = Prohibitions.IndexOf(SelectedProhibitionItems[SelectedProhibitionItems.Count() - 1]);
            // Mirror of the upper check: the grouped row just below the selection becomes the
            // start of its group (IsFirst=true, IsLast=false).
            if (lastIndex < Prohibitions.Count - 1 && Prohibitions[lastIndex + 1].GroupColor != null)
            {
                Prohibitions[lastIndex + 1].IsLast = false;
                Prohibitions[lastIndex + 1].IsFirst = true;

                // It is ungrouped if it is the bottom row, if the row after it is ungrouped, or if
                // the row after it carries a different brush, since a lone start row would form a
                // group of one.
                if (lastIndex + 1 == Prohibitions.Count -1 || Prohibitions[lastIndex + 2].GroupColor == null || !this.BrushesAreEqual(Prohibitions[lastIndex + 2].GroupColor, Prohibitions[lastIndex + 1].GroupColor))
                {
                    Prohibitions[lastIndex + 1].GroupColor = null;
                    Prohibitions[lastIndex + 1].IsLast = false;
                    Prohibitions[lastIndex + 1].IsFirst = false;
                }
            }

            //Assign a new color
            var newgrpcol = new SolidColorBrush(_headerColors[_currentColorIdx]);
            // Advances the shared color cursor, so the next group created gets the following
            // palette color.
            _currentColorIdx = ++_currentColorIdx % _headerColors.Length;

            //Color prohibitions
            for (int i = 0; i < SelectedProhibitionItems.Count(); i++)
            {
                // Same flag pattern as GetProhibitions: for a selection of three, the rows get
                // (IsFirst, IsLast) = (true,false), (true,true), (false,true).
                SelectedProhibitionItems[i].GroupColor = newgrpcol;
                SelectedProhibitionItems[i].IsLast = i != 0;
                SelectedProhibitionItems[i].IsFirst = i != SelectedProhibitionItems.Count() - 1;
            }

            IsDirty = true;
            // Row properties were changed in place, so raising PropertyChanged for the collection
            // prompts bindings to refresh.
            base.RaisePropertyChanged(nameof(this.Prohibitions));
            UpdateCanExecute();
        }

        /// <summary>
        /// Returns a new collection ordered by each item's position in Prohibitions. The original
        /// collection is left as it was.
        /// </summary>
        private ObservableCollection<ProhibitionRowItem> Sort(ObservableCollection<ProhibitionRowItem> original)
        {
            ProhibitionRowItem[] arr = original.ToArray();
            // Array.Sort is not a stable sort, but equal keys arise only for the same row or for
            // rows missing from Prohibitions.
            Array.Sort(arr, new ProhibitionOrderComparer() { Prohibitions = this.Prohibitions });
            return new ObservableCollection<ProhibitionRowItem>(arr);
        }

        public DelegateCommand UnlinkBetweenConceptProhibitionCommand { get; private set; }
        /// <summary>
        /// Enabled only when at least one selected row belongs to a group; null entries are
        /// skipped.
        /// </summary>
        private bool CanUnlinkBetweenConceptProhibition()
        {
            if (SelectedProhibitionItems == null || !SelectedProhibitionItems.Any())
                return false;

            return SelectedProhibitionItems.Any(v => v != null && v.GroupColor != null);
        }
        /// <summary>
        /// Dissolves the whole group of every grouped selected row, not just the selected rows.
        /// Rows that belong to no group are left alone.
        /// </summary>
        private void UnlinkBetweenConceptProhibition()
        {
            if (SelectedProhibitionItems == null || SelectedProhibitionItems.Count() < 1)
                return;

            // Rows already cleared by an earlier iteration now have a null GroupColor, so the
            // check below skips them.
            for (int i = 0; i < SelectedProhibitionItems.Count(); i++)
            {
                //Un-link set of prohibited combos that are grouped
                if (SelectedProhibitionItems[i].GroupColor != null)
                {
                    //Check items for indices less than selected (unlinking middle element) 
                    var uintl = Prohibitions.IndexOf(SelectedProhibitionItems[i]) -1; ;
                    // Walks upward clearing rows while they are grouped and are either a start or
                    // a middle row. It stops at an ungrouped row or at the final row of a previous
                    // group (IsFirst false, IsLast true).
                    while (uintl >= 0 && Prohibitions[uintl].GroupColor != null && (Prohibitions[uintl].IsFirst == true || Prohibitions[uintl].IsLast == false))
                    {
                        Prohibitions[uintl].GroupColor = null;
                        Prohibitions[uintl].IsLast = false;
                        Prohibitions[uintl].IsFirst = false;
                        uintl--;
                    }

                    //Check items for indices greater than selected (unlinking middle element) 
                    var uinth = Prohibitions.IndexOf(SelectedProhibitionItems[i]) + 1;
                    // Walks downward clearing rows while they are middle or final rows. It stops
                    // at an ungrouped row or at the start row of the next group (IsLast false,
                    // IsFirst true).
                    while (uinth < Prohibitions.Count && Prohibitions[uinth].GroupColor != null && (Prohibitions[uinth].IsLast == true || Prohibitions[uinth].IsFirst == false))
                    {
                        Prohibitions[uinth].GroupColor = null;
                        Prohibitions[uinth].IsLast = false;
                        Prohibitions[uinth].IsFirst = false;
                        uinth++;
                    }

                    //Unlink selected items
                    SelectedProhibitionItems[i].GroupColor = null;
                    // The selected row itself is cleared last, after both walks have used its
                    // index as their starting point.
                    SelectedProhibitionItems[i].IsLast = false;
                    SelectedProhibitionItems[i].IsFirst = false;
                }
            }

            // Marks the change and refreshes the grid and the commands, the same way the link
            // action does.
            IsDirty = true;
            base.RaisePropertyChanged(nameof(this.Prohibitions));
            UpdateCanExecute();
        }

        public DelegateCommand<Window> DeleteProhibitionCommand { get; private set; }
        /// <summary>
        /// The window argument is unused; only a non-empty selection matters.
        /// </summary>
        private bool CanDeleteProhibition(Window a)
        {
            return SelectedProhibitionItems != null && SelectedProhibitionItems.Any();
        }
        /// <summary>
        /// Removes the selected rows after a Yes/No confirmation, fixing up the flags of grouped
        /// neighbours so that no remaining group is left with a broken start or end. The window
        /// parameter only owns the message box.
        /// </summary>
        private void DeleteProhibition(Window window)
        {
            //If nothing is selected, return.
            if (SelectedProhibitionItems == null || SelectedProhibitionItems.Count() < 1)
                return;

            //Check for dialogue cancel
            if (MessageBox.Show(window, $"Are you sure you want to delete {SelectedProhibitionItems.Count()} row{(SelectedProhibitionItems.Count() == 1 ? "" : "s" )}?", SimulatorApp.MessageBoxTitle, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                return;

            // Sorting puts the rows in grid order, and the loop then removes them from the bottom
            // up.
            SelectedProhibitionItems = Sort(SelectedProhibitionItems);

            // Iterating from the last selected row upward means a row's neighbours are examined
            // before the row above it is removed.
            for (var i = SelectedProhibitionItems.Count() - 1; i >= 0; i--)
            {
                if (SelectedProhibitionItems[0] == null)
                    continue;

                //Check that the items being deleted come in contact with other items of the same color which are not in the selected set
                if (SelectedProhibitionItems[i].GroupColor != null)
                {
                    //If the group has only one element, no patch-up madness is required.
                    var ind = Prohibitions.IndexOf(SelectedProhibitionItems[i]);
                    // A middle row (both flags set) is removed without touching its neighbours;
                    // only start and final rows of a group need the neighbour fix-up below.
                    if (!Prohibitions[ind].IsFirst || !Prohibitions[ind].IsLast)
                    {
                        //Check for contiguous items above that are in the same set. If they are the First and Last in a set, they will become the last item (unless the are also selected)
                        var beforeindex = Prohibitions.IndexOf(SelectedProhibitionItems[i]) -1;
                        // The row above, if grouped: a middle row becomes the group's final row,
                        // and a start row is ungrouped because it would be left alone. A final row
                        // of an earlier group is left untouched.
                        if (beforeindex >= 0 && Prohibitions[beforeindex].GroupColor != null)
                        {
                            if (Prohibitions[beforeindex].IsFirst == true && Prohibitions[beforeindex].IsLast == true)
                            {
                                Prohibitions[beforeindex].IsLast = true;
                                Prohibitions[beforeindex].IsFirst = false;
                            }
                            else if (Prohibitions[beforeindex].IsFirst == true || Prohibitions[beforeindex].IsLast == false)
                            {
                                Prohibitions[beforeindex].GroupColor = null;
                                Prohibitions[beforeindex].IsLast = false;
                                Prohibitions[beforeindex].IsFirst = false;
                            }
                        }

                        //Check for contiguous items below that are in the same set. If they are the First and Last in a set, they will become the first item (unless the are also selected)
                        var afterindex = Prohibitions.IndexOf(SelectedProhibitionItems[i]) + 1;
                        // The row below, if grouped: a middle row becomes the start of the group,
                        // and a final row is ungrouped. The start row of a later group falls
                        // through both branches unchanged.
                        if (afterindex < Prohibitions.Count && Prohibitions[afterindex].GroupColor != null)
                        {
                            if (Prohibitions[afterindex].IsLast == true && Prohibitions[afterindex].IsFirst == true)
                            {
                                Prohibitions[afterindex].IsLast = false;
                                Prohibitions[afterindex].IsFirst = true;
                            }
                            else if (Prohibitions[afterindex].IsLast == true || Prohibitions[afterindex].IsFirst == false)
                            {
                                Prohibitions[afterindex].GroupColor = null;
                                Prohibitions[afterindex].IsLast = false;
                                Prohibitions[afterindex].IsFirst = false;
                            }
                        }
                    }
                }

                //Delete Selected
                Prohibitions.RemoveAt(Prohibitions.IndexOf(SelectedProhibitionItems[i]));
            }

            // Delete never reaches this point after a No answer, so cancelling leaves both the
            // rows and IsDirty as they were.
            IsDirty = true;
            base.RaisePropertyChanged(nameof(this.Prohibitions));
            UpdateCanExecute();
        }

        /// <summary>
        /// Any assignment marks the dialog dirty, even one that writes back the same value.
        /// </summary>
        public bool ShowErrorOnProhibitedNonSearch
        {
            get { return _showerroronprohibitednonsearch; }
            set { _showerroronprohibitednonsearch = value; IsDirty = true; base.RaisePropertyChanged(nameof(this.ShowErrorOnProhibitedNonSearch)); }
        }

        /// <summary>
        /// As with the property above, each set marks the dialog dirty; ToModel stores the value
        /// under ExcludeProhibitionsFromSearch.
        /// </summary>
        public bool ExcludeProhibitedFromSearch
        {
            get { return _excludeprohibitedfromsearch; }
            set { _excludeprohibitedfromsearch = value; IsDirty = true; base.RaisePropertyChanged(nameof(this.ExcludeProhibitedFromSearch)); }
        }
        public DelegateCommand<Window> CloseWindowSaveCommand { get; private set; }
        /// <summary>
        /// Checked in order: read-only mode, then an alternative-specific error, then the
        /// prohibition rules in HasErrors. The first failure sets ErrorText and returns false.
        /// </summary>
        private bool CanCloseWindowSave(Window a)
        {
            if (_isReadOnly)
            {
                this.ErrorText = "Prohibitions is read only.  Changes cannot be saved.";
                return false;
            }

            // AltSpecVM validates as data is entered, so a non-empty ErrorText on it is enough to
            // block saving.
            if(!string.IsNullOrEmpty(AltSpecVM.ErrorText))
            {
                this.ErrorText = AltSpecVM.ErrorText;
                return false;
            }
          
            // HasErrors also sets ErrorText, to empty when everything is valid, so the message
            // shown follows each re-evaluation.
            return !HasErrors();
        }
        /// <summary>
        /// Only sets the busy cursor and closes the window; the rows reach the model when ToModel
        /// is called.
        /// </summary>
        private void CloseWindowSave(Window window)
        {
            UIServices.SetBusyState();
            window.Close();
        }

        public DelegateCommand<Window> CloseWindowCancelCommand { get; private set; }
        /// <summary>
        /// Closes without writing anything back; the rows and settings are left unsaved.
        /// </summary>
        private void CloseWindowCancel(Window window)
        {
            this.IsDirty = false; // Prevents the change notification prompt from being popped up.
            window.Close();
        }
        #endregion
        #region Private Help members

        /// <summary>
        /// Compares two brushes by their property values rather than by reference, so separately
        /// created brushes with the same Color and settings count as equal. If either brush is null
        /// the result is false, so an ungrouped row never matches a group. ToModel uses this to
        /// find where a group's run of rows ends.
        /// </summary>
        private bool BrushesAreEqual(SolidColorBrush brush1, SolidColorBrush brush2)
        {
            if(brush1 == null || brush2 == null)
            {
                return false;
            }

            if(brush1.CanFreeze != brush2.CanFreeze)
            {
                return false;
            }

            if(brush1.DependencyObjectType != brush2.DependencyObjectType)
            {
                return false;
            }

            if(brush1.Dispatcher != brush2.Dispatcher)
            {
                return false;
            }

            if(brush1.HasAnimatedProperties != brush2.HasAnimatedProperties)
            {
                return false;
            }

            if(brush1.IsFrozen != brush2.IsFrozen)
            {
                return false;
            }

            if(brush1.IsSealed != brush2.IsSealed)
            {
                return false;
            }

            if(brush1.Opacity != brush2.Opacity)
            {
                return false;
            }

            if(brush1.RelativeTransform != brush2.RelativeTransform)
            {
                return false;
            }

            if(brush1.Transform!= brush2.Transform)
            {
                return false;
            }

            // Color is a struct, so this compares the ARGB and color-space values rather than
            // object identity.
            if(brush1.Color != brush2.Color)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Rewrites designconstraints from the current state of the dialog. First the
        /// alternative-specific rules, then every prohibition rebuilt from the rows, then the two
        /// search settings in ExerciseInfo. Cell text is converted back to level codes by
        /// GetLevelIndexFromText, which throws for text it cannot resolve, so this is normally
        /// called after HasErrors has passed.
        /// </summary>
        internal void ToModel(IDesignConstraintInfo designconstraints)
        {
            //Alt Spec
            this.AltSpecVM.ToModel(designconstraints.AlternativeSpecificRuleInfo);

            //Prohibitions
            //Clear existing prohibitions in simulator
            while (designconstraints.ProhibitionInfo.Count > 0)
            {
                // Removing index 0 until Count reaches 0 empties the list whatever its size.
                designconstraints.ProhibitionInfo.RemoveProhibition(0);
            }

            //Convert prohibition VM to simulator model
            for (int i = 0; i < Prohibitions.Count(); i++)
            {
                //Check for between-concept prohibitions
                if (Prohibitions[i].GroupColor != null)
                {
                    // A run of adjacent rows whose brushes match this one under BrushesAreEqual
                    // forms a single between-concept prohibition.
                    SolidColorBrush grpColor = Prohibitions[i].GroupColor;

                    List<ProhibitionRowItem> temp = new List<ProhibitionRowItem>();
                    temp.Add(Prohibitions[i]);

                    int j = i + 1;
                    // j stops at the first row whose brush differs or is null. Afterwards i = j -
                    // 1, so the loop's increment continues at j. For example, with rows [red, red,
                    // none], i=0 collects rows 0 and 1, and the next pass handles row 2 on its
                    // own.
                    for( ; j < Prohibitions.Count() && this.BrushesAreEqual(Prohibitions[j].GroupColor, grpColor); j++)
                    {
                        temp.Add(Prohibitions[j]);
                    }

                    ProhibitedCombination pi = new ProhibitedCombination();
                    // One concept per row in the run, kept in grid order.
                    pi.Concepts = new ProhibitedCombination.AttributeLevelPair[temp.Count()][];

                    for (int con = 0; con < temp.Count(); con++)
                    {
                        var pairs = new List<ProhibitedCombination.AttributeLevelPair>();
                        for (int att = 0; att < AttributeInfo.Count; att++)
                        {
                            string col = AttributeInfo[att].Label;
                            string text = temp[con][col] as string;
                            // Blank cells are left out. Attribute numbers are stored 1-based (att
                            // + 1), the inverse of the -1 shift in GetProhibitions.
                            if (!string.IsNullOrWhiteSpace(text))
                            {
                                pairs.Add(
                                    new ProhibitedCombination.AttributeLevelPair()
                                    {
                                        Attribute = att + 1,
                                        Level = GetLevelIndexFromText(att, text, temp[con])
                                    }
                                );
                            }
                        }

                        pi.Concepts[con] = pairs.ToArray();
                    }

                    // Add prohibition to list
                    designconstraints.ProhibitionInfo.AddProhibition(pi);

                    //Skip over processed rows
                    i = j - 1;
                }
                else
                {
                    //within-concept prohibitions
                    var currentRow = Prohibitions[i];
                    // Within-concept row: its non-blank cells become the pairs of the only concept
                    // in the combination.
                    var pairs = new List<ProhibitedCombination.AttributeLevelPair>();
                    for (int att = 0; att < AttributeInfo.Count; att++)
                    {
                        string col = AttributeInfo[att].Label;
                        string text = currentRow[col] as string;
                        if (!string.IsNullOrWhiteSpace(text))
                        {
                            pairs.Add(
                                new ProhibitedCombination.AttributeLevelPair()
                                {
                                    Attribute = att + 1,
                                    Level = GetLevelIndexFromText(att, text, currentRow)
                                }
                                );
                        }
                    }
                    // Wrapped as a one-concept combination, which GetProhibitions reads back as an
                    // ungrouped row.
                    ProhibitedCombination pi = new ProhibitedCombination();
                    pi.Concepts = new ProhibitedCombination.AttributeLevelPair[1][];
                    pi.Concepts[0] = pairs.ToArray();

                    designconstraints.ProhibitionInfo.AddProhibition(pi);
                }
            }
            
            // Booleans are stored as "True" or "False" using the invariant culture; Create reads
            // these keys back with GetValueAsType.
            this.ExerciseInfo.AdditionalSettings["ExcludeProhibitionsFromSearch"] = this.ExcludeProhibitedFromSearch.ToString(CultureInfo.InvariantCulture);
            this.ExerciseInfo.AdditionalSettings["ShowErrorForProhibitions"] = this.ShowErrorOnProhibitedNonSearch.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Converts a stored level code to cell text. -1 and 0 map to the fixed strings "[All
        /// levels]" and "N/A". Positive codes are 1-based, so level 2 normally gives
        /// AttributeInfo[att][1].Label. For a conditionally priced attribute, the label comes from
        /// the price table's matches for the other levels in the same concept.
        /// </summary>
        private string GetTextFromLevelIndex(int att, int level, ProhibitedCombination.AttributeLevelPair[] pairs)
        {
            // GetLevelIndexFromText and HasErrors compare against these exact strings, so all
            // three must stay in agreement.
            if (level == -1)
                return "[All levels]";

            if (level == 0)
                return "N/A";

            // The 0-based attribute index is passed here, the same index AttributeInfo uses.
            var priceInfo = this.ExerciseInfo.GetConditionalPriceInfo(att);
            if (priceInfo != null)
            {
                int index = priceInfo.PriceAttributes.IndexOf(a => a == att);
                // Builds one level label per attribute from the concept's pairs; attributes with
                // no pair, or with the sentinel codes -1 or 0, keep the initial value.
                string[] vars = new string[this.AttributeInfo.Count];
                vars.Initialize(string.Empty);
                foreach (var pair in pairs)
                {
                    if (pair.Level > 0)
                    {
                        vars[pair.Attribute - 1] = this.AttributeInfo[pair.Attribute - 1][pair.Level - 1].Label;
                    }
                }

                var col = new ScenarioOption() { Label = string.Empty, Variables = vars };
                var ret = priceInfo[index].GetTupleMatches(this.ExerciseInfo, col.ToConditionalTuple(att, this.ExerciseInfo, GlobalApplicationProperties.AppSettings.CurrentCulture));
                var labels = ret.Values.Select(x => x.label).ToArray();
                var values = ret.Values.Select(x => x.value).ToArray();

                // A double.Epsilon among the values marks a row-specific discrete level; the code
                // is shifted up by one, matching the decrement in GetLevelIndexFromText.
                if (values.Contains(double.Epsilon))
                {
                    //Row specific discrete level
                    level += 1;
                }

                // Level codes are 1-based, so code k reads labels[k - 1].
                return labels[(level - 1)];
            }
           // Non-conditional attribute: the level's own label.
           return this.AttributeInfo[att][(level - 1)].Label;
        }

        /// <summary>
        /// Inverse of GetTextFromLevelIndex: returns -1 or 0 for the sentinel strings, otherwise a
        /// 1-based level code. Throws with a message naming the attribute when the text cannot be
        /// matched. row supplies the other attributes' cells needed for a conditional price lookup.
        /// </summary>
        private int GetLevelIndexFromText(int att, string text, ProhibitionRowItem row)
        {
            if (text == "[All levels]")
                return -1;

            if (text == "N/A")
                return 0;

            // Computed up front because both the conditional-price path and the plain path need to
            // know whether the text is numeric.
            var isnumber = text.IsNumber(GlobalApplicationProperties.AppSettings.CurrentCulture);

            //Get Conditional Price Info table
            var priceInfo = this.ExerciseInfo.GetConditionalPriceInfo(att);
            if (priceInfo != null)
            {
                //Use the conditional price table for this attribute
                var index = priceInfo.PriceAttributes.IndexOf((a) => a == att);

                // Cells in the row that are missing or not strings become empty strings, so the
                // conditional tuple is built from the row's current text.
                string[] vars = new string[AttributeInfo.Count];
                for (int k = 0; k < AttributeInfo.Count; k++)
                {
                    var valid = AttributeInfo[k].Label;
                    if (row.ContainsKey(valid))
                    {
                        string temp = row[valid] as string;
                        vars[k] = temp ?? string.Empty;
                    }
                }

                var col = new ScenarioOption() { Label = string.Empty, Variables = vars };
                var ret = priceInfo[index].GetTupleMatches(this.ExerciseInfo, col.ToConditionalTuple(att, this.ExerciseInfo, GlobalApplicationProperties.AppSettings.CurrentCulture));
                var labels = ret.Values.Select(x => x.label).ToArray();
                var values = ret.Values.Select(x => x.value).ToArray();

                // Numeric text is matched against the price values by exact equality, and other
                // text is matched against the labels.
                int i = -1;
                if (isnumber)
                {
                    i = values.IndexOf(x => x == Convert.ToDouble(text, GlobalApplicationProperties.AppSettings.CurrentCulture));
                }
                else
                {
                    i = labels.IndexOf(v => v == text);
                }

                //Pull row value off attribute label
                if (values.Contains(double.Epsilon))
                {
                    // Reverses the +1 shift applied in GetTextFromLevelIndex when the Epsilon
                    // marker is present. A match at position 0 therefore becomes -1 and is
                    // reported as not found.
                    --i;
                }

                // An index of -1 here means the text was not found, possibly after the Epsilon
                // adjustment.
                if (i == -1)
                    throw new Exception($"Level '{text}' not found for attribute '{AttributeInfo[att].Label}'.");

                return (i + 1);
            }

            // A label match takes priority over reading the text as a number; for example, with
            // labels "1", "5", "10", the text "5" returns code 2.
            var labs = this.AttributeInfo[att].GetLevelLabels();
            if (labs.Contains(text))
            {
                return labs.IndexOf(l => l == text) + 1;
            }

            if (isnumber)
            {
                // Otherwise numeric text is turned into a level code by LevelValues.ToLevelCode,
                // using the attribute's level values.
                return Convert.ToInt32(LevelValues.ToLevelCode(Convert.ToDouble(text, GlobalApplicationProperties.AppSettings.CurrentCulture), this.AttributeInfo[att].GetLevelValues(false)));
            }

            throw new Exception($"Level '{text}' not found for attribute '{AttributeInfo[att].Label}'.");
        }

        /// <summary>
        /// Checks the editable prohibitions and returns true with ErrorText set to the first
        /// problem found, or false with ErrorText cleared. Each rule throws, and the single catch
        /// turns the exception into the message, so checking stops at the first failure. No check
        /// runs when every row is empty.
        /// </summary>
        private bool HasErrors()
        {
            // Stays empty if no rule throws, which leads to ErrorText being cleared.
            string s = string.Empty;
            try
            {
                //ALTERNATIVE SPECIFIC
                //Actual validation is performed within the vm as the data is entered on the ui
                //Therefore, ignore this section.
                         
                //PROHIBITIONS
                var hasProhibitedCombinations = Prohibitions.Any(p => !p.IsEmpty());
                // Rules checked per row: a grouped row may not be blank, every filled cell must
                // resolve to a known level, and an ungrouped row needs at least two filled cells.
                if (hasProhibitedCombinations)
                {
                    foreach (ProhibitionRowItem pi in Prohibitions)
                    {
                        // A blank row inside a colored run would become an empty concept in
                        // ToModel, so it is rejected here.
                        if ( pi.IsEmpty() && pi.GroupColor != null)
                        {
                            throw new Exception("Between-concept prohibitions may not include blank rows.");
                        }

                        //Check each prohibition for errors
                        foreach (string key in pi.GetDynamicMemberNames())
                        {
                            string strvalue = pi[key] as string;
                            if (!string.IsNullOrEmpty(strvalue))
                            {
                                //Populated
                                int att = -1;
                                // Maps the cell's key, which is an attribute label, back to its
                                // 0-based attribute index.
                                for (int i = 0; i < AttributeInfo.Count; i++)
                                {
                                    if (AttributeInfo[i].Label == key)
                                    {
                                        att = i;
                                        break;
                                    }
                                }

                                //If the value is a number, flagged as numbervalue = true
                                bool numbervalue = false;
                                var lvl = strvalue;
                                // NumberStyles.Any with the app's current culture decides whether
                                // the cell is treated as a numeric value or as a label.
                                if (double.TryParse(lvl, NumberStyles.Any, GlobalApplicationProperties.AppSettings.CurrentCulture, out double value))
                                {
                                    numbervalue = true;
                                }

                                //Check for coniditinal price attribute
                                var priceInfo = this.ExerciseInfo.GetConditionalPriceInfo(att);
                                // A conditionally priced attribute is checked against the levels
                                // that the price table matches for the row's other cells, the same
                                // lookup GetLevelIndexFromText performs.
                                if (priceInfo != null)
                                {                                         
                                    var index = priceInfo.PriceAttributes.IndexOf((a) => a == att);

                                    string[] vars = new string[AttributeInfo.Count];
                                    for (int i = 0; i < AttributeInfo.Count; i++ )
                                    {
                                        var valid = AttributeInfo[i].Label;
                                        if (pi.ContainsKey(valid))
                                        {
                                            string temp = pi[valid] as string;
                                            vars[i] = temp ?? string.Empty;
                                        }
                                    }

                                    var col = new ScenarioOption() { Label = string.Empty, Variables = vars };
                                    var ret = priceInfo[index].GetTupleMatches(this.ExerciseInfo, col.ToConditionalTuple(att, this.ExerciseInfo, GlobalApplicationProperties.AppSettings.CurrentCulture));
                                    var labels = ret.Values.Select(x => x.label).ToArray();
                                    var values = ret.Values.Select(x => x.value).ToArray();

                                    //If numeric, compare against numbers.  Otherwise, compare against string labels.
                                    if (numbervalue)
                                    { 
                                        // Numbers must equal one of the returned values exactly;
                                        // anything between or outside them is rejected.
                                        if (values == null || !values.Contains(value))
                                            throw new Exception($"Attribute '{AttributeInfo[att].Label}' has an unknown value '{strvalue}'.  Interpolation and extrapolation are not currently supported in prohibitions.");
                                    }

                                    // Text must be one of the returned labels or one of the two
                                    // sentinel strings.
                                    if (!numbervalue && (labels == null || !labels.Contains(lvl) && !(lvl == "[All levels]") && !(lvl == "N/A")))
                                        throw new Exception($"Attribute '{AttributeInfo[att].Label}' has an unknown value '{lvl}'.");
                                }
                                else
                                { 
                                    // For a plain attribute, non-numeric text must be a level
                                    // label or a sentinel string.
                                    if (!numbervalue && !AttributeInfo[att].GetLevelLabels().Contains(lvl) && !(lvl == "[All levels]") && !(lvl == "N/A"))
                                    {
                                        throw new Exception($"Attribute '{AttributeInfo[att].Label}' has an unknown value '{lvl}'.");
                                    }

                                    // Numeric text passes if it is also a label or exactly equals
                                    // one of the attribute's level values. The message lists the
                                    // valid values.
                                    if(numbervalue && !AttributeInfo[att].GetLevelLabels().Contains(lvl) && !AttributeInfo[att].GetLevelValues(false).Contains(value))
                                    {
                                        throw new Exception($"Attribute '{AttributeInfo[att].Label}' has an unknown value '{lvl}'. Valid numeric level values for '{AttributeInfo[att].Label}' are: {String.Join(", ", AttributeInfo[att].GetLevelValues(false) )}.  Interpolation and extrapolation are not currently supported in prohibitions.");
                                    }

                                }
                            }
                        }

                        //Check for <2 non-blank attributes in a within-concept row
                        if (pi.GroupColor == null)
                        { 
                            // Counts non-empty cells across all of the row's keys; fewer than two
                            // fails, so a one-attribute within-concept prohibition is rejected.
                            int checker = 0;
                            foreach (string key in pi.GetDynamicMemberNames())
                            {
                                string strvalue = pi[key] as string;
                                if (!string.IsNullOrEmpty(strvalue))
                                    checker++;
                            }
                            if (checker < 2)
                                throw new Exception("Within-concept prohibitions must involve at least two attributes.");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Catches every exception thrown in the try block, including ones raised inside
                // the price-table calls, and turns each into the shown message.
                s = ex.Message;
            }

            // The ErrorText setter raises PropertyChanged, so the message, or its removal, reaches
            // the view immediately.
            this.ErrorText = s;
            return !string.IsNullOrEmpty(this.ErrorText);
        }
        #endregion Private Help Members

        #region Helper Class

        /// <summary>
        /// Orders rows by their index in Prohibitions. Rows not in the collection get index -1 and
        /// sort first. Each comparison scans the collection with IndexOf.
        /// </summary>
        private class ProhibitionOrderComparer : IComparer<ProhibitionRowItem>
        {
            public ObservableCollection<ProhibitionRowItem> Prohibitions { get; set; }

            public int Compare(ProhibitionRowItem x, ProhibitionRowItem y)
            {
                // Rows are compared by position in the grid, not by content.
                if (Prohibitions.IndexOf(x) < Prohibitions.IndexOf(y)) return -1;
                if (Prohibitions.IndexOf(x) > Prohibitions.IndexOf(y)) return 1;
                return 0;
            }
        }
        #endregion Helper Class

        #region IPersistStateInfo Members

        /// <summary>
        /// Restores the selected tab from the store. Nothing happens when breadcrumbs is null or
        /// empty, or when the key is absent.
        /// </summary>
        void IPersistUIStateInfo.LoadStateInfo(IDictionary<string, string> stateinfostore, params string[] breadcrumbs)
        {
            if (breadcrumbs != null && breadcrumbs.Any())
            {
                // For breadcrumbs ["Main", "Sim"], the full key becomes
                // "Main.Sim.DesignConstraintsViewModel.SelectedTabIndex", the same key that
                // SaveStateInfo writes.
                string key = string.Join(".", breadcrumbs) + ".DesignConstraintsViewModel";

                // SelectedTabIndex
                if (stateinfostore.ContainsKey(key + ".SelectedTabIndex"))
                {
                    // Convert.ToInt32 throws if the stored text is not an integer.
                    this.SelectedTabIndex = Convert.ToInt32(stateinfostore[key + ".SelectedTabIndex"]);
                }
            }
        }

        /// <summary>
        /// Writes the selected tab under the same breadcrumb-derived key that LoadStateInfo reads,
        /// replacing any earlier value. Without breadcrumbs nothing is saved.
        /// </summary>
        void IPersistUIStateInfo.SaveStateInfo(IDictionary<string, string> stateinfostore, params string[] breadcrumbs)
        {
            if (breadcrumbs != null && breadcrumbs.Any())
            {
                string key = string.Join(".", breadcrumbs) + ".DesignConstraintsViewModel";

                // SelectedTabIndex
                stateinfostore[key + ".SelectedTabIndex"] = this.SelectedTabIndex.ToString();
            }
        }

        #endregion
    }
}
