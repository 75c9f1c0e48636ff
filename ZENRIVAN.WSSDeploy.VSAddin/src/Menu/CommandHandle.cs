/*
 * Holds a Visual Studio EnvDTE command together with an execute delegate and a status delegate,
 * exposed as three plain get/set properties with no checks.
 */
namespace ZENRIVAN.WSSDeploy.VSAddin.Menu
{
    using EnvDTE;
    using System.Runtime.CompilerServices;

    public class CommandHandle
    {
        /// <summary>
        /// The backing fields start as null, and each setter stores its value as given, so
        /// replacing one delegate leaves the command and the other delegate in place.
        /// </summary>
        private EnvDTE.Command commandObject;
        private ExecuteDelegate executeMethod;
        private StatusDelegate statusMethod;

        public EnvDTE.Command CommandObject
        {
            get
            {
                return this.commandObject;
            }
            set
            {
                this.commandObject = value;
            }
        }

        public ExecuteDelegate ExecuteMethod
        {
            get
            {
                return this.executeMethod;
            }
            set
            {
                this.executeMethod = value;
            }
        }

        public StatusDelegate StatusMethod
        {
            get
            {
                return this.statusMethod;
            }
            set
            {
                this.statusMethod = value;
            }
        }
    }
}
