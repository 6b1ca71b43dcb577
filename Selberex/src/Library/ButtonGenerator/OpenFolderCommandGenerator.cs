/*
 * Builds a button action that opens the directory containing the first selected library file. Any
 * exception, including the one First throws on an empty list, is sent as an ErrorMessage through
 * the default messenger instead of leaving the handler.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Selberex.Library.ButtonGenerator;
using Selberex.Messages;
using Selberex.Models;

using GalaSoft.MvvmLight.CommandWpf;
using GalaSoft.MvvmLight.Messaging;
using Selberex.Resources;
using Selberex.Util;
using System.IO;
using File = Selberex.Util.File;

namespace Selberex.Library.ButtonGenerator
{
	class OpenFolderCommandGenerator : IButtonGeneratorCommandGenerator
	{
		public Action GenerateCommand(IList<LibraryFile> files)
		{
			return () =>
			{
				try
				{
					File.OpenDirectory(Path.GetDirectoryName(files.First().Filename));
				}
				catch (Exception x)
				{
					Messenger.Default.Send(new ErrorMessage(
						Strings.OpenFolderCommandGenerator_GenerateCommand_ErrorTitle,
						Strings.OpenFolderCommandGenerator_GenerateCommand_ErrorDescription,
						x.ToString()));
				}
			};
		}
	}
}
