/*
 * Attached to an Infragistics XamDataGrid, this behavior builds text-bound columns from the member
 * names of the grid's dynamic row items, and floats a level-picker editor in the grid's adorner
 * layer just below the cell being edited. Grid events for cells, records, focus, grouping, sorting
 * and size all run into VerifyAdorner, RelocateAdorner or HideAdorner. These create, reposition or
 * dismiss the single UIElementAdorner shared by every handler. Keys pressed in the grid are routed
 * first to the label column's commit and navigation rules, then to the open editor. ParentWindow
 * must be set to an ancestor of the grid, because placement is clamped to that element's size.
 */
using Microsoft.Xaml.Behaviors;
using BRASATEC.Analysis.Simulation.Conjoint.Abstractions;
using BRASATEC.Analysis.Simulation.Conjoint;
using BRASATEC.Data.Conjoint;
using BRASATEC.Data.Conjoint.Attributes.Core.Extensions;
using BRASATEC.Desktop.Wpf.Application;
using BRASATEC.Desktop.Wpf.InfragisticsExtensions;
using BRASATEC.Extensions.Core;
using System.Diagnostics.CodeAnalysis;

namespace BRASATEC.Desktop.Wpf.Simulator.App
{
  using System;
  using System.Collections.Generic;
  using System.Dynamic;
  using System.Linq;
  using System.Windows;
  using System.Windows.Controls;
  using System.Windows.Documents;
  using System.Windows.Input;
  using System.Windows.Media;
  using System.Windows.Threading;

  using Infragistics.Controls.Grids;
  using Infragistics.Windows.DataPresenter;
  using Infragistics.Windows.DataPresenter.Events;
  using Infragistics.Windows.Editors;
  using Infragistics.Windows.Themes;

  [ExcludeFromCodeCoverage]
  internal class AttributeLevelCellAdornerBehavior : Behavior<XamDataGrid>
  {
    #region Constants
    /// <summary>
    /// Default value of LabelColumnKey; the column with this key gets the fixed "Label" field
    /// instead of an attribute-level field.
    /// </summary>
    public const string DefaultLabelColumnKey = "LABEL@INTERNAL";
    public const string AllLevelsText = "[All levels]";
    public const string NAText = "N/A";
    #endregion

    #region DependencyProperty Declarations
    /// <summary>
    /// Exercise supplies the price attributes that HidePriceAttributes collapses, and it is handed
    /// to each new adorner editor on Initialize.
    /// </summary>
    public static readonly DependencyProperty ExerciseProperty =
      DependencyProperty.Register(
        "Exercise",
        typeof(IConjointExerciseInfo),
        typeof(AttributeLevelCellAdornerBehavior));
    public IConjointExerciseInfo Exercise 
    {
      get { return (IConjointExerciseInfo)GetValue(ExerciseProperty); }
      set { SetValue(ExerciseProperty, value); }
    }

    /// <summary>
    /// When true (the default), the LabelColumnKey column is edited inline with no adorner, and the
    /// field index passed to the editor is reduced by one.
    /// </summary>
    public static readonly DependencyProperty HasLabelColumnProperty =
      DependencyProperty.Register(
        "HasLabelColumn",
        typeof(bool),
        typeof(AttributeLevelCellAdornerBehavior),
        new FrameworkPropertyMetadata(true));
    public bool HasLabelColumn 
    {
      get { return (bool)GetValue(HasLabelColumnProperty); }
      set { SetValue(HasLabelColumnProperty, value); }
    }

    public static readonly DependencyProperty LabelColumnKeyProperty =
      DependencyProperty.Register(
        "LabelColumnKey",
        typeof(string),
        typeof(AttributeLevelCellAdornerBehavior),
        new PropertyMetadata(DefaultLabelColumnKey));
    public string LabelColumnKey 
    { 
      get { return (string)GetValue(LabelColumnKeyProperty); }
      set { SetValue(LabelColumnKeyProperty, value); }
    }

    public static readonly DependencyProperty AllowNAProperty =
      DependencyProperty.Register(
        "AllowNA",
        typeof(bool),
        typeof(AttributeLevelCellAdornerBehavior),
        new FrameworkPropertyMetadata(true));
    public bool AllowNA
    {
      get { return (bool)GetValue(AllowNAProperty); }
      set { SetValue(AllowNAProperty, value); }
    }

    public static readonly DependencyProperty AllowAllLevelsProperty =
      DependencyProperty.Register(
        "AllowAllLevels",
        typeof(bool),
        typeof(AttributeLevelCellAdornerBehavior),
        new FrameworkPropertyMetadata(false));
    public bool AllowAllLevels
    {
      get { return (bool)GetValue(AllowAllLevelsProperty); }
      set { SetValue(AllowAllLevelsProperty, value); }
    }

