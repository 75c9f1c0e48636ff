/*
 * Reads a feature definition file once at construction and keeps the Id, Title and Scope
 * attributes of its root element; a missing attribute gives null.
 */
using System.IO;
using System.Xml.Linq;

namespace PS_WSSDeploy_Package.FileAnalyzer
{
    /// <summary>
    /// A feature of a project, read from its Feature.xml.
    /// </summary>
    public class Feature
    {
        public Feature(string featureFileName, string projectPath)
        {
            FeatureFileName = featureFileName;
            ProjectPath = projectPath;
            var root = XDocument.Load(featureFileName).Root;
            Id = (string)root.Attribute("Id");
            Title = (string)root.Attribute("Title");
            Scope = (string)root.Attribute("Scope");
        }

        public string FeatureFileName { get; }
        public string ProjectPath { get; }
        /// <summary>
        /// The name of the folder holding the file, e.g. "C:\P\Features\Orders\Feature.xml" gives
        /// "Orders".
        /// </summary>
        public string Name => Path.GetFileName(Path.GetDirectoryName(FeatureFileName));
        public string Id { get; }
        public string Title { get; }
        public string Scope { get; }
    }
}
