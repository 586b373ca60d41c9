// Stand-in for the Livet MVVM library, written for this project from its callers: Livet is not
// served by any package registry. Only the members that MTail3 calls are here.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Livet.Messaging;

namespace Livet
{
    /// <summary>
    /// Base of the view models: property-change notification, a messenger and the release actions
    /// that Dispose runs.
    /// </summary>
    public abstract class ViewModel : INotifyPropertyChanged, IDisposable
    {
        private InteractionMessenger messenger;
        private readonly LivetCompositeDisposable compositeDisposable = new LivetCompositeDisposable();

        public event PropertyChangedEventHandler PropertyChanged;

        public InteractionMessenger Messenger
        {
            get { return messenger ?? (messenger = new InteractionMessenger()); }
            set { messenger = value; }
        }

        public LivetCompositeDisposable CompositeDisposable
        {
            get { return compositeDisposable; }
        }

        protected void RaisePropertyChanged(string propertyName)
        {
            var handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }

        public void Dispose()
        {
            compositeDisposable.Dispose();
        }
    }

    /// <summary>
    /// Release actions that run once, in the order they were added, on Dispose.
    /// </summary>
    public class LivetCompositeDisposable : IDisposable
    {
        private readonly List<Action> releaseActions = new List<Action>();
        private bool disposed = false;

        public void Add(Action releaseAction)
        {
            lock (releaseActions)
            {
                if (!disposed)
                {
                    releaseActions.Add(releaseAction);
                    return;
                }
            }
            // Added after Dispose: released at once, as nothing will release it later.
            releaseAction();
        }

        public void Dispose()
        {
            Action[] actions;
            lock (releaseActions)
            {
                if (disposed) return;
                disposed = true;
                actions = releaseActions.ToArray();
                releaseActions.Clear();
            }
            foreach (var action in actions)
                action();
        }
    }
}
