/*
 * Shows a LibraryEntry as a row of buttons built by LibraryEntryButtonGenerator in ButtonPanel.
 * Assigning LibraryEntry moves the PropertyObserver to the new entry, and the buttons are rebuilt
 * whenever that entry's Files property changes. The remove action handed to the generator sends
 * LibraryEntryDeletedMessage through the default messenger.
 */
using System.Windows;
using System.Windows.Controls;
using GalaSoft.MvvmLight.Messaging;
using log4net;
using Selberex.Library.ButtonGenerator;
using Selberex.Messages;
using Selberex.Models;
using Selberex.Util;

namespace Selberex.Library
{
    /// <summary>
    ///     Interaction logic for EntryView.xaml
    /// </summary>
    public partial class EntryView : UserControl
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof (EntryView));

        public static readonly DependencyProperty LibraryEntryProperty =
            DependencyProperty.Register("LibraryEntry",
                                        typeof (LibraryEntry), typeof (EntryView), new PropertyMetadata(null, LibraryEntryChanged));

        private PropertyObserver<LibraryEntry> _observer;

        public EntryView()
        {
            InitializeComponent();
        }

        /// <summary>
        ///     Gets or sets the library entry shown by this view.
        /// </summary>
        public LibraryEntry LibraryEntry
        {
            get { return (LibraryEntry) GetValue(LibraryEntryProperty); }
            set { SetValue(LibraryEntryProperty, value); }
        }

        /// <summary>
        /// Static callback required by DependencyProperty.Register; it casts the sender and
        /// forwards the new value to the instance method.
        /// </summary>
        private static void LibraryEntryChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var myUserControl = (EntryView) d;

            myUserControl.LibraryEntryChanged((LibraryEntry) e.NewValue);
        }

        private void LibraryEntryChanged(LibraryEntry libraryEntry)
        {
            // Removing the previous observer's Files handler stops changes on a replaced entry
            // from rebuilding this view's buttons.
            if (_observer != null)
            {
                _observer.UnregisterHandler(n => n.Files);
            }

            if (libraryEntry == null)
            {
                return;
            }

            _observer = new PropertyObserver<LibraryEntry>(libraryEntry);
            _observer.RegisterHandler(n => n.Files, FilesChanged);

            // Files may still be null when the entry is assigned; buttons are then built later by
            // FilesChanged. The old entry's buttons are cleared first.
            ButtonPanel.Children.Clear();
            if (libraryEntry.Files != null)
            {
                GenerateButtons();
            }
        }

        private void FilesChanged(LibraryEntry libraryEntry)
        {
            ButtonPanel.Children.Clear();
            GenerateButtons();
        }

        private void GenerateButtons()
        {
            // A new generator is created on each rebuild with the LibraryEntry bound at that
            // moment, so the buttons follow the current entry.
            var generator = new LibraryEntryButtonGenerator(this, LibraryEntry, RemoveFromLibraryAction);
            var buttons = generator.Generate();

            foreach (UIElement button in buttons)
            {
                ButtonPanel.Children.Add(button);
            }
        }

        private void RemoveFromLibraryAction(Models.LibraryEntry obj)
        {
            Messenger.Default.Send(new LibraryEntryDeletedMessage(obj));
        }
    }
}
