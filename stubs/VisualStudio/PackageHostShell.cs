// Stands in for the Visual Studio shell's managed package framework (Microsoft.VisualStudio.Shell.15.0), which
// comes with the IDE and needs WPF, missing under Mono: the package base class sited by the IDE, the menu command
// service and the registration attributes. The stand-in IDE hands this assembly to a package asking for the shell.
using System;
using System.ComponentModel.Design;

namespace Microsoft.VisualStudio.Shell
{
    public abstract class Package : IServiceProvider
    {
        private static IServiceProvider _globalProvider;
        private IServiceProvider _site;

        /// <summary>Sites the package in the IDE (the first site is the global one) and initializes it.</summary>
        public void SetSite(IServiceProvider site)
        {
            _site = site;
            _globalProvider = _globalProvider ?? site;
            Initialize();
        }

        protected virtual void Initialize()
        {
        }

        protected object GetService(Type serviceType)
        {
            return _site?.GetService(serviceType);
        }

        object IServiceProvider.GetService(Type serviceType)
        {
            return GetService(serviceType);
        }

        public static object GetGlobalService(Type serviceType)
        {
            return _globalProvider?.GetService(serviceType);
        }
    }

    public class OleMenuCommandService : MenuCommandService
    {
        public OleMenuCommandService(IServiceProvider serviceProvider) : base(serviceProvider)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public sealed class PackageRegistrationAttribute : Attribute
    {
        public bool UseManagedResourcesOnly { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public sealed class InstalledProductRegistrationAttribute : Attribute
    {
        public InstalledProductRegistrationAttribute(string productName, string productDetails, string productId)
        {
        }

        public int IconResourceID { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, Inherited = true, AllowMultiple = true)]
    public sealed class ProvideMenuResourceAttribute : Attribute
    {
        public ProvideMenuResourceAttribute(string resourceID, int version)
        {
        }
    }
}
