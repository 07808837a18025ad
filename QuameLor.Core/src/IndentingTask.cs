/*
 * Runs an action on the thread pool with the logger indentation of the calling thread, captured
 * before the task is queued. The worker thread's previous indentation is restored afterwards, even
 * if the action throws.
 */
using QuameLor.Core.Logging;
using System;
using System.Threading.Tasks;

namespace QuameLor.Core
{
    public class IndentingTask
    {
        public static Task Run(Action action)
        {
            var indentation = Logger.GetCurrentThreadIndentation();
            var t = Task.Run(() =>
            {
                var previous = Logger.GetCurrentThreadIndentation();
                try
                {
                    Logger.SetCurrentThreadIndentation(indentation);
                    action();
                }
                finally //restore to whatever indentation state it was in before because threads can be reused
                { 
                    Logger.SetCurrentThreadIndentation(previous);
                }
            });
            return t;
        }
    }
}
