using System;

namespace Brarimex.Ports
{
	/// <summary>
	/// This is the base class for all physical or logical communications ports.
	/// </summary>
	public abstract class Port
	{
		/// <summary>
		/// Delegate to call when a return message from the stitch is received.
		/// </summary>
		public delegate void ReceivedDataHandler(byte [] data);

		/// <summary>
		/// This delegate is invoked when comm is lost
		/// </summary>
		public delegate void LostConnectionHandler();

		/// <summary>
		/// Issued when data has been received from port.
		/// </summary>
		public event ReceivedDataHandler ReceivedData;

		/// <summary>
		/// Issued when the connection is no longer NOT valid.  This could be a socket or serial port that is
		/// disconnected.
		/// </summary>
		public event LostConnectionHandler LostConnection;

		/// <summary>
		/// Holds no state. Derived classes own the transport and raise the events through the
		/// protected helpers.
		/// </summary>
		public Port()
		{
		}

		/// <summary>
		/// Connect to the serial port.
		/// </summary>
		/// <param name="timeout">Timeout in milli-seconds.</param>
		/// <returns>True if connected.</returns>
		public abstract bool Connect(int timeout);

		/// <summary>
		/// Close the port.
		/// </summary>
		public abstract void Close();

		/// <summary>
		/// Send data out the serial port.
		/// </summary>
		/// <param name="data">Data to send out the port.</param>
		/// <returns>True if no errors.</returns>
		public abstract bool Send(byte [] data);

		/// <summary>
		/// Send data out the serial port.
		/// </summary>
		/// <param name="data">Data to send out the port.</param>
		/// <param name="length">Length of data to send.</param>
		/// <returns>True if no errors.</returns>
		public abstract bool Send(byte [] data, int length);

		/// <summary>
		/// A derived class should be able to determine if the port is still active and valid.
		/// </summary>
		public abstract bool IsConnected();

	
		/// <summary>
		/// Software should call this method (in the base class) when data is available to give to 
		/// attached event sinks.
		/// </summary>
		/// <param name="data">Data received.</param>
		protected void OnReceivedData(byte[] data)
		{
			// With no handlers attached the data is dropped. Handlers run synchronously on the
			// calling thread, and an exception from one skips the rest and reaches the caller.
			if(ReceivedData != null)
			{
				ReceivedData(data);
			}
		}
		
		/// <summary>
		/// Called when communications is no longer valid.
		/// </summary>
		protected void OnLostConnection()
		{
			// Same rules as OnReceivedData: no handlers means nothing happens, and handlers run on
			// the caller's thread.
			if(LostConnection != null)
			{
				LostConnection();
			}
		}
	}
}
