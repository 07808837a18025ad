namespace QuameLor.Core.Logging
{
  using System;
  using System.Collections.Generic;
  using System.Security.Principal;
  using System.IO;
  using System.Runtime.InteropServices;
  using QuameLor.Core.ClassExtensions;
    using System.Text;

  public class Logger
  {
        private const string sDFLT_LOG_FILENAME = "LTDSigner.log";


    private static string USER_DESKTOP_PATH;

        public enum Verbosity
        {
            /// <summary>
            /// Used for standard / recommended log level.
            /// </summary>
            DEFAULT,
            /// <summary>
            /// Output additional details for detailed logging use.
            /// </summary>
            VERBOSE,
            /// <summary>
            /// The names callers use for the two levels above.
            /// </summary>
            Info = DEFAULT,
            INFO = DEFAULT,
            NORMAL = DEFAULT,
            Basic = DEFAULT,
            FunctionHeader = DEFAULT,
            Debug = VERBOSE,
            DEBUG = VERBOSE,
            ALL = VERBOSE,
        };

        public class Options
        {
            public string LogFilePath;
            public string AppTag;
        };

        public enum PreLogBufferOutputType
        {
            BeforeFirstFileRecord,
            AfterFirstFileRecord,
            /// <summary>
            /// The buffer is written both before and after the first file record.
            /// </summary>
            Both,
        }
        private static PreLogBufferOutputType mPreLogBufferOutputType;

        public static string LogFile = null;
        private static bool LoggingIsEnabled = false;
        private static string desiredLogFileName = null;
        private static System.Text.StringBuilder preLogBuffer = null;
        private static int currentPID = -1;
        private static string appTag = string.Empty;
        private static readonly object _lockLogToThreadIndentation = new object();
        private static Dictionary<int, string> _logThreadIndentations = null;
        private static readonly object _lockWriteToLog = new object();

        public static Verbosity CurrentVerbosity = Verbosity.DEFAULT;

        /// <summary>
        /// A string buffer to hold several lines of the log file before writing them to disk.
        /// It is used when immediate writing can not be executed and it must be postponed to
        /// the moment the right log file and access rights are obtained.
        /// </summary>
        private static readonly ForgettingStringBuilder buffer_ = new ForgettingStringBuilder(256);

        public static bool LogEnabled
        {
            get { return RegistrySettings.LogEnabled; }
        }

        /// <summary>
        /// Initializes the pre-log buffer. This buffer will hold log messages generated before the log file location and name are known and before
        /// the access rights for writing in the log file are obtained.
        /// </summary>
        public static void InitPreLogBuffer(PreLogBufferOutputType outputType = PreLogBufferOutputType.BeforeFirstFileRecord)
        {
            preLogBuffer = new System.Text.StringBuilder();
            mPreLogBufferOutputType = outputType;
            initLogThreadIndentations();
        }

        private static void initLogThreadIndentations()
        {
            if (_logThreadIndentations != null)
                return; // already initialized

            _logThreadIndentations = new Dictionary<int, string> {
                { 1, string.Empty } // the main thread indentation
            };
        }

        /// <summary>
        /// Initialiases the logger (if not already initialised).
        /// </summary>
        /// <param name="desiredLogFileName">The suggested log file name. It will be used if a custom logging directory was registered. If no custom dir is used, a log file with this name will be created on the Windows desktop.</param>
        /// <param name="processID">A string identificating the instance of the agent software that initiated the logger initialisation.</param>
        /// <param name="AppTag">The application tag.</param>
        /// <param name="allowCustomLogFile">if set to <c>true</c>, custom log files are checked for existence in the registry using <see cref="RegistrySettings.ReadCustomLogFile()"/>.</param>
        public static void InitLogging(string desiredLogFileName, int processID, string AppTag = null, bool allowCustomLogFile = true)
        {
            Util.CheckInitialized();
            currentPID = processID;
            appTag = Util.StringOrEmpty(AppTag);
            Logger.desiredLogFileName = desiredLogFileName;

            initLogThreadIndentations();

            // If already initialised, do nothing.
            if (LoggingIsEnabled)
            {
                return;
            }
            // If logging was not requested in the settings, stop.
            if (!RegistrySettings.LogEnabled)
            {
                // Logging is off in the settings, so the pre-log buffer is discarded. Setting it
                // to null also makes Log return early from now on, because Log needs either a
                // buffer or LogEnabled.
                if(preLogBuffer != null)
                {
                    preLogBuffer = preLogBuffer.Clear();
                    preLogBuffer = null;
                }
                return;
            }

            // Do we have a custom log file in the settings?
            string possibleLogFile = allowCustomLogFile ? RegistrySettings.ReadCustomLogFile() : null;
            if (!string.IsNullOrWhiteSpace(possibleLogFile))
            {
                // This Log call and the ones below cannot reach a file yet, because
                // LoggingIsEnabled is still false; they land in the pre-log buffer, if one exists.
                Log(string.Concat("Log file location was before...: [", possibleLogFile, "]"));

                // First account for environment variables.
                string pathWithExpandedEnvVaribles = Environment.ExpandEnvironmentVariables(possibleLogFile);
                // The expanded path is only used when it differs from the original, ignoring case,
                // so an unchanged path keeps its exact casing.
                if (!possibleLogFile.EqualsIgnoreCase(pathWithExpandedEnvVaribles))
                {
                    Log(string.Concat("Before env variables: [", pathWithExpandedEnvVaribles, "]"));
                    possibleLogFile = pathWithExpandedEnvVaribles;
                }

                try
                {
                    // A separator followed by a name containing a dot is treated as a file;
                    // anything else is treated as a folder. For example, "C:\logs\a.log" creates
                    // "C:\logs", while "C:\logs\run" creates that folder and appends the default
                    // or desired file name.
                    int lastBacklash = possibleLogFile.LastIndexOf('\\');

                    //The path must start from '\\' or (-1)
                    if (lastBacklash != -1) //any folder path: 'folder\foo.txt' or 'C:\foo.txt'
                    {
                        if(possibleLogFile.Substring(lastBacklash+1).Contains("."))
                        {
                            Log("Requested custom log file, trying to create parent directory...");
                            Directory.CreateDirectory( possibleLogFile.Substring(0, lastBacklash));
                        }
                        else // path ends with a backslash
                        {
                            Log("Requested custom log folder, trying to create it...");
                            DirectoryInfo d = Directory.CreateDirectory(possibleLogFile);
                            possibleLogFile = Path.Combine(possibleLogFile, string.IsNullOrEmpty(desiredLogFileName) ? sDFLT_LOG_FILENAME : desiredLogFileName);
                            Log(string.Concat("Was a folder, now log file specified: [", possibleLogFile, "]"));
                        }
                    }
                    else if (possibleLogFile.EndsWith(":")) //path alone: 'C:' or just 'foo.exe'
                    {
                        possibleLogFile += '\\' + (string.IsNullOrEmpty(desiredLogFileName) ? sDFLT_LOG_FILENAME : desiredLogFileName);
                        Log(string.Concat("Was a root path, now log file specified: [", possibleLogFile, "]"));
                    }
                }
                catch (Exception ex)
                {
                    Log(string.Format("Exception occured while trying to create directory of custom log file path : [{0}]", ex));
                    // Clearing the path makes the check below skip the custom location and fall
                    // through to FindLogFile.
                    possibleLogFile = null;
                }
            }
            else
            {
                // Set the default path to the desktop of the user
                USER_DESKTOP_PATH = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                // The opening bracket in this message has no closing bracket.
                Log(string.Concat("No custom log pathname defined, using user desktop: [", USER_DESKTOP_PATH));
            }

            // Check the pathname received from the custom setting.
            // If it continues, then custom log is in the right place, we can write it there and forget for now.
            if (!string.IsNullOrWhiteSpace(possibleLogFile) && tryOpenLogFile(possibleLogFile, true))
            {
                LogFile = possibleLogFile;
                // Rotation runs before LoggingIsEnabled is set, so its own messages still go to
                // the pre-log buffer rather than the file being rotated.
                systemLogRotation();
                LoggingIsEnabled = true;
                return;
            }

            // O.K. we don't have custom log file set or available, let's try to find
            // some suitable  log file (this is typically case when we don't have access to the previously registered custom file).
            // For example, the agent can be run as a scheduled task, the task runs as SYSTEM. And we have registered custom log file
            // with directory only having HKLM permissions (like Common Files, or such)
            if (FindLogFile())
            {
                systemLogRotation();
                LoggingIsEnabled = true;
                return;
            }

            Log("NO SUITABLE LOG FILE FOUND !");
        }

        /// <summary>
        /// Attempts to find a log file location, according to priority defined in the product contract.
        /// In general, either custom log file is in the right place (we can open it), or we write in the default place...
        /// </summary>
        /// <returns>True, to indicate that a suitable log file was found; false otherwise.</returns>
        public static bool FindLogFile()
        {
            Util.CheckInitialized();

            // The default log filename could have been already obtained by another (the first)
            // call of this method. In that case we already know where the file is...
            if (!String.IsNullOrEmpty(LogFile))
            {
                if (File.Exists(LogFile))
                {
                    // Good news - we can get this value right but unfortunately, we can not
                    // say whether the log file is available for writing.
                    return true;
                }
            }

            // Create the log file name (more convenient to work with string name than a stream).
            // This variable appears to be set by InitLogging method, before this method is called,
            // e.g. its best to be called through InitLogging.
            string logFileP = string.IsNullOrWhiteSpace(desiredLogFileName) ? sDFLT_LOG_FILENAME : desiredLogFileName;

            string candidateName_HomeFolder_NoExe = null;
            string candidateName_HomeFolder_WithExe = null;

            // The HOME folder of the user (the process)
            var homeFolder = Util.GetHomeFolder(null, null);
            if (homeFolder != null)
            {
                candidateName_HomeFolder_NoExe = Path.Combine(homeFolder, logFileP);
                candidateName_HomeFolder_WithExe = candidateName_HomeFolder_NoExe + ".exe";
            }

            // The desktop path is cached in a static field; the InitLogging branch that has no
            // custom file may already have set it.
            if (string.IsNullOrEmpty(USER_DESKTOP_PATH))
                USER_DESKTOP_PATH = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);

            // There is no solution, use default directory - desktop.
            string candidateName_Desktop = USER_DESKTOP_PATH + @"\" + logFileP;
            string candidateName_Desktop_WithExe = candidateName_Desktop + ".exe";

            if (tryOpenLogFile(candidateName_HomeFolder_NoExe, true))
            {
                LogFile = candidateName_HomeFolder_NoExe;
            }
            else if (tryOpenLogFile(candidateName_HomeFolder_WithExe, false))
            {
                LogFile = candidateName_HomeFolder_WithExe;
            }
            else if (tryOpenLogFile(candidateName_Desktop, true))
            {
                LogFile = candidateName_Desktop;
            }
            else if (tryOpenLogFile(candidateName_Desktop_WithExe, false))
            {
                LogFile = candidateName_Desktop_WithExe;
            }
            else
            {
                // No writable log file found
                return false;
            }

            // Finally, this condition is satisfied only if one of assignments above
            // was previously performed.
            return true;
        }

        /// <summary>
        /// Tries to open a log file for appending. Assumes parent directory of log file path exists.
        /// </summary>
        /// <param name="logFilePath">The log file path.</param>
        /// <param name="createIfMissing">if set to <c>true</c> it tries to create the file if not existing.</param>
        /// <returns>True, if log file was successfully opened or created, false otherwise.</returns>
        private static bool tryOpenLogFile(string logFilePath, bool createIfMissing)
        {
            // Null or empty paths, such as home-folder candidates when no home folder was found,
            // count as a failed open rather than throwing.
            if (string.IsNullOrEmpty(logFilePath))
                return false;

            try
            {
                FileStream stream = null;
                // If createIfMissing is false and the file is missing, FileMode.Open throws, and
                // the catch below reports failure.
                if (!File.Exists(logFilePath) && createIfMissing)
                {
                    Log("Log file [" + logFilePath + "] doesn't exist, trying to create it ... ");
                    stream = new FileStream(logFilePath, FileMode.Create, FileAccess.Write);
                }
                else
                {
                    Log("Verified that log file [" + logFilePath + "] exists. Trying to open it for append");
                    stream = new FileStream(logFilePath, FileMode.Open, FileAccess.Write);
                }


                if (stream != null)
                {
                    Log("Log file access check succeeded, wrinting empty line to the log.");
                    string emptyLine = Environment.NewLine;
                    var newFilePos = stream.Seek(0, SeekOrigin.End); // seek to end
                    // The byte count is the string's char length. This is correct here only
                    // because a newline is plain ASCII in UTF-8.
                    stream.Write(System.Text.Encoding.UTF8.GetBytes(emptyLine), 0, emptyLine.Length);
                    // This reads the registry setting, not LoggingIsEnabled. The probe newline is
                    // removed again only when logging is switched off in the settings.
                    if (!LogEnabled)
                    {
                        // This is a trick to clear the file only if no log file existed before
                        // the logger was initialised for this processing. If this code is reached, some
                        // log file exists.
                        // If it existed before initialisation completed due to some exception on that very early stage,
                        // logging would be started above because logging is requested in the settings, and there already was
                        // a log file. If this was not the case, the code would be not har to this part and LogEnabled would
                        // return false; that means this is the first entry since initialization was completed successfully.
                        // In the case where logging is requested and log file did not exist before, we need this code
                        // to clear the log buffer and overwrite it with the first attempt - which might have cause a failure, 
                        // making the code reach the initialisation part. We don't want to have that buffered first attempt
                        // repeatedly each session, so we clear the file...
                        // But we only clean the file if nothing was found there before the logging was started...
                        try
                        {
                            stream.SetLength(stream.Length - emptyLine.Length); //clear the log
                        }
                        catch (Exception) { }
                    }

                    stream.Close();
                    stream.Dispose();
                    Log("Log file created successfully.");
                }
                Log("Log file saved as [" + logFilePath + "].");
                // Reaching this line means both the open and the write succeeded; any exception
                // above lands in the catch and returns false.
                return true;
            }
            catch (Exception ex)
            {
                Log(string.Format("Can not open log file : [{0}]", ex));
                return false;
            }
        }

        /// <summary>
        /// Creates a log message, including its header, which typically includes the origin what produced it
        /// (system or task child) timestamp and thread ID
        /// </summary>
        /// <remarks>Message header can be extended in the future, for example to display the window title of
        /// the process, pid, tid, task authentication information, etc...</remarks>
        /// <param name="message">String to be the text of the log recod.</param>
        /// <returns>String to be appended to log file.</returns>
        public static string CreateLogMessage(string message)
        {
            int myTid = Util.GetCurrentManagedThreadId();
            
            string indentationString = string.Empty; // no indentation
            if (_logThreadIndentations != null)
            {
                // A thread that has no entry of its own borrows the main thread's indentation,
                // where the main thread is managed id 1. The dictionary is read here without
                // _lockLogToThreadIndentation, while Indent and Unindent write to it under that
                // lock.
                if (!_logThreadIndentations.TryGetValue(myTid, out indentationString))
                {
                    if (myTid > 1)
                    {
                        // try the main thread
                        _logThreadIndentations.TryGetValue(1, out indentationString);
                    }
                }
            }

            return string.Format(@"[{0}][{1}.{2}{3}] {4}{5}",
                DateTime.Now, myTid, currentPID, string.IsNullOrEmpty(appTag) ? string.Empty
                : " " + appTag, indentationString, message);
        }

        /// <summary>
        /// Appends a string to log file. The pathname of the log file must have been determined already.
        /// If the log file was available already and the <c>preLogBuffer</c> (which holds all messages
        /// during program initialization) is not empty, then the buffer content is flushed to the log, as well.
        /// </summary>
        /// <param name="logMessage">The string to be logged.</param>
        /// <param name="addNewLine">When true, new line character is appended to the log line (as if Console.WriteLine was used). False will do a Console.Write instead.</param>
        public static void AppendToLog(string logMessage, bool addNewLine = true)
        {
            if (LoggingIsEnabled)
            {
                if (File.Exists(LogFile))
                {
                    try
                    {
                        using (StreamWriter w = File.AppendText(LogFile))
                        {
                            // The pre-log buffer is written before or after the first real line, or
                            // both before and after it with Both, as chosen in InitPreLogBuffer; the
                            // last of these flushes sets it to null, so it is not written again later.
                            if (mPreLogBufferOutputType != PreLogBufferOutputType.AfterFirstFileRecord)
                            {
                                // Flush the pre-log buffer if it is still active
                                flushPreLogBuffer(w, mPreLogBufferOutputType != PreLogBufferOutputType.Both);
                            }

                            // Flush content of buffer (containing lines that were to be written to log file when the buffer was open because the log file was not determined yet).
                            if (!buffer_.IsEmpty)
                            {
                                try
                                {
                                    // Lines that failed to be written earlier are written before
                                    // the current message, so the file keeps its chronological
                                    // order.
                                    w.WriteLine(buffer_.ToString());
                                    buffer_.Clear();
                                }
                                catch (Exception) { }
                            }

                            if (addNewLine)
                                w.WriteLine(logMessage);
                            else
                                w.Write(logMessage);

                            if (mPreLogBufferOutputType != PreLogBufferOutputType.BeforeFirstFileRecord)
                            {
                                // Flush the pre-log buffer if it is still active
                                flushPreLogBuffer(w);
                            }
                        }
                    }
                    catch (Exception)
                    {
                        // Append the line to buffer ... to be written later when  log can be written
                        // This would typically happen when the log file is opened for read by another program...
                        // (We are delayed because we attempt to continue in operation and don't want to delay
                        // whole process processing for the details of logging algorithm.)
                        if (addNewLine)
                            buffer_.AppendLine(@"AppendToLog(2) !!!: " + logMessage);
                        else
                            buffer_.Append(@"AppendToLog(2) !!!: " + logMessage);
                    }
                    // Once the file is in use, messages never fall back to the pre-log buffer. If
                    // the file has disappeared, the code below runs and buffers the message there
                    // instead.
                    return;
                }
            }
            
            if (preLogBuffer != null)
            {
                // Buffering stops once the pre-log buffer holds 1 MiB (1,048,576 chars); any
                // further early messages are dropped silently.
                if (preLogBuffer.Length < 1024 * 1024)
                {
                    if (addNewLine)
                        preLogBuffer.AppendLine(logMessage);
                    else
                        preLogBuffer.Append(logMessage);
                }
            }
        }

        public static void SetCurrentThreadIndentation(int amount)
        {
            if (_logThreadIndentations == null)
                return;

            string indentation = string.Empty;
            // A negative amount sets an empty indentation.
            for (int i = 0; i < Math.Max(0, amount); i++)
            {
                indentation += " ";
            }

            lock (_lockLogToThreadIndentation)
            {
                _logThreadIndentations[Util.GetCurrentManagedThreadId()] = indentation;
            }
        }

        public static int GetCurrentThreadIndentation()
        {
            return GetIndentation(Util.GetCurrentManagedThreadId());
        }

        public static int GetIndentation(int threadId)
        {
            lock (_lockLogToThreadIndentation)
            {
                if (_logThreadIndentations != null)
                {
                    string indentation;
                    if (_logThreadIndentations.TryGetValue(threadId, out indentation))
                        return indentation.Length;
                }

                return 0;
            }
        }

        private static void flushPreLogBuffer(StreamWriter w, bool clear = true)
        {
            if (preLogBuffer != null && preLogBuffer.Length > 0)
            {
                w.WriteLine(@"FLUSHING PRE-FILE LOG BUFFER");
                w.Write(preLogBuffer.ToString());
                w.WriteLine(@"FLUSHED PRE-FILE LOG BUFFER");
                if (!clear)
                    return;
                // The buffer is nulled after flushing. From then on Log depends on LogEnabled
                // alone, and AppendToLog's fallback buffering is off.
                preLogBuffer = preLogBuffer.Clear();
                preLogBuffer = null;
            }
        }

        /// <summary>
        /// Logs string to the log file, in which case it is timestamped and marked with PID and thread ID.
        /// The log verbosity level of the message can be specified. The log verbosity level is compared
        /// to the currently set <see cref="CurrentVerbosity"/> and if the levels do not allow, the message is skipped altogether.
        /// Any exceptions that occur while writing to log file are ignored and may result in log file issues later.
        /// </summary>
        /// <param name="message">The message to log.</param>
        /// <param name="messageVerbosityLevel">The message verbosity level (<see cref="Verbosity.DEFAULT"/> by default).</param>
        public static void Log(string message, Verbosity messageVerbosityLevel = Verbosity.DEFAULT)
        {
            if (string.IsNullOrEmpty(message))
                return;

            // Write to log file only if log file must be used (LogEnabled) or the pre-log buffer is initialised
            if (preLogBuffer == null && !LogEnabled)
                return;

            // VERBOSE is greater than DEFAULT, so with CurrentVerbosity set to DEFAULT, VERBOSE
            // messages are skipped.
            if (messageVerbosityLevel > CurrentVerbosity)
                return;

            try
            {
                // The lock serialises whole append operations, including flushing the two buffers,
                // across threads in this process only.
                lock (_lockWriteToLog)
                {
                    AppendToLog(CreateLogMessage(message));
                }
            }
            catch (Exception)
            {
                // Ignore exceptions in writing log messages...hmm, that might complicate the logging if at certain
                // moment we are not able to write to the log file, but will be able later on...
            }
        }

        /// <summary>
        /// If condition is true, logs string to the log file, in which case it is timestamped and marked with PID and thread ID.
        /// The log verbosity level of the message can be specified. The log verbosity level is compared
        /// to the currently set <see cref="CurrentVerbosity"/> and if the levels do not allow, the message is skipped altogether.
        /// </summary>
        /// <param name="condition">Logging only happens if this condition is true.</param>
        /// <param name="message">The message to log.</param>
        /// <param name="messageVerbosityLevel">The message verbosity level (<see cref="Verbosity.DEFAULT"/> by default).</param>
        public static void LogIf(bool condition, string message, Verbosity messageVerbosityLevel = Verbosity.DEFAULT)
        {
            if (!condition)
                return;

            Log(message, messageVerbosityLevel);
        }

        /// <summary>
        /// If condition is true, logs string to the log file, in which case it is timestamped and marked with PID and thread ID.
        /// The log verbosity level of the message can be specified. The log verbosity level is compared
        /// to the currently set <see cref="CurrentVerbosity"/> and if the levels do not allow, the message is skipped altogether.
        /// </summary>
        /// <param name="predicate">Logging only happens if this condition is true.</param>
        /// <param name="message">The message to log.</param>
        /// <param name="messageVerbosityLevel">The message verbosity level (<see cref="Verbosity.DEFAULT"/> by default).</param>
        public static void LogIf(Func<bool> predicate, string message, Verbosity messageVerbosityLevel = Verbosity.DEFAULT)
        {
            if (!predicate())
                return;

            Log(message, messageVerbosityLevel);
        }

        /// <summary>
        /// Does nothing.
        /// </summary>
        /// <param name="message">The message.</param>
        public static void DebugLog(string message)
        {
        }

        private static void systemLogRotation()
        {
            // The size limit is read from the caller's HKCU. A missing value maps to -1 and means
            // 5 MB. Values outside 1 to 30 also fall back to 5 MB. The largest limit, 30 * 1024 *
            // 1024, fits in an int.
            int maxLogSizingMBytes;
            const int sDFLT_ROTATION_SIZE_MBYTES = 5;

            // try read the configured log size
            int configuredMaxLogMBytes = (int)Util.Registry_GetValue_Safe(Util.GetCallerHKCU(),
                                             RegistrySettings.PROP__LogFileSizeMBytes, -1, false);
            if (configuredMaxLogMBytes == -1)
            {
                maxLogSizingMBytes = sDFLT_ROTATION_SIZE_MBYTES; // was not found, use deafult
            }
            else if (configuredMaxLogMBytes < 1 || configuredMaxLogMBytes > 30)
            {
                Log(String.Format(@"Log file size rotation: invalid configured value [{0}] using default size:[{1}] MB ",
                    configuredMaxLogMBytes, sDFLT_ROTATION_SIZE_MBYTES));
                maxLogSizingMBytes = sDFLT_ROTATION_SIZE_MBYTES;
            }
            else // our config is ok, use it
            {
                Log("Log file size rotation limit : " + configuredMaxLogMBytes);
                maxLogSizingMBytes = configuredMaxLogMBytes;
            }

            try
            {
                if (!File.Exists(LogFile))
                {
                    return; // nothing to do yet.
                }

                var fileInfo = new FileInfo(LogFile);
                // Rotation happens once the file reaches the limit. For example, with the default
                // of 5, a file of 5,242,880 bytes or more is rotated.
                if (fileInfo.Length < (maxLogSizingMBytes * 1024 * 1024))
                {
                    return; // it's fine no need to rotate.
                }

                // The note is written before the copy, so it ends up both as the last line of the
                // .old file and nowhere in the new file, which is emptied just below.
                using (StreamWriter w = File.AppendText(LogFile))
                {
                    w.WriteLine(@"LOG ROTATED. Previous file renamed to : " + Util.ExtractFileName(LogFile, true) + @".old");
                    w.Flush(); // important! Console.WriteLine("flush") does not do that implicitly in C#
                }

                // Only one generation is kept: any previous .old file is overwritten.
                File.Copy(LogFile, LogFile+".old", true);
                File.WriteAllText(LogFile, string.Empty);
            }
            catch (Exception ex)
            {
                Log("Log file size rotation failed: " + ex.ToString());
            }
        }

        /// <summary>
        /// This method is marked obsolete and is never called in this file.
        /// </summary>
        [Obsolete]
        private static void doLogFileRotation()
        {
            // If we are really working with a log file, check its size.
            // It will be rotated when it is too large. Simple solution.
            FileStream inputFile = null;
            MemoryStream memBuffer = null;
            long bytes10mb = 10 * 1024 * 1024;

            try
            {
                if (!File.Exists(LogFile))
                {
                    return;
                }

                var fileInfo = new FileInfo(LogFile);
                if (fileInfo.Length < bytes10mb)
                {
                    return;
                }

                inputFile = new FileStream(LogFile, FileMode.Open, FileAccess.Read);
                memBuffer = new MemoryStream(1048576);
                long movedpos = inputFile.Seek(-1048576, SeekOrigin.End);

                //init read:
                int someb;
                do
                {
                    someb = inputFile.ReadByte();
                } while (someb != 0x0D);

                byte[] buffer = new byte[102400];

                //main read and buffer
                while ((someb = inputFile.Read(buffer, 0, 102400)) > 0)
                {
                    memBuffer.Write(buffer, 0, someb);
                }

                inputFile.Close();
                inputFile.Dispose();

                inputFile = new FileStream(LogFile, FileMode.Create, FileAccess.Write);
                memBuffer.Position = 0;
                memBuffer.WriteTo(inputFile);
                inputFile.Flush();
            }
            catch (Exception) { }
            finally
            {
                if (inputFile != null)
                {
                    inputFile.Close();
                    inputFile.Dispose();
                    inputFile = null;
                }

                if (memBuffer != null)
                {
                    memBuffer.Close();
                    memBuffer.Dispose();
                    memBuffer = null;
                }
            }
        }

        /// <summary>
        /// Indents the logging thread using the specified amount.
        /// </summary>
        /// <param name="amount">The amount.</param>
        public static void Indent(int amount = 1)
        {
            // A negative amount indents the other way: Indent(-3) behaves like Unindent(3).
            if (amount < 0)
            {
                Unindent(Math.Abs(amount));
                return;
            }

            if (amount == 0)
                return;

            if (_logThreadIndentations == null)
                return;

            lock (_lockLogToThreadIndentation)
            {
                string indentation = string.Empty;
                int tid = Util.GetCurrentManagedThreadId();
                
                // A thread without its own entry starts from the main thread's indentation and
                // then stores its own copy of that value.
                if (!_logThreadIndentations.TryGetValue(tid, out indentation))
                {
                    if (tid != 1)
                        _logThreadIndentations.TryGetValue(1, out indentation);
                }

                for (int i = 0; i < Math.Max(1, amount); i++ )
                {
                    indentation += " ";
                }
                _logThreadIndentations[tid] = indentation;
            }
        }

        /// <summary>
        /// Indents the logging thread using the specified amount, provided about if condition is true.
        /// </summary>
        public static void IndentIf(bool condition, int amount = 1)
        {
            if (!condition)
                return;

            Indent(amount);
        }

        /// <summary>
        /// Unindents the logging thread using the specified amount.
        /// </summary>
        /// <param name="amount">The amount.</param>
        public static void Unindent(int amount = 1)
        {
            // A negative amount becomes Math.Max(1, amount), which is 1, so it removes a single
            // space. A thread that has no entry is left unchanged.
            if (amount == 0)
                return;

            if (_logThreadIndentations == null)
                return;

            lock (_lockLogToThreadIndentation)
            {
                string indentation = string.Empty;
                int tid = Util.GetCurrentManagedThreadId();

                if (!_logThreadIndentations.TryGetValue(tid, out indentation))
                    return;

                int length = Math.Max(1, amount);

                // The indentation never goes below empty; removing more spaces than are present
                // gives an empty string.
                if (indentation.Length <= length)
                    indentation = "";
                else
                    indentation = indentation.Substring(0, indentation.Length - length);
                
                _logThreadIndentations[tid] = indentation;
            }
        }

        /// <summary>
        /// Unindents the logging thread using the specified amount, provided if condition is true.
        /// </summary>
        public static void UnindentIf(bool condition, int amount = 1)
        {
            if (!condition)
                return;

            Unindent(amount);
        }

        /// <summary>
        /// Disables logging. Only advised when the application is in shutdown procedures!
        /// </summary>
        public static void Disable()
        {
            Logger.LogFile = null;
            LoggingIsEnabled = false;
        }

        /// <summary>
        /// Logs the details of an exception.
        /// </summary>
        /// <param name="ex">The ex.</param>
        public static void LogExceptionDetails(Exception ex)
        {
            // The HRESULT is printed in lowercase hexadecimal. Only the first level of inner
            // exception gets its own HRESULT line; deeper levels appear only inside ToString().
            Log(string.Format("\r\n** HRESULT: 0x{0:x}. Extended error information:\r\n {1}\r\n",
                Marshal.GetHRForException(ex),
                ex.ToString()));

            if (ex.InnerException == null)
                Log("\r\n** Inner Exception was null.\r\n");
            else
                Log(string.Format("\r\n** HRESULT: 0x{0:x}. Extended error information for inner exception:\r\n {1}\r\n",
                Marshal.GetHRForException(ex.InnerException),
                ex.InnerException.ToString()));
        }
    }
}
