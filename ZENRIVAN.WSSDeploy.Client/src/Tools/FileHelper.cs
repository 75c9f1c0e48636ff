/*
 * Turns local files into WSSFile name-and-bytes records, grouped in WSSFiles, for sending to the
 * deployment service. File2WSSFiles takes either a single file or a whole directory tree, which it
 * walks through the recursive FileStreamEntryBuilder. CreateWSSFile names each record either by
 * its bare file name or by its path below a named root folder. Target2WSSFiles and
 * TargetPdb2WSSFiles gather a build output and its symbol files. Create turns RootFile entries
 * into records named by their deployment paths. Every method reads each file's whole contents into
 * memory at once.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ZENRIVAN.WSSDeploy.Contract;

namespace ZENRIVAN.WSSDeploy.Client.Tools
{
    /// <summary>
    /// FileHelper
    /// </summary>
    internal class FileHelper
    {
        /// <summary>
        /// 將檔案或目錄資料序列化為WssFiles型態
        /// </summary>
        /// <param name="sharePointRootFolder"></param>
        /// <param name="path"></param>
        /// <param name="withPath"></param>
        /// <returns></returns>
        public static WSSFiles File2WSSFiles(string sharePointRootFolder, string path, bool withPath)
        {
            // A file path is checked before a directory path, so a plain file becomes a one-record
            // WSSFiles.
            if (File.Exists(path))
            {
                FileInfo fi = new FileInfo(path);
                return new WSSFiles { Files = { CreateWSSFile(sharePointRootFolder, fi, withPath) } };
            }
            if (Directory.Exists(path))
            {
                WSSFiles ret = new WSSFiles();
                List<WSSFile> files = new List<WSSFile>();
                // The shared list is filled depth-first by the recursive builder and then assigned
                // to the result.
                FileStreamEntryBuilder(sharePointRootFolder, path, ref files, withPath);

                ret.Files = files;
                return ret;
            }
            // A path that is neither an existing file nor an existing directory throws
            // DirectoryNotFoundException, even when a file was meant.
            throw new DirectoryNotFoundException();
        }
        /// <summary>
        /// 將檔案資料序列化為WssFile型態
        /// </summary>
        /// <param name="sharePointRootFolder"></param>
        /// <param name="fi"></param>
        /// <param name="withPath"></param>
        /// <returns></returns>
        public static WSSFile CreateWSSFile(string sharePointRootFolder, FileInfo fi, bool withPath)
        {
            // The root name is wrapped in separators so it matches a whole folder name, not part
            // of one.
            var rootSegment = Path.DirectorySeparatorChar + sharePointRootFolder + Path.DirectorySeparatorChar;
            // Example on Windows: root "Root" and full name "C:\proj\Root\TEMPLATE\a.xml" give the
            // segment "\Root\", so the record is named "TEMPLATE\a.xml"; with withPath false it is
            // just "a.xml".
            var filename = withPath ? fi.FullName.Substring(fi.FullName.IndexOf(rootSegment) + rootSegment.Length) : fi.Name;

            return new WSSFile
            {
                Name = filename,
                Content = File.ReadAllBytes(fi.FullName)
            };
        }
        /// <summary>
        /// 將目錄資料序列化為WssFile Collection型態
        /// </summary>
        /// <param name="sharePointRootFolder"></param>
        /// <param name="folder"></param>
        /// <param name="fileList"></param>
        /// <param name="withPath"></param>
        public static void FileStreamEntryBuilder(string sharePointRootFolder, string folder, ref List<WSSFile> fileList, bool withPath)
        {
            // The .svn check runs on entry, so a .svn folder and everything below it is skipped,
            // including the starting folder itself if it has that name.
            var oDirectoryInfo = new DirectoryInfo(folder);
            // 不檢查.svn目錄
            if (oDirectoryInfo.Name == ".svn")
                return;

            // A folder's own files are added before any of its subfolders are visited, so records
            // come out in depth-first order.
            var files = oDirectoryInfo.GetFiles();
            foreach (var fi in files)
            {
                fileList.Add(CreateWSSFile(sharePointRootFolder, fi, withPath));
            }

            var dirs = oDirectoryInfo.GetDirectories();
            foreach (var di in dirs)
            {
                FileStreamEntryBuilder(sharePointRootFolder, di.FullName, ref fileList, withPath);
            }
        }
        /// <summary>
        /// 將目標檔案(及其pdb檔)序列化為WssFiles型態
        /// </summary>
        /// <param name="targetPath"></param>
        /// <param name="withPdb"></param>
        /// <returns></returns>
        public static WSSFiles Target2WSSFiles(string targetPath, bool withPdb)
        {
            // A missing target throws before anything is read, so the result always holds at least
            // the target itself.
            if (!File.Exists(targetPath))
                throw new FileNotFoundException();

            WSSFiles ret = new WSSFiles();
            List<WSSFile> files = new List<WSSFile>();
            // Add target
            files.Add(new WSSFile
                          {
                              Name = Path.GetFileName(targetPath),
                              Content = File.ReadAllBytes(targetPath)
                          });
            // 若設定要包含pdb檔, 並且有存在pdb，則將pdb一併加入
            if (withPdb)
            {
                // Example: "C:\bin\A.dll" looks for "C:\bin\A.pdb" and names the record "A.pdb".
                string pdbName = Path.GetFileNameWithoutExtension(targetPath) + ".pdb";
                string pdbFullName = Path.Combine(Path.GetDirectoryName(targetPath), pdbName);
                // A missing symbol file is not an error; the result then holds only the target.
                if (File.Exists(pdbFullName))
                {
                    files.Add(new WSSFile
                                  {
                                      Name = pdbName,
                                      Content = File.ReadAllBytes(pdbFullName)
                                  });

                }
            }
            ret.Files = files;
            return ret;
        }
        /// <summary>
        /// 將目錄中pdb檔序列化為WssFiles型態
        /// </summary>
        /// <param name="folder"></param>
        /// <returns></returns>
        public static WSSFiles TargetPdb2WSSFiles(string folder)
        {
            WSSFiles ret = new WSSFiles();
            List<WSSFile> files = new List<WSSFile>();
            DirectoryInfo oDirectoryInfo = new DirectoryInfo(folder);
            var diFiles = oDirectoryInfo.GetFiles();
            foreach (var fi in diFiles)
            {
                // Only the top-level files of the folder are examined, and the extension
                // comparison is case-sensitive, so ".PDB" is not matched.
                if (fi.Extension == ".pdb")
                {
                    files.Add(new WSSFile
                    {
                        Name = fi.Name,
                        Content = File.ReadAllBytes(fi.FullName)
                    });
                }
            }
            ret.Files = files;
            return ret;
        }

        /// <summary>
        /// 將RootFile的Collection轉換為WssFiles型態
        /// </summary>
        /// <param name="rootFiles"></param>
        /// <returns></returns>
        public static WSSFiles Create(List<RootFile> rootFiles)
        {
            WSSFiles ret = new WSSFiles();
            // An entry whose Path does not exist on disk is skipped even when it carries Content.
            foreach (var rootFile in rootFiles.Where(rootFile => File.Exists(rootFile.Path)))
            {
                // Records are added straight into the Files list of the new WSSFiles; in-memory
                // Content is used in preference to reading the file from disk.
                ret.Files.Add(new WSSFile
                                  {
                                      Name = rootFile.DeploymentPath,
                                      Content = rootFile.Content ?? File.ReadAllBytes(rootFile.Path)
                                  });
            }
            return ret;
        }
    }
}
