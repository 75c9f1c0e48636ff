/*
 * Single-method contract for a unit of work; commands implement it and pass themselves to AddTask.
 */
namespace PS_WSSDeploy_Package.Utils
{
	public interface Task
	{
		void TaskExecute();
	}
}
