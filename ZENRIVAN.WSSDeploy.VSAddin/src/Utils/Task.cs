namespace ZENRIVAN.WSSDeploy.VSAddin.Utils
{
	/// <summary>
	/// Interface for the task in the queue
	/// </summary>
	public interface Task
	{
		/// <summary>
		/// Task execute method
		/// </summary>
		void TaskExecute();
	}
}
