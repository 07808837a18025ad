using System;

namespace QuameLor.Core.Logging
{
    /// <summary>
    /// This class is a common place where Event (or process) Log configuration can go.
    /// </summary>
    public static class EventLogConfig
    {
        /// <summary>
        /// Name of the log stream
        /// </summary>
        public const String LOG_NAME = "Application";
        /// <summary>
        /// Process-wide and not synchronized; it should be set once at startup, before anything is
        /// logged.
        /// </summary>
        private static String _source;

        /// <summary>
        /// Category numbers are written with each event; changing them changes how existing log
        /// viewers group the entries.
        /// </summary>
        public static class Category
        {
            public const Int32 MESSAGE = 1;
            public const Int32 WARNING = 2;
            public const Int32 ERROR = 3;
            public const Int32 EXCEPTION = 4;
            public const Int32 UNHANDLED_EXCEPTION = 5;
        }

        /// <summary>
        /// Event IDs 90 to 94 identify each kind of entry; they should stay distinct from the
        /// category values.
        /// </summary>
        public static class MessageID
        {
            public const Int32 MESSAGE = 90;
            public const Int32 WARNING = 91;
            public const Int32 ERROR = 92;
            public const Int32 EXCEPTION = 93;
            public const Int32 UNHANDLED_EXCEPTION = 94;
        }


        public static void SetSource(String source)
        {
            EventLogConfig._source = source;
        }

        public static String GetSource()
        {
            return EventLogConfig._source;
        }
    }
}
