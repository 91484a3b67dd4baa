using System;
using System.Collections.Generic;
using System.Linq;
using LorneZo.Hardware;
using LorneZo.Jobs;
using LorneZo.Utilities;
using Brarimex.Messaging;
using Stubs;
using Xunit;

namespace LorneZo.Tests.Hardware
{
    /// <summary>
    /// The Director's line with one print controller on the imager stand-in, through the real
    /// TipsController, LineController, LineMonitor and PrintController.
    /// </summary>
    public class LineTests : IDisposable
    {
        private readonly ModalBoxes m_boxes = new ModalBoxes();

        public LineTests()
        {
            Director.Start();
            Assert.True(Director.WaitForLineState(ControllerState.Idle, 30000), "line not idle: " + Director.Line.LineMonitor.CurrentStatus.State);
        }

        public void Dispose()
        {
            m_boxes.Dispose();
        }

        [Fact]
        public void Line_WithPrintControllerOnLoopback_ConnectsAndReportsIdle()
        {
            PrintController pc = Assert.Single(Director.Line.PrintControllers);
            Assert.Equal(ControllerState.Idle, pc.CurrentStatus.State);
            Assert.Equal(ImagerBoard.FIRMWARE_REVISION, pc.FirmwareVersion);
            Assert.Equal(TipsController.Current.RootFolder, Director.Root);
        }

        [Fact]
        public void Job_InJobsFolder_IsFoundLoadedStartedAndStoppedByIOEvents()
        {
            Director.MakeJob("Cartons", 600);
            JobFileInfo info = JobFileInfo.GetAllJobs().Single(j => j.JobName == "Cartons");
            Assert.Equal(JobFileInfo.JobType.OnBoardRIP, info.Type);

            Guid line = Director.Line.Configuration.Guid;
            EventManager.FireEvent(line, new IO_StartJobEvent(false, null) { JobName = "Cartons" });
            Assert.True(Director.WaitForLineState(ControllerState.Printing, 20000), "not printing: " + Director.Line.LineMonitor.CurrentStatus.State);
            Assert.Equal("Cartons", Director.Line.CurrentJob.JobName);
            Assert.Equal(600, Director.Line.CurrentJob.JobProperties.VerticalResolution);
            Assert.Contains("Received START_PRINT", Director.BoardLog.ToString());

            EventManager.FireEvent(line, new IO_StopJobEvent());
            Assert.True(Director.WaitForLineState(ControllerState.Idle, 20000), "not idle: " + Director.Line.LineMonitor.CurrentStatus.State);
            Assert.Contains("Received STOP_PRINTING", Director.BoardLog.ToString());
        }

        [Fact]
        public void ErrorReportedByBoard_ReachesErrorManagerAndOperationsLog_AndIOClearsIt()
        {
            // An empty database file: the board answers LOAD_EMBEDDED_DATABASE with an error code.
            string database = Director.Root + "Bin\\empty.db";
            System.IO.Directory.CreateDirectory(Director.Root + "Bin\\");
            System.IO.File.WriteAllBytes(database, new byte[0]);
            Guid line = Director.Line.Configuration.Guid;
            uint code = (uint)V4Communications.ImagerErrors.DATABASE_LOAD_ERROR;
            string description = ErrorAndWarningCodes.GetDescription(ErrorAndWarningCodes.FIRMWARE_ERROR_CODE, code);
            // The line fires its record-added events right after it writes the log file. A log file
            // and the error list are read only then: under Mono a reader that has the file open makes
            // the Director's write of it fail (sharing violation, and a box on its thread), and the
            // error list's scan takes no lock.
            Assert.NotNull(Director.Next<OperationsRecoredAddedEvent>(() => Director.Line.PrintControllers[0].SendLoadEmbeddedDatabase(database),
                                                                      e => e.Record.Description == description && e.Record.Action == ErrorAction.New, 10000));
            Assert.True(ErrorManager.Current.IsErrorReported(line, ErrorAndWarningCodes.FIRMWARE_ERROR_CODE, code));
            OperationsLog saved = new OperationsLog();
            saved.Load(Director.Line.LineMonitor.OperationsLogFilePath);
            Assert.Contains(saved.OperationRecords, r => r.Description == description && r.Action == ErrorAction.New);

            // The log of the earlier run was read at start-up, not overwritten.
            Assert.Contains(saved.OperationRecords, r => r.Description == Director.EarlierRecord);

            Assert.NotNull(Director.Next<OperationsRecoredAddedEvent>(() => EventManager.FireEvent(line, new IO_ClearSystemErrorsAndWarningsEvent()),
                                                                      e => e.Record.Description == description && e.Record.Action == ErrorAction.OpCleared, 5000));
            Assert.False(ErrorManager.Current.IsErrorReported(line, ErrorAndWarningCodes.FIRMWARE_ERROR_CODE, code));
        }

        [Fact]
        public void FinishedJob_IsRecordedInProductionLogFile()
        {
            Director.MakeJob("Labels", 300);
            Assert.True(Director.Line.LoadJob(JobFileInfo.GetAllJobs().Single(j => j.JobName == "Labels"), true));
            Assert.True(Director.Line.StartJob(new StartJobParams()));
            // The record takes the line's count, which follows the controller's on the line's own thread.
            Assert.True(Director.WaitFor(() => Director.Line.LineMonitor.CurrentStatus.PagesPrinted >= 3, 20000));
            Assert.NotNull(Director.Next<ProductionRecoredAddedEvent>(() => Director.Line.StopCurrentJob(), e => e.Record.JobName == "Labels", 20000));
            Assert.True(Director.WaitForLineState(ControllerState.Idle, 20000));

            ProductionLog log = new ProductionLog();
            log.Load(Director.Line.LineMonitor.ProductionLogFilePath);
            ProductionRecord record = log.ProductionRecords.Last(r => r.JobName == "Labels");
            Assert.True(record.PagesPrinted >= 3, "pages: " + record.PagesPrinted);
            Assert.True(record.StopTime >= record.StartTime);
        }
    }
}
