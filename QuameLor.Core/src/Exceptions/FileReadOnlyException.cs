/*
 * Read-only file exception: a given path is kept in File and formatted into the resource message;
 * null selects the path-free message.
 */
using QuameLor.Core.Properties;
using System;

namespace QuameLor.Core.Exceptions
{
    public class FileReadOnlyException : Exception
    {
        private string file;

        public string File
        {
            get { return file; }
            private set { file = value; }
        }

        public FileReadOnlyException(string file = null) : base(file == null ? Resources.Error_FileIsReadOnly : string.Format(Resources.Error_FileIsReadOnly_FilePath, file))
        {
            File = file;
        }
    }
}
