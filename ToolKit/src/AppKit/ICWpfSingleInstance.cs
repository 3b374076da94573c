/*
 * Keeps a WPF app to one process per machine name, working directory and given name by means of a
 * named event. The first process creates the event and has the thread pool wait on it without a
 * timeout, activating the main window on the UI thread when it is signalled. A later process finds
 * the event, signals it and exits at once.
 */
using System;
using System.Threading;
using System.Windows;

namespace com.dormetro.windows.AppKit
{
    public class ICWpfSingleInstance
    {
        public static void Make(string name, System.Windows.Application app)
        {
            EventWaitHandle ewh = null;
            // Backslashes are replaced because, in the name of a kernel object, a backslash
            // separates a namespace prefix from the name.
            string id = Environment.MachineName + "-" + Environment.CurrentDirectory.Replace('\\', '-') + "-" + name;
            bool createNew = false;
            try
            {
                //this will throw an exception if the event doesn't exist
                ewh = EventWaitHandle.OpenExisting(id);
            }
            catch
            {
                createNew = true;
            }
            if (createNew == true)
            {
                ewh = new EventWaitHandle(false, EventResetMode.AutoReset, id);

                ThreadPool.RegisterWaitForSingleObject(ewh, WaitOrTimerCallback, app, Timeout.Infinite, false);
                ewh.Close();
            }
            else
            {
                ewh.Set();
                Environment.Exit(0);
            }
        }
        private delegate void activate();
        private static void WaitOrTimerCallback(object state, bool timedOut)
        {
            var application = (Application)state;
            application.Dispatcher.BeginInvoke(new activate(() =>
               {
                   Application.Current.MainWindow.Activate();
               }), null);
        }
    }
}
