/*
 * Background worker with a public Tag field for attaching any object.
 */
using System.ComponentModel;

namespace QuameLor.Core.Subclasses
{
    public class BackgroundWorkerEx : BackgroundWorker
    {
        public object Tag;
    }
}
