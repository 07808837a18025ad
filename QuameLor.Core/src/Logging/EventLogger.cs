/*
 * Writes entries to the Windows "Application" event log, with one static method per severity. Each
 * method pairs the matching message ID and category from EventLogConfig with an entry type. Each
 * call opens its own EventLog, takes its source from EventLogConfig.GetSource, writes one entry,
 * then disposes the log. The source stays null until EventLogConfig.SetSource is called. Any
 * failure while logging is caught and dropped, so logging never throws to the caller.
 */
using System;
using System.Diagnostics;

namespace QuameLor.Core.Logging
{
    public static class EventLogger
    {
        public static void LogMessage(String msg)
        {
            try
            {
                // A new EventLog is created and disposed on every call, so no handle is shared
                // between calls or methods.
                using(EventLog log = new EventLog(EventLogConfig.LOG_NAME))
                {
                    log.Source = EventLogConfig.GetSource();
                    // The EventInstance holds the ID and category; msg and Common.AppVersion
                    // become the entry's replacement strings, in that order.
                    log.WriteEvent(new EventInstance(EventLogConfig.MessageID.MESSAGE, EventLogConfig.Category.MESSAGE, EventLogEntryType.Information), msg, Common.AppVersion);
                }
            }
            catch (Exception)
            {
                //Unable to log message. Do nothing.
            }
        }

        public static void LogWarning(String warn)
        {
            try
            {
                using (EventLog log = new EventLog(EventLogConfig.LOG_NAME))
                {
                    log.Source = EventLogConfig.GetSource();
                    log.WriteEvent(new EventInstance(EventLogConfig.MessageID.WARNING, EventLogConfig.Category.WARNING, EventLogEntryType.Warning), warn, Common.AppVersion);
                }
            }
            catch (Exception)
            {
                //Unable to log message. Do nothing.
            }
        }

        public static void LogError(String err)
        {
            try
            {
                using (EventLog log = new EventLog(EventLogConfig.LOG_NAME))
                {
                    log.Source = EventLogConfig.GetSource();
                    log.WriteEvent(new EventInstance(EventLogConfig.MessageID.ERROR, EventLogConfig.Category.ERROR, EventLogEntryType.Error), err, Common.AppVersion);
                }
            }
            catch (Exception)
            {
                //Unable to log message. Do nothing.
            }
        }

        /// <summary>
        /// A null ex throws NullReferenceException inside the try, which is swallowed, so nothing
        /// is written.
        /// </summary>
        public static void LogException(System.Exception ex)
        {
            try
            {
                using (EventLog log = new EventLog(EventLogConfig.LOG_NAME))
                {
                    log.Source = EventLogConfig.GetSource();
                    // Exception entries carry three replacement strings: the short message, the
                    // full ToString text with the stack trace, and the app version.
                    log.WriteEvent(new EventInstance(EventLogConfig.MessageID.EXCEPTION, EventLogConfig.Category.EXCEPTION, EventLogEntryType.Error), ex.Message, ex.ToString(), Common.AppVersion);
                }
            }
            catch (Exception)
            {
                //Unable to log message. Do nothing.
            }
        }

        /// <summary>
        /// Identical to LogException except for the message ID (94 instead of 93) and the category
        /// (5 instead of 4).
        /// </summary>
        public static void LogUnhandledException(System.Exception ex)
        {
            try
            {
                using (EventLog log = new EventLog(EventLogConfig.LOG_NAME))
                {
                    log.Source = EventLogConfig.GetSource();
                    log.WriteEvent(new EventInstance(EventLogConfig.MessageID.UNHANDLED_EXCEPTION, EventLogConfig.Category.UNHANDLED_EXCEPTION, EventLogEntryType.Error), ex.Message, ex.ToString(), Common.AppVersion);
                }
            }
            catch (Exception)
            {
                //Unable to log message. Do nothing.
            }
        }
    }
}
