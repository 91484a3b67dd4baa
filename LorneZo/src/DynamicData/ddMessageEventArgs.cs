/*
 * Carries the socket client and the command it sent or received to event handlers.
 */
#region Using Directives

using System;

using Brarimex.Communications;

#endregion

namespace LorneZo.DynamicData
{
  public class ddMessageEventArgs : EventArgs
  {
    public ISocketClient Client;
    public IddCommand Command;
  }
}
