/*
 * Defines an internal contract whose implementers carry out their command through one
 * parameterless call.
 */
namespace ZENRIVAN.WSSDeploy.VSAddin.WdCommand
{
	internal interface IWdCmd
	{
		void Execute();

	}
}
