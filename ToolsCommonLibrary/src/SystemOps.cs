/*
 * Static helpers for launching external programs, copying, moving and inspecting directory trees,
 * probing the runtime and operating system, building a tool search PATH, detecting file encodings
 * and managing Windows shares. The process runners store the child's output and error text in the
 * shared static fields OUT and ERROR, which the path lookups and the interpreter check then read,
 * so each run overwrites what the previous one left. The copy and move routines share one pattern:
 * force a trailing separator on the destination, create it, list the source, recurse into
 * subfolders and copy files with overwrite. IsUnix and Isx86 choose between per-platform program
 * names and folder layouts.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;
using System.Text;
using MySql.Data;
using MySql.Data.MySqlClient;
using System.Text.RegularExpressions;
using System.Management;

namespace ToolsCommonLibrary
{
    public class SystemOps
    {
        /// <summary>
        /// Written with the child's full standard output by RunSimpleProcess and IsPerlInPath, and
        /// read back by WherePath and WhichPath; one value is shared by every caller, so each new
        /// run replaces the previous text.
        /// </summary>
        public static string OUT="";            //ready to parse the process output
        /// <summary>
        /// Holds standard error text from the same runs as OUT; WherePath and WhichPath treat any
        /// non-empty value as a failed lookup.
        /// </summary>
        public static string ERROR="";

        /// <summary>
        /// LoadLibrary and GetProcAddress let GetIsWow64ProcessDelegate look up IsWow64Process at
        /// run time, so a kernel without that export yields a zero pointer instead of a load
        /// failure.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("kernel32", SetLastError = true)]
        public static extern IntPtr LoadLibrary(string libraryName);

        [System.Runtime.InteropServices.DllImport("kernel32", SetLastError = true)]
        public static extern IntPtr GetProcAddress(
            IntPtr hwnd,
            string procedureName);

        /// <summary>
        /// Managed signature for IsWow64Process: the Bool marshalling maps the native BOOL result,
        /// and the out flag receives whether the given process runs under 32-bit emulation on a
        /// 64-bit OS.
        /// </summary>
        [System.Runtime.InteropServices.UnmanagedFunctionPointerAttribute(System.Runtime.InteropServices.CallingConvention.StdCall)]
        [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Bool)]
        private delegate bool IsWow64ProcessDelegate([System.Runtime.InteropServices.InAttribute()] IntPtr handle, [System.Runtime.InteropServices.OutAttribute()] out bool isWow64Process);

        /// <summary>
        /// Starts a text editor on the path without waiting; IsUnix picks which fixed editor name
        /// is launched, and true means only that Start did not throw.
        /// </summary>
        public static bool OpenEditor(string path)
        {
            // Disposing the Process object at the end of the using block releases only the handle;
            // the started editor keeps running.
            using (Process p = new Process())
            {
                try
                {
                    if (SystemOps.IsUnix()) p.StartInfo.FileName = "gvim";
                    else p.StartInfo.FileName = "notepad";
                    p.StartInfo.Arguments = path;
                    p.Start();
                }
                catch
                {
                    return false;
                }
            }

            return true;
        }

        public static bool ViewFile(string path)
        {
            // Passing an empty program name makes the two-argument overload route by URL prefix
            // and extension.
            return ViewFile(string.Empty, path);
        }

        /// <summary>
        /// Opens a path for viewing and returns whether something was launched. Web addresses and
        /// some extensions go to OpenBrowser or OpenEditor; otherwise openExe is started with the
        /// path, and if that start throws, the path itself is started as the program.
        /// </summary>
        public static bool ViewFile(string openExe, string path)
        {
            if (path.StartsWith("http://") && Path.GetExtension(path).ToUpper().Equals(".PDF", StringComparison.InvariantCultureIgnoreCase) == false) return OpenBrowser(path);

            // Extension routing happens only when no program is given; with openExe set, even an
            // .xml file is handed to that program.
            if (string.IsNullOrEmpty(openExe))
            {
                // The extension is upper-cased first, so .xml, .Xml and .XML all match; a path
                // without an extension falls to default.
                switch (Path.GetExtension(path).ToUpper())
                {
                    case ".XML":
                        return OpenBrowser(path);
                    case ".JS":
                        return OpenEditor(path);
                    default:
                        break;
                }
            }
            using (Process p = new Process())
            {
                try
                {
                    // With openExe empty, Start throws because no file name is set, so the catch
                    // below is the normal route for files without a special extension. Example:
                    // ViewFile("", "report.txt") ends up starting report.txt itself.
                    p.StartInfo.FileName = openExe;
                    p.StartInfo.Arguments = path;
                    p.Start();
                }
                catch
                {
                    try
                    {
                        // Second attempt: the target itself is the program and no arguments are
                        // passed; its return still runs the finally block before leaving.
                        p.StartInfo.FileName = path;
                        p.StartInfo.Arguments = "";
                        p.Start();
                    }
                    catch
                    {
                        return false;
                    }
                    return true;
                }
                finally
                {
                    // These run before every return in the try and catch blocks, so the handle is
                    // released whether the first or second start succeeded.
                    p.Close();
                    p.Dispose();
                }
            }
            return true;
        }

        /// <summary>
        /// Starts a browser on URL without waiting; the result is false only when Start throws.
        /// </summary>
        public static bool OpenBrowser(string URL)
        {
            bool bret = true;
            using (Process p = new Process())
            {
                try
                {
                    if (SystemOps.IsUnix())
                    {
                        // GetPath returns its argument unchanged, so the bare program name is
                        // resolved through the search path when the process starts.
                        p.StartInfo.FileName = SystemOps.GetPath("firefox");
                    }
                    else p.StartInfo.FileName = "iexplore";
                    // A null URL leaves Arguments empty, so the browser opens with no page.
                    if (URL != null) p.StartInfo.Arguments = URL;
                    // The command line is echoed to the console before starting, showing exactly
                    // which executable and arguments were used.
                    Console.WriteLine("Command: {0} {1}", p.StartInfo.FileName, p.StartInfo.Arguments);
                    p.Start();
                }
                catch
                {
                    return false;
                }
                finally
                {
                    p.Close();
                    p.Dispose();
                }
            }
            return bret;
        }

        /// <summary>
        /// Runs a command to completion with no window, capturing its output into OUT and ERROR. It
        /// returns true whenever the process starts and both streams reach their end; the exit code
        /// is not checked, so callers judge success from the captured text.
        /// </summary>
        public static bool RunSimpleProcess(string WorkingDirectory, string command, string arguments)
        {
            using (Process p = new Process())
            {
                // Stream redirection requires UseShellExecute to be false; with it true, Start
                // would throw and the method would return false.
                p.StartInfo.UseShellExecute = false;
                p.StartInfo.CreateNoWindow = true;
                p.StartInfo.WindowStyle = ProcessWindowStyle.Normal;
                // WherePath and WhichPath pass an empty string here, so their child runs in the
                // current directory.
                p.StartInfo.WorkingDirectory = WorkingDirectory;
                p.StartInfo.FileName = command;
                p.StartInfo.Arguments = arguments;
                p.StartInfo.RedirectStandardOutput = true;
                p.StartInfo.RedirectStandardError = true;
                try
                {
                    p.Start();
                    // Standard error is drained on a separate thread while standard output is read,
                    // so a child filling either pipe cannot block the other.
                    string err = "";
                    System.Threading.Thread errReader = new System.Threading.Thread(delegate() { err = p.StandardError.ReadToEnd(); });
                    errReader.Start();
                    // ReadToEnd returns only when the child closes its output, so this line also
                    // waits until the child is done writing.
                    OUT = p.StandardOutput.ReadToEnd();
                    // Join makes sure err holds the complete error text before it is copied into
                    // ERROR.
                    errReader.Join();
                    ERROR = err;
                    // WaitForExit after both streams end lets the process finish exiting before
                    // the handle is closed in the finally block.
                    p.WaitForExit();
                    return true;
                }
                catch (Exception e)
                {
                    Console.Out.WriteLine("Error running " + command + " " + arguments + ".  ");
                    return false;
                }
                finally
                {
                    p.Close();
                    p.Dispose();
                }
            }
        }

        /// <summary>
        /// Starts a command and returns at once; true means Start succeeded. The finally closes the
        /// Process object straight away, so the caller gets no handle, no exit code and none of the
        /// redirected output.
        /// </summary>
        public static bool RunSimpleProcessNoWait(string WorkingDirectory, string command, string arguments)
        {
            using (Process p = new Process())
            {
                p.StartInfo.UseShellExecute = false;
                p.StartInfo.CreateNoWindow = true;
                p.StartInfo.WindowStyle = ProcessWindowStyle.Normal;
                p.StartInfo.WorkingDirectory = WorkingDirectory;
                p.StartInfo.FileName = command;
                p.StartInfo.Arguments = arguments;
                p.StartInfo.RedirectStandardOutput = true;
                p.StartInfo.RedirectStandardError = true;
                try
                {
                    p.Start();
                    return true;
                }
                catch (Exception e)
                {
                    Console.Out.WriteLine("Error running " + command + " " + arguments + ".  ");
                    return false;
                }
                finally
                {
                    p.Close();
                    p.Dispose();
                }
            }
        }

        /// <summary>
        /// Like RunSimpleProcessNoWait but returns the running Process, so the caller can read its
        /// streams, wait on it or kill it; the caller owns it and must dispose it. Returns null
        /// when Start throws, after disposing the unused object.
        /// </summary>
        public static Process RunSimpleProcessNoWaitKillable(string WorkingDirectory, string command, string arguments)
        {
            Process p = new Process();
            p.StartInfo.UseShellExecute = false;
            p.StartInfo.CreateNoWindow = true;
            p.StartInfo.WindowStyle = ProcessWindowStyle.Normal;
            p.StartInfo.WorkingDirectory = WorkingDirectory;
            p.StartInfo.FileName = command;
            p.StartInfo.Arguments = arguments;
            p.StartInfo.RedirectStandardOutput = true;
            p.StartInfo.RedirectStandardError = true;
            try
            {
                p.Start();
                return p;
            }
            catch (Exception e)
            {
                Console.Out.WriteLine("Error running " + command + " " + arguments + ".  ");
                p.Dispose();
                return null;
            }
        }

        /// <summary>
        /// Runs a command and waits for it, letting the child write to the inherited console and
        /// show a window if it creates one; nothing is captured, so OUT and ERROR are left
        /// untouched.
        /// </summary>
        public static bool RunSimpleProcessNoRedirect(string WorkingDirectory, string command, string arguments)
        {
            using (Process p = new Process())
            {
                p.StartInfo.UseShellExecute = false;
                p.StartInfo.CreateNoWindow = false;
                p.StartInfo.WindowStyle = ProcessWindowStyle.Normal;
                p.StartInfo.WorkingDirectory = WorkingDirectory;
                p.StartInfo.FileName = command;
                p.StartInfo.Arguments = arguments;
                try
                {
                    p.Start(); 
                    p.WaitForExit();
                    return true;
                }
                catch
                {
                    Console.Out.WriteLine("Error running " + command + " " + arguments + ".  ");
                    return false;
                }
            }
        }


        /// <summary>
        /// Static initializers run once, in text order, when the class is first used; GetPath
        /// returns its argument, so these hold cvs and svn and the programs are found by name at
        /// launch time.
        /// </summary>
        public static readonly string CVSEXEPATH = GetCVSPath();
        public static readonly string SVNEXEPATH = GetSVNPath();

        /// <summary>
        /// Returns the first name not present on disk by inserting a counter before the extension.
        /// Example: if report.txt and report(1).txt exist, the result is report(2).txt. A free path
        /// is returned unchanged, and after 100 attempts the loop stops and returns name(100).ext
        /// whether or not it exists.
        /// </summary>
        public static string GetNextSaveFileName(string filePath)
        {
            int nIndex = 0;
            string name = Path.GetFileNameWithoutExtension(filePath);
            string ext = Path.GetExtension(filePath);
            string dir = Path.GetDirectoryName(filePath);
            while (File.Exists(filePath) && nIndex < 100)
            {
                nIndex++;
                filePath = dir + Path.DirectorySeparatorChar + name + "(" + nIndex + ")" + ext;
            }
            return filePath;
        }

        /// <summary>
        /// Recursive copy that overwrites existing files. A missing source does nothing, and a
        /// folder that cannot be listed is skipped silently. Before each copy, attributes are reset
        /// to Normal on both the source file and any existing target, so read-only targets can be
        /// replaced; the source files' attributes are changed as well.
        /// </summary>
        public static void CopyDirectory(string src, string dst)
        {
            if (!Directory.Exists(src)) return;

            // A trailing separator is forced so child paths can be built by plain concatenation,
            // as in dst + name in the loop.
            if (!dst.EndsWith("" + Path.DirectorySeparatorChar)) dst += Path.DirectorySeparatorChar;


            if (!Directory.Exists(dst)) Directory.CreateDirectory(dst);
            List<string> files;
            try
            {
                // The listing mixes files and folders; Directory.Exists separates them in the
                // loop.
                files = new List<string>(Directory.GetFileSystemEntries(src));
            }
            catch
            {
                files = null;
                return;
            }
            foreach (string file in files)
            {
                // Subfolders recurse with the destination extended by the entry's own name: for
                // entry C:\in\sub the target becomes dst + sub.
                if (Directory.Exists(file)) CopyDirectory(file, dst + Path.GetFileName(file));
                else
                {
                    try
                    {
                        // Attribute failures are swallowed; if the target still cannot be
                        // overwritten, File.Copy below throws to the caller.
                        if (File.Exists(file)) File.SetAttributes(file, FileAttributes.Normal);
                    }
                    catch
                    { }

                    try
                    {
                        if (File.Exists(Path.Combine(dst, Path.GetFileName(file)))) File.SetAttributes(Path.Combine(dst, Path.GetFileName(file)), FileAttributes.Normal);
                    }
                    catch
                    { }


                    // The existence recheck skips entries removed between the listing and the
                    // copy.
                    if (File.Exists(file))  File.Copy(file, Path.Combine(dst, Path.GetFileName(file)), true);
                }
            }
        }

        /// <summary>
        /// Copies one file into a folder, creating the folder if needed and overwriting a file of
        /// the same name. A missing source does nothing. As in CopyDirectory, attributes on the
        /// source and any existing target are reset to Normal first, ignoring failures.
        /// </summary>
        public static void CopyFileToDirectory(string srcFile, string dst)
        {
            if (!File.Exists(srcFile)) return;
            string fileName = Path.GetFileName(srcFile);

            if (!dst.EndsWith("" + Path.DirectorySeparatorChar)) dst += Path.DirectorySeparatorChar;


            if (!Directory.Exists(dst)) Directory.CreateDirectory(dst);

            try
            {
                if (File.Exists(srcFile)) File.SetAttributes(srcFile, FileAttributes.Normal);
            }
            catch
            { }

            try
            {
                if (File.Exists(Path.Combine(dst, fileName))) File.SetAttributes(Path.Combine(dst, fileName), FileAttributes.Normal);
            }
            catch
            { }


            if (File.Exists(srcFile)) File.Copy(srcFile, Path.Combine(dst, fileName), true);
        }

        /// <summary>
        /// Copies files from sourcePath into destinationPath, always overwriting. With recurse set,
        /// any entry whose full path contains .svn is skipped, which also covers a file such as
        /// a.svn.txt, and subfolders are copied recursively. Without recurse only top-level files
        /// are copied and no .svn filter applies. A missing source throws from
        /// GetFileSystemEntries.
        /// </summary>
        public static void CopyDirectory(string sourcePath, string destinationPath, bool recurse)
        {
            if (!destinationPath.EndsWith("" + Path.DirectorySeparatorChar)) destinationPath += Path.DirectorySeparatorChar;
            if (!Directory.Exists(destinationPath)) Directory.CreateDirectory(destinationPath);

            //Copy over same files.
            List<string> files = new List<string>(Directory.GetFileSystemEntries(sourcePath));
            foreach (string file in files)
            {
                if (recurse) { 
                    if (!file.Contains(".svn"))
                    {
                        if (Directory.Exists(file)) CopyDirectory(file, destinationPath + Path.GetFileName(file), recurse);
                        else File.Copy(file, destinationPath + Path.GetFileName(file), true);
                    }
                }
                else {
                    if (!Directory.Exists(file)) File.Copy(file, destinationPath + Path.GetFileName(file), true);
                }
            }

        }

        /// <summary>
        /// Same walk as the three-argument overload, but overwrite is passed to File.Copy and down
        /// the recursion; with overwrite false, an existing destination file makes File.Copy throw
        /// and the copy stops there.
        /// </summary>
        public static void CopyDirectory(string sourcePath, string destinationPath, bool recurse, bool overwrite)
        {
            if (!destinationPath.EndsWith("" + Path.DirectorySeparatorChar)) destinationPath += Path.DirectorySeparatorChar;
            if (!Directory.Exists(destinationPath)) Directory.CreateDirectory(destinationPath);

            List<string> files = new List<string>(Directory.GetFileSystemEntries(sourcePath));
            foreach (string file in files)
            {
                if (recurse)
                {
                    if (!file.Contains(".svn"))
                    {
                        if (Directory.Exists(file)) CopyDirectory(file, destinationPath + Path.GetFileName(file), recurse, overwrite);
                        else File.Copy(file, destinationPath + Path.GetFileName(file), overwrite);
                    }
                }
                else
                {
                    if (!Directory.Exists(file)) File.Copy(file, destinationPath + Path.GetFileName(file), overwrite);
                }
            }

        }

        /// <summary>
        /// Recursively copies only files whose destination has an older last-write time.
        /// File.GetLastWriteTime returns a fixed earliest time for a path that does not exist, so
        /// files missing at the destination always count as older and get copied. Each copy is
        /// logged to the console.
        /// </summary>
        public static void CopyNewerDirectory(string sourcePath, string destinationPath)
        {
            if (!destinationPath.EndsWith("" + Path.DirectorySeparatorChar)) destinationPath += Path.DirectorySeparatorChar;
            if (!Directory.Exists(destinationPath)) Directory.CreateDirectory(destinationPath);

            //Copy over newer files.
            List<string> files = new List<string>(Directory.GetFileSystemEntries(sourcePath));
            foreach (string file in files)
            {
                if (Directory.Exists(file)) CopyNewerDirectory(file, destinationPath + Path.GetFileName(file));
                else
                {
                    // The times are built with the platform directory separator instead of the
                    // loop's own path.
                    if (File.GetLastWriteTime(destinationPath + Path.DirectorySeparatorChar + Path.GetFileName(file)) < File.GetLastWriteTime(sourcePath + Path.DirectorySeparatorChar + Path.GetFileName(file)))
                    {
                        Console.Out.WriteLine("printing newer file " + destinationPath + Path.GetFileName(file));
                        File.Copy(file, destinationPath + Path.GetFileName(file), true);
                    }
                }

            }

        }

        /// <summary>
        /// Moves a tree by copying: subfolders are moved first by recursion, then each file is
        /// copied with overwrite and deleted, and finally the source folder is deleted with its
        /// contents. A missing source does nothing. If a listing fails, the method returns early
        /// and the source folder is left in place.
        /// </summary>
        public static void MoveDirectory(string src, string dst)
        {
            if (!Directory.Exists(src)) return;

            if (!dst.EndsWith("" + Path.DirectorySeparatorChar)) dst += Path.DirectorySeparatorChar;

            if (!Directory.Exists(dst)) Directory.CreateDirectory(dst);
            List<string> folders;
            try
            {
                folders = new List<string>(Directory.GetDirectories(src));
            }
            catch
            { 
                return; 
            }
            foreach (string folder in folders)
            {
                // Depth-first order means each child folder has already been removed by its own
                // call before the files at this level are handled.
                if (Directory.Exists(folder)) MoveDirectory(folder, dst + Path.GetFileName(folder));
            }


            List<string> files;
            try
            {
                files = new List<string>(Directory.GetFiles(src));
            }
            catch
            {
                return;
            }
            foreach (string file in files)
            {
                try
                {
                    if (File.Exists(file)) File.SetAttributes(file, FileAttributes.Normal);
                }
                catch
                {}

                try
                {
                    if (File.Exists(Path.Combine(dst, Path.GetFileName(file)))) File.SetAttributes(Path.Combine(dst, Path.GetFileName(file)), FileAttributes.Normal);
                }
                catch
                {}


                if (File.Exists(file))
                {
                    // Copy then delete replaces an existing destination file; if the copy throws,
                    // Delete is never reached and the source file stays.
                    File.Copy(file, Path.Combine(dst, Path.GetFileName(file)), true);
                    File.Delete(file);
                }

            }

            // The recursive delete removes the source folder even if entries still remain in it.
            if (Directory.Exists(src)) Directory.Delete(src, true);

        }


        /// <summary>
        /// Walks the entries of path. An entry named CVS is deleted with its contents. Folders are
        /// recursed into only when recurse is true; otherwise each entry, file or folder, gets its
        /// attributes set to attr, with errors ignored. A missing path throws from
        /// GetFileSystemEntries.
        /// </summary>
        public static void CleanupDirectory(string path, FileAttributes attr, bool recurse)
        {
            string[] dirs = Directory.GetFileSystemEntries(path);

            foreach (string dir in dirs)
            {
                // After this deletion Directory.Exists is false, so the entry goes on to the else
                // branch, where SetAttributes on the removed path fails and the empty catch
                // ignores it.
                if (Path.GetFileName(dir) == "CVS") Directory.Delete(dir, true);
                if (Directory.Exists(dir) && recurse == true) CleanupDirectory(dir, attr, recurse);
                else try
                    {
                        File.SetAttributes(dir, attr);
                    }
                    catch (Exception e)
                    { }
            }
        }



        /// <summary>
        /// Same walk as CopyNewerDirectory, and it also copies: each file whose destination is
        /// older or missing is copied, and its destination path plus a newline is appended to
        /// ReturnMessage. The message is passed through the recursion, so the top call returns the
        /// full list; copying a.txt and sub\b.txt from an empty message gives two lines.
        /// </summary>
        public static  string CheckIfNewerDirectory(string sourcePath, string destinationPath, string ReturnMessage)
        {
            if (!destinationPath.EndsWith("" + Path.DirectorySeparatorChar)) destinationPath += Path.DirectorySeparatorChar;
            if (!Directory.Exists(destinationPath)) Directory.CreateDirectory(destinationPath);

            //Copy over newer files.
            List<string> files = new List<string>(Directory.GetFileSystemEntries(sourcePath));
            foreach (string file in files)
            {
                if (Directory.Exists(file)) ReturnMessage = CheckIfNewerDirectory(file, destinationPath + Path.GetFileName(file), ReturnMessage);
                else
                {
                    if (File.GetLastWriteTime(destinationPath + Path.DirectorySeparatorChar + Path.GetFileName(file)) < File.GetLastWriteTime(sourcePath + Path.DirectorySeparatorChar + Path.GetFileName(file)))
                    {
                        ReturnMessage += destinationPath + Path.GetFileName(file) + "\n";
                        File.Copy(file, destinationPath + Path.GetFileName(file), true);
                    }
                }

            }

            return ReturnMessage;
        }


        /// <summary>
        /// Does nothing when the file is absent; a file that exists but cannot be changed makes
        /// SetAttributes throw.
        /// </summary>
        public static void  MakeFileNormalAttributes(string file)
        {
            if (File.Exists(file)) File.SetAttributes(file, FileAttributes.Normal);
        }


        /// <summary>
        /// Recursively resets every file below dir to Normal attributes; folders keep their own
        /// attributes. A folder that cannot be listed is skipped silently, but a SetAttributes
        /// failure on a file propagates and ends the walk.
        /// </summary>
        public static void MakeDirNormalAttributes(string dir)
        {
            List<string> files;
            try
            {
                files = new List<string>(Directory.GetFileSystemEntries(dir));
            }
            catch
            {
                return;
                
            }
            foreach (string file in files)
            {

                if (Directory.Exists(file)) MakeDirNormalAttributes(file);
                else
                {
                    File.SetAttributes(file, FileAttributes.Normal);
               
                }
            }
        }


        /// <summary>
        /// Opening a StreamWriter creates the file or truncates an existing one, and closing it
        /// without writing leaves zero bytes; a missing parent folder makes the constructor throw.
        /// </summary>
        public static void CreateEmptyFile(string path)
        {
            StreamWriter sw = new StreamWriter(path);

            sw.Close();
        }


        /// <summary>
        /// Normalizes backslashes to forward slashes and returns the text after the last one.
        /// Example: C:\work/src\a.cs gives a.cs; a path ending in a separator gives an empty
        /// string, and a string with no separators comes back whole.
        /// </summary>
        public static string GetFilenameOnly(string wholepath)
        {
            wholepath = wholepath.Replace("\\", "/");
            string[] namesplit = wholepath.Split('/');
            return namesplit[namesplit.Length - 1];
        }

        /// <summary>
        /// Obsolete with true makes any call a compile error. The body keeps biglist order, drops
        /// items found in smalllist and skips repeats: [a, b, a, c] minus [c] gives [a, b].
        /// </summary>
        [Obsolete("Please use StringOps.ListSubtractList instead", true)]
        public static List<string> StringListSubtract(List<string> biglist, List<string> smalllist)
        {
            List<string> diff = new List<string>();
            foreach (string s in biglist)
            {
                if (!smalllist.Contains(s) && !diff.Contains(s))
                {
                    diff.Add(s);
                }
            }
            return diff;
        }

        /// <summary>
        /// True on a 32-bit OS; IsOS64Bit decides the 64-bit case.
        /// </summary>
        public static bool Isx86()
        {
            return !IsOS64Bit();
        }

        private static bool IsOS64Bit()
        {
            // A pointer size of 8 means a 64-bit process, which can only run on a 64-bit OS; a
            // 4-byte process is on a 64-bit OS only when IsWow64Process reports emulation.
            if (IntPtr.Size == 8 || (IntPtr.Size == 4 && Is32BitProcessOn64BitProcessor()))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Returns a callable wrapper for IsWow64Process, or null when kernel32 cannot be loaded or
        /// lacks that export; Is32BitProcessOn64BitProcessor treats null as not emulated.
        /// </summary>
        private static IsWow64ProcessDelegate GetIsWow64ProcessDelegate()
        {
            IntPtr handle = LoadLibrary("kernel32");

            if (handle != IntPtr.Zero)
            {
                IntPtr fnPtr = GetProcAddress(handle, "IsWow64Process");

                if (fnPtr != IntPtr.Zero)
                {
                    return (IsWow64ProcessDelegate)System.Runtime.InteropServices.Marshal.GetDelegateForFunctionPointer(fnPtr, typeof(IsWow64ProcessDelegate));
                }
            }

            return null;
        }
        /// <summary>
        /// False when the function is unavailable or the native call reports failure; only a
        /// successful call's flag is returned.
        /// </summary>
        private static bool Is32BitProcessOn64BitProcessor()
        {
            IsWow64ProcessDelegate fnDelegate = GetIsWow64ProcessDelegate();

            if (fnDelegate == null)
            {
                return false;
            }

            bool isWow64;
            bool retVal = fnDelegate(Process.GetCurrentProcess().Handle, out isWow64);

            if (retVal == false)
            {
                return false;
            }

            return isWow64;
        }

        public static bool IsMono()
        {
            // Mono.Runtime is a type present only in the Mono runtime, so a non-null lookup means
            // the program runs on Mono.
            Type t = Type.GetType("Mono.Runtime");
            if (t == null) return false;
            return true;
        }

        /// <summary>
        /// Finds the mono executable from the location of the assembly defining Mono.Runtime.
        /// Returns an empty string off Mono, and throws when the location has no lib segment or the
        /// derived etc, lib and bin folders do not all exist.
        /// </summary>
        public static string GetMonoRuntimePath()
        {
            Type t = Type.GetType("Mono.Runtime");
            if (t != null)
            {
                string mono_prefix = "";
                string mono_etc = "";
                string mono_bin = "";

                string monoPath = System.Reflection.Assembly.GetAssembly(t).Location;
                // Splitting on a separator-wrapped lib segment cuts the assembly path at each lib
                // folder. Example: /usr/lib/mono/4.5/mscorlib.dll gives [/usr,
                // mono/4.5/mscorlib.dll].
                string[] monoPathParts = monoPath.Split(new string[] { System.IO.Path.DirectorySeparatorChar + "lib" + System.IO.Path.DirectorySeparatorChar }, StringSplitOptions.None);
                if (monoPathParts.Length > 1)
                {
                    if (string.IsNullOrEmpty(monoPathParts[0]))
                    {
                        // A location beginning with /lib/ leaves an empty first part, which is
                        // replaced by the root separator so the combined paths stay rooted.
                        monoPathParts[0] = "" + System.IO.Path.DirectorySeparatorChar;
                    }

                    // The part just before the last lib split is taken as the prefix: in the
                    // example upIndex is 0, the prefix is /usr, and the loop below does not run,
                    // giving /usr/etc, /usr/lib and /usr/bin.
                    int upIndex = monoPathParts.Length - 2;

                    monoPath = monoPathParts[upIndex];

                    upIndex--;

                    mono_etc = Path.Combine(monoPath, "etc");
                    mono_prefix = Path.Combine(monoPath, "lib");
                    mono_bin = Path.Combine(monoPath, "bin");

                    // With more than one lib segment, each earlier part joined with its own etc,
                    // lib or bin folder is prepended in turn.
                    while (upIndex >= 0)
                    {
                        mono_etc = Path.Combine(Path.Combine(monoPathParts[upIndex], "etc"), mono_etc);
                        mono_prefix = Path.Combine(Path.Combine(monoPathParts[upIndex], "lib"), mono_prefix);
                        mono_bin = Path.Combine(Path.Combine(monoPathParts[upIndex], "bin"), mono_bin);
                        upIndex--;
                    }

                    if (!Directory.Exists(mono_etc) || !Directory.Exists(mono_prefix) || !Directory.Exists(mono_bin))
                    {
                        throw new DirectoryNotFoundException("The installed mono directories could not be located.  Please check your Mono installation!");
                    }

                    // The .exe suffix is added only off Unix; the example yields /usr/bin/mono.
                    if (IsUnix()) return Path.Combine(mono_bin, "mono");
                    else return Path.Combine(mono_bin, "mono.exe");
                }
                else
                {
                    throw new FileNotFoundException("Mono mscorlib.dll not found in installation specified location.  Please check your Mono installation!");

                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Builds a PATH string: folders missing from the machine-level PATH come first, then the
        /// whole machine PATH, then /usr/bin if absent. Presence is tested on upper-cased text
        /// including the trailing semicolon, so matching ignores case. The result is only returned;
        /// no environment variable is changed here.
        /// </summary>
        public static string GetCygwinPath()
        {
            // Only DiffApplicationPath is read from these settings, further down.
            ConfigSettings cs = new ConfigSettings("MELMEDEXDevelopmentDashboard");
            string PATH = Environment.GetEnvironmentVariable("PATH", EnvironmentVariableTarget.Machine).ToUpper();
            string newPath = "";

            if (PATH.Contains(@"C:\Program Files\Tools;".ToUpper()+"") == false)
            {
                newPath += @"C:\Program Files\Tools;";
            }

            // If the revision or directory variables are missing, melmedexDir is null and ToUpper
            // throws. The catch skips only these entries.
            try
            {
                // The revision value is spliced into the name of the second variable, which holds
                // the install folder the entries below are built from.
                string revnum = Environment.GetEnvironmentVariable("MELMEDEX_CURRENT_REVISION", EnvironmentVariableTarget.Machine);
                string melmedexDir = Environment.GetEnvironmentVariable("MELMEDEX" + revnum + "_DIR", EnvironmentVariableTarget.Machine);

                // Isx86 picks the intel or winx64 subfolders and which of the two fixed compiler
                // bin folders is added.
                if (SystemOps.Isx86())
                {
                    if (PATH.Contains(melmedexDir.ToUpper() + @"\..\commonfiles\TCL\bin\intel;".ToUpper()) == false)
                        newPath = newPath + melmedexDir + @"\..\commonfiles\TCL\bin\intel;";

                    if (PATH.Contains(melmedexDir.ToUpper() + @"\bin\intel;".ToUpper()) == false)
                        newPath = newPath + melmedexDir + @"\bin\intel;";

                    if (PATH.Contains(melmedexDir.ToUpper() + @"\bin\intel;".ToUpper()) == false)
                        newPath = newPath + melmedexDir + @"\bin\intel;";

                    if (PATH.Contains((@"C:\Program Files\Microsoft Visual Studio 8\VC\bin;").ToUpper()) == false)
                    {
                        newPath += @"C:\Program Files\Microsoft Visual Studio 8\VC\bin;";
                    }

                }
                else
                {
                    if (PATH.Contains(melmedexDir.ToUpper() + @"\..\commonfiles\TCL\bin\winx64;".ToUpper()) == false)
                        newPath = newPath + melmedexDir + @"\..\commonfiles\TCL\bin\winx64;";


                    if (PATH.Contains(melmedexDir.ToUpper() + @"\bin\winx64;".ToUpper()) == false)
                        newPath = newPath + melmedexDir + @"\bin\winx64;";

                    if (PATH.Contains(melmedexDir.ToUpper() + @"\bin\winx64;".ToUpper()) == false)
                        newPath = newPath + melmedexDir + @"\bin\winx64;";

                    if (PATH.Contains((@"C:\Program Files (x86)\Microsoft Visual Studio 8\VC\bin\amd64;").ToUpper()) == false)
                    {
                        newPath += @"C:\Program Files (x86)\Microsoft Visual Studio 8\VC\bin\amd64;";
                    }

                }
            }
            catch
            { 
            }


            // This check sits outside the try, so the compiler folder is still added when the
            // variables above were missing.
            if (Isx86())
            {
                if (PATH.Contains((@"C:\Program Files\Microsoft Visual Studio 8\VC\bin;").ToUpper()) == false)
                {
                    newPath += @"C:\Program Files\Microsoft Visual Studio 8\VC\bin;";
                }
            }
            else
            {
                if (PATH.Contains((@"C:\Program Files (x86)\Microsoft Visual Studio 8\VC\bin\amd64;").ToUpper()) == false)
                {
                    newPath += @"C:\Program Files (x86)\Microsoft Visual Studio 8\VC\bin\amd64;";
                }                   
            }


            // GetPerlPath returns an empty string when no install is found; the test then looks
            // for a bare semicolon, which a PATH of several entries contains, so nothing is added.
            if (PATH.Contains((GetPerlPath() + ";").ToUpper()) == false)
            {
                newPath = newPath + GetPerlPath() + ";";
            }


            // Adds the folder of the configured diff program, when one is set.
            if (cs.DiffApplicationPath != null && cs.DiffApplicationPath != "")
                if (PATH.Contains((Path.GetDirectoryName(cs.DiffApplicationPath) + ";").ToUpper()) == false)
                {
                    newPath = newPath + Path.GetDirectoryName(cs.DiffApplicationPath) + ";";
                }

            // Two fixed network tool folders are added when absent.
            if (PATH.Contains(@"\\buildsrv.example\Products\Tools\winxs32;".ToUpper()) == false)
            {
                newPath += @"\\buildsrv.example\Products\Tools\winxs32;";
            }
            if (PATH.Contains(@"\\buildsrv.example\Products\Tools\winxs32\bin;".ToUpper()) == false)
            {
                newPath += @"\\buildsrv.example\Products\Tools\winxs32\bin;";
            }


            // The machine PATH is appended in its original casing after the additions, so the
            // added folders are searched first.
            newPath += Environment.GetEnvironmentVariable("PATH", EnvironmentVariableTarget.Machine);
            if (PATH.Contains(";/usr/bin".ToUpper()) == false)
            {
                newPath += ";/usr/bin";
            }

            return newPath;
        }

        /// <summary>
        /// Runs a which program from a fixed network folder with the argument perl and stores both
        /// streams in OUT and ERROR. Returns false when it cannot start or writes nothing to
        /// standard output; any output at all counts as found.
        /// </summary>
        public static bool IsPerlInPath()
        {
            using (Process p = new Process())
            {
                p.StartInfo.UseShellExecute = false;
                p.StartInfo.CreateNoWindow = true;
                p.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                p.StartInfo.WorkingDirectory = "C:\\";
                p.StartInfo.FileName = @"\\buildsrv.example\products\Tools\winxs32\which";
                p.StartInfo.Arguments = "perl";
                p.StartInfo.RedirectStandardOutput = true;
                p.StartInfo.RedirectStandardError = true;
                try
                {
                    p.Start();
                    // Standard output is read fully before standard error, in sequence rather than
                    // on two threads as in RunSimpleProcess.
                    OUT = p.StandardOutput.ReadToEnd();
                    ERROR = p.StandardError.ReadToEnd();
                    p.WaitForExit();
                }
                catch
                {
                    return false;
                }
                finally
                {
                    p.Close();
                    p.Dispose();
                }
            }

            if (OUT == "")
            {
                return false;
            }
            return true;
        }



        /// <summary>
        /// Turns a /cygdrive/x prefix into a drive letter and colon, leaving the rest, forward
        /// slashes included, as it was. Example: /cygdrive/c/work/a.txt becomes c:/work/a.txt.
        /// Null, empty or non-matching input is returned as given.
        /// </summary>
        public static string MapCygwinDriveToLocal(string path)
        {
            string mappedPath = path;
            // The ^ anchor maps only a prefix at the very start, and \w captures exactly one
            // character as the drive letter.
            Regex cygwinDriveRegex = new Regex(@"^/cygdrive/(?<driveletter>\w)");

            if (!string.IsNullOrEmpty(mappedPath) && cygwinDriveRegex.IsMatch(mappedPath))
            {
                Match cygwinDriveMatch = cygwinDriveRegex.Match(mappedPath);
                mappedPath = cygwinDriveRegex.Replace(mappedPath, string.Format("{0}:", cygwinDriveMatch.Groups["driveletter"].Value)).Trim();
            }
            return mappedPath;
        }

        /// <summary>
        /// GetPath hands back its non-empty argument, so this returns cvs.
        /// </summary>
        private static string GetCVSPath()
        {
            string mPath = GetPath("cvs");
            if (!string.IsNullOrEmpty(mPath)) return mPath;

            return string.Empty;        //if we can't find any cvs at all.
        }

        /// <summary>
        /// As with GetCVSPath, GetPath makes this return svn.
        /// </summary>
        private static string GetSVNPath()
        {
            string mPath = GetPath("svn");

            if (!string.IsNullOrEmpty(mPath)) return mPath;

            return string.Empty;        //if we can't find any svn at all.
        }

        /// <summary>
        /// Asks the where command for cmd: any standard-error text or empty output gives an empty
        /// string, otherwise the first non-empty line of OUT, so with two matches the first is
        /// returned.
        /// </summary>
        private static string WherePath(string cmd)
        {

            RunSimpleProcess(string.Empty, "where", cmd);

            if (!string.IsNullOrEmpty(ERROR) || string.IsNullOrEmpty(OUT)) return string.Empty;

            string[] mPaths = OUT.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);

            if (mPaths.Length == 0) return string.Empty;

            return mPaths[0];

        }

        /// <summary>
        /// Same as WherePath but runs which; splitting on both CR and LF handles either line
        /// ending.
        /// </summary>
        private static string WhichPath(string cmd)
        {

            RunSimpleProcess(string.Empty, "which", cmd);

            if (!string.IsNullOrEmpty(ERROR) || string.IsNullOrEmpty(OUT)) return string.Empty;

            string[] mPaths = OUT.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);

            if (mPaths.Length == 0) return string.Empty;

            return mPaths[0];

        }

        /// <summary>
        /// Returns the name unchanged, leaving the process launcher to find the program through the
        /// search path.
        /// </summary>
        private static string GetPath(string pathToFind)
        {
            return pathToFind;
        }



        /// <summary>
        /// Appends .pl and then .tcl to the machine-level PATHEXT when each is missing, writing the
        /// variable after each addition. Writing at machine scope needs administrative rights. The
        /// test is a case-sensitive substring search, so an existing .PL entry does not count. A
        /// missing machine PATHEXT makes IndexOf throw on null.
        /// </summary>
        public static void SetUpPATHEXTForPLAndTcl()
        {

            string pathext = Environment.GetEnvironmentVariable("PATHEXT", EnvironmentVariableTarget.Machine);

            if (pathext.IndexOf(".pl") < 0)
            {
                pathext = pathext + ";.pl";
                // The second check reads the already extended local string, so both additions end
                // up in the final value.
                Environment.SetEnvironmentVariable("PATHEXT", pathext, EnvironmentVariableTarget.Machine);
            }
            if (pathext.IndexOf(".tcl") < 0)
            {
                pathext = pathext + ";.tcl";
                Environment.SetEnvironmentVariable("PATHEXT", pathext, EnvironmentVariableTarget.Machine);
            }

        }

        /// <summary>
        /// Only PlatformID.Unix counts; any other value, MacOSX included, gives false.
        /// </summary>
        public static bool IsUnix()
        {
            PlatformID pid = System.Environment.OSVersion.Platform;
            if (pid == PlatformID.Unix) return true;
            return false;
        }


        /// <summary>
        /// Maps platform and version numbers to a display name. On the 9x line minor 0, 10 and 90
        /// select the three names; on NT, major 5 with minor 0 gives one name and any other minor
        /// the other. Anything not listed, such as NT major 6 or a non-Windows platform, returns an
        /// empty string.
        /// </summary>
        public static string GetOperatingSystem()
        {
            string operating_sys = "";
            OperatingSystem osInfo = System.Environment.OSVersion;

            switch (osInfo.Platform)
            {
                case PlatformID.Win32Windows:
                    switch (osInfo.Version.Minor)
                    {
                        case 0:
                            operating_sys = "Windows 95";
                            break;
                        case 10:
                            if (osInfo.Version.Revision.ToString() == "2222A")
                                operating_sys = "Windows 98 Second Edition";
                            else operating_sys = "Windows 98";
                            break;
                        case 90:
                            operating_sys = "Windows Me";
                            break;
                    }
                    break;
                case PlatformID.Win32NT:
                    switch (osInfo.Version.Major)
                    {
                        case 3:
                            operating_sys = "Windows NT 3.51";
                            break;
                        case 4:
                            operating_sys = "Windows NT 4.0";
                            break;
                        case 5:
                            if (osInfo.Version.Minor == 0)
                                operating_sys = "Windows 2000";
                            else
                                operating_sys = "Windows XP";
                            break;
                    }
                    break;
            }

            return operating_sys;
        }



        /// <summary>
        /// Checks four fixed install folders in order and returns the bin folder of the first
        /// holding perl.exe, or an empty string when none does.
        /// </summary>
        public static string GetPerlPath()
        {
            if (File.Exists(@"C:\Perl\bin\perl.exe")) return @"C:\Perl\bin";
            else if (File.Exists(@"C:\Perl64\bin\perl.exe")) return @"C:\Perl64\bin";
            else if (File.Exists(@"D:\Perl\bin\perl.exe")) return @"D:\Perl\bin";
            else if (File.Exists(@"D:\Perl64\bin\perl.exe")) return @"D:\Perl64\bin";
            else return "";
        }



        /// <summary>
        /// Finds the checkout root for a path. A file is replaced by its folder, then the loop
        /// climbs parents until it finds CVS\Repository, whose text is the repository-relative
        /// path. Removing that relative path from the end of the folder gives the root: folder
        /// C:\src\proj\mod with Repository text proj/mod gives C:\src\. With no Repository file up
        /// to the root, the starting folder is returned. The result always ends with a separator.
        /// </summary>
        public static string GetWorkingDirectory(string path)
        {
            string dir;
            if (File.Exists(path) && !Directory.Exists(path)) dir = Path.GetDirectoryName(path);
            else dir = path;

            string localPath = dir;
            string PathRoot = Path.GetPathRoot(dir);

            string repos = null;

            // The loop stops at the root without its trailing separator, such as C:, which is the
            // form the Substring cut below produces.
            while (!localPath.Equals(PathRoot.TrimEnd(Path.DirectorySeparatorChar)))
            {
                //open repository file if it exists

                if (Directory.Exists(localPath + Path.DirectorySeparatorChar + "CVS") && File.Exists(localPath + Path.DirectorySeparatorChar + "CVS" + Path.DirectorySeparatorChar + "Repository"))
                {
                    // Trim removes surrounding whitespace such as a trailing newline, which would
                    // otherwise stop the relative path from matching below.
                    repos = File.ReadAllText(localPath + Path.DirectorySeparatorChar + "CVS" + Path.DirectorySeparatorChar + "Repository").Trim();
                    break;
                }
                // Cutting at the last separator moves up one level: C:\src\proj becomes C:\src.
                localPath = localPath.Substring(0, localPath.LastIndexOf(Path.DirectorySeparatorChar));


            } //done with looping up the directories.


            // Repository text uses forward slashes, so they are changed to the local separator
            // before the search, and LastIndexOf takes the match nearest the end.
            string workingDirectory;
            if (string.IsNullOrEmpty(repos)) workingDirectory = dir;
            else workingDirectory = localPath.Substring(0, localPath.LastIndexOf(repos.Replace('/', Path.DirectorySeparatorChar)));

            if (workingDirectory.EndsWith("" + Path.DirectorySeparatorChar)) return workingDirectory;
            else return workingDirectory + Path.DirectorySeparatorChar;

        }

        #region Lock Files

        /// <summary>
        /// Tries to open each file directly in path for reading with no sharing; any failure,
        /// whether from another holder or from permissions, counts as locked. Subfolders are not
        /// checked, a missing folder returns false, and every file is still tried after the first
        /// failure.
        /// </summary>
        public static bool CheckDirIsLocked(string path)
        {
            if (!Directory.Exists(path)) return false;

            bool lockedIssue = false;

            foreach (string file in Directory.GetFiles(path))
            {
                FileStream fs = null;

                try
                {
                    fs = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.None);
                }
                catch
                {
                    lockedIssue = true;
                }
                finally
                {
                    // Each successful probe is closed at once, so the check leaves no file open.
                    if (fs != null) fs.Close();
                }
            }

            return lockedIssue;
        }

        #endregion

        #region Operating on the String Arraylist
        /// <summary>
        /// Keeps the first occurrence of each value, comparing case-insensitively with the current
        /// culture, and preserves order: [A, a, b] gives [A, b]. The dictionary's values are
        /// unused; its keys serve as the set of seen strings. A null element makes ContainsKey
        /// throw.
        /// </summary>
        public static List<string> removeDuplicates(List<string> inputList)
        {
            Dictionary<string, int> uniqueStore = new Dictionary<string, int>(StringComparer.CurrentCultureIgnoreCase);
            List<string> finalList = new List<string>();

            foreach (string currValue in inputList)
            {
                if (!uniqueStore.ContainsKey(currValue))
                {
                    uniqueStore.Add(currValue, 0);
                    finalList.Add(currValue);
                }
            }
            return finalList;
        }

        /// <summary>
        /// Splits on semicolons, removes case-insensitive duplicates and joins again with a
        /// semicolon after every entry. Example: C:\x;c:\X;D:\y gives C:\x;D:\y; and repeated empty
        /// segments keep only one, so a;;b;; gives a;;b;.
        /// </summary>
        public static string RemoveDuplicatesInPath(string PATH)
        {
            List<string> origPaths = new List<string>(PATH.Split(';'));
            origPaths = removeDuplicates(origPaths);


            string newPath = "";
            foreach (string s in origPaths)
            {
                newPath = newPath + s + ";";
            }

            return newPath;
        }
        #endregion
        #region Encoding
        /// <summary>
        /// Guesses a file's encoding from its byte-order mark. Each candidate's preamble is
        /// compared with the file's first bytes from position 0; all three are tried and the last
        /// match wins. No match, an empty file or any IOException, a missing file included, gives
        /// Encoding.Default; other exceptions such as access denied propagate.
        /// </summary>
        public static Encoding GetFileEncoding(string FileName)
        {

            Encoding Result=null;
            // Read the BOM
            System.IO.FileInfo mFileInfo = new System.IO.FileInfo(FileName);
            try
            {
                using (var mFileStream = mFileInfo.OpenRead())
                {                                        
                    // Analyze the BOM
                    Encoding[] mEncodingList = new Encoding[] { Encoding.BigEndianUnicode, Encoding.Unicode, Encoding.UTF8 };
                    
                    foreach (Encoding mEncoding in mEncodingList)
                    {
                        //reset file position
                        mFileStream.Position = 0;
                        
                        var mBOMBytes = mEncoding.GetPreamble();

                        // If we find a BOM, we are done 
                        bool mFound = true;
                        // The loop stops at the first mismatch; ReadByte returns -1 at end of
                        // file, which equals no byte value, so a file shorter than the mark does
                        // not match.
                        for (int idx = 0; mFound == true && idx < mBOMBytes.Length; idx++)
                        {
                            mFound = (mBOMBytes[idx] == mFileStream.ReadByte());
                        }
                        if (mFound)
                        {
                            Result = mEncoding;
                        }                        
                    }                    
                }
            }
            catch (IOException e)
            {
                //catch the exception but don't do anything, it'll default to encoding below.
            }

            if (Result == null)
            {                       
                Result = Encoding.Default;
            }

            return Result;
                        
        }
        #endregion

        #region Shared Folder Operations

        /// <summary>
        /// Creates a disk share through the WMI Win32_Share class on the local machine and does
        /// nothing on Unix. A non-zero ReturnValue from the create method is raised as a
        /// ManagementException carrying that code.
        /// </summary>
        public static void CreateSharedFolder(string localPath, string shareName)
        {
            //if isunix return
            if (IsUnix()) return;
            using (ManagementClass shares = new ManagementClass(new ManagementPath("\\\\.\\root\\cimv2:Win32_Share"), null))
            {
                string methodName = "create";
                ManagementBaseObject inParams = shares.GetMethodParameters(methodName);
                inParams["Name"] = shareName;
                inParams["Path"] = localPath;
                inParams["Description"] = "public shared file";
                inParams["Type"] = 0; //Disk Drive
                //Another Type:
                // DISK_DRIVE = 0
                // PRINT_QUEUE = 1
                // DEVICE = 2
                // IPC = 3
                // DISK_DRIVE_ADMIN = 2147483648
                // PRINT_QUEUE_ADMIN = 2147483649
                // DEVICE_ADMIN = 2147483650
                // IPC_ADMIN = 2147483651
                // SHARE_TEMPORARY = 1073741824
                // SHARE_REMOTE_ADMIN = 536870912
                // SHARE_PERMISSION_ADMIN = 134217728
                // SHARE_REGISTERD_CURRENT = 67108864

                ManagementBaseObject outParams = shares.InvokeMethod(methodName, inParams, null);
                // WMI reports ReturnValue as an unsigned 32-bit value, which is why the unboxing
                // cast is to uint.
                uint ret = (uint)outParams.Properties["ReturnValue"].Value;
                if(ret != 0)
                    throw new ManagementException(string.Format("Could Not Create Share {0} on local directory ({1}) Error Code: {2}", shareName, localPath, ret));
            }
        }

        /// <summary>
        /// Enumerates every local share and deletes the first whose name equals shareName exactly,
        /// case included. No match does nothing; a non-zero result throws a ManagementException,
        /// and localPath appears only in that message.
        /// </summary>
        public static void DeleteSharedFolder(string localPath, string shareName)
        {
            //if isunix return
            if (IsUnix()) return;
            using (ManagementClass mc = new ManagementClass("Win32_Share"))
            {
                foreach (ManagementObject share in mc.GetInstances())
                {
                    if (share["Name"].ToString() == shareName)
                    {
                        ManagementBaseObject outParams = share.InvokeMethod("Delete", null, null);
                        uint ret = (uint)outParams.Properties["ReturnValue"].Value;
                        if (ret != 0)
                            throw new ManagementException(string.Format("Could Not Create Share {0} on local directory ({1}) Error Code: {2}", shareName, localPath, ret));
                        break;
                    }
                }
            }
        }

        #endregion

        #region FilePath Capitalization

        /// <summary>
        /// Makes a directories given path have proper capatalization.  
        /// CVS forces uppercase drive names.  VS won't open the project otherwise
        /// </summary>
        /// <param name="dirInfo"></param>
        /// <returns></returns>
        public static string GetProperDirectoryCapitalization(DirectoryInfo dirInfo)
        {
            // Recursion climbs to the root first, whose name is kept as given; each level back
            // down looks up the child in the corrected parent and takes the on-disk spelling.
            // Example: C:\PROJ\SRC with disk names Proj and Src gives C:\Proj\Src. When no child
            // matches, the parent's full path is returned in place of a child path.
            DirectoryInfo parentDirInfo = dirInfo.Parent;
            if (null == parentDirInfo)
                return dirInfo.Name;
            string parentName = GetProperDirectoryCapitalization(parentDirInfo);

            if (Directory.Exists(parentName))
            {
                foreach (DirectoryInfo directoryInfo in new DirectoryInfo(parentName).GetDirectories())
                    if (directoryInfo.Name.Equals(dirInfo.Name, StringComparison.CurrentCultureIgnoreCase))
                        return Path.Combine(parentName, directoryInfo.Name);
            }

            return parentDirInfo.FullName;
        }

        /// <summary>
        /// Make a file's paths given path have proper capatalization.
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static string GetProperFilePathCapitalization(string path)
        {
            // The folder part is corrected first, then the file name is matched case-insensitively
            // inside it; if the folder is missing or no file matches, the input path comes back
            // unchanged.
            string fileName = Path.GetFileName(path);
            DirectoryInfo parentDirInfo = new DirectoryInfo(Path.GetDirectoryName(path));
            string parentName = GetProperDirectoryCapitalization(parentDirInfo);
            parentDirInfo = new DirectoryInfo(parentName);
            if (parentDirInfo.Exists)
            {
                foreach (FileInfo currFileInfo in parentDirInfo.GetFiles())
                {
                    if (currFileInfo.Name.Equals(fileName, StringComparison.CurrentCultureIgnoreCase))
                        return Path.Combine(parentName, currFileInfo.Name);
                }
            }
            return path;

        }

        #endregion

        //get DirectorySize of a given directory path.
        public static long DirSize(string dirPath)
        {
            // A missing folder counts as size 0.
            if (!Directory.Exists(dirPath)) return 0;
            DirectoryInfo di = new DirectoryInfo(dirPath);
            return DirSize(di);
        }

        /// <summary>
        /// Sums file lengths recursively. Failures add fixed amounts instead of throwing: 1024 for
        /// a file whose length cannot be read, 1024 when the file list fails, 5120 for a subfolder
        /// whose walk throws and 10240 when the subfolder list fails. Example: files of 100 and 200
        /// bytes plus an unreadable subfolder list give 10540.
        /// </summary>
        public static long DirSize(DirectoryInfo d)
        {
            long Size = 0;
            // Add file sizes.

            FileInfo[] fis;
            try
            {
                fis = d.GetFiles();            
                foreach (FileInfo fi in fis)
                {
                    try
                    {
                        Size += fi.Length;
                    }
                    catch (Exception e)
                    {
                        Size += 1024;
                    }
                }
            }
            catch (Exception e)
            {
                Size += 1024;
            }

            // Add subdirectory sizes.
            try
            {
                DirectoryInfo[] dis = d.GetDirectories();
                foreach (DirectoryInfo di in dis)
                {
                    try
                    {
                        Size += DirSize(di);
                    }
                    catch (Exception e)
                    {
                        Size += (1024 * 5);
                        continue;
                    }
                }
            }
            catch (Exception e)
            {
                Size += (1024 * 10);
            }

            return (Size);
        }
    }

}