    public static readonly DependencyProperty HidePriceAttributesProperty =
      DependencyProperty.Register(
        "HidePriceAttributes",
        typeof(bool),
        typeof(AttributeLevelCellAdornerBehavior),
        new FrameworkPropertyMetadata(false));
    public bool HidePriceAttributes
    {
      get { return (bool)this.GetValue(HidePriceAttributesProperty); }
      set { this.SetValue(HidePriceAttributesProperty, value); }
    }

    public static readonly DependencyProperty AllowFunctionsProperty =
      DependencyProperty.Register(
        "AllowFunctions",
        typeof(bool),
        typeof(AttributeLevelCellAdornerBehavior),
        new FrameworkPropertyMetadata(true));
    public bool AllowFunctions
    {
      get { return (bool)this.GetValue(AllowFunctionsProperty); }
      set { this.SetValue(AllowFunctionsProperty, value); }
    }

    private UIElementAdorner<Control> Adorner { get; set; }

    /// <summary>
    /// Returns false when no adorner exists, which is the case after OnDetaching clears it.
    /// </summary>
    protected bool IsAdornerVisible
    {
      get
      {
        if (this.Adorner is not UIElement ovAdorner)
        {
          return false;
        }

        return ovAdorner.Visibility == Visibility.Visible;
      }
    }

    /// <summary>
    /// The change callback moves the SizeChanged subscription from the old element to the new one,
    /// so resizing the window repositions the open adorner.
    /// </summary>
    public static readonly DependencyProperty ParentWindowProperty =
      DependencyProperty.Register(
        "ParentWindow",
        typeof(FrameworkElement),
        typeof(AttributeLevelCellAdornerBehavior),
        new PropertyMetadata(OnCustomerChangedCallBack));

    public FrameworkElement ParentWindow
    {
      get => (FrameworkElement)GetValue(ParentWindowProperty);
      set => SetValue(ParentWindowProperty, value);
    }
    #endregion

    #region Event Handlers
    private static void OnCustomerChangedCallBack(
      DependencyObject sender,
      DependencyPropertyChangedEventArgs e)
    {
      var behavior = sender as AttributeLevelCellAdornerBehavior;

      if (e.OldValue is FrameworkElement window)
      {
        window.SizeChanged -= behavior.SizeChanged;
      }
      if (e.NewValue is FrameworkElement newWindow)
      {
        newWindow.SizeChanged += behavior.SizeChanged;
      }
    }
    #endregion

    #region Private Event Handlers
    /// <summary>
    /// The adorner must exist before HookEventHandlers runs, because that method only subscribes to
    /// the adorner's SizeChanged when Adorner is non-null.
    /// </summary>
    protected override void OnAttached()
    {
      base.OnAttached();
      Adorner = new UIElementAdorner<Control>(AssociatedObject);
      HookEventHandlers();
      this.AssociatedObject.FieldLayoutInitialized += this.FieldLayoutInitialized;
      this.AssociatedObject.DataSourceChanged += this.DataSourceChanged;
    }

    protected override void OnDetaching()
    {
      base.OnDetaching();
      Adorner = null;
      UnhookEventHandlers();
      this.AssociatedObject.FieldLayoutInitialized -= this.FieldLayoutInitialized;
      this.AssociatedObject.DataSourceChanged -= this.DataSourceChanged;
    }
      
