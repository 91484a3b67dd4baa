/*
 * Runs one TCP connection to a peer that exchanges framed commands. A reader thread turns received
 * bytes into commands, and a writer thread sends queued commands one at a time. SendMessage queues
 * a command and releases a semaphore slot; the writer then sends it and, for data packets and
 * IToDirector commands, blocks until the reader signals the matching acknowledgement or the ack
 * timeout passes. The reader acknowledges incoming data packets and IToDirector commands, hands
 * each parsed command to ReceivedMessage subscribers, and completes a pending
 * SendMessageAndGetResponse when the awaited message ID arrives. SendMessage needs SetSocket to
 * have run, since the queue, semaphore and threads are created there, and a lost connection is
 * reported as a ClientDisconnectedEvent fired with Guid.Empty as its source.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Brarimex.Communications;
using Brarimex.Messaging;
using Brarimex.Threading;
using Brarimex.Utilities;

#endregion

namespace LorneZo.DynamicData
{
  public class ddSocketClient : ISocketClient
  {
    /// <summary>
    /// Size of the reusable receive buffer; a frame longer than one read is joined across reads in
    /// Port_ReceivedData.
    /// </summary>
    private const int BUFFER_SIZE = 13312;

    private IddConfig _config;
    private string m_serverIpAddress;
    private int m_serverPort;
    private Socket m_socket;
    private Thread m_connectThread;
    private AutoResetEvent m_connectEvent;
    /// <summary>
    /// Set true only by SetSocket and false only by Disconnect; while it is false the writer sends
    /// neither queued messages nor keep-alives.
    /// </summary>
    private bool m_connected;
    private bool m_keepAlivesEnabled;

    /// <summary>
    /// Milliseconds the writer waits for an acknowledgement, and also how long Disconnect sleeps
    /// before aborting threads.
    /// </summary>
    private int m_ackTimeout;
    /// <summary>
    /// Signalled by the reader on an acknowledge (ID 32) and a data acknowledge (ID 37)
    /// respectively; being auto-reset, each signal releases one writer wait.
    /// </summary>
    private AutoResetEvent m_receivedAckEvent;
    private AutoResetEvent m_receivedDAckEvent;

    private ManualResetEvent m_killThreadEvent;
    /// <summary>
    /// Counts queued messages: each SendMessage releases one slot and each writer wake on it takes
    /// one.
    /// </summary>
    private Semaphore m_messageSemaphore;
    private Queue<IddCommand> m_messageQueue;
    /// <summary>
    /// Holds the single outstanding request of SendMessageAndGetResponse; it is replaced with a
    /// fresh instance after each request, which clears Waiting.
    /// </summary>
    private ddMessageResponse m_messageResponse;
    private AutoResetEvent m_receivedResponseEvent;

    private Thread m_readerThread;
    private ThreadPriority m_readerThreadPriority;
    private Thread m_writerThread;
    private ThreadPriority m_writerThreadPriority;

    public event EventHandler<EventArgs> ReceivedMessage;
    public event EventHandler<EventArgs> SentMessage;

    public string ServerIpAddress
    {
      get { return m_serverIpAddress; }
    }

    public int ServerPortNumber
    {
      get { return m_serverPort; }
    }

    public System.Net.IPEndPoint RemoteEndPoint
    {
      get
      {
        if (m_socket != null && m_socket.Connected)
        {
          return m_socket.RemoteEndPoint as System.Net.IPEndPoint;
        }
        else
        {
          return new System.Net.IPEndPoint(0, 0);
        }
      }
    }

    public ThreadPriority ReaderThreadPriority
    {
      get { return m_readerThreadPriority; }
      set
      {
        m_readerThreadPriority = value;
        if (m_readerThread != null)
        {
          // Applies the change to a thread that is already running; otherwise the value is used
          // when SetSocket creates the thread.
          m_readerThread.Priority = m_readerThreadPriority;
        }
      }
    }

    public ThreadPriority WriterThreadPriority
    {
      get { return m_writerThreadPriority; }
      set
      {
        m_writerThreadPriority = value;
        if (m_writerThread != null)
        {
          m_writerThread.Priority = m_writerThreadPriority;
        }
      }
    }

    /// <summary>
    /// Bytes of a frame whose ETX has not arrived yet; Port_ReceivedData puts them in front of the
    /// next read.
    /// </summary>
    private List<byte> _largeCommand = new List<byte>();
    /// <summary>
    /// Used for an outgoing connection: Connect later opens the socket to this address and port.
    /// </summary>
    public ddSocketClient(int serverPort, string serverIpAddress, IddConfig config)
    {
      _config = config;
      // Init must run before the address and port are stored, because it resets both.
      Init();
      m_serverIpAddress = serverIpAddress;
      m_serverPort = serverPort;
    }

    /// <summary>
    /// Wraps an already connected socket and starts its reader and writer threads at once. The port
    /// stored is the local port the socket was accepted on, which ddSocketManager maps back to a
    /// line index.
    /// </summary>
    public ddSocketClient(Socket socket, IddConfig config)
    {
      _config = config;
      Init();

      SetSocket(socket);
      m_serverPort = (socket.LocalEndPoint as IPEndPoint).Port;
    }

    /// <summary>
    /// Records the keep-alive choice without attaching the socket; Startup must be called with the
    /// socket before any thread runs or any message can be queued.
    /// </summary>
    public ddSocketClient(Socket socket, IddConfig config, bool enableKeepAlive)
    {
      _config = config;
      Init();

      m_serverPort = (socket.LocalEndPoint as IPEndPoint).Port;
      m_keepAlivesEnabled = enableKeepAlive;
    }

    public void Startup(Socket socket)
    {
      SetSocket(socket);
    }

    /// <summary>
    /// Resets every field to its unconnected default; the ack timeout is 10000 ms and both threads
    /// default to AboveNormal priority.
    /// </summary>
    private void Init()
    {
      m_serverIpAddress = "";
      m_serverPort = 0;
      m_socket = null;
      m_connectThread = null;
      m_connectEvent = null;
      m_connected = false;
      m_readerThreadPriority = ThreadPriority.AboveNormal;
      m_writerThreadPriority = ThreadPriority.AboveNormal;
      m_ackTimeout = 10000;
      m_keepAlivesEnabled = false;

      m_receivedDAckEvent = null;
      m_receivedAckEvent = null;
      m_killThreadEvent = null;
      m_messageSemaphore = null;
      m_messageQueue = null;
      m_readerThread = null;
      m_writerThread = null;
    }

    /// <summary>
    /// m_connectEvent must exist before the thread starts, because ConnectCallback signals it.
    /// </summary>
    private void StartConnectThread()
    {
      m_connectEvent = new AutoResetEvent(false);
      m_connectThread = new Thread(new ThreadStart(ConnectThread));
      m_connectThread.Name = "ddSocketClient.ConnectThread";
      m_connectThread.IsBackground = true;
      m_connectThread.Start();
    }

    /// <summary>
    /// All wait handles and the queue are built before either thread starts, because both threads
    /// use them as soon as they run.
    /// </summary>
    private void SetSocket(Socket socket)
    {
      m_connected = true;
      m_socket = socket;

      m_killThreadEvent = new ManualResetEvent(false);
      m_receivedAckEvent = new AutoResetEvent(false);
      m_receivedDAckEvent = new AutoResetEvent(false);
      m_messageSemaphore = new Semaphore(0, int.MaxValue);
      m_messageQueue = new Queue<IddCommand>();
      m_messageResponse = new ddMessageResponse();
      m_receivedResponseEvent = new AutoResetEvent(false);

      m_readerThread = new Thread(new ThreadStart(ReaderThread));
      m_readerThread.Name = "ddSocketClient.ReaderThread";
      m_readerThread.IsBackground = true;
      m_readerThread.Priority = m_readerThreadPriority;
      m_readerThread.Start();

      m_writerThread = new Thread(new ThreadStart(WriterThread));
      m_writerThread.Name = "ddSocketClient.WriterThred";
      m_writerThread.IsBackground = true;
      m_writerThread.Priority = m_writerThreadPriority;
      m_writerThread.Start();
    }

    #region Startup/Shutdown code
    /// <summary>
    /// Retries every 2 seconds until a connect completes: each attempt waits on m_connectEvent,
    /// which ConnectCallback sets only on success, and a timed-out attempt's socket is closed
    /// before a new one is made.
    /// </summary>
    private void ConnectThread()
    {
      bool connected = false;

      // IPAddress.Parse accepts only a numeric address, so a host name cannot be used here.
      IPEndPoint endPoint = new IPEndPoint(IPAddress.Parse(m_serverIpAddress), m_serverPort);

      while (!connected)
      {
        Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
        LingerOption lingerOption = new LingerOption(false, 0);
        socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Linger, lingerOption);
        socket.SetSocketOption(SocketOptionLevel.Tcp, SocketOptionName.Debug, 1);

        socket.BeginConnect(endPoint, ConnectCallback, socket);
        if (m_connectEvent.WaitOne(2000, false))
        {
          connected = true;
          SetSocket(socket);
        }
        else
        {
          socket.Close();
        }
      }
    }

    /// <summary>
    /// Completes a BeginConnect; the socket arrives through AsyncState. A failed connect throws
    /// from EndConnect and is swallowed, so the waiting caller simply times out.
    /// </summary>
    private void ConnectCallback(IAsyncResult result)
    {
      Socket socket = (Socket)result.AsyncState;
      try
      {
        if (socket != null)
        {
          socket.EndConnect(result);
          // Fires only when the connect succeeded; a refused or closed attempt throws above.
          if (socket.Connected)
          {
            m_connectEvent.Set();
          }
        }
      }
      catch (Exception)
      {
      }
    }

    /// <summary>
    /// Reads until a receive returns 0 bytes or throws, then reports the disconnect once and exits.
    /// </summary>
    private void ReaderThread()
    {
      bool done = false;

      byte[] buffer = new byte[BUFFER_SIZE];

      while (!done)
      {
        int numBytes;

        try
        {
          numBytes = m_socket.Receive(buffer, 0, buffer.Length, SocketFlags.None);
        }
        catch (Exception)
        {
          numBytes = 0;
        }

        //if there are no more bytes to read the connection was closed
        if (numBytes > 0)
        {
          // Copies only the bytes read, since the buffer is reused and overwritten by the next
          // Receive.
          byte[] data = new byte[numBytes];
          Array.Copy(buffer, 0, data, 0, numBytes);
          Port_ReceivedData(new List<byte>(data));
        }
        else
        {
          Logger.AddLog(LogType.Error, "ddSocketClient", "Lost socket connection because we read 0 bytes");
          done = true;
          OnDisconnected();
        }
      }
    }

    /// <summary>
    /// Waits on the kill event, the message semaphore and a timeout at once. Index 0 ends the loop,
    /// index 1 sends one queued message, and -1 sends a keep-alive when enabled.
    /// </summary>
    private void WriterThread()
    {
      WaitHandle[] events = new WaitHandle[2];
      bool done = false;

      events[0] = m_killThreadEvent;
      events[1] = m_messageSemaphore;

      while (!done)
      {
        // _config.KeepAliveTimeout is how long the writer may sit idle before a keep-alive goes
        // out; any wake restarts that wait.
        int result = ThreadUtil.WaitAny(events, _config.KeepAliveTimeout, false);
        if (result == -1)
        {
          // send ddKeepAliveCmd here
          if (m_connected && m_keepAlivesEnabled)
          {
            IddCommand msg = new ddKeepAliveCmd();
            // The keep-alive goes through the queue, so it wakes this loop again on the semaphore
            // and is sent like any other message.
            SendMessage(msg);
          }
        }
        else if (result == 0)
        {
          done = true;
        }
        else if (result == 1)
        {
          // While disconnected, the semaphore slot is consumed but the message stays in the queue.
          if (m_connected)
          {
            IddCommand msg = null;
            lock (m_messageQueue)
            {
              if (m_messageQueue.Count > 0)
              {
                msg = m_messageQueue.Dequeue();
              }
            }
            if (msg != null)
            {
              try
              {
                // Only one message is in flight: the next dequeue waits until this one's
                // acknowledgement arrives or times out. A timeout reports a disconnect, but the
                // loop keeps running.
                if (Send(msg))
                {
                  if (msg.MessageID == 240) // is this a data packet?
                  {
                    // a data packet is answered with a DataAck
                    if (!m_receivedDAckEvent.WaitOne(m_ackTimeout, false))
                    {
                      Logger.AddLog(LogType.Error, "ddSocketClient", "Timed out waiting for an DataACK to message 0x{0:x}", msg.MessageID);
                      OnDisconnected();
                    }
                  }
                  else if (msg is IToDirector) // only wait for Acks on messages that need to have ACKS
                  {
                    if (!m_receivedAckEvent.WaitOne(m_ackTimeout, false))
                    {
                      Logger.AddLog(LogType.Error, "ddSocketClient", "Timed out waiting for an ACK to message 0x{0:x}", msg.MessageID);
                      OnDisconnected();
                    }
                  }
                }
              }
              catch (Exception)
              {
                // Reached by exceptions from BuildMessage, which Send does not catch, or from the
                // waits.
                Logger.AddLog(LogType.Error, "ddSocketClient", "Lost socket connection due to exception");
                OnDisconnected();
              }
            }
          }
        }
      }
    }

    /// <summary>
    /// Disconnects with no calling thread, so both threads are aborted.
    /// </summary>
    public void Dispose()
    {
      this.Disconnect(null);
    }

    public bool IsConnected()
    {
      return m_connected;
    }

    /// <summary>
    /// Stops the client. The kill event lets the writer leave its loop; then, after sleeping the
    /// ack timeout under lock(this), it aborts whichever of the two threads is not the caller,
    /// closes the wait handles, clears the queue and closes the socket. Any exception is swallowed.
    /// </summary>
    public void Disconnect(Thread callingThread)
    {
      try
      {
        lock (this)
        {
          m_connected = false;

          if (m_killThreadEvent != null)
          {
            m_killThreadEvent.Set();
          }

          // give the thread a chance to die on it's own before we abort
          Thread.Sleep(m_ackTimeout);

          // The caller's own thread is never aborted here, so a reader or writer calling in
          // returns normally; a null caller aborts both.
          if ((callingThread == m_readerThread) || callingThread == null)
          {
            if (m_writerThread != null)
            {
              try
              {
                m_writerThread.Abort();
              }
              catch (ThreadAbortException)
              { }
              m_writerThread = null;
            }
          }
          if ((callingThread == m_writerThread) || callingThread == null)
          {
            if (m_readerThread != null)
            {
              try
              {
                m_readerThread.Abort();
              }
              catch (ThreadAbortException)
              { }
              m_readerThread = null;
            }
          }

          if (m_killThreadEvent != null)
          {
            m_killThreadEvent.Close();
            m_killThreadEvent = null;
          }

          if (m_receivedResponseEvent != null)
          {
            m_receivedResponseEvent.Close();
            m_receivedResponseEvent = null;
          }

          if (m_messageQueue != null)
          {
            // Cleared under the same lock the writer dequeues under.
            lock (m_messageQueue)
            {
              m_messageQueue.Clear();
            }
          }

          if (m_messageSemaphore != null)
          {
            m_messageSemaphore.Close();
          }

          if (m_socket != null)
          {
            m_socket.Close();
            m_socket = null;
          }
        }
      }
      catch (Exception)
      {
      }
    }
    #endregion

    /// <summary>
    /// Splits received bytes into commands: leftover bytes of an unfinished frame are joined in
    /// front, then ReadBytes parses one command at a time and returns how many bytes it used.
    /// Example: with nothing pending, a read of STX a b ETX STX c parses the first four bytes if
    /// ReadBytes reports 4, then finds STX at index 4 with no ETX after it and keeps the last two
    /// bytes for the next read.
    /// </summary>
    private void Port_ReceivedData(List<byte> data)
    {
      int totalBytesParsed = 0;
      if (_largeCommand.Count > 0)
      {
        _largeCommand.AddRange(data);
        data = _largeCommand;
        _largeCommand = new List<byte>();
      }
      try
      {
        IddCommand command = null;

        while (totalBytesParsed < data.Count)
        {
          int numBytesToParse = data.Count - totalBytesParsed;
          // A frame not yet closed by its ETX is still arriving: it waits for the next read.
          if (data[totalBytesParsed] == ddBaseCmd.STX && data.IndexOf(ddBaseCmd.ETX, totalBytesParsed) == -1)
          {
            _largeCommand = data.GetRange(totalBytesParsed, numBytesToParse);
            break;
          }
          int bytesParsed = ddCommandFactory.ReadBytes(data.GetRange(totalBytesParsed, numBytesToParse).ToArray(), out command);
          totalBytesParsed = totalBytesParsed + bytesParsed;
          // Source comes from the live socket, so every command parsed from this read gets the
          // same peer endpoint.
          command.Source = m_socket.RemoteEndPoint as IPEndPoint;
          OnReceivedMessage(command);
        }
      }
      catch (ddUnknownCommandException ex)
      {
        // An unknown command ends parsing of this read and is answered with an ImagerError built
        // from the exception; bytes not yet parsed are not kept for the next read.
        totalBytesParsed = data.Count;
        ImagerError imagerErr = new ImagerError(2, ex);
        Send(imagerErr);
      }
      catch (ddIncompleteCommandException ex)
      {
        // An incomplete command is answered the same way, and the remaining bytes are also dropped
        // as the method returns.
        ImagerError imagerErr = new ImagerError(2, ex);
        Send(imagerErr);
      }
      catch (ddException ex)
      {
        totalBytesParsed = data.Count;
        Logger.AddLog(LogType.Debug, "ddSocketClient", ex.Message + ": " + (ex.InnerException != null ? ex.InnerException.Message : ""));
      }
    }

    /// <summary>
    /// Runs on the reader thread. Acknowledgements release the writer's waits. Data packets and
    /// IToDirector commands are acknowledged with a direct Send, not through the queue, so the
    /// reply is not held behind a writer that is itself waiting for an ack. Every command then goes
    /// to ReceivedMessage and, unless its ID is 48, may complete a pending
    /// SendMessageAndGetResponse.
    /// </summary>
    internal void OnReceivedMessage(IddCommand command)
    {
      // we need to interpret some messages (like ack messages) before passing it along
      if (command.MessageID == 32) // acknowledge
      {
        m_receivedAckEvent.Set();
      }
      else if (command.MessageID == 37) // data acknowledge
      {
        m_receivedDAckEvent.Set();
      }
      else if (command.MessageID == 240) // data packet
      {
        DataAcknowledge dataAck = new DataAcknowledge();
        Send(dataAck);
      }
      else if (command is IToDirector)
      {
        // send an ack to the message
        CommandAcknowledge ack = new CommandAcknowledge(command.MessageID);
        Send(ack);
      }

      // fire the event that all commands go out through
      if (ReceivedMessage != null)
      {
        ddMessageEventArgs e = new ddMessageEventArgs();
        e.Client = this;
        e.Command = command;
        ReceivedMessage(this, e);
      }

      if (command.MessageID != 48)
      {
        if (m_messageResponse.Waiting)
        {
          // Only a message with the awaited ID completes the wait; a second match before the
          // waiter wakes replaces ResponseData.
          if (command.MessageID == m_messageResponse.ResponseMessageID)
          {
            m_messageResponse.ResponseData = command;
            m_receivedResponseEvent.Set();
          }
        }
      }
    }

    /// <summary>
    /// Can be called from any thread: the queue is locked while enqueuing, and the single release
    /// wakes the writer for exactly this message.
    /// </summary>
    public void SendMessage(IddCommand msg)
    {
      lock (m_messageQueue)
      {
        m_messageQueue.Enqueue(msg);
      }
      m_messageSemaphore.Release(1);
    }

    /// <summary>
    /// Queues the message and blocks up to timeout ms for a message with responseMessageId. It
    /// returns false at once when not connected, leaving responseMsg untouched; otherwise
    /// responseMsg is null on timeout. Only one request can be outstanding, because a second call
    /// overwrites the shared response record.
    /// </summary>
    public bool SendMessageAndGetResponse(IddCommand message, byte responseMessageId, int timeout, ref IddCommand responseMsg)
    {
      if (!m_connected)
      {
        return false;
      }
      bool result = false;
      responseMsg = null;

      lock (m_messageResponse)
      {
        m_messageResponse.SentMessage = message;
        m_messageResponse.ResponseMessageID = responseMessageId;
        // Waiting is set before the message is queued, so a reply that arrives right after the
        // send still finds the record ready.
        m_messageResponse.Waiting = true;
      }
      SendMessage(message);
      if (m_receivedResponseEvent.WaitOne(timeout, false))
      {
        lock (m_messageResponse)
        {
          responseMsg = m_messageResponse.ResponseData;
        }
        // A fresh record clears Waiting, so later messages with the same ID are no longer
        // captured.
        m_messageResponse = new ddMessageResponse();
        result = true;
      }
      else
      {
        lock (m_messageResponse)
        {
          m_messageResponse = new ddMessageResponse();
        }
      }
      return result;
    }

    /// <summary>
    /// Writes the built frame synchronously on the socket. On success SentMessage is raised; on
    /// failure the error is logged, a disconnect is reported and false is returned. The writer
    /// thread uses it, and so does the reader thread for acknowledgements and error replies.
    /// </summary>
    private bool Send(IddCommand msg)
    {
      byte[] curMsg = msg.BuildMessage();

      bool success = true;
      try
      {
        m_socket.Send(curMsg, SocketFlags.None);
        if (this.SentMessage != null)
        {
          ddMessageEventArgs e = new ddMessageEventArgs();
          e.Client = this;
          e.Command = msg;
          this.SentMessage(this, e);
        }
      }
      catch (Exception ex)
      {
        Logger.AddLog(LogType.Error, "ddSocketClient", "Socket Send Exception ({0})!", ex.Message);
        success = false;
      }

      if (!success)
      {
        Logger.AddLog(LogType.Error, "ddSocketClient (Send)", "Lost socket connection!");
        OnDisconnected();
      }

      return success;
    }

    /// <summary>
    /// Makes one connect attempt and waits up to 2 seconds. Only on success is the socket attached
    /// and the threads started; otherwise the socket is closed and the client stays disconnected
    /// without raising an error.
    /// </summary>
    public void Connect()
    {
      m_connectEvent = new AutoResetEvent(false);
      IPEndPoint endPoint = new IPEndPoint(IPAddress.Parse(m_serverIpAddress), m_serverPort);
      Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
      LingerOption lingerOption = new LingerOption(false, 0);
      socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Linger, lingerOption);
      socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
      socket.SetSocketOption(SocketOptionLevel.Tcp, SocketOptionName.Debug, 1);
      socket.BeginConnect(endPoint, ConnectCallback, socket);
      if (m_connectEvent.WaitOne(2000, false))
      {
        SetSocket(socket);
      }
      else
      {
        socket.Close();
      }
    }

    /// <summary>
    /// Reports the loss with Guid.Empty as source, and each ddSocketServer handles only clients it
    /// holds. One loss can report more than once, for example from an ack timeout and from the
    /// reader; the server ignores repeats once the client is removed.
    /// </summary>
    internal void OnDisconnected()
    {
      Logger.AddLog(LogType.Debug, "ddSocketClient (OnDisconnected)", "Lost socket connection!");
      EventManager.FireEvent(Guid.Empty, new ClientDisconnectedEvent(this));
    }

    /// <summary>
    /// Checks the list for \r and \n and removes them before returning
    /// the cleaned up list
    /// </summary>
    /// <param name="data">array containing bytes to flatten</param>
    /// <returns>byte array with no \r or \n</returns>
    private List<byte> Flatten(List<byte> data)
    {
      List<byte> values = new List<byte>(data.Count);

      foreach (byte val in data)
      {
        if ((val == 0x0d) || (val == 0x0A))
        {
          continue;
        }

        values.Add(val);
      }
      return values;
    }
  }
}
