/*
 * Drives the LCD display from messenger traffic: a main text, a detail line, and a ranged or
 * indeterminate progress bar. The main text comes from two sources: a stack of default messages,
 * where the most recently pushed one wins, and a first-in-first-out queue of temporary messages
 * that each stay up for a set time. Every push, pop and timer tick goes through
 * FigureOutCurrentMessage. That method uses two visibility flags to decide whether to wait, show
 * the top default, or dequeue the next temporary message. A DispatcherTimer ends each temporary
 * message and calls the method again, so the queue drains one message per tick.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;
using Selberex.Messages;

namespace Selberex.LCDScreen
{
	public class LCDScreenViewModel : ViewModelBase
	{
		public LCDScreenViewModel() {
			// The view model itself is the recipient of every registration, and MVVM Light's
			// messenger calls each handler synchronously on the sending thread.
			Messenger.Default.Register<PushLCDMessageMessage>(this, PushMessageExecute);
			Messenger.Default.Register<PopDefaultLCDMessageMessage>(this, PopDefaultMessageExecute);
			Messenger.Default.Register<SetLCDMessageDetailMessage>(this, message => { CurrentDetailMessage = message.Message; });
			Messenger.Default.Register<CurrentDownloadProgress>(this, progress =>
			{
				// An indeterminate report only shows the indeterminate bar and leaves
				// ProgressVisibility and the range as they were; a ranged report hides it and
				// shows the ranged bar.
				if (progress.Indeterminate)
					IndeterminateProgressBarVisible = progress.Indeterminate ? Visibility.Visible : Visibility.Hidden;
				else {
					IndeterminateProgressBarVisible = Visibility.Hidden;
					ProgressVisibility = Visibility.Visible;
					ProgressMin = progress.Min;
					ProgressMax = progress.Max;
					ProgressValue = progress.Current;
				}

			});
			Messenger.Default.Register<CurrentDownloadHideProgress>(this, d =>
			{
				// Only the bars are hidden; Min, Max and Value keep their last numbers until the
				// next ranged report.
				ProgressVisibility = Visibility.Hidden;
				IndeterminateProgressBarVisible = Visibility.Hidden;
			});
		}

		private string _currentDetailMessage;

		public string CurrentMessage { get { return _currentMessage; } set {
			_currentMessage = value;
			RaisePropertyChanged("CurrentMessage");
		}}

		public string CurrentDetailMessage
		{
			get { return _currentDetailMessage; }
			set
			{
				_currentDetailMessage = value;
				RaisePropertyChanged("CurrentDetailMessage");
			}
		}

		private Visibility _indeterminateProgressBarVisible = Visibility.Hidden;

		public Visibility IndeterminateProgressBarVisible
		{
			get { return _indeterminateProgressBarVisible; }
			set
			{
				_indeterminateProgressBarVisible = value;
				RaisePropertyChanged("IndeterminateProgressBarVisible");
			}
		}

		private double _progressValue;

		public double ProgressValue
		{
			get { return _progressValue; }
			set
			{
				_progressValue = value;
				RaisePropertyChanged("ProgressValue");
			}
		}

		private double _progressMax;

		public double ProgressMax
		{
			get { return _progressMax; }
			set
			{
				_progressMax = value;
				RaisePropertyChanged("ProgressMax");
			}
		}

		private double _progressMin;

		public double ProgressMin
		{
			get { return _progressMin; }
			set
			{
				_progressMin = value;
				RaisePropertyChanged("ProgressMin");
			}
		}

		private Visibility _progressVisibility = Visibility.Hidden;

		public Visibility ProgressVisibility
		{
			get { return _progressVisibility; }
			set
			{
				_progressVisibility = value;
				RaisePropertyChanged("ProgressVisibility");
			}
		}

		#region Messages

		/// <summary>
		/// A push whose Visible is TimeSpan.Zero gets this display time instead.
		/// </summary>
		readonly TimeSpan _defaultMessageTime = TimeSpan.FromSeconds(1.4);
		/// <summary>
		/// A temporary message is compared against this age, counted from when it was queued to
		/// when it is dequeued.
		/// </summary>
		readonly TimeSpan _maximumAgeOfTemporaryMessage = TimeSpan.FromSeconds(4);
		readonly IList<TimedMessage> _messageQueue = new List<TimedMessage>();
		/// <summary>
		/// Used as a stack whose Last element is on top; the same string may be pushed more than
		/// once.
		/// </summary>
		readonly IList<string> _defaultMessageStack = new List<string>();
		DispatcherTimer _removeTimer;
		/// <summary>
		/// True while the main text comes from the default stack; false while a temporary message
		/// owns it.
		/// </summary>
		bool _defaultMessageVisible;
		bool _messageVisible;
		private string _currentMessage;

		private void PushMessageExecute(PushLCDMessageMessage obj) {
			if (obj.IsDefaultMessage) {
				_defaultMessageStack.Add(obj.Message);
			}
			else {
				// For example, a push with Visible zero is queued for 1.4 s, and one with Visible
				// of 3 s is queued for 3 s.
				_messageQueue.Add(new TimedMessage(obj.Message, (obj.Visible == TimeSpan.Zero) ? _defaultMessageTime : obj.Visible));
			}
			FigureOutCurrentMessage();
		}

		private void PopDefaultMessageExecute(PopDefaultLCDMessageMessage obj) {
			// Every copy of the string is removed, not just the top one; a string not on the stack
			// changes nothing before the recalculation.
			while (_defaultMessageStack.Contains(obj.Message)) {
				_defaultMessageStack.Remove(obj.Message);
			}
			FigureOutCurrentMessage();
		}

		private void FigureOutCurrentMessage() {
			if (_messageVisible && _defaultMessageVisible && _defaultMessageStack.Count > 0 && CurrentMessage != _defaultMessageStack.Last()) {
				CurrentMessage = _defaultMessageStack.Last();
				return;
			}

			// A temporary message is still on screen, so nothing changes until its timer fires.
			if (_messageVisible && !_defaultMessageVisible)
				return;
			
			if (_messageQueue.Count == 0) {
				// nothing to show, show the default message
				if (_defaultMessageStack.Count > 0) {
					// The newest default is shown; if the stack is empty, CurrentMessage keeps
					// whatever text it last had.
					CurrentMessage = _defaultMessageStack.Last();
					_defaultMessageVisible = true;
				}
				return;
			}
			
			if (_defaultMessageVisible) {
			// we need to hide the default message
			_defaultMessageVisible = false;
			// Clearing the flag and re-running skips the wait checks above and falls through to
			// dequeuing the next message.
			FigureOutCurrentMessage();
			return;
				}

			// we have something to show, but is it also fresh
			var newMessage = _messageQueue.First();
			// Messages leave in queue order. For example, a message queued while another showed
			// for 5 s is about 5 s old at dequeue, which exceeds 4 s, so it is discarded.
			_messageQueue.RemoveAt(0);
			// A stale message is dropped alone; the later entries are newer and may still be fresh.
			if (DateTime.Now - newMessage.Created > _maximumAgeOfTemporaryMessage) {
				// messgae is too old, delete and do it again
				FigureOutCurrentMessage();
				return;
			}

				// message is shiny new, show it
			CurrentMessage = newMessage.Message;
			_messageVisible = true;
			// Keeps only one timer alive, so an earlier timer cannot end the new message early.
			if (_removeTimer != null) {
				_removeTimer.Stop();
			}
			// The timer ticks on the dispatcher of the thread running this code.
			_removeTimer = new DispatcherTimer(newMessage.VisibilityTime, DispatcherPriority.Normal, HideMessageAndShowNext, Dispatcher.CurrentDispatcher);
			_removeTimer.Start();
		}

		private void HideMessageAndShowNext(object sender, EventArgs e) {
			// A DispatcherTimer repeats until stopped, so stopping it here makes each message end
			// exactly once.
			_removeTimer.Stop();
			_removeTimer = null;
			_messageVisible = false;
			FigureOutCurrentMessage();
		}
		#endregion
	}

	internal class TimedMessage
	{
		public TimedMessage(string message, TimeSpan visibilityTime) {
			Message = message;
			VisibilityTime = visibilityTime;
			// The creation time is the moment of queuing, which the staleness check measures
			// against.
			Created = DateTime.Now;
		}
		public string Message { get; set; }
		public TimeSpan VisibilityTime { get; set; }

		public DateTime Created { get; set; }
	}
}