    /// <summary>
    /// Rebuilds the field layout from the first item's dynamic member names, or from the
    /// collection's ItemTemplate when one is set, so an empty collection with a template still gets
    /// columns. If no names can be found, the layout is left untouched.
    /// </summary>
    private void FieldLayoutInitialized(object sender, FieldLayoutInitializedEventArgs e)
    {
      if (sender is not XamDataGrid ovGrid || ovGrid.DataSource == null)
      {
        return;
      }

      var properties = default(List<string>);
      var hasProhibitionHelperColumns = false;
      var dataSource = ovGrid.DataSource;

      if (dataSource is DynamicDictionaryCollection collection)
      {
        if (collection.ItemTemplate is not null)
        {
          properties = collection.ItemTemplate.GetDynamicMemberNames().ToList();
        }
        else if (collection.Any())
        {
          properties = collection.First().GetDynamicMemberNames().ToList();
        }
      }
      else if (dataSource is ProhibitionRowItemCollection ovProhibitions)
      {
        if (ovProhibitions.ItemTemplate is not null)
        {
          properties = ovProhibitions.ItemTemplate.GetDynamicMemberNames().ToList();
        }
        else if (ovProhibitions.Any())
        {
          properties = ovProhibitions.First().GetDynamicMemberNames().ToList();
        }

        // Prohibition collections carry the helper members IsFirst, IsLast and GroupColor; this
        // flag keeps them out of the visible columns.
        hasProhibitionHelperColumns = true;
      }
      else
      {
        if (ovGrid.DataSource.Cast<object>().FirstOrDefault() is DynamicObject item)
        {
          properties = item.GetDynamicMemberNames().ToList();
        }
      }
      if (properties == null)
        return;

      // Holds the labels of the price attributes, or null when Exercise is unset; it is checked
      // further down only when HidePriceAttributes is true.
      var priceAttributes = this.Exercise?.AttributeInfo.GetPriceAttributes().Select(a => a.Label)?.ToArray();

      // Clearing first keeps columns from doubling when the layout is initialized again after the
      // data source changes.
      e.FieldLayout.Fields.Clear();
      foreach (var columnKey in properties)
      {
        // "Selected" is never turned into a column, whatever the source type.
        if (columnKey == "Selected") continue;
        if(hasProhibitionHelperColumns)
        {
          if (columnKey == "IsFirst" || columnKey == "IsLast" || columnKey == "GroupColor") continue;
        }
        Field f;
        if (this.HasLabelColumn && columnKey == this.LabelColumnKey)
        {
          // The label field is pinned to the near edge and bound through an indexer path, so keys
          // holding binding-path characters still bind once they have been escaped.
          f = new Field
          {
            Name = columnKey,
            Label = "Label",
            FixedLocation = FixedFieldLocation.FixedToNearEdge,
            BindingType = BindingType.UseAlternateBinding,
            AlternateBinding = new System.Windows.Data.Binding("[" + this.SanitizeForBinding(columnKey) + "]") { Mode = System.Windows.Data.BindingMode.TwoWay },
            DataType = typeof(string)
          };
          // The placeholder shows only when both conditions hold: the editor text is empty and the
          // cell sits in the add-record row. Ordinary rows with empty cells show no prompt.
          var nullTextTrigger = new MultiDataTrigger();
          nullTextTrigger.Conditions.Add(new Condition(new System.Windows.Data.Binding { RelativeSource = new System.Windows.Data.RelativeSource(System.Windows.Data.RelativeSourceMode.Self), Path = new System.Windows.PropertyPath("Text") }, string.Empty));
          nullTextTrigger.Conditions.Add(new Condition(new System.Windows.Data.Binding { RelativeSource = new System.Windows.Data.RelativeSource(System.Windows.Data.RelativeSourceMode.FindAncestor, typeof(DataRecordPresenter), 1), Path = new System.Windows.PropertyPath("IsAddRecord") }, true));
          nullTextTrigger.Setters.Add(new Setter(XamTextEditor.NullTextProperty, "<type a label>"));
          nullTextTrigger.Setters.Add(new Setter(Control.FontStyleProperty, FontStyles.Italic));
          nullTextTrigger.Setters.Add(new Setter(Control.OpacityProperty, 0.3));
          var editorStyle = new Style(typeof(XamTextEditor), EditorsResourceSet<EditorsOffice2013.Locator>.XamTextEditor);
          editorStyle.Triggers.Add(nullTextTrigger);
          f.EditorStyle = editorStyle;
        }
        else
        {
          // Every other column is an attribute-level column; its header is the raw key and its
          // value is bound two-way through the escaped indexer path.
          f = new Field
          {
            Name = columnKey,
            Label = columnKey,
            BindingType = BindingType.UseAlternateBinding,
            AlternateBinding = new System.Windows.Data.Binding("[" + this.SanitizeForBinding(columnKey) + "]") { Mode = System.Windows.Data.BindingMode.TwoWay },
            DataType = typeof(string)
          };
          var nullTextTrigger = new MultiDataTrigger();
          nullTextTrigger.Conditions.Add(new Condition(new System.Windows.Data.Binding { RelativeSource = new System.Windows.Data.RelativeSource(System.Windows.Data.RelativeSourceMode.Self), Path = new System.Windows.PropertyPath("Text") }, string.Empty));
          nullTextTrigger.Conditions.Add(new Condition(new System.Windows.Data.Binding { RelativeSource = new System.Windows.Data.RelativeSource(System.Windows.Data.RelativeSourceMode.FindAncestor, typeof(DataRecordPresenter), 1), Path = new System.Windows.PropertyPath("IsAddRecord") }, true));
          nullTextTrigger.Setters.Add(new Setter(XamTextEditor.NullTextProperty, "<type or double click to select>"));
          nullTextTrigger.Setters.Add(new Setter(Control.FontStyleProperty, FontStyles.Italic));
          nullTextTrigger.Setters.Add(new Setter(Control.OpacityProperty, 0.3));
          var editorStyle = new Style(typeof(XamTextEditor), EditorsResourceSet<EditorsOffice2013.Locator>.XamTextEditor);
          editorStyle.Triggers.Add(nullTextTrigger);
          f.EditorStyle = editorStyle;
        }
        f.Settings.CellClickAction = CellClickAction.EnterEditModeIfAllowed;
        // Star width 1 on every field makes the columns share the free width equally.
        f.Width = new FieldLength(1, FieldLengthUnitType.Star);
        // Hidden price columns are collapsed rather than skipped, so the field still exists and
        // stays bound.
        if (this.HidePriceAttributes && priceAttributes != null && priceAttributes.Contains(columnKey))
        {
          f.Visibility = Visibility.Collapsed;
        }
        e.FieldLayout.Fields.Add(f);
      }
      e.Handled = true;
    }

