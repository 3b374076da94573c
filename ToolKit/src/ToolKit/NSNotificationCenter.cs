namespace com.dormetro.windows.ToolKit
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// The handler an observer registers: the notification name, the poster and its user info.
    /// </summary>
    /// <param name="notificationName">The notification name.</param>
    /// <param name="sender">The poster.</param>
    /// <param name="userInfo">The user info.</param>
    public delegate void NSNotificationHandler(string notificationName, object sender, object userInfo);

    /// <summary>
    /// NSNotificationCenter: notifications by name, delivered synchronously on the posting thread.
    /// </summary>
    public sealed class NSNotificationCenter
    {
        /// <summary>
        /// The default center.
        /// </summary>
        private static readonly NSNotificationCenter _defaultCenter = new NSNotificationCenter();

        /// <summary>
        /// The observers by notification name, in the order they were added.
        /// </summary>
        private readonly Dictionary<string, List<NSNotificationHandler>> _observers = new Dictionary<string, List<NSNotificationHandler>>();

        /// <summary>
        /// Gets the default center.
        /// </summary>
        public static NSNotificationCenter defaultCenter
        {
            get
            {
                return _defaultCenter;
            }
        }

        /// <summary>
        /// Adds an observer of the notification; a handler added twice is called twice.
        /// </summary>
        /// <param name="notificationName">The notification name.</param>
        /// <param name="handler">The handler.</param>
        public void addNotificationObserver(string notificationName, NSNotificationHandler handler)
        {
            // One lock guards the dictionary and every list in it, so add, remove and the copy in
            // postNotification never see a list halfway through a change.
            lock (_observers)
            {
                List<NSNotificationHandler> handlers;
                // A null notification name throws ArgumentNullException from the dictionary.
                if (!_observers.TryGetValue(notificationName, out handlers))
                {
                    handlers = new List<NSNotificationHandler>();
                    _observers.Add(notificationName, handlers);
                }

                handlers.Add(handler);
            }
        }

        /// <summary>
        /// Removes every registration of the handler (equal delegate: same target and method) for the notification.
        /// </summary>
        /// <param name="notificationName">The notification name.</param>
        /// <param name="handler">The handler.</param>
        public void removeNotificationObserver(string notificationName, NSNotificationHandler handler)
        {
            lock (_observers)
            {
                List<NSNotificationHandler> handlers;
                if (_observers.TryGetValue(notificationName, out handlers))
                {
                    handlers.RemoveAll(x => x.Equals(handler));
                    // An empty list is dropped, so the dictionary holds only names that still have
                    // observers.
                    if (handlers.Count == 0)
                    {
                        _observers.Remove(notificationName);
                    }
                }
            }
        }

        /// <summary>
        /// Posts the notification: calls its observers one after another on this thread.
        /// </summary>
        /// <param name="notificationName">The notification name.</param>
        /// <param name="sender">The poster.</param>
        /// <param name="userInfo">The user info.</param>
        public void postNotification(string notificationName, object sender, object userInfo)
        {
            NSNotificationHandler[] handlers;
            lock (_observers)
            {
                List<NSNotificationHandler> list;
                if (!_observers.TryGetValue(notificationName, out list))
                {
                    return;
                }

                // The handlers are copied under the lock and called outside it. A handler can then
                // add or remove observers without disturbing this loop, and other threads are not
                // blocked while handlers run. A handler removed during a post is still called for
                // that post.
                handlers = list.ToArray();
            }

            foreach (NSNotificationHandler handler in handlers)
            {
                // An exception from a handler skips the remaining handlers and goes to the poster.
                handler(notificationName, sender, userInfo);
            }
        }
    }
}
