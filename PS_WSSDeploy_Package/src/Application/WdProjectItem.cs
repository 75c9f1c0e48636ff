using EnvDTE;

namespace PS_WSSDeploy_Package.Application
{
    /// <summary>
    /// A project item selected in the Solution Explorer: its name and the file or folder on disk.
    /// </summary>
    public class WdProjectItem
    {
        public WdProjectItem(ProjectItem projectItem)
        {
            Name = projectItem.Name;
            FullPath = projectItem.FileNames[0];
        }

        public string Name { get; }

        public string FullPath { get; }
    }

    /// <summary>
    /// A file of a SharePoint project item with the place it is deployed to.
    /// </summary>
    public class SharePointProjectItem
    {
        public string Name { get; set; }
        public string FullPath { get; set; }
        public string DeploymentLocation { get; set; }
        public System.Guid ProjectItemId { get; set; }
    }
}
