/*
 * Wraps the Visual Studio SharePoint project service and the DTE automation model to answer
 * questions about SharePoint projects: whether a project is one, where its package is written and
 * what it is called, and which project files deploy under a root path. GetRootFiles builds
 * RootFile entries from project item files that have a deployment root, resolving the feature-name
 * token through each project's features. GetRootFileForItem and GetRootFilesForWdItems filter that
 * list by path, and ReplaceToken fills each entry's Content with a token-substituted copy of its
 * file. GetFeatures walks a project's Features folder through DTE. The project service is looked
 * up once and cached in a static field.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using EnvDTE;
using Microsoft.VisualStudio.SharePoint;
using ZENRIVAN.WSSDeploy.Client;
using PS_WSSDeploy_Package.FileAnalyzer;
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
        /// <summary>
        /// Filled on the first access to Service, and every public method goes through that
        /// property, so the global service lookup runs only once unless it returned null.
        /// </summary>
        private static ISharePointProjectService _service;
        private static ISharePointProjectService Service { get { return _service ?? (_service = GetService()); } }

        private static ISharePointProjectService GetService()
        {
            return (ISharePointProjectService)Microsoft.VisualStudio.Shell.Package.GetGlobalService(typeof(ISharePointProjectService));
        }

        public static bool IsSharePointProject(string projectFullName)
        {
            // True when the service's project collection yields a non-null project for this full
            // name.
            return Service.Projects[projectFullName] != null;
        }

        public static void BuildPackage(string projectFullName)
        {
            Service.Projects[projectFullName].Package.BuildPackage();
        }

        public static string GetWspFullPath(string projectFullName)
        {
            ISharePointProject proj = Service.Projects[projectFullName];
            return proj.Package.OutputPath;
        }

        public static string GetWspName(string projectFullName)
        {
            // The file name is the package model name with the WSP extension appended.
            return Service.Projects[projectFullName].Package.Model.Name + Utils.Constants.WspExt;
        }

        public static List<RootFile> GetRootFiles(string projectName)
        {
            // A null or empty projectName takes files from every SharePoint project; otherwise
            // only the project whose Name matches is read.
            List<RootFile> rootFiles = new List<RootFile>();
            List<SharePointProjectItem> itemsWithDeplymentPath = new List<SharePointProjectItem>();
            // Maps each project item id to the name of the feature that contains it; it is not
            // cleared between projects, so later passes also see earlier projects' entries.
            Dictionary<Guid, string> projectFeaturesItems = new Dictionary<Guid, string>();
            // Full paths already collected, so a file reached through several project items is
            // listed once, keeping the location of its first occurrence.
            List<string> containingPathItemAdded = new List<string>();
            foreach (var proj in Service.Projects)
            {
                if(proj.Name != projectName && !string.IsNullOrEmpty(projectName)) continue;
                foreach (var projectItem in proj.ProjectItems)
                {
                    foreach (var projectItemFile in projectItem.Files)
                    {
                        // Files without a deployment root are not root files and are skipped.
                        if (!string.IsNullOrEmpty(projectItemFile.DeploymentRoot) && !containingPathItemAdded.Contains(projectItemFile.FullPath))
                        {
                            // The location is the root plus the relative path; it may still hold
                            // the feature-name token until the feature loop below resolves it.
                            itemsWithDeplymentPath.Add(new SharePointProjectItem()
                            {
                                Name = projectItemFile.Name,
                                FullPath = projectItemFile.FullPath,
                                DeploymentLocation = projectItemFile.DeploymentRoot + projectItemFile.DeploymentPath,
                                ProjectItemId = projectItemFile.ProjectItem.Id
                            });
                            containingPathItemAdded.Add(projectItemFile.FullPath);
                        }
                    }
                }
                foreach (var projectFeature in proj.Features)
                {
                    foreach (var featureProjectItem in projectFeature.ProjectItems)
                    {
                        // If an item belongs to several features, the last feature iterated wins.
                        projectFeaturesItems[featureProjectItem.Id] = projectFeature.Name;
                    }
                }
                // Runs once per project over every item gathered so far; an item already resolved
                // no longer contains the token, so repeat passes leave it unchanged.
                foreach (var keyValuePair in projectFeaturesItems)
                {
                    foreach (var spProjItem in itemsWithDeplymentPath)
                    {
                        if (spProjItem.ProjectItemId == keyValuePair.Key)
                        {
                            spProjItem.DeploymentLocation = spProjItem.DeploymentLocation.Replace(Utils.Constants.FeatureNameToken, keyValuePair.Value);
                        }
                    }
                }
            }

            foreach (var spProjItem in itemsWithDeplymentPath)
            {
                // Items still holding the feature-name token were matched to no feature and are
                // left out.
                if(spProjItem.DeploymentLocation.Contains(Utils.Constants.FeatureNameToken)) continue;
                // Every RootToken occurrence is removed and the file name appended: a location of
                // RootToken followed by TEMPLATE\ with name a.xml gives TEMPLATE\a.xml.
                rootFiles.Add(new RootFile() { Path = spProjItem.FullPath, DeploymentPath = spProjItem.DeploymentLocation.Replace(Utils.Constants.RootToken,string.Empty) + spProjItem.Name });
            }


            return rootFiles;
        }

        /// <summary>
        /// Returns the root file whose path equals the given path, or every root file beneath it
        /// when the path is a folder.
        /// </summary>
        public static List<RootFile> GetRootFileForItem(string projectItemFullPath)
        {
            List<RootFile> rootFilesForProperty = new List<RootFile>();
            List<RootFile> rootFiles = GetRootFiles(null);
            foreach (RootFile rootFile in rootFiles)
            {
                // An exact match ends the scan, so it comes back alone unless folder matches
                // appeared before it in list order.
                if (rootFile.Path.Equals(projectItemFullPath))
                {
                    rootFilesForProperty.Add(rootFile);
                    break;
                }

                if (rootFile.Path.StartsWith(projectItemFullPath.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar))
                {
                    rootFilesForProperty.Add(rootFile);
                }
            }

            return rootFilesForProperty;
        }

        /// <summary>
        /// Same matching as GetRootFileForItem, but over several items and without stopping at an
        /// exact match.
        /// </summary>
        public static List<RootFile> GetRootFilesForWdItems(List<WdProjectItem> projectItems)
        {
            List<RootFile> rootFilesForProperty = new List<RootFile>();
            List<RootFile> rootFiles = GetRootFiles(null);
            foreach (RootFile rootFile in rootFiles)
            {
                foreach (WdProjectItem projectItem in projectItems)
                {
                    if (rootFile.Path.Equals(projectItem.FullPath))
                    {
                        // The Contains check keeps one entry when a file is covered by several
                        // items, such as the file itself and its parent folder.
                        if (!rootFilesForProperty.Contains(rootFile))
                            rootFilesForProperty.Add(rootFile);
                    }
                    else if (rootFile.Path.StartsWith(projectItem.FullPath.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar))
                    {
                        if (!rootFilesForProperty.Contains(rootFile))
                            rootFilesForProperty.Add(rootFile);
                    }
                }
            }

            return rootFilesForProperty;
        }

        /// <summary>
        /// Content is rebuilt from the file on disk on each call, not from any existing Content, so
        /// each call gives the file with only this token replaced.
        /// </summary>
        public static void ReplaceToken(SpFileToken token, string value, List<RootFile> rootFiles)
        {
            foreach (var rootFile in rootFiles)
            {
                byte[] buffer = System.IO.File.ReadAllBytes(rootFile.Path);
                // The bytes go through Encoding.Default both ways, so the file content is only
                // preserved where it round-trips through that encoding.
                string content = StringUtils.ByteArrayToStr(buffer);
                string contentWithReplacedToken = content.Replace(SpFileTokenString.Get(token), value);
                rootFile.Content = StringUtils.StrToByteArray(contentWithReplacedToken);
            }
        }

        public static List<Feature> GetFeatures(string projectName)
        {
            var features = new List<Feature>();
            var dte = DTEManager.Instance;
            // First throws InvalidOperationException when no project in the solution has this
            // UniqueName.
            var project = dte.GetAllProjectOfSolution().First(p => p.UniqueName == projectName);

            var projectPath = project.GetPropertyValue(ProjectProperty.FILE_NAME);
            foreach (ProjectItem featureItem in project.ProjectItems.Item("Features").ProjectItems)
            {
                CollectFeatures(featureItem, projectPath, features);
            }

            return features;
        }

        #region Private methods

        /// <summary>
        /// Searches the item's folder and all subfolders for Feature.xml and builds a Feature from
        /// the first match; a folder without one adds nothing.
        /// </summary>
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

        /// <summary>
        /// Compares case-sensitively with the two kind constants; any other kind maps to Unknown.
        /// </summary>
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
