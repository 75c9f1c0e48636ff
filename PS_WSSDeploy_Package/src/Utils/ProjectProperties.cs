using EnvDTE;

namespace PS_WSSDeploy_Package.Utils
{
    /// <summary>
    /// Names of the project properties the package reads.
    /// </summary>
    public static class ProjectProperty
    {
        public const string FILE_NAME = "FileName";
        public const string FULL_PATH = "FullPath";
    }

    /// <summary>
    /// The kinds of project items (EnvDTE's physical file and folder).
    /// </summary>
    public static class VsxProjectItemKinds
    {
        public const string FILE = EnvDTE.Constants.vsProjectItemKindPhysicalFile;
        public const string FOLDER = EnvDTE.Constants.vsProjectItemKindPhysicalFolder;
    }

    public static class ProjectExtensions
    {
        /// <summary>
        /// A project property as text; the project's file name is its full path.
        /// </summary>
        public static string GetPropertyValue(this Project project, string propertyName)
        {
            if (propertyName == ProjectProperty.FILE_NAME)
            {
                return project.FullName;
            }

            return (string)project.Properties.Item(propertyName).Value;
        }
    }
}
