/*
 * Runs a single-instance, message-mode named pipe server on its own background thread. It hands
 * each complete client message to the subscribed handlers and writes their reply back on the same
 * connection. StartOnBackground starts a loop that waits for a client, reads the request and
 * decrypts it if needed, awaits OnCommandReceived, then encrypts the response if needed and writes
 * it. The loop keeps serving one client until that client closes its end, then disconnects and
 * waits for the next one. After each reply the loop reads the flags set by DisposeAfterResponse,
 * DisconnectAfterResponse and Terminate, and Terminate also signals the event the loop waits on,
 * so it can stop while idle.
 */
using System;
using System.Diagnostics;
using System.IO.Pipes;
using System.Runtime;
using System.Security.AccessControl;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows.Forms;
using QuameLor.Core;
using QuameLor.Core.Logging;
using QuameLor.Core.Properties;

namespace QuameLor.Core.Pipes
{
    /// <summary>
    /// Holds at most one pipe instance, because the pipe is created with a maximum of one server
    /// instance; a second server started with the same name throws inside its loop, which then logs
    /// the error and ends.
    /// </summary>
    public class PipeServer
    {
        public static class ResponseStrings
        {
            public const string OK = "OK";
            public const string ERROR = "ERROR";
            public const string TIMEOUT = "TIMEOUT";
            public const string UNSUPPORTED = "UNSUPPORTED";
        }

        /// <summary>
        /// Size of each Read chunk; a longer message is collected over several reads until
        /// IsMessageComplete is true.
        /// </summary>
        private const int kMessageBufferSize = 256;
        
        protected readonly string mPipeName;
        /// <summary>
        /// Besides ending the loop after the next reply, this flag also stops the catch block from
        /// logging or showing errors, since exceptions are expected once disposal is under way.
        /// </summary>
        private bool mDispAfterResp = false;
        /// <summary>
        /// One-shot flag: the loop clears it after using it, so only one disconnect happens per
        /// call.
        /// </summary>
        private bool mDiscAfterResp = false;

        /// <summary>
        /// Second handle in the loop's WaitAny; as a manual-reset event it stays set, so every
        /// later wait also returns at once.
        /// </summary>
        private ManualResetEvent mTerminateEvent = new ManualResetEvent(false);

        private Thread mServerThread;
        private NamedPipeServerStream mPipe;
        private bool mQuietOnError;
        /// <summary>
        /// Values at or below 0.001 seconds turn the idle timer off.
        /// </summary>
        private double mMaxSecondsToWaitForFirstRequest;
        /// <summary>
        /// Counts requests passed to handlers; Interlocked is used because the timer callback reads
        /// it from another thread.
        /// </summary>
        private long mNumRequestsServed = 0;

        /// <summary>
        /// The handler receives the request text, already decrypted when Encrypt is on, and the
        /// client process id, which is 0 if the lookup failed; a null or empty result is sent as a
        /// single zero byte.
        /// </summary>
        public delegate Task<string> CommandReceivedHandler(string command, uint clientProcessId);
        public delegate void PipeServerDisposedListener();

        private CommandReceivedHandler mOnCmdRcvd;
        private PipeServerDisposedListener mOnDisposed;

        public bool Encrypt;

        private readonly string _pipeType = string.Empty;

        public PipeServer(string pipeName, string type)
        {
            Logger.Log("-PipeServer " + GetType().Name + "(" + type, Logger.Verbosity.DEFAULT);
            Util.CheckInitialized();

            mPipeName = pipeName;
            _pipeType = type;
        }

