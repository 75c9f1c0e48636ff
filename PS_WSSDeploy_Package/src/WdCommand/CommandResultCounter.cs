/*
 * Holds tallies of succeeded and failed outcomes, both starting at zero.
 */
namespace PS_WSSDeploy_Package.WdCommand
{
    public class CommandResultCounter
    {
        public int Succeeded { get; set; }
        public int Failed { get; set; }
    }
}
