/*
 * Callback signature taking the single EthernetDevice raised by a discovery handler.
 */
namespace Brarimex.Discovery
{
	public delegate void DiscoveredNewDeviceDelegate(EthernetDevice device);
}
