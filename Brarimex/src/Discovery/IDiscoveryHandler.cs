/*
 * Contract for device discovery with Startup, Discover, addressed SendMessage of an
 * IBinaryReadWrite payload, Shutdown, and a DiscoveredNewDevice event.
 */
using System;
using System.Net;

using Brarimex.IO;

namespace Brarimex.Discovery
{
	public interface IDiscoveryHandler
	{
		void Startup();
		void Discover();
		void SendMessage(IPAddress ipAddress, int messageId, IBinaryReadWrite message);
		void Shutdown();

		Type HandlerType { get; }

		event DiscoveredNewDeviceDelegate DiscoveredNewDevice;
	}
}
