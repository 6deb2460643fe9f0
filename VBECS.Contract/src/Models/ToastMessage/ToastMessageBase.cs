/*
 * Bindable base for toast messages: every property raises change notifications. An optional
 * DispatcherTimer removes the toast from a given list once DisplayInterval milliseconds pass. The
 * timer is created by StartDisplayTimer and ticks on the dispatcher of the thread that called it.
 * ResetTimer and StopDisplayTimer act only after that, and setting IsHidden to true stops the
 * timer before the flag changes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Threading;
using Prism.Mvvm;
using VBECS.Contract.Extensions;

namespace VBECS.Contract.Models.ToastMessage
{
    public abstract class ToastMessageBase: BindableBase
    {
        #region Fields

        private IList<ToastMessageAction> _actions;
        private DateTime _createdDateTime;
        private Guid _id;
        private string _title;
        private string _message;
        private double? _displayInterval;
        private bool _hideOnClose;
        private bool _isHidden;
        /// <summary>
        /// Created only by StartDisplayTimer and null until then, so ResetTimer and
        /// StopDisplayTimer do nothing before that call.
        /// </summary>
        private DispatcherTimer _displayTimer;

        #endregion

        #region Properties

        /// <summary>
        /// Only assigning a new list raises PropertyChanged; adding or removing items inside the
        /// list does not go through this setter.
        /// </summary>
        public IList<ToastMessageAction> Actions
        {
            get
            {
                return _actions;
            }
            set
            {
                SetProperty(ref _actions, value);
            }
        }

        public DateTime CreatedDateTime
        {
            get
            {
                return _createdDateTime;
            }
            set
            {
                SetProperty(ref _createdDateTime, value);
            }
        }

        public Guid Id
        {
            get
            {
                return _id;
            }
            set
            {
                SetProperty(ref _id, value);
            }
        }

        public string Title
        {
            get
            {
                return _title;
            }
            set
            {
                SetProperty(ref _title, value);
            }
        }

        public string Message
        {
            get
            {
                return _message;
            }
            set
            {
                SetProperty(ref _message, value);
            }
        }

        public double? DisplayInterval
        {
            get
            {
                return _displayInterval;
            }
            set
            {
                SetProperty(ref _displayInterval, value);
            }
        }

        /// <summary>
        /// The display interval in milliseconds under the name the modules set: the same value as <see cref="DisplayInterval"/>
        /// </summary>
        public double? MillisecondDisplayDuration
        {
            get
            {
                return DisplayInterval;
            }
            set
            {
                DisplayInterval = value;
            }
        }

        public bool HideOnClose
        {
            get
            {
                return _hideOnClose;
            }
            set
            {
                SetProperty(ref _hideOnClose, value);
            }
        }

        public bool IsHidden
        {
            get
            {
                return _isHidden;
            }
            set
            {
                // Hiding stops the timer first, so the toast is not removed from the list while
                // hidden; setting it back to false does not restart the timer.
                if(value)
                {
                    StopDisplayTimer();
                }
                SetProperty(ref _isHidden, value);
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Only updates the interval of an existing timer, leaving it untouched when
        /// DisplayInterval is null; it neither starts nor stops the timer.
        /// </summary>
        public void ResetTimer()
        {
            if(_displayTimer != null)
            {
                if(DisplayInterval != null)
                {
                    _displayTimer.Interval = TimeSpan.FromMilliseconds((double)DisplayInterval);
                }
            }
        }

        public void StopDisplayTimer()
        {
            _displayTimer?.Stop();
        }

        /// <summary>
        /// Does nothing when DisplayInterval is null, zero or negative, so such toasts stay until
        /// something else removes them. For example, DisplayInterval 5000 creates a timer that,
        /// after 5 seconds, removes every item with this Id from toastMessageList and stops itself.
        /// </summary>
        public void StartDisplayTimer(ObservableCollection<ToastMessageBase> toastMessageList)
        {
            if(DisplayInterval != null)
            {
                if((double)DisplayInterval > 0)
                {
                    // IsEnabled = true starts the timer at once, so no separate Start call
                    // follows.
                    _displayTimer =  new DispatcherTimer(DispatcherPriority.Normal)
                                     {
                                         Interval = TimeSpan.FromMilliseconds((double)DisplayInterval),
                                         IsEnabled = true
                                     };

                    // The handler captures the list and this toast, and removal matches by Id.
                    // With a null list the removal is skipped, but the timer still stops, so Tick
                    // fires only once either way.
                    _displayTimer.Tick += (sender, e) => {
                        toastMessageList?.RemoveAll(x => x.Id == Id);
                        StopDisplayTimer();
                    };
                }
            }
        }

        #endregion
    }
}
