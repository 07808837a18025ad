/*
 * Recursive directory operations that log each step and report failure as false instead of
 * throwing. MoveTo and CopyContentTo walk the tree depth first: each subdirectory is handled by a
 * recursive call with the same arguments, then the files of the current level are handled, and the
 * first failing subdirectory stops the walk. MoveTo then deletes the source tree, and its
 * MoveOptions flags decide whether an existing target, a failed delete or any exception ends the
 * move or is thrown to the caller. ZipTo writes a directory, or its top-level entries, into one
 * new timestamped zip archive.
 */
using System;
using System.IO;
using QuameLor.Core;
using QuameLor.Core.Logging;
using QuameLor.Core.Properties;
using SBArcZip;

namespace QuameLor.Core.ClassExtensions
{
    public static class DirectoryInfoExtension
    {
        /// <summary>
        /// Returns true when the tree was moved. The logger indent opened here is closed in the
        /// finally block on every path, including the early return of false after a failed
        /// subdirectory.
        /// </summary>
        public static bool MoveTo(this DirectoryInfo di, string destDir, MoveOptions options,
            Func<string, string, bool> onTargetFileExists = null)
        {
            Logger.Log($"Moving directory {di.FullName} to {destDir} with options {options}");
            Logger.Indent();

            try
            {
                string outputDir;
                if (Directory.Exists(destDir))
                {
                    // The IOException thrown here goes to the outer handler, so with
                    // FailIfTargetExists alone the method returns false; it reaches the caller
                    // only when RethrowException is also set. Without the flag, the contents are
                    // merged into the existing directory.
                    if ((options & QuameLor.Core.MoveOptions.FailIfTargetExists) != 0)
                        throw new IOException(string.Format(Resources.Error_TargetDirectoryExists, destDir));

                    outputDir = destDir;
                }
                else
                    outputDir = Directory.CreateDirectory(destDir).FullName;

                //Move the contents of the source directory to the target directory
                var subdirs = di.GetDirectories();
                foreach (var dir in subdirs)
                {
                    var subDestDir = Path.Combine(outputDir, dir.Name);
                    // A failed subfolder move ends this move with false before the source is
                    // deleted, unless RethrowException makes it throw.
                    if (!dir.MoveTo(subDestDir, options, onTargetFileExists))
                        return false;
                }

                var files = di.GetFiles();
                foreach (var file in files)
                {
                    var destFile = Path.Combine(outputDir, file.Name);
                    // An existing target file is passed to the callback with the source and target
                    // paths: false skips this file and true lets it be moved. With no callback,
                    // Util.Move is called with the same options.
                    if (File.Exists(destFile))
                        if (onTargetFileExists != null)
                            if (!onTargetFileExists(file.FullName, destFile))
                                continue;

                    Util.Move(file.FullName, destFile, options);
                }

                //Remove the source directory        
                try
                {
                    di.Delete(true);
                }
                catch (Exception e)
                {
                    // With FailIfCannotDelete the error is rethrown to the outer handler, which
                    // returns false unless RethrowException is set. Without the flag the move
                    // still returns true, and only a log line records the leftover source.
                    if ((options & QuameLor.Core.MoveOptions.FailIfCannotDelete) != 0)
                        throw;
                    Logger.Log("Error: failed to delete source directory: " + di.FullName + ": " + e.Message);
                }
            }
            catch (Exception e)
            {
                if ((options & QuameLor.Core.MoveOptions.RethrowException) != 0)
                    throw;
                Logger.Log("Error: " + e);
                return false;
            }
            finally
            {
                Logger.Unindent();
                Logger.Log("Completed directory moving");
            }

            return true;
        }

        /// <summary>
        /// Copies the tree under di into destDir, creating it if needed or merging into it if it
        /// exists, and leaves the source in place.
        /// </summary>
        public static bool CopyContentTo(this DirectoryInfo di, string destDir, bool overwriteExisting)
        {
            Logger.Log($"Copying content of directory {di.FullName} to {destDir} {overwriteExisting}");
            Logger.Indent();

            try
            {
                var outputDir = Directory.CreateDirectory(destDir).FullName;

                //Copy the contents of the source directory to the target directory
                var subdirs = di.GetDirectories();
                foreach (var dir in subdirs)
                {
                    var subDestDir = Path.Combine(outputDir, dir.Name);
                    if (!dir.CopyContentTo(subDestDir, overwriteExisting))
                        return false;
                }

                var files = di.GetFiles();
                foreach (var file in files)
                {
                    var destFile = Path.Combine(outputDir, file.Name);
                    // With overwriteExisting false, an existing target file makes CopyTo throw,
                    // which ends the copy with false; files copied before that point stay where
                    // they are.
                    file.CopyTo(destFile, overwriteExisting);
                }
            }
            catch (Exception e)
            {
                Logger.Log("Error: " + e);
                return false;
            }
            finally
            {
                Logger.Unindent();
                Logger.Log("Completed directory copying");
            }

            return true;
        }

        /// <summary>
        /// Creates destDir if it is missing and logs any exception, returning false.
        /// </summary>
        public static bool ZipTo(this DirectoryInfo di, string destDir, bool contentOnly)
        {
            Logger.Log($"Archiving directory {di.FullName} to {destDir}, contentOnly: {contentOnly}");
            Logger.Indent();

            try
            {
                var outputDir = Directory.CreateDirectory(destDir).FullName;
                // The archive name is the calling app name plus the local time in yyyy-MM-dd
                // HH.mm.ss form, using periods because Windows file names cannot contain colons.
                var outputPath = Path.Combine(outputDir, $"{Util.GetCallingApp()} {DateTime.Now:yyyy-MM-dd HH.mm.ss}.zip");

                var initResult = Util.InitSBB();

                using (var zipWriter = new TElZipWriter())
                {
                    Logger.Log($"Starting compression {outputPath}...");
                    zipWriter.CreateArchive();
                    // The writer is set up with CreateArchive and BeginCompression before any
                    // entry is added, and closed with EndCompression after the last one;
                    // UpdateCompression follows each addition.
                    zipWriter.BeginCompression(outputPath);

                    // With contentOnly, each top-level subdirectory becomes its own folder named
                    // after it and the top-level files are added too, with no folder for di
                    // itself. Otherwise, all of di's content goes under one folder named after di.
                    if (contentOnly)
                    {
                        var subdirs = di.GetDirectories();
                        foreach (var dir in subdirs)
                        {
                            Logger.Log($"Compressing the directory {dir.Name}");
                            zipWriter.AddDirContents(zipWriter.MakeDir(dir.Name), dir.FullName);
                            zipWriter.UpdateCompression();
                        }

                        var files = di.GetFiles();
                        foreach (var file in files)
                        {
                            Logger.Log($"Compressing the file {file.Name}");
                            zipWriter.Add(file.FullName);
                            zipWriter.UpdateCompression();
                        }
                    }
                    else
                    {
                        zipWriter.AddDirContents(zipWriter.MakeDir(di.Name), di.FullName);
                        zipWriter.UpdateCompression();
                    }

                    Logger.Log("Finishing compression...");
                    zipWriter.EndCompression();
                }
            }
            catch (Exception ex)
            {
                Logger.Log($"ERROR: {ex}");
                return false;
            }
            finally
            {
                Logger.Unindent();
                Logger.Log("Completed directory archiving");
            }

            return true;
        }
    }
}