    /// <summary>
    /// Emptying the default layout's fields lets the next FieldLayoutInitialized rebuild the
    /// columns for the new source; nothing happens if the sender is not a XamDataGridEx.
    /// </summary>
    private void DataSourceChanged(object sender, EventArgs e)
    {
      (sender as XamDataGridEx)?.DefaultFieldLayout?.Fields.Clear();
    }

    /// <summary>
    /// Escapes characters that are special inside a WPF indexer binding path using the caret. The
    /// caret is escaped first so the carets added later are not doubled. Example: "a[1],b" becomes
    /// "a^[1^]^,b".
    /// </summary>
    private string SanitizeForBinding(string label)
    {
      return label.Replace("^", "^^").Replace(",", "^,").Replace("[", "^[").Replace("]", "^]");
    }

    /// <summary>
    /// Every handler hooked here is removed in UnhookEventHandlers; the two lists must stay in step
    /// or the grid keeps references to a detached behavior.
    /// </summary>
    private void HookEventHandlers()
    {
      this.AssociatedObject.CellChanged += this.CellChanged;
      this.AssociatedObject.CellActivated += this.CellActivated;
      this.AssociatedObject.EditModeStarted += this.EditModeStarted;
      this.AssociatedObject.GroupByArea.Collapsed += this.GroupByAreaExpansionStateChanged;
      this.AssociatedObject.GroupByArea.Expanded += this.GroupByAreaExpansionStateChanged;
      this.AssociatedObject.Grouped += this.Grouped;
      this.AssociatedObject.IsKeyboardFocusWithinChanged += this.IsKeyboardFocusWithinChanged;
      this.AssociatedObject.LostFocus += this.LostFocus;
      this.AssociatedObject.LostKeyboardFocus += this.LostKeyboardFocus;
      this.AssociatedObject.PreviewKeyDown += this.PreviewKeyDown;
      this.AssociatedObject.RecordActivated += this.RecordActivated;
      this.AssociatedObject.RecordAdded += this.RecordAdded;
      this.AssociatedObject.RecordCollapsed += this.RecordCollapsed;
      this.AssociatedObject.RecordExpanded += this.RecordExpanded;
      this.AssociatedObject.RecordsInViewChanged += this.RecordsInViewChanged;
      this.AssociatedObject.SizeChanged += this.SizeChanged;
      this.AssociatedObject.Sorted += this.Sorted;
      if (Adorner != null)
      {
        Adorner.SizeChanged += this.SizeChanged;
      }
    }

    private void UnhookEventHandlers()
    {
      this.AssociatedObject.CellChanged -= this.CellChanged;
      this.AssociatedObject.CellActivated -= this.CellActivated;
      this.AssociatedObject.EditModeStarted -= this.EditModeStarted;
      this.AssociatedObject.GroupByArea.Collapsed -= this.GroupByAreaExpansionStateChanged;
      this.AssociatedObject.GroupByArea.Expanded -= this.GroupByAreaExpansionStateChanged;
      this.AssociatedObject.Grouped -= this.Grouped;
      this.AssociatedObject.IsKeyboardFocusWithinChanged -= this.IsKeyboardFocusWithinChanged;
      this.AssociatedObject.LostFocus -= this.LostFocus;
      this.AssociatedObject.LostKeyboardFocus -= this.LostKeyboardFocus;
      this.AssociatedObject.PreviewKeyDown -= this.PreviewKeyDown;
      this.AssociatedObject.RecordActivated -= this.RecordActivated;
      this.AssociatedObject.RecordAdded -= this.RecordAdded;
      this.AssociatedObject.RecordCollapsed -= this.RecordCollapsed;
      this.AssociatedObject.RecordExpanded -= this.RecordExpanded;
      this.AssociatedObject.RecordsInViewChanged -= this.RecordsInViewChanged;
      this.AssociatedObject.SizeChanged -= this.SizeChanged;
      this.AssociatedObject.Sorted -= this.Sorted;
      if (Adorner != null)
      {
        Adorner.SizeChanged -= this.SizeChanged;
      }
    }

