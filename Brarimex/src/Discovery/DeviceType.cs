/*
 * Device kinds that discovery can report, with Unknown as the zero default.
 */
namespace Brarimex.Discovery
{
	public enum DeviceType
	{
		Unknown = 0,

		TIPS = 1,
		TIPSCE = 2,
		PrintController = 3
	}
}
