using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Brarimex.Discovery;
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
        public void Director_OnLoopback_AnswersLoadedJobsList()
        {
            Director.Start();
            Assert.True(Director.WaitForLineState(ControllerState.Idle, 30000));
            Director.MakeJob("Pallets", 300);
            JobFileInfo job = JobFileInfo.GetAllJobs().Single(j => j.JobName == "Pallets");
            Assert.True(Director.Line.LoadJob(job, false));

            TipsDiscoveryHandlerBasic producer = new TipsDiscoveryHandlerBasic(TipsDiscoveryHandlerBasic.BelongTo.Producer);
            List<DiscoveryMessageEvent> messages = new List<DiscoveryMessageEvent>();
            object listener = new object();
            EventManager.Register(listener);
            EventManager.Subscribe(Guid.Empty, typeof(DiscoveryMessageEvent), listener, e => { lock (messages) messages.Add((DiscoveryMessageEvent)e); });
            producer.Startup();
            try
            {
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
                producer.Shutdown();
                Director.Line.UnloadJob();
            }
        }
    }
}
