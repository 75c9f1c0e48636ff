using System;

namespace PS_WSSDeploy_Package.Application
{
    public static class SpFileTokenString
    {
        /// <summary>
        ///     Full name of the assembly of the current Visual Studio project excluding the .dll extension.
        ///     For example, if the current project builds an assembly called Project1.dll with public token 32ab4ba72db4de5,
        ///     the value that replaces this token is: Project1, Version=1.0.0.0, Culture=neutral, PublicKeyToken=32ab4ba72db4de5
        /// </summary>
        public const string ProjectAssemblyFullName = "$SharePoint.Project.AssemblyFullName$";

        /// <summary>
        ///     The name of the assembly that is built by the recently built Visual Studio 2010 project excluding file extension.
        /// </summary>
        public const string ProjectAssemblyFileNameWithoutExtension = "$SharePoint.Project.AssemblyFileNameWithoutExtension$";

        /// <summary>
        ///     The public key token of the compiled assembly produced by a Visual Studio 2010 project.
        /// </summary>
        public const string ProjectAssemblyPublicKeyToken = "$SharePoint.Project.AssemblyPublicKeyToken$";

        /// <summary>
        ///     File name of the file deployed to the server.
        /// </summary>
        public const string FeatureFileName = "$SharePoint.Feature.FileName$";

        /// <summary>
        ///     File name of the file deployed to the server without its extension.
        /// </summary>
        public const string FeatureFileNameWithoutExtension = "$SharePoint.Feature.FileNameWithoutExtension$";

        /// <summary>
        /// The deployment path of the file where it is deployed on the server.
        /// </summary>
        public const string FeatureDeploymentPath = "$SharePoint.Feature.DeploymentPath$";

        /// <summary>
        ///     The SharePoint Feature ID the represents the Visual Studio 2010 project.
        /// </summary>
        public const string FeatureId = "$SharePoint.Feature.Id$";

        public static string Get(SpFileToken token)
        {
            switch (token)
            {
                case SpFileToken.ProjectAssemblyFullName:
                    return ProjectAssemblyFullName;
                case SpFileToken.ProjectAssemblyFileNameWithoutExtension:
                    return ProjectAssemblyFileNameWithoutExtension;
                case SpFileToken.ProjectAssemblyPublicKeyToken:
                    return ProjectAssemblyPublicKeyToken;
                case SpFileToken.FeatureFileName:
                    return FeatureFileName;
                case SpFileToken.FeatureFileNameWithoutExtension:
                    return FeatureFileNameWithoutExtension;
                case SpFileToken.FeatureDeploymentPath:
                    return FeatureDeploymentPath;
                case SpFileToken.FeatureId:
                    return FeatureId;
                default:
                    throw new ArgumentException("token");
            }
        }
    }
}
