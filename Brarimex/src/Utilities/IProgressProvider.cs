/*
 * Reports progress as a title, a label and an integer percent completed.
 */
namespace Brarimex.Utilities
{
	public interface IProgressProvider
	{
		string ProgressTitle { get; }
		string ProgressLabel { get; }
		int PercentCompleted { get; }
	}
}
