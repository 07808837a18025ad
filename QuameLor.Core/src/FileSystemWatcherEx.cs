/*
 * Watches one file for last-write changes and raises ChangeComplete once writing has settled and
 * the file can be opened exclusively. Each Changed event cancels any pending check and starts a
 * new one under a lock, so a burst of writes produces one notification after the last write.
 * Events stay off until WatchForFileChanges is called, and IgnoreFileChanges turns them off again.
 */
using QuameLor.Core.Logging;
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace QuameLor.Core
{
    public class FileSystemWatcherEx : FileSystemWatcher
    {
        private const int DEFAULT_CHANGE_COMPLETE_DELAY = 500;
        private readonly string _filePath;
        private CancellationTokenSource _changeCheckCts;
        private readonly int _changcheckDelay = DEFAULT_CHANGE_COMPLETE_DELAY;
        private readonly object _changeCheckLock = new object();
        public delegate void ChangedCompleteDelegate();
        public event ChangedCompleteDelegate ChangeComplete;

        /// <summary>
        /// The base watcher takes the directory as its path and the file name as its filter. A
        /// delay of zero or less keeps the 500 ms default.
        /// </summary>
        public FileSystemWatcherEx(string filePath, int changeCompleteDelay = DEFAULT_CHANGE_COMPLETE_DELAY) : base(Util.ExtractPath(filePath), Util.ExtractFileName(filePath))
        {
            _filePath = filePath;
            IncludeSubdirectories = false;
            NotifyFilter = NotifyFilters.LastWrite;
            EnableRaisingEvents = false;
            if (changeCompleteDelay > 0)
            {
                _changcheckDelay = changeCompleteDelay;
            }
            Changed += HandleChange;
        }

        private void HandleChange(object sender, FileSystemEventArgs e)
        {
            // With no subscriber there is nothing to notify, so no check is scheduled.
            if (ChangeComplete == null)
            {
                return;
            }
            if (!e.ChangeType.HasFlag(WatcherChangeTypes.Changed))
            {
                return;
            }
            lock (_changeCheckLock)
            {
                // Cancelling the previous token restarts the wait. With the 500 ms default, writes
                // at 0 ms and 300 ms cancel the first check at 300 ms, so the only check that
                // survives starts polling at 800 ms.
                _changeCheckCts?.Cancel();
                _changeCheckCts = new CancellationTokenSource();
                // The task is not awaited; it runs on its own and catches its own exceptions.
                var unawaited = DelayedCheckAsync(_changeCheckCts.Token);
            }
        }

        private async Task DelayedCheckAsync(CancellationToken token)
        {
            // Cancellation surfaces as an OperationCanceledException from Task.Delay or the poll
            // loop and is caught below, so a superseded check ends without raising ChangeComplete.
            try
            {
                await Task.Delay(_changcheckDelay, token); //give a little time before we start checking to allow the file an opportunity to save
                await WaitForFileReadyToBeReadAsync(token);
                ChangeComplete?.Invoke();
            }
            catch (Exception)
            {
                //swallow
            }
            finally
            {
                lock (_changeCheckLock)
                {
                    // Only the check that owns the current source clears it, so a superseded check
                    // that finishes late leaves the newer source in place.
                    if (_changeCheckCts != null && _changeCheckCts.Token == token)
                    {
                        _changeCheckCts = null;
                    }
                }
            }
        }

        private async Task WaitForFileReadyToBeReadAsync(CancellationToken token)
        {
            while (true)
            {
                token.ThrowIfCancellationRequested();
                if (CanReadFile())
                {
                    break;
                }
                await Task.Delay(100, token);
            }
        }

        private bool CanReadFile()
        {
            try
            {
                // FileShare.None makes the open fail while any other handle is open on the file;
                // the catch turns that failure into false and the caller polls again 100 ms later.
                using (FileStream fs = File.Open(_filePath, FileMode.Open, FileAccess.Read, FileShare.None)) { }
                return true; // yup, it worked; therefore, we've reached a point where the file is no longer locked        
            }
            catch (Exception)
            {
                return false;
            }
        }

        public void IgnoreFileChanges()
        {
            try
            {
                if (!EnableRaisingEvents)
                {
                    return;
                }
                EnableRaisingEvents = false;

                Logger.Log($"Start monitoring for changes to file `{_filePath}` has STOPPED", Logger.Verbosity.DEFAULT);
            }
            catch (Exception ex)
            {
                Logger.Log($"Exception occured in `{nameof(IgnoreFileChanges)}`: `{ex}`", Logger.Verbosity.DEFAULT);
            }
        }

        public void WatchForFileChanges()
        {
            try
            {
                if (EnableRaisingEvents)
                {
                    return;
                }
                EnableRaisingEvents = true;
                Logger.Log($"Start monitoring for changes to file `{_filePath}` has BEGUN", Logger.Verbosity.DEFAULT);
            }
            catch (Exception ex)
            {
                Logger.Log($"Exception occured in `{nameof(WatchForFileChanges)}`: `{ex}`", Logger.Verbosity.DEFAULT);
            }
        }

        public void Dispose()//why? because base doesn't flag it as virtual
        {
            Changed -= HandleChange;
            base.Dispose();
        }
    }
}
