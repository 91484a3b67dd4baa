using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using Brarimex.IO;
using Brarimex.Messaging;

namespace Brarimex.Discovery
{
	/// <summary>
	/// Description of our Discovery Manager class.
	/// </summary>
	public class DiscoveryManager
	{
		private static DiscoveryManager m_instance = null;
	

		public static void CreateInstance()
		{
			if ( m_instance == null )
			{
				m_instance = new DiscoveryManager();
			}
		}

		public static DiscoveryManager Current
		{
			get
			{
				return m_instance;
			}
		}


		// Returns discovered devices...
		private List<EthernetDevice> m_devices;
		public List<EthernetDevice> Devices
		{
			get
			{
				return m_devices;
			}
		}


		private List<IDiscoveryHandler> m_discoveryHandlers;
		public List<IDiscoveryHandler> DiscoveryHandlers
		{
			get
			{
				return m_discoveryHandlers;
			}
		}


		// Members we need to lock on for multithreaded safety
		bool m_waitingForResponse;
		int m_responseMessageId;
		System.Net.IPAddress m_responseIPAddress;
		IBinaryReadWrite m_responseMessage;
		AutoResetEvent m_receivedResponseEvent;


		/// <summary>
		/// Constructor:  
		/// </summary>
		/// <remarks>
		/// This is private so that this class must use the standard singleton pattern
		/// </remarks>
		private DiscoveryManager()
		{
			// Initialize 
			m_devices = new List<EthernetDevice>();
			m_discoveryHandlers = new List<IDiscoveryHandler>();

			// Hook in to the Event Manager so we can listen for discovery response messages...
			EventManager.Register( this );
			EventManager.Subscribe( Guid.Empty, typeof( DiscoveryMessageEvent ), this, new EventManager.ProcessEventHandler( OnDiscoveryMessage ) );
			
			// Initialize state in case we need to discover...
			Startup();
		}


		public IDiscoveryHandler FindHandler( Type handlerType )
		{
			IDiscoveryHandler newHandler = null;
			foreach ( IDiscoveryHandler handler in m_discoveryHandlers )
			{
				if ( handler.HandlerType == handlerType )
				{
					newHandler = handler;
					break;
				}
			}
			return newHandler;
		}

		public void AddHandler( IDiscoveryHandler newHandler )
		{
			IDiscoveryHandler existingHandler = FindHandler( newHandler.HandlerType );
			if ( existingHandler == null )
			{
				m_discoveryHandlers.Add( newHandler );
				newHandler.Startup();

				newHandler.DiscoveredNewDevice += new DiscoveredNewDeviceDelegate( OnFoundNewDevice );
			}
		}

		private void OnFoundNewDevice( EthernetDevice newDevice )
		{
            if (newDevice != null && newDevice.IsValid())
            {
                // Add the new device, if it doesn't exist
                bool insert = false;

                foreach (EthernetDevice device in m_devices)
                {
                    if (device.IPAddress.Equals(newDevice.IPAddress) && device.DeviceId == newDevice.DeviceId)
                    {
                        insert = true;
                        break;
                    }
                }

                if (!insert)
                {
                    m_devices.Add(newDevice);
                    EventManager.FireEvent(Guid.Empty, new DiscoveredNewDeviceEvent(newDevice));
                }
            }
		}

		public void Discover()
		{
			// Clear
			m_devices.Clear();

			// Discover, Discover, Discover...
			foreach ( IDiscoveryHandler handler in m_discoveryHandlers )
			{
				handler.Discover();
			}

		}

		/// <summary>
		/// Sets the discovery manager into a startup state...
		/// </summary>
		public void Startup()
		{
			// Initialize some state...
			m_waitingForResponse = false;
			m_responseMessageId = 0;
			m_responseIPAddress = IPAddress.None;
			m_responseMessage = null;
			m_receivedResponseEvent = new System.Threading.AutoResetEvent( false );

			// Clear any previous devices...
			m_devices.Clear();

			// Launch all handlers...
			foreach ( IDiscoveryHandler handler in m_discoveryHandlers )
			{
				handler.Startup();
			}
		}
		
		public void Shutdown()
		{
			foreach ( IDiscoveryHandler handler in m_discoveryHandlers )
			{
				handler.Shutdown();
			}

			if ( m_receivedResponseEvent != null )
			{
				m_receivedResponseEvent.Close();
				m_receivedResponseEvent = null;
			}


			EventManager.Unregister( this );
		}


		public void SendMessage( System.Net.IPAddress ipAddress, int messageId, IBinaryReadWrite message )
		{
			foreach ( IDiscoveryHandler handler in m_discoveryHandlers )
			{
				handler.SendMessage( ipAddress, messageId, message );
			}
		}


		public bool SendMessageAndGetResponse( System.Net.IPAddress ipAddress, int messageId, IBinaryReadWrite message, int timeout, int responseId, out IBinaryReadWrite responseMessage )
		{
			bool retVal = false;

			lock ( this )
			{
				m_responseMessageId = responseId;
				m_responseIPAddress = ipAddress;
				m_responseMessage = null;

				m_waitingForResponse = true;
				m_receivedResponseEvent.Reset();

				// Send the request out via all the handlers...
				foreach ( IDiscoveryHandler handler in m_discoveryHandlers )
				{
					handler.SendMessage( ipAddress, messageId, message );
				}

				// The wait stays inside the lock, so a second caller cannot replace the awaited
				// response before this one has it.
				if ( m_receivedResponseEvent.WaitOne( timeout, false ) )
				{
					// We got a response!
					responseMessage = m_responseMessage;
					retVal = true;
				}
				else
				{
					responseMessage = null;
				}

				m_responseMessage = null;
				m_waitingForResponse = false;
			}

			return retVal;
		}

		private void OnDiscoveryMessage( object eventData )
		{
			// Check if we are waiting for a response...
			DiscoveryMessageEvent msgEvent = (DiscoveryMessageEvent)eventData;
			if ( m_waitingForResponse )
			{
				if ( msgEvent.MessageId == m_responseMessageId && msgEvent.Sender.Address.ToString() == m_responseIPAddress.ToString() )
				{
					m_responseMessage = msgEvent.Message;
					m_receivedResponseEvent.Set();
				}
			}       

		}		

	}

}