    private void CellChanged(object sender, CellChangedEventArgs e)
    {
      this.VerifyAdorner();
    }

    private void CellActivated(object sender, CellActivatedEventArgs e)
    {
      this.VerifyAdorner();
    }

    private void EditModeStarted(object sender, EditModeStartedEventArgs e)
    {
      this.VerifyAdorner();
    }

    /// <summary>
    /// The grid does not move the active cell when the group-by area collapses or expands, so the
    /// adorner is tracked by polling.
    /// </summary>
    private void GroupByAreaExpansionStateChanged(object sender, RoutedEventArgs e)
    {
      this.MoveAdornerWhileGroupByAreaExpansionStateChanges();
    }

    /// <summary>
    /// Grouped, RecordAdded, RecordCollapsed and RecordExpanded defer the check, so the grid can
    /// lay out its records before the active cell's presenter is looked up.
    /// </summary>
    private void Grouped(object sender, GroupedEventArgs e)
    {
      this.VerifyAdornerAsync();
    }

    private void IsKeyboardFocusWithinChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
      // Runs the check only when the grid element itself holds keyboard focus and has an active
      // cell, not when focus is on a child such as the editor.
      if (this.AssociatedObject.IsKeyboardFocusWithin && this.AssociatedObject.ActiveCell != null && Keyboard.FocusedElement == this.AssociatedObject)
      {
        this.VerifyAdorner();
      }
    }

    private void LostFocus(object sender, RoutedEventArgs e)
    {
      this.VerifyAdorner(); 
    }

    /// <summary>
    /// Decides whether losing focus should dismiss the adorner. Focus moving to the adorner's own
    /// child, to the XamGrids named "staticgrid" or "dynamicgrid", or to the "varoptionsbutton"
    /// button keeps it open.
    /// </summary>
    private void LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
    {
      if (e.NewFocus == null || e.NewFocus == this.AssociatedObject)
        return;
      if (this.IsAdornerVisible && !this.AssociatedObject.IsKeyboardFocusWithin)
      {
        if (e.NewFocus == this.Adorner.Child)
          return;

        if (e.NewFocus is XamGrid xg)
        {
          if (xg.Name == "staticgrid" || xg.Name == "dynamicgrid")
            return;
        }

        if (e.NewFocus is System.Windows.Controls.Button b)
        {
          if (b.Name == "varoptionsbutton")
            return;
        }

        // After hiding, any pending edit is finished: text that differs from the cell value,
        // ignoring case, is committed (including a pending add-record row), and otherwise the edit
        // is discarded.
        this.HideAdorner();
        var cvp = this.GetCellValuePresenterForActiveCell();
        if (cvp != null && cvp.IsInEditMode)
        {
          var isChanged = string.Compare(cvp.Editor.Text, cvp.Value as string, true) != 0;
          var dp = cvp.DataPresenter;
          if (isChanged)
          {
            dp.ExecuteCommand(DataPresenterCommands.EndEditModeAndCommitRecord);
            if (dp.ActiveRecord.IsSpecialRecord)
            {
              dp.RecordManager.CommitAddRecord();
            }
          }
          else
          {
            dp.ExecuteCommand(DataPresenterCommands.EndEditModeAndDiscardChanges);
          }
        }
      }
      else
      {
        this.VerifyAdorner();
      }
    }

    private void PreviewKeyDown(object sender, KeyEventArgs e)
    {
      // Setting Handled to true stops the grid's own key handling, so Return, Tab and Escape do
      // not also trigger the grid's default navigation.
      e.Handled = this.ProcessKeyStroke(e.Key, e.KeyboardDevice);
    }

    private void RecordActivated(object sender, RecordActivatedEventArgs e)
    {
      this.VerifyAdorner();
    }

    private void RecordAdded(object sender, RecordAddedEventArgs e)
    {
      this.VerifyAdornerAsync();
    }

    private void RecordCollapsed(object sender, RecordCollapsedEventArgs e)
    {
      this.VerifyAdornerAsync();
    }

