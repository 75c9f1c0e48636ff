using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using EnvDTE;
using ZENRIVAN.WSSDeploy.Client;
using PS_WSSDeploy_Package.Utils;

namespace PS_WSSDeploy_Package.Application
{
    public enum WdProjectItemType
    {
        File,
        Folder,
        Unknown
    }

    public enum SpFileToken
    {
        ProjectAssemblyFullName,
        ProjectAssemblyFileNameWithoutExtension,
        ProjectAssemblyPublicKeyToken,
        FeatureFileName,
        FeatureFileNameWithoutExtension,
        FeatureDeploymentPath,
        FeatureId
    }

    public static class SharePointProjectManager
    {
        public static List<RootFile> GetRootFiles(string rootFilesPath)
        {
            var dte = DTEManager.Instance;
            var project = dte.GetAllProjectOfSolution().FirstOrDefault(p => p.UniqueName == rootFilesPath);

            if (project == null)
            {
                throw new ApplicationException(string.Format(WssDeployResources.CopyThisToRootCmd_ProjectIsNotLocatedInSharePointRoot, rootFilesPath));
            }

            var projectPath = project.GetPropertyValue(ProjectProperty.FILE_NAME);
            var retValue = new List<RootFile>();

            var rootFolder = Utils.Utils.GetSharePointRootDir(project, projectPath);
            if ((rootFolder != null))
            {
                FindRootFiles(project.ProjectItems, retValue, Path.GetDirectoryName(projectPath), rootFolder);
            }

            return retValue;
        }

        private static void FindRootFiles(ProjectItems items, List<RootFile> rootFiles, string projectPath, string rootDir)
        {
            foreach (ProjectItem item in items)
            {

                switch (ConvertItemKindToProjectItemType(item.Kind))
                {
                    case WdProjectItemType.File:
                        string fileName = item.Name;
                        string filePath = item.GetPropertyValue(ProjectItemProperty.FULL_PATH);
                        if ((File.Exists(filePath)))
                        {
                            string relativePath = FileManager.GetRelativePath(projectPath, filePath);
                            relativePath = relativePath.Replace(rootDir + Path.DirectorySeparatorChar, "");

                            var pathFile = Path.GetDirectoryName(relativePath) + Path.DirectorySeparatorChar +
                                           Path.GetFileNameWithoutExtension(relativePath);

                            rootFiles.Add(new RootFile(fileName, pathFile));
                        }
                        break;
                    case WdProjectItemType.Folder:
                        FindRootFiles(item.ProjectItems, rootFiles, projectPath, rootDir);
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
        }

        public static List<Feature> GetFeatures(string projectName)
        {
            var features = new List<Feature>();
            var dte = DTEManager.Instance;
            var project = dte.GetAllProjectOfSolution().First(p => p.UniqueName == projectName);

            var projectPath = project.GetPropertyValue(ProjectProperty.FILE_NAME);
            foreach (ProjectItem featureItem in project.ProjectItems.Item("Features").ProjectItems)
            {
                CollectFeatures(featureItem, projectPath, features);
            }

            return features;
        }

        public static void ReplaceToken(SpFileToken token, string strForReplace, List<RootFile> rootFiles)
        {
            foreach (var rootFile in rootFiles)
            {
                var fileContents = File.ReadAllText(rootFile.SourceFullName);

                switch (token)
                {
                    case SpFileToken.ProjectAssemblyFullName:
                        break;
                    default:
                        Trace.WriteLine("Token for replace not defined");
                        break;
                }

                File.WriteAllText(rootFile.SourceFullName, fileContents);
            }
        }

        #region Private methods

        private static void CollectFeatures(ProjectItem item, string projectPath, List<Feature> result)
        {
            EnvDTE.Properties properties = item.Properties;
            var folder = (string)properties.Item("FullPath").Value;
            var files = Directory.GetFiles(folder, "Feature.xml", SearchOption.AllDirectories);
            if (files.Length > 0)
            {
                result.Add(new Feature(Path.Combine(folder, files[0]), projectPath));
            }
        }

        private static WdProjectItemType ConvertItemKindToProjectItemType(string itemKind)
        {
            if (itemKind.Equals(VsxProjectItemKinds.FILE))
                return WdProjectItemType.File;
            if (itemKind.Equals(VsxProjectItemKinds.FOLDER))
                return WdProjectItemType.Folder;

            return WdProjectItemType.Unknown;
        }
      
        #endregion
    }
}
