/*
 * An empty class: it holds no state and its constructor does nothing.
 */
using QuameLor.Core.Logging;
using QuameLor.Core.Properties;
using Microsoft.Win32;
using Newtonsoft.Json;

namespace QuameLor.Core.BrowserExtensions
{
    public class NativeMessenger
    {
        public NativeMessenger() { }
    }
}
