namespace ZENRIVAN.WSSDeploy.VSAddin.WdCommand
{
    /// <summary>
    /// Result counter
    /// </summary>
    public class CommandResultCounter
    {
        /// <summary>
        /// Gets or sets Succeeded.
        /// </summary>
        public int Succeeded { get; set; }

        /// <summary>
        /// Gets or sets Failed.
        /// </summary>
        public int Failed { get; set; }
    }
}
