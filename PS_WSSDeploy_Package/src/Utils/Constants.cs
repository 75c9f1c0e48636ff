/*
 * Shared string constants: the solution package file extension, the root folder names "12" and
 * "14", and the brace-delimited token texts.
 */
namespace PS_WSSDeploy_Package.Utils
{
    public static class Constants
    {
        public const string WspExt = ".wsp";

        public const string Root12Name = "12";
        public const string Root14Name = "14";

        #region Tokens

        public const string RootToken = "{SharePointRoot}";
        public const string FeatureNameToken = "{FeatureName}";

        #endregion
    }
}