    private void RecordExpanded(object sender, RecordExpandedEventArgs e)
    {
      this.VerifyAdornerAsync();
    }

    private void RecordsInViewChanged(object sender, RecordsInViewChangedEventArgs e)
    {
      this.VerifyAdorner();
    }
    
    private void SizeChanged(object sender, SizeChangedEventArgs e)
    {
      this.RelocateAdorner();
    }
    
    /// <summary>
    /// Runs at Background priority so the sorted rows are laid out first. An editor already showing
    /// is just moved; otherwise the state is checked again from scratch.
    /// </summary>
    private void Sorted(object sender, SortedEventArgs e)
    {
      this.AssociatedObject.Dispatcher.BeginInvoke(
        DispatcherPriority.Background,
        new Action(
          () =>
          {
            if (this.Adorner.Child != null)
            {
              this.RelocateAdorner();
            }
            else
            {
              this.VerifyAdorner();
            }
          }));
    }
    #endregion

    /// <summary>
    /// Collapses the adorner, resets and detaches its editor, then auto-sizes every field of the
    /// first field layout across all records to recover column widths after editing.
    /// </summary>
    private void HideAdorner()
    {
      if (this.IsAdornerVisible)
      {
        this.Adorner.Visibility = Visibility.Collapsed;
        if (this.Adorner.Child is AttributeLevelCellAdorner ala)
        {
          ala.Reset();
        }
        this.Adorner.Child = null;
        var cvp = this.GetCellValuePresenterForActiveCell();
        if (cvp != null)
        {
          foreach (var f in cvp.DataPresenter.FieldLayouts[0].Fields)
          {
            f.PerformAutoSize(FieldAutoSizeOptions.All, FieldAutoSizeScope.AllRecords);
          }
        }
      }
    }

    /// <summary>
    /// A null argument keeps the current child and only repositions it. Returns false when there is
    /// no active cell or its presenter is not realized and visible.
    /// </summary>
    private bool MoveAdornerToActiveCell(Control adorningeditor)
    {
      if (this.AssociatedObject.ActiveCell == null)
        return false;

      if (adorningeditor != null && this.Adorner.Child != adorningeditor)
      {
        this.Adorner.Child = adorningeditor;
      }

      var cellPresenter = this.GetCellValuePresenterForActiveCell();
      if (cellPresenter != null)
      {
        var newloc = this.CalculateAdornerLocation(cellPresenter);
        this.Adorner.SetOffsets(newloc.X, newloc.Y);
        return true;
      }

      return false;
    }

    /// <summary>
    /// Returns null when there is no active cell, its presenter is not realized, belongs to another
    /// grid, or is not visible, such as in a collapsed group.
    /// </summary>
    private CellValuePresenter GetCellValuePresenterForActiveCell()
    {
      var activeCell = this.AssociatedObject.ActiveCell;
      if (activeCell == null)
        return null;
      var cvp = CellValuePresenter.FromCell(activeCell);
      if (cvp == null || !cvp.IsDescendantOf(this.AssociatedObject) || !cvp.IsVisible)
        return null;
      return cvp;
    }

    /// <summary>
    /// Places the adorner just under the cell, shifts it left if it would pass the right edge of
    /// ParentWindow, and flips it above the cell if it would pass the bottom edge and there is room
    /// above.
    /// </summary>
    private Point CalculateAdornerLocation(CellValuePresenter cvp)
    {
      var t = cvp.TransformToAncestor(this.AssociatedObject);

      // Translate the XamDataGrid coordinates to window coordinates
      var originInWindowCoords = this.AssociatedObject.TransformToAncestor(this.ParentWindow as Visual).Transform(new Point(0, 0));

      var originInParentCoords = t.Transform(new Point(0, 0));
      var newLocation = new Point(originInParentCoords.X, originInParentCoords.Y);
      
      // The adorner is made visible and laid out before its ActualWidth and ActualHeight are read,
      // so the clamping below uses the new editor's size.
      this.VerifyAdornerMetrics();

      var cvpheight = cvp.ActualHeight;

      newLocation.Offset(0, cvpheight);

      // MaxX = CVP.X + CVP.Width
      var xdiff = originInWindowCoords.X + newLocation.X + this.Adorner.ActualWidth - this.ParentWindow.ActualWidth;
      // Example: grid origin at x 10 in the window, cell at x 100, adorner 300 wide, window 350
      // wide gives xdiff 60, so the adorner moves to x 40.
      if (xdiff > 0)
      {
        newLocation.Offset(xdiff * -1, 0);
      }

      // MaxY = CVP.Y + CVP.Height
      var maxY = (originInWindowCoords.Y + newLocation.Y + Adorner.ActualHeight) - this.ParentWindow.ActualHeight;
      // The flip needs the cell's top in grid coordinates to exceed the adorner height. Example:
      // cell top 240, height 20, adorner 200 gives y 260 − 200 − 20 = 40, which is the adorner's
      // bottom meeting the cell's top.
      if (maxY > 0 && originInParentCoords.Y > Adorner.ActualHeight)
      {
        newLocation.Offset(0, ((Adorner.ActualHeight * -1) - cvpheight));
      }
      
      return newLocation;
    }

