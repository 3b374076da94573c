/*
 * Appends timestamped log records and lists of running process names to a daily text file, through
 * one shared instance built on the first assignment to IsSupportedLog. Setting that property to
 * true, after AppName and LogFilePath are set, creates a per-app folder, may delete one existing
 * .log file and fixes the day's file path. PrintLog and CurrentProcessLog hand a dictionary tagged
 * with a ThreadMode to ThreadWork on the thread pool, then block on an AutoResetEvent until
 * ThreadWork signals it, so each call returns only after its work ends. File writes are serialized
 * by one lock object.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Collections;
using System.Collections.Generic;

namespace com.dormetro.windows.LogKit
{
    public class ICLog
    {
        /// <summary>
        /// Assigned only inside the IsSupportedLog setter, so it stays null until that property is
        /// first set.
        /// </summary>
        public static ICLog SharedLog { get; private set; }

        public static bool IsSupportedLog 
        { 
            get 
            {
                return _isSupportedLog;
            } 
            set 
            { 
                // Only the first assignment, true or false, builds SharedLog and runs setup; later
                // ones skip straight to the final line. If the first assignment is false, the
                // callback is never created and later true assignments still yield false.
                if (SharedLog == null) 
                {
                    SharedLog = new ICLog();

                    if (value == true && !string.IsNullOrEmpty(LogFilePath) && !string.IsNullOrEmpty(AppName)) 
                    {
                        try 
                        {
                            // LogFilePath is overwritten here, so it holds the app folder rather
                            // than the base folder; with AppName "App" the base Desktop path
                            // becomes "<Desktop>\App log".
                            LogFilePath = string.Format("{0}\\{1} log", LogFilePath, AppName);

                            if (!Directory.Exists(LogFilePath))
                            {
                                Directory.CreateDirectory(LogFilePath);
                            } 
                            else 
                            {
                                String[] files = Directory.GetFileSystemEntries(LogFilePath, "*.log");

                                // Removes at most one entry per setup, whichever the listing
                                // returns first, once seven or more .log files exist.
                                if (files.Length >= 7) 
                                {
                                    File.Delete(files[0]);
                                }
                            }

                            // The month is written without padding while the day always has two
                            // digits.
                            LogFilePath = LogFilePath + "\\" + DateTime.Now.Year + "-" + DateTime.Now.Month + "-" + DateTime.Now.Date.ToString("dd") + ".log";

                            // These are created only when every earlier setup step succeeded;
                            // their presence is what the final assignment and both logging entry
                            // points test.
                            SharedLog._waitCallback = new WaitCallback(SharedLog.ThreadWork);
                            SharedLog._autoWait = new AutoResetEvent(false);
                        } 
                        catch 
                        {
                            // An empty LogFilePath also stops WriteLogger, which requires a
                            // non-empty path.
                            _isSupportedLog = false;
                            value = false;
                            LogFilePath = "";
                        } 
                    }
                }
                // True only when the requested value is true and setup succeeded.
                _isSupportedLog = value && SharedLog._waitCallback != null; 
            } 
        }

        public static string AppName { get; set; } = string.Empty;
        public static string LogFilePath { get; set; } = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);

        const string LogType = "LogType";
        const string Data = "Data";

        private readonly object _lockObject = new object();

        private AutoResetEvent _autoWait;
        private WaitCallback _waitCallback;

        private static bool _isSupportedLog = false;

        private enum ThreadMode 
        {
            log,
            currentProcess
        }

        /// <summary>
        /// Expects a Hashtable keyed as WriteLogger reads it; returns silently if setup never
        /// succeeded. A source that is not a Hashtable becomes null, and the resulting exception in
        /// WriteLogger is swallowed by ThreadWork.
        /// </summary>
        public void PrintLog(object source)
        {
            Hashtable logInfo = source as Hashtable;

            Dictionary<string, object> dictInfo = new Dictionary<string, object>()  
            {   
                {LogType, ThreadMode.log},
                {Data, logInfo},
            };

            if (_waitCallback == null || _autoWait == null)
            {
                return;
            }

            ThreadPool.QueueUserWorkItem(_waitCallback, dictInfo);

            _autoWait.WaitOne();
        }

        /// <summary>
        /// Runs on a thread-pool thread and dispatches on the ThreadMode stored under the LogType
        /// key.
        /// </summary>
        void ThreadWork(object status) 
        {
            Dictionary<string, object> dictInfo = (Dictionary<string, object>) status;
            ThreadMode mode = (ThreadMode) dictInfo[LogType];

            // Any exception from writing is discarded, so callers get no error report.
            try
            {
            switch (mode) 
            {
                case ThreadMode.log:
                    Hashtable logInfo = dictInfo[Data] as Hashtable;

                    WriteLogger(logInfo);

                    dictInfo.Clear();
                    dictInfo = null;

                    break;
                case ThreadMode.currentProcess:
                    PrintCurrentProcess();
                    break;
                default:
                    break;
            }
            }
            catch
            {
            }
            finally
            {
                // Signals even after an exception, so the blocked caller in PrintLog or
                // CurrentProcessLog is always released.
                _autoWait.Set();
            }
        }

        void WriteLogger(Hashtable logInfo) 
        {
            // Nothing is written while logging is disabled or the Hashtable is empty, but the
            // table is still cleared below.
            if (_isSupportedLog && !string.IsNullOrEmpty(LogFilePath) && logInfo.Count > 0) 
            {
                lock (_lockObject) 
                {
                    StreamWriter sw = new StreamWriter(LogFilePath, true);
                    sw.WriteLine(DateTime.Now);
                    bool showAllLog = true;

                    // Exactly two entries means thread ID under "0" as an int and message under
                    // "1"; any other count reads keys "0" to "5", with "1" printed as a line
                    // number via ToString.
                    if (logInfo.Count == 2) 
                    {
                        sw.WriteLine(string.Format("Thread ID: {0}", (int) logInfo["0"]));

                        if (!string.IsNullOrEmpty(logInfo["1"] as string)) 
                        {
                            // A message containing both "Version" and "close" leaves out the
                            // separator line for that record.
                            if ((logInfo["1"] as string).Contains("Version") && (logInfo["1"] as string).Contains("close")) 
                            {
                                showAllLog = false;
                            }

                            sw.WriteLine("Messages:");
                            sw.WriteLine(logInfo["1"] as string);
                        }
                    } 
                    else 
                    {
                        sw.WriteLine(string.Format("Thread ID: {0}", (int) logInfo["0"]));

                        if (logInfo["1"] != null && !string.IsNullOrEmpty(logInfo["1"].ToString())) 
                        {
                            sw.WriteLine(string.Format("Line number: {0}", logInfo["1"]));
                        }

                        if (!string.IsNullOrEmpty(logInfo["2"] as string)) 
                        {
                            sw.WriteLine(string.Format("File Name: {0}", (logInfo["2"] as string)));
                        }

                        if (!string.IsNullOrEmpty(logInfo["3"] as string)) 
                        {
                            sw.WriteLine(string.Format("Call Function: {0}", (logInfo["3"] as string)));
                        }

                        if (!string.IsNullOrEmpty(logInfo["4"] as string)) 
                        {
                            sw.WriteLine(string.Format("Current Function: {0}", (logInfo["4"] as string)));
                        }

                        if (!string.IsNullOrEmpty(logInfo["5"] as string)) 
                        {
                            if ((logInfo["5"] as string).Contains("Version") && (logInfo["5"] as string).Contains("close")) 
                            {
                                showAllLog = false;
                            }

                            sw.WriteLine(string.Format("Messages:"));
                            sw.WriteLine(logInfo["5"] as string);
                        }
                    }

                    if (showAllLog) 
                    {
                        sw.WriteLine("============================================================\n");
                    }

                    sw?.Dispose();
                    sw.Close();
                    sw = null;
                }
            }

            // The caller's Hashtable is emptied after every call, written or not.
            logInfo.Clear();
            logInfo = null;
        }

        /// <summary>
        /// Static entry point; returns without writing unless setup succeeded, otherwise blocks
        /// until the process list is written.
        /// </summary>
        public static void CurrentProcessLog() 
        {
            Dictionary<string, object> dictInfo = new Dictionary<string, object>()  
            {   
                {LogType, ThreadMode.currentProcess}, 
            };

            if (SharedLog == null || SharedLog._waitCallback == null)
            {
                return;
            }

            ThreadPool.QueueUserWorkItem(SharedLog._waitCallback, dictInfo);

            SharedLog._autoWait.WaitOne();
        }

        /// <summary>
        /// Checks neither IsSupportedLog nor LogFilePath, so it writes whenever the callback
        /// exists, appending every process name between two banner lines.
        /// </summary>
        private void PrintCurrentProcess() 
        {
            lock (_lockObject)
            {
            StreamWriter sw = new StreamWriter(LogFilePath, true);
            sw.WriteLine(string.Format("======================================== Current Running Processes  ========================================"));

            Process[] processes = Process.GetProcesses();
            sw.WriteLine(string.Format("Process Name:"));

            foreach (Process p in processes)
            {
                sw.WriteLine(string.Format(p.ProcessName));
            }

            sw.WriteLine("======================================== Current Running Processes  ========================================\n");

            if (sw != null) 
            {
                sw.Close();
            }

            sw?.Dispose();
            sw = null;
            }
        }
    }
}