        public event CommandReceivedHandler OnCommandReceived
        {
            // Lock-free add: combines with a snapshot and swaps it in with CompareExchange; if
            // another thread changed the field meanwhile, the returned value differs from the
            // snapshot and the loop retries with it, so no subscription is lost.
            add
            {
                CommandReceivedHandler newEvent = mOnCmdRcvd;
                CommandReceivedHandler oldEvent;
                do
                {
                    oldEvent = newEvent;
                    CommandReceivedHandler newEvent2 = (CommandReceivedHandler)Delegate.Combine(oldEvent, value);
                    newEvent = System.Threading.Interlocked.CompareExchange(ref mOnCmdRcvd, newEvent2, oldEvent);
                }
                while ((object)newEvent != (object)oldEvent);
            }
            remove
            {
                CommandReceivedHandler newEvent = mOnCmdRcvd;
                CommandReceivedHandler oldEvent;
                do
                {
                    oldEvent = newEvent;
                    CommandReceivedHandler newEvent2 = (CommandReceivedHandler)Delegate.Remove(oldEvent, value);
                    newEvent = System.Threading.Interlocked.CompareExchange(ref mOnCmdRcvd, newEvent2, oldEvent);
                }
                while ((object)newEvent != (object)oldEvent);
            }
        }

        public event PipeServerDisposedListener OnDisposed
        {
            // Same compare-and-swap retry as OnCommandReceived, applied to the dispose listeners.
            add
            {
                PipeServerDisposedListener newEvent = mOnDisposed;
                PipeServerDisposedListener oldEvent;
                do
                {
                    oldEvent = newEvent;
                    PipeServerDisposedListener newEvent2 = (PipeServerDisposedListener)Delegate.Combine(oldEvent, value);
                    newEvent = System.Threading.Interlocked.CompareExchange(ref mOnDisposed, newEvent2, oldEvent);
                }
                while ((object)newEvent != (object)oldEvent);
            }
            remove
            {
                PipeServerDisposedListener newEvent = mOnDisposed;
                PipeServerDisposedListener oldEvent;
                do
                {
                    oldEvent = newEvent;
                    PipeServerDisposedListener newEvent2 = (PipeServerDisposedListener)Delegate.Remove(oldEvent, value);
                    newEvent = System.Threading.Interlocked.CompareExchange(ref mOnDisposed, newEvent2, oldEvent);
                }
                while ((object)newEvent != (object)oldEvent);
            }
        }
        
        /// <summary>
        /// Terminates the server after the next response is sent. Note thas this
        /// causes the server object to become unusable.
        /// </summary>
        public void DisposeAfterResponse()
        {
            Logger.Log("-PipeServer " + GetType().Name + ".DisposeAfterResponse() :: " + GetTypeStr() + " ...", Logger.Verbosity.DEFAULT);
            mDispAfterResp = true;
        }

        /// <summary>
        /// Disconnects the server after the next response is sent.
        /// </summary>
        public void DisconnectAfterResponse()
        {
            Logger.Log("-PipeServer " + GetType().Name + ".DisconnectAfterResponse() :: " + GetTypeStr() + " ...", Logger.Verbosity.DEFAULT);
            mDiscAfterResp = true;
        }

        /// <summary>
        /// Both options are stored before the thread starts, so the loop and the idle timer it
        /// creates see them.
        /// </summary>
        public void StartOnBackground(bool quietOnError = false, double maxSecondsToWaitForFirstRequest = 0.0)
        {
            mQuietOnError = quietOnError;
            mMaxSecondsToWaitForFirstRequest = maxSecondsToWaitForFirstRequest;
            ThreadStart runPipeServerBackground = new ThreadStart(runPipeServer);
            mServerThread = new Thread(runPipeServerBackground);
            mServerThread.SetApartmentState(ApartmentState.STA);
            mServerThread.IsBackground = true; // this allows the process to exit instantly even if the pipes are still running 
            mServerThread.Start();
        }