    /// <summary>
    /// Ensures the adorner is in the adorner layer and visible, then forces a synchronous measure
    /// and layout so its size is current.
    /// </summary>
    private void VerifyAdornerMetrics()
    {
      this.VerifyAdornerLayer();
      if (!this.IsAdornerVisible)
      {
        this.Adorner.Visibility = Visibility.Visible;
      }
      this.Adorner.InvalidateMeasure();
      this.Adorner.UpdateLayout();
    }

    /// <summary>
    /// This nonsense is needed because the DataPresenter doesn't actually move the ActiveCell when the user tells it to 
    /// collapse/expand a group using the GroupByArea... so we need to keep checking if the adorner needs to be moved around.
    /// after a while we stop checking.  This is better than using a timer which would have to check forever
    /// </summary>
    private void MoveAdornerWhileGroupByAreaExpansionStateChanges()
    {
      if (!this.IsAdornerVisible)
        return;
      // Ticks repeat until the 501st, when the timer stops; at an interval of 1 ms that is at
      // least about half a second of tracking. Each tick moves the adorner only while it is still
      // visible.
      var timer = new DispatcherTimer { Interval = System.TimeSpan.FromMilliseconds(1) };
      int counter = 0;

      timer.Tick += (a, b) =>
      {
        if (++counter > 500)
        {
          timer.Stop();
          timer = null;
          return;
        }
        if (this.IsAdornerVisible)
        {
          this.MoveAdornerToActiveCell(null);
        }
      };
      timer.Start();
    }

    /// <summary>
    /// Returns whether the key was consumed. The label column gets inline commit and navigation
    /// without an adorner; in other columns, keys reach the adorner only while it is visible.
    /// </summary>
    private bool ProcessKeyStroke(Key key, KeyboardDevice a)
    {
      if (this.HasLabelColumn && this.AssociatedObject.ActiveCell != null && this.AssociatedObject.ActiveCell.Field.Name == LabelColumnKey)
      {
        var cvp = this.GetCellValuePresenterForActiveCell();
        if (cvp == null)
          return false;
        var dp = cvp.DataPresenter;
        if (key.IsOneOf(Key.Return, Key.Tab))
        {
          // Shift+Tab moves left, Tab moves right, and Return moves down, after the edit and any
          // pending add-record row have been committed.
          var goingleft = Keyboard.Modifiers.HasFlag(ModifierKeys.Shift);
          dp.ExecuteCommand(DataPresenterCommands.EndEditModeAndCommitRecord);
          if (dp.ActiveRecord.IsSpecialRecord)
          {
            dp.RecordManager.CommitAddRecord();
          }
          dp.ExecuteCommand(key == Key.Return ? DataPresenterCommands.CellBelow : goingleft ? DataPresenterCommands.CellLeft : DataPresenterCommands.CellRight);
          return true;
        }
        else if (key == Key.Escape)
        {
          dp.ExecuteCommand(DataPresenterCommands.EndEditModeAndDiscardChanges);
          return true;
        }
      }

      if (!this.IsAdornerVisible)
      {
        return false;
      }
      var ala = this.Adorner.Child as AttributeLevelCellAdorner;
      var handled = false;
      if (key == Key.Escape)
      {
        handled = true;
        this.HideAdorner();        
      }
      else if (key.IsOneOf(Key.Return, Key.Tab))
      {
        // The editor gets the first chance at Return and Tab; only when it declines does the grid
        // commit, move to the next cell and close the adorner.
        handled = ala?.ProcessKeyStroke(key) ?? false;
        if (!handled)
        {
          var goingleft = Keyboard.Modifiers.HasFlag(ModifierKeys.Shift);
          var dp = this.GetCellValuePresenterForActiveCell().DataPresenter;
          dp.ExecuteCommand(DataPresenterCommands.EndEditModeAndCommitRecord);
          if (dp.ActiveRecord.IsSpecialRecord)
          {
            dp.RecordManager.CommitAddRecord();
          }
          dp.ExecuteCommand(key == Key.Return ? DataPresenterCommands.CellBelow : goingleft ? DataPresenterCommands.CellLeft : DataPresenterCommands.CellRight);
          this.HideAdorner();
          handled = true;
        }
      }
      else if (key.IsOneOf(Key.Up, Key.Down))
      {
        // If the data cell isn't in edit mode allow the xamgrid to go ahead and move the row up/down.  
        handled = this.AssociatedObject.ActiveCell.IsInEditMode;
        ala?.ProcessKeyStroke(key);
      }
      return handled;
    }
    
