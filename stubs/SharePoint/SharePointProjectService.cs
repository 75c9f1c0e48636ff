// Stands in for the SharePoint tools of the Visual Studio host (Microsoft.VisualStudio.SharePoint): the project
// service over the solution on disk. A project is a SharePoint project when it holds Package\Package.package; its
// items are the folders with a SharePointProjectItem.spdata (ids from the project file's SharePointProjectItemId),
// its features the Features\<name>\<name>.feature files; BuildPackage writes the .wsp (a cabinet, made by gcab).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Microsoft.VisualStudio.SharePoint
{
    public interface ISharePointProjectService
    {
        ISharePointProjectCollection Projects { get; }
    }

    public interface ISharePointProjectCollection : IEnumerable<ISharePointProject>
    {
        ISharePointProject this[string projectFullName] { get; }
    }

    public interface ISharePointProject
    {
        string Name { get; }
        string FullPath { get; }
        ISharePointProjectPackage Package { get; }
        IEnumerable<ISharePointProjectItem> ProjectItems { get; }
        IEnumerable<ISharePointProjectFeature> Features { get; }
    }

    public interface ISharePointProjectPackage
    {
        IPackage Model { get; }
        string OutputPath { get; }
        void BuildPackage();
    }

    public interface IPackage
    {
        string Name { get; }
    }

    public interface ISharePointProjectItem
    {
        Guid Id { get; }
        string Name { get; }
        IEnumerable<ISharePointProjectItemFile> Files { get; }
    }

    public interface ISharePointProjectItemFile
    {
        string Name { get; }
        string FullPath { get; }
        string DeploymentRoot { get; }
        string DeploymentPath { get; }
        ISharePointProjectItem ProjectItem { get; }
    }

    public interface ISharePointProjectFeature
    {
        string Name { get; }
        IEnumerable<ISharePointProjectItem> ProjectItems { get; }
    }

    public class SharePointProjectService : ISharePointProjectService, ISharePointProjectCollection
    {
        private readonly string _solutionFolder;

        public SharePointProjectService(string solutionFolder)
        {
            _solutionFolder = solutionFolder;
        }

        public ISharePointProjectCollection Projects => this;

        public ISharePointProject this[string projectFullName] =>
            this.FirstOrDefault(p => string.Equals(Path.GetFullPath(p.FullPath), Path.GetFullPath(projectFullName), StringComparison.OrdinalIgnoreCase));

        public IEnumerator<ISharePointProject> GetEnumerator()
        {
            // Read anew each time, as the IDE sees the files as they are now.
            return Directory.GetFiles(_solutionFolder, "*.csproj", SearchOption.AllDirectories)
                .Where(file => File.Exists(Path.Combine(Path.GetDirectoryName(file), "Package", "Package.package")))
                .Select(file => (ISharePointProject)new Project(file)).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        private static string Local(string path)
        {
            return path.Replace('\\', Path.DirectorySeparatorChar);
        }

        private class Project : ISharePointProject, ISharePointProjectPackage, IPackage
        {
            private readonly string _folder;

            public Project(string fullPath)
            {
                FullPath = fullPath;
                _folder = Path.GetDirectoryName(fullPath);
                var package = XDocument.Load(Path.Combine(_folder, "Package", "Package.package")).Root;
                Model = this;
                PackageName = (string)package.Attribute("name") ?? Name;
                var ids = XDocument.Load(fullPath).Descendants().Where(e => e.Name.LocalName == "SharePointProjectItemId")
                    .ToDictionary(e => Path.GetFullPath(Path.Combine(_folder, Local((string)e.Parent.Attribute("Include")))), e => Guid.Parse(e.Value));
                ProjectItems = Directory.GetFiles(_folder, "SharePointProjectItem.spdata", SearchOption.AllDirectories)
                    .Select(file => new SpItem(file, ids.TryGetValue(Path.GetFullPath(file), out var id) ? id : Guid.Empty)).ToList();
                var featuresFolder = Path.Combine(_folder, "Features");
                Features = (Directory.Exists(featuresFolder) ? Directory.GetFiles(featuresFolder, "*.feature", SearchOption.AllDirectories) : new string[0])
                    .Select(file => new Feature(file, ProjectItems)).ToList();
            }

            public string Name => Path.GetFileNameWithoutExtension(FullPath);
            public string FullPath { get; }
            public ISharePointProjectPackage Package => this;
            public IEnumerable<ISharePointProjectItem> ProjectItems { get; }
            public IEnumerable<ISharePointProjectFeature> Features { get; }
            public IPackage Model { get; }
            private string PackageName { get; }
            string IPackage.Name => PackageName;
            /// <summary>
            /// The path is always bin\Debug, whatever the build configuration, whereas Visual
            /// Studio follows the project's output settings.
            /// </summary>
            public string OutputPath => Path.Combine(_folder, "bin", "Debug", PackageName + ".wsp");

            /// <summary>
            /// Lays the project items' files out as they go under the SharePoint root and packs them with a
            /// manifest into the .wsp cabinet.
            /// </summary>
            public void BuildPackage()
            {
                var stage = Path.Combine(Path.GetTempPath(), "wsp-" + Guid.NewGuid().ToString("N"));
                var files = new List<string>();
                // The project is not built first, the manifest lists only template and root files,
                // with no assemblies or feature manifests, and a new SolutionId is made on every
                // call; Visual Studio's packaging builds the project, adds those entries and keeps
                // the same solution id from build to build.
                var manifest = new XElement("Solution", new XAttribute("SolutionId", Guid.NewGuid()));
                foreach (var item in ProjectItems)
                {
                    var feature = Features.FirstOrDefault(f => f.ProjectItems.Contains(item));
                    foreach (var file in item.Files.Where(f => f.DeploymentRoot.Length > 0))
                    {
                        var location = (file.DeploymentRoot + file.DeploymentPath).Replace("{SharePointRoot}\\", "")
                            .Replace("{FeatureName}", feature?.Name ?? item.Name) + file.Name;
                        var template = location.StartsWith("Template\\", StringComparison.OrdinalIgnoreCase);
                        manifest.Add(new XElement(template ? "TemplateFile" : "RootFile",
                            new XAttribute("Location", template ? location.Substring(9) : location)));
                        files.Add(Local(location));
                        Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(stage, Local(location))));
                        File.Copy(file.FullPath, Path.Combine(stage, Local(location)), true);
                    }
                }

                Directory.CreateDirectory(stage);
                manifest.Save(Path.Combine(stage, "manifest.xml"));
                files.Insert(0, "manifest.xml");
                Directory.CreateDirectory(Path.GetDirectoryName(OutputPath));
                File.Delete(OutputPath);
                // gcab is started without the shell, so it must be found on the PATH; Visual
                // Studio packs the cabinet itself.
                var startInfo = new ProcessStartInfo("gcab", "-c \"" + OutputPath + "\" " + string.Join(" ", files.Select(f => "\"" + f + "\"")))
                {
                    WorkingDirectory = stage,
                    UseShellExecute = false,
                    RedirectStandardError = true
                };
                using (var process = Process.Start(startInfo))
                {
                    var error = process.StandardError.ReadToEnd();
                    process.WaitForExit();
                    Directory.Delete(stage, true);
                    if (process.ExitCode != 0) throw new InvalidOperationException("Package build failed: " + error);
                }
            }
        }

        private class SpItem : ISharePointProjectItem
        {
            public SpItem(string spdataFile, Guid id)
            {
                Id = id;
                var folder = Path.GetDirectoryName(spdataFile);
                Name = Path.GetFileName(folder);
                Files = XDocument.Load(spdataFile).Descendants().Where(e => e.Name.LocalName == "ProjectItemFile")
                    .Select(e => (ISharePointProjectItemFile)new ItemFile(this, Path.Combine(folder, Local((string)e.Attribute("Source"))),
                        (string)e.Attribute("Target") ?? "", (string)e.Attribute("Type"))).ToList();
            }

            public Guid Id { get; }
            public string Name { get; }
            public IEnumerable<ISharePointProjectItemFile> Files { get; }
        }

        private class ItemFile : ISharePointProjectItemFile
        {
            public ItemFile(ISharePointProjectItem item, string fullPath, string target, string type)
            {
                ProjectItem = item;
                FullPath = fullPath;
                DeploymentPath = target;
                switch (type)
                {
                    case "RootFile":
                        DeploymentRoot = "{SharePointRoot}\\";
                        break;
                    case "TemplateFile":
                        DeploymentRoot = "{SharePointRoot}\\Template\\";
                        break;
                    case "ElementManifest":
                    case "ElementFile":
                        DeploymentRoot = "{SharePointRoot}\\Template\\Features\\{FeatureName}\\";
                        break;
                    default:
                        DeploymentRoot = string.Empty;
                        break;
                }
            }

            public string Name => Path.GetFileName(FullPath);
            public string FullPath { get; }
            public string DeploymentRoot { get; }
            public string DeploymentPath { get; }
            public ISharePointProjectItem ProjectItem { get; }
        }

        private class Feature : ISharePointProjectFeature
        {
            public Feature(string featureFile, IEnumerable<ISharePointProjectItem> projectItems)
            {
                Name = Path.GetFileNameWithoutExtension(featureFile);
                var ids = XDocument.Load(featureFile).Descendants().Where(e => e.Name.LocalName == "projectItemReference")
                    .Select(e => Guid.Parse((string)e.Attribute("itemId"))).ToList();
                ProjectItems = projectItems.Where(item => ids.Contains(item.Id)).ToList();
            }

            public string Name { get; }
            public IEnumerable<ISharePointProjectItem> ProjectItems { get; }
        }
    }
}