        private async void runPipeServer()
        {
            byte[] inBuffer = new byte[kMessageBufferSize];
            // GetMaxCharCount(256) bounds what one chunk can decode to, so GetChars never overruns
            // this array.
            char[] inChars = new char[Encoding.UTF8.GetMaxCharCount(kMessageBufferSize)];
            int read = 0;
            // A Decoder, unlike Encoding.GetString, keeps a multi-byte UTF-8 sequence split across
            // two 256-byte chunks and completes it on the next call.
            Decoder inputDecoder = Encoding.UTF8.GetDecoder();
            StringBuilder readMessage = new StringBuilder();
            uint clientPID = 0;
            Logger.Log("-PipeServer[" + this.GetType().Name + ".runPipeServer() :: " + GetTypeStr() + "] Starting", Logger.Verbosity.DEFAULT);
            try
            {
                // Every local account gets read/write access, while the deny rule for the network
                // SID refuses clients that connect over the network even though they are also in
                // the world group.
                var ps = new PipeSecurity();
                var psar = new PipeAccessRule(
                    new SecurityIdentifier(WellKnownSidType.WorldSid, null),
                    PipeAccessRights.ReadWrite, AccessControlType.Allow);
                ps.AddAccessRule(psar);
                var remoteDeny = new PipeAccessRule(
                    new SecurityIdentifier(WellKnownSidType.NetworkSid, null),
                    PipeAccessRights.FullControl, AccessControlType.Deny);
                ps.AddAccessRule(remoteDeny);

                // Message mode makes each client write arrive as a separate message, which the
                // read loop uses to find request boundaries; the asynchronous option backs
                // BeginWaitForConnection.
                mPipe = new NamedPipeServerStream(mPipeName,
                    PipeDirection.InOut, 1, PipeTransmissionMode.Message,
                    PipeOptions.Asynchronous, 2048, 2048, ps);
                GC.KeepAlive(mPipe.SafePipeHandle);

                // For example, 5.0 gives a 5000 ms interval; with AutoReset the timer fires every
                // 5 seconds, but the handler stops it only when nothing has been served yet, so
                // later ticks do nothing.
                if (mMaxSecondsToWaitForFirstRequest > 0.001)
                {
                    var timer = new System.Timers.Timer(mMaxSecondsToWaitForFirstRequest * 1000);
                    timer.AutoReset = true;
                    timer.Elapsed += EndOnZeroRequestsServed;
                    timer.Start();
                }
                while (true)
                {
                    var waiter = mPipe.BeginWaitForConnection(null, null);
                    // WaitAny returns the index of the handle that fired, and 1 means the
                    // terminate event was set before any client connected, so the loop exits
                    // without calling EndWaitForConnection.
                    if (WaitHandle.WaitAny(new WaitHandle[] { waiter.AsyncWaitHandle, mTerminateEvent }) == 1)
                    {
                        Logger.Log("-PipeServer[" + this.GetType().Name + ".runPipeServer() :: " + GetTypeStr() + "] Terminate event triggered", Logger.Verbosity.DEFAULT);
                        break;
                    }
                    mPipe.EndWaitForConnection(waiter);
                    clientPID = GetNamedPipeClientProcID();
                    string clientName = null;
                    // The client process may already have exited or the id may be 0, so any lookup
                    // error just leaves clientName null.
                    try { clientName = Process.GetProcessById((int)clientPID).ProcessName; } catch (Exception) { }
                    Logger.Log($"-PipeServer[runPipeServerBackground] Client[{clientPID}] {Util.StringValueOrNullStr(clientName)} connection received on {GetType().Name}[{GetTypeStr()}]", Logger.Verbosity.DEFAULT);
                    while (true)
                    {
                        do
                        {
                            // Read returns 0 once the client has closed its end; chunks are read
                            // until the current message is complete or the pipe returns 0.
                            read = mPipe.Read(inBuffer, 0, kMessageBufferSize);
                            if (read > 0)
                            {
                                var charsDecodedCount = inputDecoder.GetChars(inBuffer, 0, read, inChars, 0, false);
                                readMessage.Append(inChars, 0, charsDecodedCount);
                            }
                        }
                        while (read > 0 && mPipe.IsMessageComplete == false);
                        // Clears any partial byte sequence so it cannot run into the next message.
                        inputDecoder.Reset();

                        // With no handler subscribed, the message is dropped without a reply and
                        // is not counted.
                        if (read > 0 && mOnCmdRcvd != null)
                        {
                            // Counted before the handler runs, so the idle timer sees a request
                            // even while the handler is still awaiting.
                            long prevServedCount = System.Threading.Interlocked.Increment(ref mNumRequestsServed);
                            String response;
                            byte[] decrypted;
                            RetCodes retCode;
                            string readMessageStr = readMessage.ToString();
                            if (Encrypt)
                            {
                                // The received text is treated as an AES compound string and
                                // decrypted to UTF-8 bytes, which become the request text.
                                decrypted = Util.DecryptAESCompoundStringWithVersionDetection((CompoundString)readMessageStr, true, out retCode);
                                readMessageStr = Encoding.UTF8.GetString(decrypted);
                                Logger.DebugLog("Decrypted Request :: " + readMessageStr.Length + " chars");
                            }
                            // If the handler returns an unfinished task, this async void method
                            // returns and its thread ends; the rest of the loop then runs on a
                            // thread-pool thread, since the new thread has no synchronization
                            // context.
                            response = await mOnCmdRcvd.Invoke(readMessageStr, clientPID);
                            String outputWithTrailer = response;

                            if (!String.IsNullOrEmpty(outputWithTrailer))
                            {
                                if (Encrypt)
                                {
                                    // GetSecureRandom(150) returns 0 to 149, so the seed falls in
                                    // 2 to 151; for example, a random value of 1000 gives 1000 %
                                    // 150 = 100, so the seed is 102.
                                    var seed = 2 + GetSecureRandom(150);
                                    outputWithTrailer = Util.EncryptAESToCompoundString(Encoding.UTF8.GetBytes(outputWithTrailer), seed, out retCode);
                                    Logger.DebugLog("Encrypted Response :: " + outputWithTrailer);
                                }
                                else
                                {
                                    Logger.DebugLog("Raw Response :: " + outputWithTrailer);
                                }
                                byte[] outPipeMessage = Encoding.UTF8.GetBytes(outputWithTrailer);
                                try { mPipe.Write(outPipeMessage, 0, outPipeMessage.Length); } catch (Exception ex)
                                {
                                    Logger.Log("   Attempt to communicate error " + ex.GetType().Name + ": " + ex.Message + " caused");
                                }
                            }
                            else
                            {
                                // An empty reply still sends one zero byte, so a client waiting on
                                // a read gets a message; write errors here are ignored.
                                try{mPipe.WriteByte(0x00);}catch(Exception ex){}
                            }
                        }

                        readMessage.Clear();
                        // After each reply, a pending dispose or a one-shot disconnect leaves the
                        // message loop; otherwise a non-zero read means the same client may send
                        // again, and a zero read means it has gone.
                        if (mDispAfterResp)
                            Logger.Log(GetType().Name + " :: " + GetTypeStr() + " Disposing ...");
                        else if (mDiscAfterResp)
                        {
                            Logger.Log(GetType().Name + " :: " + GetTypeStr() + " Disconnecting ...");
                            mDiscAfterResp = false;
                        }
                        else if (read != 0)
                            continue;
                        break;
                    }

                    if (mPipe != null)
                    {
                        // Disconnecting frees the single instance so the next
                        // BeginWaitForConnection can accept a new client.
                        mPipe.Disconnect();
                        Logger.Log($"{GetType().Name}[{GetTypeStr()}] disconnected from client[{clientPID}]");
                    }

                    // Disposes the pipe and raises OnDisposed, then leaves the outer loop, which
                    // ends the server for good.
                    if (mDispAfterResp)
                    {
                        Dispose();
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions after a dispose was requested, such as a blocked Read failing because
                // Terminate disposed the pipe, are not logged. The error dialog is shown only when
                // mQuietOnError is set and the exception is not a PlatformNotSupportedException.
                if (!mDispAfterResp)
                {
                    Logger.Log($"{GetType().Name}[{GetTypeStr()}] got exception {ex}", Logger.Verbosity.DEFAULT);
                    if (mQuietOnError && !(ex is PlatformNotSupportedException))
                    {
                        var messageBroker = new DetailedMessageDlg(Properties.Resources.Error_Quadavik_Start,
                            Properties.Resources.Error, ex.ToString(), DetailedMessageDlg.DMButtons.OK, MessageBoxIcon.Error);

                        var result = messageBroker.ShowDialog(null, true, default(DetailedMessageDlg.DMDefaultButton?));
                    }
                }
            }
        }

        /// <summary>
        /// Takes a 32-bit cryptographic random value modulo maxValue, giving 0 to maxValue - 1;
        /// maxValue 0 throws DivideByZeroException.
        /// </summary>
        internal static int GetSecureRandom(int maxValue)
        {
            using (var rng = new RNGCryptoServiceProvider())
            {
                var bytes = new byte[4];
                rng.GetBytes(bytes);
                return (int)(BitConverter.ToUInt32(bytes, 0) % (uint)maxValue);
            }
        }

        /// <summary>
        /// Runs on a timer thread with the timer as sender; it stops the server only if no request
        /// has been counted yet.
        /// </summary>
        private void EndOnZeroRequestsServed(Object stateInfo, ElapsedEventArgs e)
        {
            if (System.Threading.Interlocked.Read(ref mNumRequestsServed) == 0)
            {
                Logger.Log("Terminating because no requests have been served]...");
                Terminate();
                (stateInfo as System.Timers.Timer)?.Stop();
            }
        }

        /// <summary>
        /// The order matters: it disconnects a connected client, sets the dispose flag so the loop
        /// and catch block treat the shutdown as intended, signals the event to wake an idle
        /// WaitAny, aborts the thread and disposes the pipe. Any exception is logged and not
        /// rethrown.
        /// </summary>
        public void Terminate()
        {
            string name = GetType().Name;
            try
            {
                if (mPipe != null && mPipe.IsConnected)
                {
                    Logger.Log($"PipeServer {GetType().Name}[{GetTypeStr()}] disconnecting from client ...");
                    mPipe?.Disconnect();
                }
                mDispAfterResp = true;
                Logger.Log($"PipeServer {GetType().Name}[{GetTypeStr()}] triggering terminate event...");
                mTerminateEvent?.Set();
                mServerThread?.Abort();
                Dispose();
            }
            catch (Exception ex)
            {
                Logger.Log($"Exception during termination of {GetType().Name}[{GetTypeStr()}]:\n{ex}");
            }
        }

        /// <summary>
        /// OnDisposed is raised only after a pipe has been created; because mPipe is kept after
        /// disposal, each later call disposes it again and raises OnDisposed again.
        /// </summary>
        public void Dispose()
        {
            if (mPipe != null)
            {
                Logger.Log($"{GetType().Name}[{GetTypeStr()}] disposing ...");
                mPipe.Dispose();
                mOnDisposed?.Invoke();
            }
        }
        
        public string GetTypeStr()
        {
            return _pipeType;
        }

        /// <summary>
        /// Asks Windows for the client process id through the pipe handle, and returns 0 when there
        /// is no pipe, the call fails, or it throws, for example on a disposed pipe.
        /// </summary>
        public UInt32 GetNamedPipeClientProcID()
        {
            try
            {
                if (mPipe != null)
                {
                    UInt32 pid;
                    if (Native.GetNamedPipeClientProcessId(mPipe.SafePipeHandle.DangerousGetHandle(), out pid))
                        return pid;
                }
            }
            catch (Exception ex) { }
            return 0;
        }

        /// <summary>
        /// True only for the three failure strings, compared exactly and case-sensitively; OK, null
        /// and any other text give false.
        /// </summary>
        public static bool IsFailure(string respStr)
        {
            return ResponseStrings.ERROR.Equals(respStr) ||
                ResponseStrings.TIMEOUT.Equals(respStr) ||
                ResponseStrings.UNSUPPORTED.Equals(respStr);
        }
    }
}
