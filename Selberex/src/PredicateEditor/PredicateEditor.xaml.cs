/*
 * Builds an editable list of filter rows inside the grid declared in XAML and reads them back as
 * PredicateEditorResultEntry values. Each row is a nested Grid with two parts. One is a panel
 * holding a predicate selector, an equality element and a value view made by ViewVisitor. The
 * other is a column with add and remove buttons. Setting Predicates or Results rebuilds every row,
 * while _currentRow counts the rows and is capped at MaxRows. Adding or removing a row, or
 * changing either combo box, raises PredicatesUpdated so the owner can read Results again.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Selberex.Util;

namespace Selberex.PredicateEditor
{
    /// <summary>
    /// Interaction logic for PredicateEditor.xaml
    /// </summary>
    public partial class PredicateEditor
    {
        private static readonly Thickness DefaultMargin = new Thickness(3,3,3,3);

        /// <summary>
        /// Control names that FindChild searches for; every row reuses them, so each lookup must
        /// start from a single row's grid.
        /// </summary>
        private const string PredicateSelectionName = "PREDICATE_SELECTION_NAME";
        private const string EqualitySelectionName = "EQUALITY_SELECTION_NAME";

        public static readonly DependencyProperty PredicatesProperty =
            DependencyProperty.Register("Predicates", typeof (IList<Predicate>), typeof (PredicateEditor),
                                        new PropertyMetadata(null, PropertiesChangedCallback));

        /// <summary>
        /// Defaults to 10 rows, and AddNewRow refuses to go past the limit.
        /// </summary>
        public static readonly DependencyProperty MaxRowsProperty =
            DependencyProperty.Register("MaxRows", typeof (int), typeof (PredicateEditor), new PropertyMetadata(10));

        /// <summary>
        /// Number of rows now in grid, which is also the row index the next added row receives.
        /// </summary>
        private int _currentRow;

        public PredicateEditor()
        {
            InitializeComponent();
        }

        public IEnumerable<PredicateEditorResultEntry> Results
        {
            get
            {
                var results = new List<PredicateEditorResultEntry>();
                // Casts every child of grid to Grid, relying on only row grids being placed there;
                // rows whose value view yields no result are left out.
                foreach (var obj in grid.Children)
                {
                    PredicateEditorResultEntry result = FindResult((Grid) obj);
                    if (result != null)
                    {
                        results.Add(result);
                    }
                }

                return results;
            }
            set
            {
                SetResults(value);
            }
        }

        public event System.EventHandler PredicatesUpdated;
        public void OnPredicatesUpdated()
        {
            // Copied to a local first, so a handler removed between the check and the call can't
            // leave a null delegate being invoked.
            System.EventHandler handler = PredicatesUpdated;
            if (handler != null)
            {
                handler(this, new System.EventArgs());
            }
        }

        private PredicateEditorResultEntry FindResult(Grid predicateRow)
        {
            var result = new PredicateEditorResultEntry();

            var predicateSelection = UI.FindChild<ComboBox>(predicateRow, PredicateSelectionName);
            var predicate = (Predicate) predicateSelection.SelectedItem;
            result.PredicateName = predicate.Name;

            int v = (int) predicate.EqualityOperations;
            // True when EqualityOperations has at most one bit set. For 4, 4 & 3 is 0, so the lone
            // flag is taken as it is. For 6, 6 & 5 is 4, so the row offers a choice and the combo
            // box is read. This test must match the one in CreateEqualityElement, which decides
            // whether that combo box exists.
            if ((v & (v - 1)) == 0)
            {
                result.EqualityOperation = predicate.EqualityOperations;
            }
            else
            {
                var equalitySelection = UI.FindChild<ComboBox>(predicateRow, EqualitySelectionName);
                result.EqualityOperation = ((EqualityComboBoxEntry) equalitySelection.SelectedItem).Eq;
            }

            var resultVisitor = new ResultVisitor(predicateRow);
            // The visitor reads this row's value controls for the predicate's kind; with no value,
            // the whole row is dropped from Results.
            predicate.Accept(resultVisitor);
            if (resultVisitor.HasResult)
            {
                result.Result = resultVisitor.Result;
                return result;
            }

            return null;
        }

        private RowDefinition DefaultRowDefinition()
        {
            // The fixed 34-pixel height leaves room for the 30-pixel buttons.
            return new RowDefinition {Height = new GridLength(34)};
        }

        private void AddNewRow(PredicateEditorResultEntry result = null)
        {
            // Past the cap the call does nothing and raises no update.
            if (_currentRow >= MaxRows)
            {
                return;
            }

            if (result == null)
            {
                grid.RowDefinitions.Add(DefaultRowDefinition());
                grid.Children.Add(CreateViewForPredicate(PredicateForNewRow(), _currentRow));
            } 
            else
            {
                // A saved entry whose name matches no predicate is skipped silently and uses no
                // row index.
                Predicate predicate = FindPredicate(result.PredicateName);
                if (predicate == null)
                {
                    return;
                }

                grid.RowDefinitions.Add(DefaultRowDefinition());
                grid.Children.Add(CreateViewForPredicate(predicate, _currentRow, result));
            }

            ++_currentRow;
            OnPredicatesUpdated();
        }

        private Predicate FindPredicate(string predicateName)
        {
            // Returns the first predicate with that exact name, so later predicates sharing a name
            // are never matched.
            foreach (var predicate in Predicates)
            {
                if (predicate.Name == predicateName)
                {
                    return predicate;
                }
            }

            return null;
        }

        private Predicate PredicateForNewRow()
        {
            // Prefers a predicate that no row shows yet. With Predicates A, B and C and rows
            // showing A and C, the new row gets B. Once all are in use it falls back to the first,
            // so one predicate can appear in two rows.
            IList<Predicate> existing = new List<Predicate>();
            foreach (UIElement obj in grid.Children)
            {
                var predicateSelection = UI.FindChild<ComboBox>(obj, PredicateSelectionName);
                existing.Add((Predicate) predicateSelection.SelectedItem);
            }

            IList<Predicate> left = new List<Predicate>(Predicates);
            foreach (Predicate predicate in existing)
            {
                // Remove drops only the first match, so each existing row cancels out one copy.
                left.Remove(predicate);
            }

            if (left.Count > 0)
            {
                return left[0];
            }

            return Predicates[0];
        }

        private void SetResults(IEnumerable<PredicateEditorResultEntry> results)
        {
            // Results replace the current rows instead of merging with them.
            _currentRow = 0;
            grid.RowDefinitions.Clear();
            grid.Children.Clear();

            foreach (var result in results)
            {
                AddNewRow(result);
            }

            // With no results the editor still gets the default row, as PropertiesChanged gives
            // it, since the add button lives in a row.
            if (_currentRow == 0 && Predicates != null && Predicates.Count > 0)
            {
                AddNewRow();
            }
        }

        private void RemoveRow(Grid rowGrid)
        {
            --_currentRow;

            int rowIndex = grid.Children.IndexOf(rowGrid);
            grid.Children.RemoveAt(rowIndex);
            // Every row has the same height, so dropping the last definition instead of the
            // removed row's own leaves the layout unchanged.
            grid.RowDefinitions.RemoveAt(grid.RowDefinitions.Count - 1);

            int newRow = 0;
            // Renumbers Grid.Row by child order to close the gap: removing the middle of rows 0, 1
            // and 2 moves the others to 0 and 1. Buttons stay as built, so a row moved to index 0
            // keeps its remove button.
            foreach (UIElement obj in grid.Children)
            {
                Grid.SetRow(obj, newRow);
                ++newRow;
            }

            OnPredicatesUpdated();
        }

        private static void PropertiesChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((PredicateEditor) d).PropertiesChanged((IList<Predicate>) e.NewValue);
        }

        private void PropertiesChanged(IList<Predicate> properties)
        {
            // Any change of Predicates throws away all rows and entered values, then adds one
            // fresh row if the list isn't empty.
            _currentRow = 0;
            grid.RowDefinitions.Clear();
            grid.Children.Clear();

            if (properties.Count > 0)
            {
                AddNewRow();
            }
        }

        private ComboBox CreatePredicateSelection()
        {
            // Each row gets its own selector over the whole Predicates list; FindResult and
            // PredicateForNewRow find it by its Name.
            return new ComboBox
                                {
                                    ItemsSource = Predicates,
                                    DisplayMemberPath = "LocalizedName",
                                    MinWidth = 150,
                                    Name = PredicateSelectionName,
                                    Margin = DefaultMargin,
                                };
        }

        private UIElement CreateViewForPredicate(Predicate predicate, int row, PredicateEditorResultEntry result = null)
        {
            var rowGrid = new Grid();
            Grid.SetRow(rowGrid, row);
            rowGrid.ColumnDefinitions.Add(new ColumnDefinition{Width = new GridLength(1, GridUnitType.Star)});
            rowGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(60)});
            
            var buttonGrid = new Grid();
            buttonGrid.ColumnDefinitions.Add(new ColumnDefinition {Width = new GridLength(50, GridUnitType.Star)});
            buttonGrid.ColumnDefinitions.Add(new ColumnDefinition {Width = new GridLength(50, GridUnitType.Star)});

            // The add button only appears if the cap wasn't reached when the row was built;
            // AddNewRow checks the cap again on each click.
            if (_currentRow < MaxRows)
            {
                var button = new Button
                                 {
                                     Content = "+",
                                     Style = (Style) FindResource("MetroCircleButtonStyle"),
                                     Width = 30,
                                     Height = 30,
                                 };
                button.Click += delegate { AddNewRow(); };
                Grid.SetColumn(button, 1);
                buttonGrid.Children.Add(button);
            }

            // The first row gets no remove button, so the buttons can't take the editor down to
            // zero rows.
            if (row > 0)
            {
                var button = new Button
                                 {
                                     Content = "-",
                                     Style = (Style) FindResource("MetroCircleButtonStyle"),
                                     Width = 30,
                                     Height = 30,
                                 };
                button.Click += delegate { RemoveRow(rowGrid); };
                Grid.SetColumn(button, 0);
                buttonGrid.Children.Add(button);
            }

            Grid.SetColumn(buttonGrid, 1);

            var panel = new StackPanel
            {
                Orientation = Orientation.Horizontal,
            };

            
            var predicateSelection = CreatePredicateSelection();
            // Set before the SelectionChanged handler is attached, so this first selection doesn't
            // trigger a rebuild.
            predicateSelection.SelectedItem = predicate;
            predicateSelection.SelectionChanged += delegate
                                                       {
                                                           // Copied into a list before removal, because
                                                           // removing from Children while enumerating it would
                                                           // throw; everything except the predicate selector is
                                                           // rebuilt.
                                                           var children = panel.Children.Cast<object>().Where(
                                                               child => child != predicateSelection).Cast<UIElement>().ToList();
                                                           foreach (var child in children)
                                                           {
                                                               panel.Children.Remove(child);
                                                           }

                                                           var selectedPredicate = (Predicate) predicateSelection.SelectedItem;

                                                           // Without a saved entry, the rebuilt row starts from
                                                           // Is, or from the first allowed operation, and
                                                           // carries no earlier value.
                                                           CreatePredicateUI(panel, selectedPredicate);

                                                           OnPredicatesUpdated();

                                                           var focusVisitor = new FocusVisitor(panel);
                                                           // Runs after the new controls are in the panel,
                                                           // since the visitor is handed that panel.
                                                           selectedPredicate.Accept(focusVisitor);
                                                       };

            panel.Children.Add(predicateSelection);

            CreatePredicateUI(panel, predicate, result);

            rowGrid.Children.Add(panel);
            rowGrid.Children.Add(buttonGrid);

            return rowGrid;
        }

        private void CreatePredicateUI(StackPanel panel, Predicate selectedItem, PredicateEditorResultEntry result = null)
        {
            var selectedEqualityOperation = Predicate.Eq.Is;
            if (result != null)
            {
                selectedEqualityOperation = result.EqualityOperation;
            }

            // The panel order is selector, then equality element, then value view.
            panel.Children.Add(CreateEqualityElement(selectedItem, selectedEqualityOperation));

            // The visitor receives OnPredicatesUpdated, so edits in the value controls also raise
            // PredicatesUpdated, along with the saved entry if there is one.
            var viewVisitor = new ViewVisitor(OnPredicatesUpdated, DefaultMargin, result);
            selectedItem.Accept(viewVisitor);
            panel.Children.Add(viewVisitor.View);
        }

        private UIElement CreateEqualityElement(Predicate predicate, Predicate.Eq selectedEquality)
        {
            int v = (int) predicate.EqualityOperations;
            if ((v & (v - 1)) == 0)
            {
                return new TextBlock
                                    {
                                        Text = Predicate.LocalizedNameForEqualityOperation(predicate.EqualityOperations),
                                        TextAlignment = TextAlignment.Center,
                                        HorizontalAlignment = HorizontalAlignment.Center,
                                        VerticalAlignment = VerticalAlignment.Center,
                                        Margin = DefaultMargin,
                                    };
            }

            var list = new List<EqualityComboBoxEntry>();
            EqualityComboBoxEntry selected = null;
            // Keeps each enum value whose bits all lie inside the allowed mask, and a zero-valued
            // member would pass too; items follow Enum.GetValues order, which is sorted by value.
            foreach (var entry in System.Enum.GetValues(typeof(Predicate.Eq)))
            {
                if ((predicate.EqualityOperations & (Predicate.Eq) entry) == (Predicate.Eq) entry)
                {
                    var comboboxEntry = new EqualityComboBoxEntry((Predicate.Eq) entry);
                    list.Add(comboboxEntry);
                    if ((Predicate.Eq) entry == selectedEquality)
                    {
                        selected = comboboxEntry;
                    }
                }
            }

            // If the requested operation isn't allowed, for example the default Is on a predicate
            // without it, the first allowed one is preselected.
            if (selected == null)
            {
                selected = list[0];
            }

            var combobox = new ComboBox
                               {
                                   ItemsSource = list,
                                   SelectedItem = selected,
                                   DisplayMemberPath = "LocalizedName",
                                   Name = EqualitySelectionName,
                                   Margin = DefaultMargin,
                                   MinWidth = 100,
                               };
            combobox.SelectionChanged += delegate { OnPredicatesUpdated(); };
            return combobox;
        }

        public IList<Predicate> Predicates
        {
            get { return (IList<Predicate>) GetValue(PredicatesProperty); }
            set { SetValue(PredicatesProperty, value); }
        }

        public int MaxRows
        {
            get { return (int) GetValue(MaxRowsProperty); }
            set { SetValue(MaxRowsProperty, value); }
        }
    }

    /// <summary>
    /// Wraps one Eq so the combo box can show its LocalizedName, while FindResult reads Eq back
    /// from the selected item.
    /// </summary>
    class EqualityComboBoxEntry
    {
        public EqualityComboBoxEntry(Predicate.Eq eq)
        {
            Eq = eq;
        }

        public Predicate.Eq Eq { get; set; }

        public string LocalizedName
        {
            get
            {
                return Predicate.LocalizedNameForEqualityOperation(Eq);
            }
        }
    }
}
