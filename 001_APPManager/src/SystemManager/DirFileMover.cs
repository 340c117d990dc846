using System;
using System.IO;

namespace APPManager.SystemManager
{
    /// <summary>
    /// Copies the history cache to its new folder for Setting's cache move, one file at a time so
    /// the progress dialog can count them; a move is aborted (Setting.flag_abort_db_move) or stops
    /// when the target disk is full (is_overload).
    /// </summary>
    public class DirFileMover
    {
        public static bool is_overload = false;

        public void CopyFolterContents(string sourceFolder, string destinationFolder, ref int copy_count)
        {
            is_overload = false;
            if (!Directory.Exists(sourceFolder))
                return;
            foreach (string file in Directory.GetFiles(sourceFolder, "*", SearchOption.AllDirectories))
            {
                if (Setting.flag_abort_db_move)
                    return;
                string target = destinationFolder + file.Substring(sourceFolder.Length);
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                try
                {
                    File.Copy(file, target, true);
                }
                catch (IOException) when (new DriveInfo(Path.GetPathRoot(Path.GetFullPath(target))).AvailableFreeSpace < new FileInfo(file).Length)
                {
                    is_overload = true;
                    return;
                }
                copy_count++;
            }
        }

        /// <summary>Deletes the folder's files and sub-folders; the folder itself stays.</summary>
        public static void DeleteFolderContents(string folder) => WidgetsContainer.Common.DeleteAllContentInDirectory(folder);
    }
}
