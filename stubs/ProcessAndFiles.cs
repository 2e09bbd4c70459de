// Stand-in for the process and file tools of the installer's common tools library
// (HP.CommonTools.CSI), which is not here: they run programs and copy and delete files with
// System.Diagnostics and System.IO.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace HP.CommonTools.CSI
{
    public interface IProcessStart
    {
        void Setup(string path, string command, string arguments);
        void Start();
        void WaitForCompletion();
        int GetReturnValue();
    }

    /// <summary>
    /// Runs a command in a folder: the command file is taken from that folder when it is there,
    /// else found on PATH.
    /// </summary>
    public class ProcessStart : IProcessStart
    {
        string m_path;
        string m_command;
        string m_arguments;
        Process m_process;

        public void Setup(string path, string command, string arguments)
        {
            m_path = path;
            m_command = command;
            m_arguments = arguments;
        }

        public void Start()
        {
            string localCommand = string.IsNullOrEmpty(m_path) ? m_command : Path.Combine(m_path, m_command);
            ProcessStartInfo startInfo = new ProcessStartInfo(File.Exists(localCommand) ? localCommand : m_command, m_arguments ?? string.Empty);
            startInfo.WorkingDirectory = m_path ?? string.Empty;
            startInfo.UseShellExecute = false;
            m_process = Process.Start(startInfo);
        }

        public void WaitForCompletion()
        {
            m_process.WaitForExit();
        }

        public int GetReturnValue()
        {
            return m_process.ExitCode;
        }
    }

    public interface IFileManipulator
    {
        bool Exists(string path);
        bool Copy(string sourceFile, string targetFile);
        bool Copy(string sourceDir, string targetDir, string includePattern);
        bool DeleteFile(string file);
        bool DeleteDir(string dir);
        bool DeleteDirIfEmpty(string dir);
    }

    /// <summary>
    /// Copies and deletes files and folders; each call says whether it was done.
    /// </summary>
    public class FileManipulator : IFileManipulator
    {
        public bool Exists(string path)
        {
            return File.Exists(path) || Directory.Exists(path);
        }

        public bool Copy(string sourceFile, string targetFile)
        {
            return Try(() =>
            {
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(targetFile)));
                File.Copy(sourceFile, targetFile, true);
            });
        }

        public bool Copy(string sourceDir, string targetDir, string includePattern)
        {
            return Try(() =>
            {
                string[] files = Directory.GetFiles(sourceDir, includePattern);
                Directory.CreateDirectory(targetDir);
                foreach (string file in files)
                {
                    File.Copy(file, Path.Combine(targetDir, Path.GetFileName(file)), true);
                }
            });
        }

        public bool DeleteFile(string file)
        {
            return File.Exists(file) && Try(() => File.Delete(file));
        }

        public bool DeleteDir(string dir)
        {
            return Try(() => Directory.Delete(dir, true));
        }

        public bool DeleteDirIfEmpty(string dir)
        {
            return Directory.Exists(dir) && !Directory.EnumerateFileSystemEntries(dir).Any() && Try(() => Directory.Delete(dir));
        }

        private static bool Try(Action work)
        {
            try
            {
                work();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