    /// <summary>
    /// Sets the adorner, then its editor, as the focused element in the grid's focus scope, leaving
    /// the editor focused.
    /// </summary>
    private void GiveFocusToAdorningEditor()
    {
      if (this.Adorner.Child == null)
        return;
      
      FocusManager.SetFocusedElement(this.AssociatedObject, this.Adorner);
      FocusManager.SetFocusedElement(this.AssociatedObject, this.Adorner.Child);
    }

    /// <summary>
    /// If the editor had keyboard focus, focus goes to the grid while the adorner moves, and is
    /// handed back to the editor after the Background-priority reposition.
    /// </summary>
    private void RelocateAdorner()
    {
      if (this.IsAdornerVisible)
      {
        var resumeediting = false;
        if (this.Adorner.IsKeyboardFocusWithin)
        {
          resumeediting = true;
          this.AssociatedObject.Focus();
        }
        this.AssociatedObject.Dispatcher.BeginInvoke(
            DispatcherPriority.Background,
            new Action(
              () =>
              {
                this.MoveAdornerToActiveCell(null);
                if (resumeediting)
                {
                  this.GiveFocusToAdorningEditor();
                }
              }));
      }
    }
    
    /// <summary>
    /// A new editor is created each time the active cell is in edit mode outside the label column,
    /// and it replaces the adorner's child through MoveAdornerToActiveCell. In any other state, or
    /// if the move fails, the adorner is hidden.
    /// </summary>
    private void VerifyAdorner()
    {
      if (this.AssociatedObject.ActiveCell is FilterCell) // Filer fields are not really cells
        return;

      this.VerifyAdornerLayer();
      
      var arcvm = default(AttributeLevelCellAdorner);
      if (this.AssociatedObject.ActiveCell != null && this.AssociatedObject.ActiveCell.IsInEditMode)
      {
        var columnKey = this.AssociatedObject.ActiveCell.Field.Name;
        if (!this.HasLabelColumn || columnKey != LabelColumnKey)
        {
          arcvm = new AttributeLevelCellAdorner();
          arcvm.Attach(this.AssociatedObject);
          // The ordinal is the field index less one when a label column exists; for example, field
          // index 3 becomes ordinal 2.
          var ordinal = this.AssociatedObject.ActiveCell.Field.Index;
          if (HasLabelColumn)
          {
            ordinal--;
          }
          // The row item is taken from ActiveDataItem, falling back to the active DataRecord's
          // DataItem; it may stay null if neither is a BindableDynamicDictionary.
          var recorditem = this.AssociatedObject.ActiveDataItem as BindableDynamicDictionary;
          if (recorditem == null)
          {
            var record = this.AssociatedObject.ActiveRecord as DataRecord;
            if (record != null)
            {
              recorditem = record.DataItem as BindableDynamicDictionary;
            }
          }
          arcvm.Initialize(
            this.Exercise,
            recorditem,
            ordinal,
            this.AllowNA,
            this.AllowAllLevels,
            this.AllowFunctions); // Do not set Adorner.Child here
        }
      }

      var moved = false;
      if (arcvm != null)
      {
        moved = this.MoveAdornerToActiveCell(arcvm);
      }
      if (!moved)
      {
        this.HideAdorner();
      }
    }

    /// <summary>
    /// Queued at Background priority so the grid can finish pending layout before the check runs.
    /// </summary>
    private void VerifyAdornerAsync()
    {
      this.AssociatedObject.Dispatcher.BeginInvoke(
        DispatcherPriority.Background,
        new Action(
          () =>
          {
            this.VerifyAdorner();
          }));
    }

    /// <summary>
    /// Adds the adorner to the grid's adorner layer once; a non-null Parent means it is already
    /// there. Returns false when no adorner layer is found above the grid.
    /// </summary>
    private bool VerifyAdornerLayer()
    {
      if (this.Adorner.Parent != null)
        return true;
      
      var adornerLayer = AdornerLayer.GetAdornerLayer(this.AssociatedObject);
      if (adornerLayer != null)
      {
        adornerLayer.Add(this.Adorner);
        return true;
      }

      return false;
    }
  }
}
