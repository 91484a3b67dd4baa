using System;
using System.Linq;
using System.Net;
using Brarimex.Discovery;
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
            producer.Startup();
            try
            {
                // The request names the Director's configured address, and the reply is expected
                // to carry that same address back.
                IPAddress director = TipsController.Current.Configuration.IPAddress;
                // Next subscribes before the send runs, so a reply that comes back at once is
                // still caught; the match keeps only the response message id.
                DiscoveryMessageEvent reply = Director.Next<DiscoveryMessageEvent>(
                    () => producer.SendMessage(IPAddress.Loopback, DiscoveryMessages.GET_LOADED_JOBS_LIST, new DiscoveryMessages.GetLoadedJobsList(director)),
                    m => m.MessageId == DiscoveryMessages.GET_LOADED_JOBS_LIST_RESPONSE, 5000);
                Assert.NotNull(reply);
                DiscoveryMessages.GetLoadedJobsListResponse response = (DiscoveryMessages.GetLoadedJobsListResponse)reply.Message;
                Assert.Equal(director, response.IpAddress);
                Assert.Contains(job.JobPath, response.JobsLoaded);
            }
            finally
            {
                producer.Shutdown();
                Director.Line.UnloadJob();
            }
        }
    }
}
