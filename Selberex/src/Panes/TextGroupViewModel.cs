/*
 * Downloads a set of text groups from a JSON endpoint under a base address and turns the chosen
 * group into a page address. The constructor starts the download on a worker task. The parsed
 * groups are then added to TextGroups on the synchronization context of the thread that built the
 * view model. Choosing SelectedTextGroup rebuilds TextGroupUrl from the base address and the
 * group's Id, raising a change notification for each property.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using GalaSoft.MvvmLight;
using Newtonsoft.Json;

namespace Selberex.Panes
{
    public class TextGroupViewModel : ViewModelBase
    {
        private readonly Uri _baseUrl;
        private TextGroup _selectedTextGroup;
        private Uri _textGroupUrl;

        public TextGroupViewModel(Uri baseUrl)
        {
            _baseUrl = baseUrl;
            TextGroups = new ObservableCollection<TextGroup>();
            // Called after TextGroups exists, because the load's continuation adds into it.
            LoadGroups(baseUrl);
        }

        public ObservableCollection<TextGroup> TextGroups { get; private set; }

        public Uri TextGroupUrl
        {
            get { return _textGroupUrl; }
            set
            {
                _textGroupUrl = value;
                RaisePropertyChanged("TextGroupUrl");
            }
        }

        public TextGroup SelectedTextGroup
        {
            get { return _selectedTextGroup; }
            set
            {
                _selectedTextGroup = value;
                RaisePropertyChanged("SelectedTextGroup");
                // Runs after the selection notification, so listeners see SelectedTextGroup change
                // before TextGroupUrl does.
                ChangeUri();
            }
        }

        private void ChangeUri()
        {
            // A cleared selection keeps the page shown.
            if (SelectedTextGroup == null)
                return;
            TextGroupUrl = new Uri(_baseUrl, String.Format("?gid={0}", SelectedTextGroup.Id));
        }

        private void LoadGroups(Uri baseUrl)
        {
            // FromCurrentSynchronizationContext below needs a current context, such as the UI
            // thread's, so this view model must be constructed there.
            Task.Factory.StartNew(() =>
                                      {
                                          var request = (HttpWebRequest) WebRequest.Create(new Uri(baseUrl, "/json/groups"));
                                          StreamReader reader;
                                          try
                                          {
                                              reader = new StreamReader(request.GetResponse().GetResponseStream());
                                          }
                                          catch (WebException)
                                          {
                                              // A failed request yields null, which the
                                              // continuation treats as no groups to add.
                                              return null;
                                          }

                                          String response = reader.ReadToEnd();
                                          // Closing the reader closes the response stream, and with it the connection.
                                          reader.Close();

                                          // The JSON must be an object whose member values are
                                          // groups; only those values are added, and the keys are
                                          // dropped.
                                          return JsonConvert.DeserializeObject<IDictionary<String, TextGroup>>(response);
                                      }).ContinueWith(task =>
                                                          {
                                                              if (task.Result == null)
                                                              {
                                                                  return;
                                                              }

                                                              foreach (TextGroup group in task.Result.Values)
                                                              {
                                                                  TextGroups.Add(group);
                                                              }
                                                          }, TaskScheduler.FromCurrentSynchronizationContext());
        }
    }

    public class TextGroup
    {
        /// <summary>
        /// With no parameterless constructor, Json.NET builds instances through this one and
        /// matches its parameters to the Name and Id members.
        /// </summary>
        public TextGroup(string name, string id)
        {
            Name = name;
            Id = id;
        }

        [JsonProperty("Name")]
        public string Name { get; set; }

        [JsonProperty("Id")]
        public string Id { get; set; }
    }
}
