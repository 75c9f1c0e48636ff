/*
 * Wraps common file-system tasks behind GestioneFiles, whose constructor builds one DirectoryClass
 * and one FileClass and exposes them through read-only properties. The directory methods check
 * existence first, so creating an existing folder, or deleting or copying a missing one, does
 * nothing. FileClass adds a delete that retries after changing permissions, a fixed date stamp and
 * a file-name cleaner.
 */
using System;
using System.IO;
using System.Security.AccessControl;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;
using FunzioniComuni.My;

namespace FunzioniComuni
{
    public class GestioneFiles
    {
        private FunzioniComuni.DirectoryClass _Directory;
        private FileClass _File;

        public GestioneFiles()
        {
            _Directory = new DirectoryClass();
            _File = new FileClass();
        }

        public DirectoryClass Directory
        {
            get
            {
                return _Directory;
            }
        }

        public FileClass File
        {
            get
            {
                return _File;
            }
        }
    }

    public class DirectoryClass
    {

        public DirectoryClass()
        {
        }

        public bool TestaEsistenza(string PercorsoCartella)
        {
            bool TestaEsistenzaRet = default;
            if (System.IO.Directory.Exists(PercorsoCartella))
            {
                TestaEsistenzaRet = true;
            }
            else
            {
                TestaEsistenzaRet = false;
            }

            return TestaEsistenzaRet;
        }

        public void Create(string PercorsoCartella)
        {
            if (!TestaEsistenza(PercorsoCartella))
            {
                System.IO.Directory.CreateDirectory(PercorsoCartella);
            }
        }

        public void Delete(string PercorsoCartella)

        {
            if (TestaEsistenza(PercorsoCartella))
            {
                // The true flag removes the folder together with all its files and subfolders.
                System.IO.Directory.Delete(PercorsoCartella, true);
            }
        }

        public void Copy(string CartellaDaCopiare, string CartellaDestinazione)

        {
            if (TestaEsistenza(CartellaDaCopiare))
            {
                // Uses the Visual Basic My file-system helper, which copies the whole tree,
                // subfolders included.
                MyProject.Computer.FileSystem.CopyDirectory(CartellaDaCopiare, CartellaDestinazione);
            }

        }

    }


    public class FileClass
    {

        public FileClass()
        {
        }

        public bool TestaEsistenza(string NomeFile)
        {
            bool TestaEsistenzaRet = default;
            if (System.IO.File.Exists(NomeFile))
            {
                TestaEsistenzaRet = true;
            }
            else
            {
                TestaEsistenzaRet = false;
            }

            return TestaEsistenzaRet;
        }

        /// <summary>
        /// Deletes the file if present. On access denied it grants the current user rights, clears
        /// the read-only flag and retries. Any failure in either attempt is swallowed, so the
        /// caller must recheck existence to learn the outcome.
        /// </summary>
        public void Delete(string NomeFile)

        {
            if (TestaEsistenza(NomeFile))
            {
                try
                {
                    System.IO.File.Delete(NomeFile);
                }
                catch (UnauthorizedAccessException ex)
                {
                    try
                    {
                        
                        var Directory = new System.IO.DirectoryInfo(NomeFile);
                        DirectorySecurity dsecurity = Directory.GetAccessControl();
                        System.IO.FileInfo file = new System.IO.FileInfo(NomeFile);

                        FileSecurity fsecurity = file.GetAccessControl();

                        // The rule names the current Windows user as reported by the Visual Basic
                        // My.User object.
                        dsecurity.AddAccessRule(new FileSystemAccessRule(MyProject.User.Name, FileSystemRights.FullControl, AccessControlType.Allow));
                        Directory.SetAccessControl(dsecurity);

                        fsecurity.AddAccessRule(new FileSystemAccessRule(MyProject.User.Name, FileSystemRights.ChangePermissions, AccessControlType.Allow));
                        file.SetAccessControl(fsecurity);

                        // Read-only files reject deletion, so the flag is cleared before the
                        // second attempt.
                        file.IsReadOnly = false;
                        System.IO.File.Delete(NomeFile);

                    }
                    catch (Exception exc)
                    {

                    }
                }
                catch (Exception ex)
                {

                }

            }
        }

        /// <summary>
        /// Sets creation, last-write and last-access times to the same fixed local time, whatever
        /// the file's real history.
        /// </summary>
        public void ChangeFileDates(string MyFile)

        {
            var MyDate = new DateTime(2001, 8, 31, 11, 0, 0, new System.Globalization.GregorianCalendar());
            var FileInfo = new System.IO.FileInfo(MyFile);
            FileInfo.CreationTime = MyDate;
            FileInfo.LastWriteTime = MyDate;
            FileInfo.LastAccessTime = MyDate;
        }

        public string GetValidName(string FileName)
        {
            // Trims, then removes backslash, slash, double quote and colon while keeping every
            // other character, so ' C:\a/b.txt ' becomes 'Cab.txt'.
            return FileName.Trim().Replace(@"\", "").Replace(@"/", "").Replace(@"""", "").Replace(@":", "");

        }

    }
}
