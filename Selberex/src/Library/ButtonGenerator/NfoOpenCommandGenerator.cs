/*
 * Builds a button action that shows the NFO of the first selected file in a 640 by 480 popup at
 * the mouse pointer. The popup closes on an outside click (StaysOpen is false) or through the
 * close callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Selberex.Library.ButtonGenerator;
using Selberex.Messages;
using Selberex.Models;

using GalaSoft.MvvmLight.CommandWpf;
using GalaSoft.MvvmLight.Messaging;
using System.Windows.Controls.Primitives;
using System.Windows;
using Selberex.NFO;

namespace Selberex.Library.ButtonGenerator
{
	class NfoOpenCommandGenerator : IButtonGeneratorCommandGenerator
	{
		public Action GenerateCommand(IList<LibraryFile> files)
		{
			return () =>
			{
				var popup = new Popup();
				// The lambda captures this popup, so the view model can close the popup created
				// here.
				var page = new NfoPage(new NfoPageViewModel(files.First().Filename, () => popup.IsOpen = false))
				{
					Width = 640,
					Height = 480
				};

				popup.Child = page;
				popup.AllowsTransparency = true;
				popup.Placement = PlacementMode.MousePoint;
				popup.StaysOpen = false;
				popup.IsOpen = true;
			};
		}
	}
}
