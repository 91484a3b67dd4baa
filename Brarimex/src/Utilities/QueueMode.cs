/*
 * Selects queue behavior; Circular is zero, so it is the default value.
 */
namespace Brarimex.Utilities
{
	public enum QueueMode 
	{
		Circular = 0,
		AutoSave = 1
	}		
}
