/*
 * Hosts one download's row and shows one of four child views (preparing, progress, error,
 * finished) at a time in stackPanel, chosen by the ViewType dependency property. The children are
 * built once in the constructor. Their button events come back to handlers here, which take the
 * Download from the clicked element's DataContext and call IDownloadService or IRatingService
 * resolved from App.Kernel. Each child's TextColor is bound to this control's Foreground.
 * DescriptionText, DetailText and Progress are pushed only to the child that is current when they
 * change, and RunStatus relabels the pause/resume buttons of the preparing and progress views.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using Selberex.Download;
using Selberex.Models;
using Selberex.Rating;
using Selberex.Util;
using Ninject;

namespace Selberex.Views {
  using Download = Selberex.Models.Download;

  public partial class DownloadView : UserControl {
    private readonly DownloadErrorView _errorView;
    private readonly DownloadFinishedView _finishedView;
    private readonly DownloadPreparingView _preparingView;
    private readonly DownloadProgressView _progressView;
    /// <summary>
    /// Child currently in stackPanel; it is set by ChangeToViewType and is never null after the
    /// constructor, which the text-forwarding methods rely on.
    /// </summary>
    private IDownloadViewText _child;

    /// <summary>
    /// A changed-value callback does not run for the default, so the constructor calls
    /// ChangeToViewType(ErrorView) itself to match this default.
    /// </summary>
    public static readonly DependencyProperty ViewTypeProperty = DependencyProperty.Register("ViewType",
      typeof (ViewTypeType), typeof (DownloadView), new PropertyMetadata(ViewTypeType.ErrorView, PropertyChangedCallback));
    /// <summary>
    /// No default is given, so RunStatus starts at the enum's zero value, and the button labels
    /// change only when a different state arrives.
    /// </summary>
    public static readonly DependencyProperty RunStatusProperty = DependencyProperty.Register("RunStatus",
      typeof (Download.RunState), typeof (DownloadView), new PropertyMetadata(RunStatusChanged));
    /// <summary>
    /// Defaults to true; the error view's retry button keeps its own visibility until this is first
    /// set to a different value.
    /// </summary>
    public static readonly DependencyProperty ShowResumeButtonProperty = DependencyProperty.Register(
      "ShowResumeButton", typeof (bool), typeof (DownloadView),
      new PropertyMetadata((true), ShowResumeButtonChanged));
    public static readonly DependencyProperty DescriptionTextProperty = DependencyProperty.Register("DescriptionText",
      typeof (string), typeof (DownloadView),
      new PropertyMetadata((""), DescriptionTextPropertyChangedCallback));
    public static readonly DependencyProperty DetailTextProperty = DependencyProperty.Register("DetailText",
      typeof (string), typeof (DownloadView),
      new PropertyMetadata((""), DetailTextPropertyChangedCallback));
    public static readonly DependencyProperty ProgressProperty = DependencyProperty.Register("Progress", typeof (double),
      typeof (DownloadView),
      new PropertyMetadata((0.0d), ProgressChangedCallback));
    public static readonly DependencyProperty DownloadProperty = DependencyProperty.Register("Download", typeof (Download),
      typeof (DownloadView),
      new PropertyMetadata(DownloadChangedCallback));
    

    public DownloadView() {
      this.InitializeComponent();

      _preparingView = new DownloadPreparingView();
      _preparingView.StatusButtonClick += this.TogglePauseResumeClicked;

      this._progressView = new DownloadProgressView();
      this._progressView.StatusButtonClick += this.TogglePauseResumeClicked;

      this._errorView = new DownloadErrorView();
      this._errorView.DetailButtonClick += ErrorDetailsClicked;
      this._errorView.RetryButtonClick += RetryButtonClicked;

      this._finishedView = new DownloadFinishedView(App.Kernel);
      this._finishedView.RevealButtonClick += RevealButtonClicked;
      this._finishedView.RatingSelected += RatingSelected;
      this._finishedView.LanguageSelected += LanguageSelected;
      // Must run after the four children exist; with _child still null nothing is removed, and the
      // error view is added.
      ChangeToViewType(ViewTypeType.ErrorView);

      // One binding with Source set to this, so all four children follow this control's Foreground
      // regardless of their DataContext.
      var foregroundBinding = new Binding("Foreground") {Source = this};
      _preparingView.SetBinding(DownloadPreparingView.TextColorProperty, foregroundBinding);
      _progressView.SetBinding(DownloadProgressView.TextColorProperty, foregroundBinding);
      _errorView.SetBinding(DownloadErrorView.TextColorProperty, foregroundBinding);
      _finishedView.SetBinding(DownloadFinishedView.TextColorProperty, foregroundBinding);
    }

    public bool ShowResumeButton {
      get { return (bool) GetValue(ShowResumeButtonProperty); }
      set { SetValue(ShowResumeButtonProperty, value); }
    }

    public double Progress {
      get { return (double) GetValue(ProgressProperty); }
      set { SetValue(ProgressProperty, value); }
    }

    public string DescriptionText {
      get { return (string) GetValue(DescriptionTextProperty); }
      set { SetValue(DescriptionTextProperty, value); }
    }

    public string DetailText {
      get { return (string) GetValue(DetailTextProperty); }
      set { SetValue(DetailTextProperty, value); }
    }

    public ViewTypeType ViewType {
      get { return (ViewTypeType) GetValue(ViewTypeProperty); }
      set { SetValue(ViewTypeProperty, value); }
    }

    public Download.RunState RunStatus {
      get { return (Download.RunState) GetValue(RunStatusProperty); }
      set { SetValue(RunStatusProperty, value); }
    }

    public Download Download {
      get { return (Download) GetValue(DownloadProperty); }
      set { SetValue(DownloadProperty, value); }
    }

    /// <summary>
    /// Both rating handlers convert DownloadSourceId to a long before calling the rating service.
    /// </summary>
    private void LanguageSelected(object sender, LanguageRatingSelectedHandlerArgs args) {
      var ratings = App.Kernel.Get<IRatingService>();
      ratings.LanguageFilegroup(Convert.ToInt64(args.Download.DownloadSourceId), args.Language);
    }

    private void RatingSelected(object sender, RatingSelectedHandlerArgs args) {
      var ratings = App.Kernel.Get<IRatingService>();
      ratings.RateFilegroup(Convert.ToInt64(args.Download.DownloadSourceId), args.Rating);
    }

    private void RevealButtonClicked(object sender, RoutedEventArgs e) {
      // The clicked element's DataContext must hold a Download; the cast throws if it holds
      // another type.
      var download = (Download) ((FrameworkElement) sender).DataContext;
      Util.File.OpenDirectory(download.DownloadDirectory);
    }

    private void RetryButtonClicked(object sender, RoutedEventArgs e) {
      var download = (Download) ((FrameworkElement) sender).DataContext;
      var service = App.Kernel.Get<IDownloadService>();
      service.ResumeDownload(download.Id, null);
    }

    private void ErrorDetailsClicked(object sender, RoutedEventArgs e) {
      var download = (Download) ((FrameworkElement) sender).DataContext;

      var tb = new TextBox {
        Text = download.Error.DetailMessage(),
        IsReadOnly = true,
        TextWrapping = TextWrapping.Wrap
      };

      // The popup is not stored anywhere: IsOpen in the initializer shows it at the mouse, and
      // StaysOpen false closes it on the next click outside. The read-only TextBox still lets the
      // detail text be selected and copied.
      new Popup
      {
        Child = tb,
        Placement = PlacementMode.Mouse,
        StaysOpen = false,
        Width = 300,
        Height = 200,
        AllowsTransparency = true,
        IsOpen = true
      };
    }

    private static void RunStatusChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
      var state = (Download.RunState) e.NewValue;
      var view = (DownloadView) d;
      view.SetPauseOrResume(state);
    }

    /// <summary>
    /// Only Paused shows the Resume label; every other state shows Pause.
    /// </summary>
    private void SetPauseOrResume(Download.RunState runState) {
      if (runState == Download.RunState.Paused)
        ShowResume();
      else
        ShowPause();
    }

    private static void PropertyChangedCallback(DependencyObject dependencyObject,
      DependencyPropertyChangedEventArgs
        dependencyPropertyChangedEventArgs) {
      var view = dependencyObject as DownloadView;
      // The callback is registered only on DownloadView, so the as-cast here does not yield null.
      view.ChangeToViewType((ViewTypeType) dependencyPropertyChangedEventArgs.NewValue);
    }

    /// <summary>
    /// Removing the old child before adding the new one keeps one of the four in stackPanel. A
    /// value outside the enum leaves _child unchanged, so the same child is removed and re-added.
    /// </summary>
    private void ChangeToViewType(ViewTypeType value) {
      if (_child != null) {
        stackPanel.Children.Remove((UIElement) _child);
      }

      switch (value) {
        case ViewTypeType.PreparingView:
          _child = _preparingView;
          break;
        case ViewTypeType.ProgressView:
          _child = this._progressView;
          break;
        case ViewTypeType.ErrorView:
          _child = this._errorView;
          break;
        case ViewTypeType.FinishedView:
          _child = this._finishedView;
          break;
      }

      if (_child != null) {
        stackPanel.Children.Add((UIElement) _child);
      }
    }


    private void TogglePauseResumeClicked(object sender, RoutedEventArgs e) {
      // Clicks from senders that are not FrameworkElements, or whose DataContext is null, are
      // ignored.
      if (sender == null) {
        return;
      }

      var element = sender as FrameworkElement;

      if (element == null) {
        return;
      }

      var download = (Download) element.DataContext;

      if (download == null) {
        return;
      }
      
      var service = App.Kernel.Get<IDownloadService>();
      // Decides from the Download's own RunStatus, not this control's RunStatus property, and
      // relabels the buttons at once rather than waiting for RunStatus to change.
      if (download.RunStatus == Download.RunState.Paused) {
        service.ResumeDownload(download.Id, null);
        ShowPause();
      }
      else {
        service.PauseDownload(download.Id, null);
        ShowResume();
      }
    }

    /// <summary>
    /// Both views are relabelled, so whichever one is shown next already matches the state.
    /// </summary>
    private void ShowResume() {
      this._preparingView.StatusButton.Content = Selberex.Resources.Strings.DownloadView_ShowResume_Resume;
      this._progressView.StatusButton.Content = Selberex.Resources.Strings.DownloadView_ShowResume_Resume;
    }

    private void ShowPause() {
      this._preparingView.StatusButton.Content = Selberex.Resources.Strings.DownloadView_ShowPause_Pause;
      this._progressView.StatusButton.Content = Selberex.Resources.Strings.DownloadView_ShowPause_Pause;
    }

    private static void DescriptionTextPropertyChangedCallback(DependencyObject d,
      DependencyPropertyChangedEventArgs e) {
      var view = d as DownloadView;
      view.ChangeDescriptionText(e.NewValue);
    }

    private void ChangeDescriptionText(object newValue) {
      // Goes to the current child only; a child switched in later keeps whatever text it had.
      _child.DescriptionText = newValue;
    }

    private static void DetailTextPropertyChangedCallback(DependencyObject d,
      DependencyPropertyChangedEventArgs e) {
      var view = d as DownloadView;
      view.ChangeDetailText(e.NewValue);
    }

    private void ChangeDetailText(object newValue) {
      // Children that do not implement IDownloadViewDetailText ignore detail text.
      var obj = _child as IDownloadViewDetailText;
      if (obj != null)
        obj.DetailText = newValue;
    }

    private static void ProgressChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e) {
      var view = d as DownloadView;
      view.ChangeProgress((double) e.NewValue);
    }

    private void ChangeProgress(double newValue) {
      // Infinite and NaN values are dropped, leaving the progress view at its last value; progress
      // also reaches that view only while it is the current child.
      if (double.IsInfinity(newValue)) return;
      if (double.IsNaN(newValue)) return;

      if (_child is DownloadProgressView) {
        var view = _child as DownloadProgressView;
        view.Progress = newValue;
      }
    }

    private static void ShowResumeButtonChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
      var view = (DownloadView) d;
      view.ShowResumeButtonDidChange((bool) e.NewValue);
    }

    private void ShowResumeButtonDidChange(bool newValue) {
      // Hidden rather than Collapsed keeps the retry button's layout space.
      _errorView.ResumeButtonVisible = newValue ? Visibility.Visible : Visibility.Hidden;
    }

    private static void DownloadChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e) {
      var view = (DownloadView) d;
      view.DownloadDidChange((Download) e.NewValue);
    }

    private void DownloadDidChange(Download download) {
      // WPF sets the property back to null when the download's row leaves the list.
      if (download == null) {
        return;
      }

      // Only downloads from the file-group source get rating controls, keyed by DownloadSourceId
      // as a long. For example, source id 42 calls ShowRatings(42), and any other source hides the
      // ratings.
      if (download.DownloadSource != "download_source_index_filegroup") {
        _finishedView.HideRatings();
        return;
      }

      _finishedView.ShowRatings(Convert.ToInt64(download.DownloadSourceId));
    }

    /// <summary>
    /// ErrorView is the zero value, which is also ViewType's registered default.
    /// </summary>
    public enum ViewTypeType {
      ErrorView,
      FinishedView,
      PreparingView,
      ProgressView
    }
  }
}
