/*
 * Builds a button action that asks, in a task dialog, whether the folder holding the first
 * selected library file should go to the recycle bin. Only when the user confirms does it move
 * that folder and then run the removal callback given at construction. Any exception from the
 * dialog, the move or the callback is sent through the default messenger as an ErrorMessage.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GalaSoft.MvvmLight.Messaging;
using Selberex.Messages;
using Selberex.Models;
using Selberex.Resources;
using Selberex.Util;
using TaskDialogInterop;
using File = Selberex.Util.File;

namespace Selberex.Library.ButtonGenerator
{
	class MoveToTrashCommandGenerator : IButtonGeneratorCommandGenerator
	{
		private readonly Action _removeFromLibraryAction;
		private readonly string _title;
		public MoveToTrashCommandGenerator(string title, Action removeFromLibraryAction)
		{
			_title = title;
			_removeFromLibraryAction = removeFromLibraryAction;
		}
		public Action GenerateCommand(IList<LibraryFile> files)
		{
			return () =>
			{
				try
				{
					// Only the first file's directory is used. An empty list makes First throw,
					// and the catch below reports that as an error.
					var dir = Path.GetDirectoryName(files.First().Filename);
					var dialogText = String.Format(Strings.MoveToTrashCommandGenerator_GenerateCommand_DialogText, _title);
					var options = new TaskDialogOptions
					              	{
					              		Title = Strings.MoveToTrashCommandGenerator_GenerateCommand_DialogTitle,
					              		MainInstruction = dialogText,
					              		CommandButtons = new[]
					              		                 	{
					              		                 		Strings.MoveToTrashCommandGenerator_GenerateCommand_MoveToRecyleBinButtonText,
					              		                 		Strings.MoveToTrashCommandGenerator_GenerateCommand_KeepItButtonText
					              		                 	},
													DefaultButtonIndex = 1
									};

					var result = TaskDialog.Show(options);
					// Index 0 is the first command button, the move-to-recycle-bin one.
					// DefaultButtonIndex 1 makes the keep button the preselected choice.
					if (result.CommandButtonResult == 0)
					{
						File.MoveDirectoryToTrash(dir);
						// The library entry is removed only after the move returns, so a move that
						// throws skips the callback.
						_removeFromLibraryAction();
					}
				}
				catch (Exception x)
				{
					Messenger.Default.Send(new ErrorMessage(
						Strings.MoveToTrashCommandGenerator_GenerateCommand_ErrorTitle,
						Strings.MoveToTrashCommandGenerator_GenerateCommand_ErrorDescription,
						x.ToString()));
				}
			};
		}
	}
}
