/*
 * Builds the row of action buttons shown for one library entry. The constructor fills an ordered
 * list of mappings. Each mapping pairs a rule that picks files from the entry with an optional
 * command generator, a label and a resource key for the icon. Generate walks that list in order
 * and asks each rule for its files. Every mapping that yields at least one file becomes a button,
 * and a left click on it runs a command built from those files.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Selberex.Models;
using static Selberex.Util.MediaPlayer;
using Selberex.Views;

namespace Selberex.Library.ButtonGenerator
{
    class LibraryEntryButtonGenerator
    {
        /// <summary>
        /// View whose resources supply the icon visuals that Generate looks up by key.
        /// </summary>
        private readonly EntryView _entryView;
        private readonly LibraryEntry _entry;

        public LibraryEntryButtonGenerator(EntryView entryView, LibraryEntry entry, Action<LibraryEntry> removeLibraryEntryAction)
        {
            _entryView = entryView;
            _entry = entry;

            // The order of the Add calls below is the order in which the buttons appear, because
            // Generate walks this list front to back.
            _mappings = new List<Mapping>();

            // One delegate is shared by the four player mappings, so all of them take the player
            // choice from the same preference.
            var getPlayerModeDelegate = new MediaPlayerExecuteCommandGenerator.GetWantedMediaPlayerModeDelegate(GetMediaPlayerMode);

            _mappings.Add(new Mapping(
                              new PropertiesButtonGeneratorApplicable(Property.MainMovie),
                              new MediaPlayerExecuteCommandGenerator(getPlayerModeDelegate),
                              Resources.Strings.LibraryEntryButtonGenerator_LibraryEntryButtonGenerator_MovieButtonText,
                              "appbar_play"
                              ));

            _mappings.Add(new Mapping(
                              new PropertiesButtonGeneratorApplicable(Property.SampleMovie),
                              new MediaPlayerExecuteCommandGenerator(getPlayerModeDelegate),
                              Resources.Strings.LibraryEntryButtonGenerator_LibraryEntryButtonGenerator_SampleMovieButtonText,
                              "appbar_play"
                              ));

            _mappings.Add(new Mapping(
                              new PropertiesButtonGeneratorApplicable(Property.Playlist),
                              new MediaPlayerExecuteCommandGenerator(getPlayerModeDelegate),
                              Resources.Strings.LibraryEntryButtonGenerator_LibraryEntryButtonGenerator_PlaylistButtonText,
                              "appbar_page_music"
                              ));
            _mappings.Add(new Mapping(
                              new MainTypeButtonGeneratorApplicable(MediaType.Audio, false),
                              new MediaPlayerExecuteCommandGenerator(getPlayerModeDelegate),
                              Resources.Strings.LibraryEntryButtonGenerator_LibraryEntryButtonGenerator_SongsButtonText,
                              "appbar_page_music"
                              ));

            // Images get a button but no command generator, so Generate adds this button without a
            // click handler.
            _mappings.Add(new Mapping(
                              new MainTypeButtonGeneratorApplicable(MediaType.Image, true),
                              null,
                              Resources.Strings.LibraryEntryButtonGenerator_LibraryEntryButtonGenerator_ImagesButtonText,
                              "appbar_image"
                              ));
            _mappings.Add(new Mapping(
                              new PropertiesButtonGeneratorApplicable(Property.NFO),
                              new NfoOpenCommandGenerator(),
                              Resources.Strings.LibraryEntryButtonGenerator_LibraryEntryButtonGenerator_NfoButtonText,
                              "appbar_magnify_add"
                              ));

            // Generate shows this button and the delete button only when their rules return a
            // non-empty file list, like every other mapping.
            _mappings.Add(new Mapping(
                              new AlwaysOnButtonGeneratorApplicable(),
                              new OpenFolderCommandGenerator(),
                              Resources.Strings.LibraryEntryButtonGenerator_LibraryEntryButtonGenerator_OpenFolderButtonText,
                              "appbar_folder_open"
                              ));

            // The delete command gets the entry title and a callback that hands this same entry to
            // the caller's remove action.
            _mappings.Add(new Mapping(
                              new AlwaysOnButtonGeneratorApplicable(),
                              new MoveToTrashCommandGenerator(entry.Title, () => removeLibraryEntryAction(entry)),
                              Resources.Strings.LibraryEntryButtonGenerator_LibraryEntryButtonGenerator_DeleteDownloadButtonText,
                              "appbar_delete"
                              ));
        }

        /// <summary>
        /// Reads the preference on each call rather than once at construction, so the current
        /// setting is used whenever the delegate is invoked.
        /// </summary>
        private PlayerMode GetMediaPlayerMode()
        {
            return Preferences.Preferences.Instance.AlwaysStartWithVLC ? PlayerMode.StartWithVLC : PlayerMode.StartWithExplorer;
        }

        private readonly IList<Mapping> _mappings;

        public IList<UIElement> Generate()
        {
            var generatedButtons = new List<UIElement>();

            foreach (var mapping in _mappings)
            {
                // The rule returns the files it matched; null and an empty sequence both mean this
                // mapping gets no button.
                var files = mapping.Applicable.IsApplicable(_entry);

                if (files != null && files.Any())
                {
                    // FindResource throws when the key is missing, and the cast requires the
                    // resource to be a Visual.
                    var textButton = new TextButton
                                     {
                                         Text = mapping.Text,
                                         Visual = (System.Windows.Media.Visual) _entryView.FindResource(mapping.Visual),
                                         VerticalAlignment = VerticalAlignment.Bottom,
                                         Margin = new Thickness(5, 0, 5, 0)
                                     };

                    if (mapping.Command != null)
                    {
                        // The command is built once here from the matched files and captured by
                        // the handler, so every click runs that same action.
                        var command = mapping.Command.GenerateCommand(files);
                        textButton.PreviewMouseDown +=
                            (sender, e) =>
                            {
                                // PreviewMouseDown fires for every mouse button, so right and
                                // middle clicks are ignored here.
                                if (e.ChangedButton != MouseButton.Left)
                                {
                                    return;
                                }
                                command();
                            };
                    }

                    generatedButtons.Add(textButton);
                }
            }

            return generatedButtons;
        }

        /// <summary>
        /// One row of the button table: the file rule, the optional command generator, the label
        /// and the icon resource key. The setters are private, so the values are fixed once the
        /// constructor runs.
        /// </summary>
        class Mapping
        {
            internal Mapping(IButtonGeneratorApplicable applicable, IButtonGeneratorCommandGenerator command, string text, string visual)
            {
                Applicable = applicable;
                Command = command;
                Text = text;
                Visual = visual;
            }

            internal IButtonGeneratorApplicable Applicable { get; private set; }
            internal IButtonGeneratorCommandGenerator Command { get; private set; }
            internal string Text { get; private set; }
            internal string Visual { get; private set; }
        }
    }
}
