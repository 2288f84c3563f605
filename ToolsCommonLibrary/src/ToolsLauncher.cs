/*
 * Copies a program's folder into a per-user temp cache and starts the copy, so the new process
 * runs from the cache rather than from the source folder. CopyToCache first deletes old cache
 * folders for the same program name, picks a free folder name, copies the files, records the
 * source directory in OrigPathFileName and returns the copied exe path. RunExe checks that the exe
 * exists and calls CopyToCache. Under Mono it passes the cached path to the runtime as the first
 * argument. It then quotes the arguments, starts the process and waits up to three seconds for it
 * to come up.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Diagnostics;
using System.IO;
using System.Threading;
using ToolsCommonLibrary;

namespace ToolsCommonLibrary
{
    public class ToolsLauncher
    {
        /// <summary>
        /// Name of the text file written into each cache folder; it holds one line, the directory
        /// the exe was copied from.
        /// </summary>
        public static readonly string OrigPathFileName = "_origPath.txt";
        public static Process RunExe(string exePath)
        {
            return RunExe(exePath, null);
        }
        public static string CopyToCache(string exePath)
        {
            return CopyToCache(exePath, null);
        }
        /// <summary>
        /// libPaths are extra files copied beside the exe; null entries and paths that do not exist
        /// are skipped, because File.Exists returns false for both.
        /// </summary>
        public static string CopyToCache(string exePath, string[] libPaths)
        {
            //Create Cache if not there
            string cachePath = Path.Combine(Path.GetTempPath(), Path.Combine("ToolsCache", Environment.UserName));
            if (!Directory.Exists(cachePath)) Directory.CreateDirectory(cachePath);

            // The pattern is the exe name plus "*", so for App.exe it matches App, App_1 and
            // App_2, and also any other top-level folder whose name starts with "App".
            string[] cacheDirs = Directory.GetDirectories(cachePath, Path.GetFileNameWithoutExtension(exePath) + "*", SearchOption.TopDirectoryOnly);
            foreach(string cacheDir in cacheDirs)
            {
                // A folder that cannot be deleted is reported to the console and left in place,
                // and the loop goes on with the rest.
                try
                {
                    if (SystemOps.CheckDirIsLocked(cacheDir) == false)
                        Directory.Delete(cacheDir, true);
                }
                catch(Exception ex)
                {
                    Console.WriteLine("Exeception occurred while Deleting : " + cacheDir);
                    Console.WriteLine("\tStack Trace : " + ex.StackTrace);
                }
            }

            //Create New Cache


            if(Directory.Exists(Path.Combine(cachePath, Path.GetFileNameWithoutExtension(exePath))))
            {
                // This runs only when the plain name survived cleanup, for example because it was
                // still locked. If App and App_1 both exist, i counts up to 2 and the cache folder
                // becomes App_2.
                int i = 1;
                while(Directory.Exists(Path.Combine(cachePath, Path.GetFileNameWithoutExtension(exePath) + "_" + i)))
                    i++;
                cachePath = Path.Combine(cachePath, Path.GetFileNameWithoutExtension(exePath) + "_" + i );
            }
            else
                cachePath = Path.Combine(cachePath, Path.GetFileNameWithoutExtension(exePath));
            
            if (!Directory.Exists(cachePath)) Directory.CreateDirectory(cachePath);

            //Copy files to cache
            string[] srcPaths = Directory.GetFiles(Path.GetDirectoryName(exePath));
            // Directory.GetFiles lists only the top level, so subfolders of the exe's directory
            // are not copied.
            foreach (string srcPath in srcPaths)
            {
                string destPath = Path.Combine(cachePath, Path.GetFileName(srcPath));
                try
                {
                    // Overwriting with File.Copy fails on a read-only destination, so its
                    // attribute is cleared first; a failure here is ignored and left for File.Copy
                    // to raise.
                    if (File.Exists(destPath)) File.SetAttributes(destPath, FileAttributes.Normal);
                }
                catch { }
                File.Copy(srcPath, Path.Combine(cachePath, Path.GetFileName(srcPath)), true);
                // The copy takes the source's attributes; resetting them to Normal keeps the cache
                // folder deletable and overwritable on the next run.
                File.SetAttributes(destPath, FileAttributes.Normal);
            }

            //Copy libraries to cache
            if (libPaths != null)
            {
                foreach (string libPath in libPaths)
                {
                    if (!File.Exists(libPath)) { continue; }
                    string destPath = Path.Combine(cachePath, Path.GetFileName(libPath));
                    try
                    {
                        if (File.Exists(destPath)) File.SetAttributes(destPath, FileAttributes.Normal);
                    }
                    catch { }
                    // A library with the same file name as a file from the exe's folder, or as an
                    // earlier library, overwrites it.
                    File.Copy(libPath, Path.Combine(cachePath, Path.GetFileName(libPath)), true);
                    File.SetAttributes(destPath, FileAttributes.Normal);
                }
            }

            //Save path to exe in file
            StreamWriter sw = new StreamWriter(new FileStream(Path.Combine(cachePath, OrigPathFileName),FileMode.Create));
            // Only the directory is stored, not the exe path itself.
            sw.WriteLine(Path.GetDirectoryName(exePath));
            sw.Close();

            return Path.Combine(cachePath, Path.GetFileName(exePath));
        }
        public static Process RunExe(string exePath, string[] args)
        {
            // Throws before any cache work is done.
            if (!File.Exists(exePath)) throw new FileNotFoundException("Could not find the executable file: " + exePath);

            Process proc = new Process();

            //Set path
            if (SystemOps.IsMono())
            {
                // Under Mono the runtime is the program that starts, and the cached exe becomes
                // its first argument, ahead of the caller's args.
                proc.StartInfo.FileName = SystemOps.GetMonoRuntimePath();
                List<string> monoArgs = new List<string>();
                monoArgs.Add(CopyToCache(exePath));
                if (args != null)
                    monoArgs.AddRange(args);
                args = monoArgs.ToArray();
            }
            else
                proc.StartInfo.FileName = CopyToCache(exePath);

            //Set args
            if (args != null)
            {
                StringBuilder sbArgs = new StringBuilder();
                foreach (string arg in args)
                    sbArgs.Append(" \"").Append(arg == null ? arg : arg.Replace("\"", "\\\"")).Append("\"");
                // Trim removes the leading space added before the first argument.
                proc.StartInfo.Arguments = sbArgs.ToString().Trim();
            }

            //Start process
            Console.WriteLine("Opening new process command: {0} {1}", proc.StartInfo.FileName, proc.StartInfo.Arguments);
            proc.Start();

            //Loop to wait for process
            for (int i = 0; i < 3; i++)
            {
                // Polls once a second, at most three times, and stops early once the process is
                // running and responding. The process is returned either way, even if it has
                // already exited, so callers must check its state themselves.
                Thread.Sleep(1000);
                if (!proc.HasExited && proc.Responding)
                {
                    //GOOD, It opened...
                    break;
                }
            }
            return proc;
        }
    }
}
