/*
 * Hosts the smart search editor. The constructor links the view model to this window and to the
 * predicate editor control, supplies the default predicates and only then starts the view model;
 * later predicate edits are passed back through the handler below.
 */
using System;
using Selberex.PredicateEditor;
using Selberex.Search;
using MahApps.Metro.Controls;

namespace Selberex.SmartSearch
{
    /// <summary>
    /// Interaction logic for SmartSearchEditWindow.xaml
    /// </summary>
    public partial class SmartSearchEditWindow : MetroWindow
    {
        private readonly SmartSearchEditViewModel _viewModel;

        public SmartSearchEditWindow(SmartSearchEditViewModel viewModel)
        {
            _viewModel = viewModel;
            _viewModel.Window = this;
            DataContext = viewModel;
            // predicateEditor only exists after InitializeComponent, so the lines that use it must
            // follow this call.
            InitializeComponent();

            viewModel.PredicateEditor = predicateEditor;

            predicateEditor.Predicates = DefaultSearchPredicates.Predicates;

            // Start runs last, once Window, PredicateEditor and the editor's predicates are all in
            // place.
            viewModel.Start();
        }

        private void predicateEditor_PredicatesUpdated(object sender, EventArgs e)
        {
            _viewModel.UpdateSmartSearchWithPredicates();
        }
    }
}
