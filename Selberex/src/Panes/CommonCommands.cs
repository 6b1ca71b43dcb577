/*
 * Builds the data grid's shared commands for downloading, opening a files window, previewing video
 * and showing NFO text, all working on IDataGridItem rows. The owner supplies two delegates that
 * are called each time a command runs or its can-execute check runs, so the selection is read
 * fresh and never stored here. Services and windows are created from the Ninject kernel at call
 * time. Commands that take a parameter act on that row, and parameterless ones act on the current
 * selection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalaSoft.MvvmLight.CommandWpf;
using Ninject;
using Selberex.Download;
using Selberex.Files;
using Selberex.VideoPreview;
using Selberex.NFO;

namespace Selberex.Panes
{
    public class CommonCommands
    {
        private readonly Ninject.IKernel _kernel;
        private readonly SelectedItemDelegate _selectedItemDelegate;
        private readonly SelectedItemsDelegate _selectedItemsDelegate;

        public RelayCommand<IDataGridItem> DownloadCommand { get; private set; }
        public RelayCommand DownloadSelectedFilegroupsCommand { get; private set; }
        public RelayCommand<IDataGridItem> ShowNfoCommand { get; private set; }
        public RelayCommand ShowFilesCommand { get; private set; }
        public RelayCommand VideoPreviewSelectedFilegroup { get; private set; }

        public delegate IDataGridItem SelectedItemDelegate();
        public delegate IEnumerable<IDataGridItem> SelectedItemsDelegate();

        public CommonCommands(Ninject.IKernel kernel, SelectedItemDelegate selectedItemDelegate,
            SelectedItemsDelegate selectedItemsDelegate)
        {
            _kernel = kernel;
            _selectedItemDelegate = selectedItemDelegate;
            _selectedItemsDelegate = selectedItemsDelegate;
            DownloadCommand = new RelayCommand<IDataGridItem>(OnDownloadCommandExecute);
            ShowNfoCommand = new RelayCommand<IDataGridItem>(ShowNfoExecute);
            ShowFilesCommand = new RelayCommand(ShowFilesCommandExecute, IsFilegroupSelected);
            DownloadSelectedFilegroupsCommand = new RelayCommand(OnDownloadSelectedFilegroupCommandExecute, AreItemsSelected);
            VideoPreviewSelectedFilegroup = new RelayCommand(OnVideoPreviewSelectedFilegroup, IsFilegroupSelected);
        }

        /// <summary>
        /// Filegroup rows download by group id, and file rows download by file id, size and the
        /// subject passed twice; any other row type does nothing.
        /// </summary>
        private void OnDownloadCommandExecute(IDataGridItem dataGridItem)
        {
            var filegroupDataGridItem = dataGridItem as FilegroupDataGridItem;
            if (filegroupDataGridItem != null)
            {
                _kernel.Get<IDownloadService>()
                    .DownloadFilegroup(filegroupDataGridItem.Filegroup.Id, false, false, null);
            }
            var fileDataGridItem = dataGridItem as FileDataGridItem;
            if (fileDataGridItem != null)
            {
                _kernel.Get<IDownloadService>()
                    .DownloadFile(fileDataGridItem.File.Id, fileDataGridItem.File.Subject,
                        fileDataGridItem.File.Subject, fileDataGridItem.File.Size, false, false, true, null);
            }
        }

        private void OnDownloadSelectedFilegroupCommandExecute()
        {
            // Reuses the single-row path for each selected item, so a mixed selection downloads
            // each row according to its own type.
            foreach (var dataGridItem in _selectedItemsDelegate.Invoke())
            {
                OnDownloadCommandExecute(dataGridItem);
            }
        }

        private bool AreItemsSelected()
        {
            // False when the delegate returns null or an empty sequence; the delegate is invoked
            // twice, once for the null test and once for Any.
            return _selectedItemsDelegate.Invoke() != null && _selectedItemsDelegate.Invoke().Any();
        }

        private void ShowFilesCommandExecute()
        {
            // Reads the single-item delegate; a null or non-filegroup row opens nothing.
            var dataGridItem = _selectedItemDelegate.Invoke();
            var filegroupDataGridItem = dataGridItem as FilegroupDataGridItem;
            if (filegroupDataGridItem != null)
            {
                var filesWindow = new FilesWindow(_kernel,
                    filegroupDataGridItem.Filegroup.Id,
                    filegroupDataGridItem.Filegroup.Subject);
                // Show returns at once, so several files windows can be open together.
                filesWindow.Show();
            }
        }

        private bool IsFilegroupSelected()
        {
            // True only when exactly one row is selected and it is a filegroup; for example, two
            // selected filegroups give a count of 2 and false, which disables both the files
            // command and the video preview command.
            return _selectedItemsDelegate.Invoke() != null &&
                   _selectedItemsDelegate.Invoke().Count() == 1 &&
                   _selectedItemsDelegate.Invoke().First() as FilegroupDataGridItem != null;
        }

        private void OnVideoPreviewSelectedFilegroup()
        {
            var dataGridItem = _selectedItemDelegate.Invoke();
            var filegroupDataGridItem = dataGridItem as FilegroupDataGridItem;
            if (filegroupDataGridItem == null)
                return;
            var videoPreviewWindow = new VideoPreviewWindow(_kernel, filegroupDataGridItem.Filegroup);
            // The preview is centered over the application's main window and shown modally, so
            // ShowDialog blocks until it closes.
            videoPreviewWindow.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
            videoPreviewWindow.Owner = System.Windows.Application.Current.MainWindow;
            videoPreviewWindow.ShowDialog();
        }

        private void ShowNfoExecute(IDataGridItem obj)
        {
            var dataGridItem = obj as FilegroupDataGridItem;
            if (dataGridItem == null)
                return;
            // Filegroups without an NFO file id show nothing.
            if (dataGridItem.NfoFileId == null)
                return;
            var popup = new System.Windows.Controls.Primitives.Popup();
            // The callback passed to the view model sets IsOpen to false, which closes the popup.
            var nfoPage = new NfoPage(new NfoPageViewModel(_kernel, obj.NfoFileId,
                () => { popup.IsOpen = false; })) { Width = 640, Height = 480 };
            popup.Child = nfoPage;
            popup.AllowsTransparency = true;
            popup.Placement = System.Windows.Controls.Primitives.PlacementMode.MousePoint;
            // With StaysOpen false, a click outside the popup closes it; the popup opens at the
            // mouse pointer.
            popup.StaysOpen = false;
            popup.IsOpen = true;
        }
    }
}
