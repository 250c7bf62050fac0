namespace Draverix.SystemFrameworks.Threading
{
	/// <summary>
	/// The priority of the threads that process a GenericQueue.
	/// </summary>
	public enum QueuePriority
	{
		Low,
		Normal
	}
}
