using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Brarimex.Discovery;
using Brarimex.IO;
using Brarimex.Messaging;
using LorneZo.Hardware;
using LorneZo.Jobs;
using LorneZo.Utilities;
using Xunit;

namespace LorneZo.Tests.Hardware
{
    /// <summary>
    /// The PC side (Producer handlers) asks the Director's discovery handlers on 127.0.0.1.
    /// </summary>
    public class DiscoveryTests
    {
        [Fact]
        public void Director_OnLoopback_AnswersFindDevicesAndLoadedJobsList()
        {
            Director.Start();
            Assert.True(Director.WaitForLineState(ControllerState.Idle, 30000));
            Director.MakeJob("Pallets", 300);
            JobFileInfo job = JobFileInfo.GetAllJobs().Single(j => j.JobName == "Pallets");
            Assert.True(Director.Line.LoadJob(job, false));

            TipsDiscoveryHandler finder = new TipsDiscoveryHandler();
            TipsDiscoveryHandlerBasic producer = new TipsDiscoveryHandlerBasic(TipsDiscoveryHandlerBasic.BelongTo.Producer);
            List<EthernetDevice> devices = new List<EthernetDevice>();
            List<DiscoveryMessageEvent> messages = new List<DiscoveryMessageEvent>();
            object listener = new object();
            finder.DiscoveredNewDevice += device => { lock (devices) devices.Add(device); };
            EventManager.Register(listener);
            EventManager.Subscribe(Guid.Empty, typeof(DiscoveryMessageEvent), listener, e => { lock (messages) messages.Add((DiscoveryMessageEvent)e); });
            finder.Startup();
            producer.Startup();
            try
            {
                // FIND_DEVICES as Discover() sends it, to 127.0.0.1 instead of the configured address.
                MemoryStream datagram = new MemoryStream();
                BrarimexBinaryWriter writer = new BrarimexBinaryWriter(datagram, false);
                writer.Write(0xABCDDCBA);
                writer.Write(DiscoveryMessages.FIND_DEVICES);
                using (UdpClient client = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
                {
                    client.Send(datagram.ToArray(), (int)datagram.Length, new IPEndPoint(IPAddress.Loopback, 4627));
                }
                Assert.True(Director.WaitFor(() => { lock (devices) return devices.Count > 0; }, 5000));
                EthernetDevice found = devices[0];
                Assert.Equal(TipsController.Current.Configuration.Guid, found.DeviceId);
                Assert.Equal(typeof(TipsDiscoveryHandler).ToString(), found.HandlerType);
                Assert.Equal(IPAddress.Loopback, found.IPAddress);
                Assert.Equal(TipsController.Current.RootFolder, found.AppPath);

                IPAddress director = TipsController.Current.Configuration.IPAddress;
                producer.SendMessage(IPAddress.Loopback, DiscoveryMessages.GET_LOADED_JOBS_LIST, new DiscoveryMessages.GetLoadedJobsList(director));
                Assert.True(Director.WaitFor(() => { lock (messages) return messages.Any(m => m.MessageId == DiscoveryMessages.GET_LOADED_JOBS_LIST_RESPONSE); }, 5000));
                DiscoveryMessages.GetLoadedJobsListResponse response = (DiscoveryMessages.GetLoadedJobsListResponse)messages.First(m => m.MessageId == DiscoveryMessages.GET_LOADED_JOBS_LIST_RESPONSE).Message;
                Assert.Equal(director, response.IpAddress);
                Assert.Contains(job.JobPath, response.JobsLoaded);
            }
            finally
            {
                EventManager.UnSubscribeAll(listener);
                EventManager.Unregister(listener);
                finder.Shutdown();
                producer.Shutdown();
                Director.Line.UnloadJob();
            }
        }
    }
}
