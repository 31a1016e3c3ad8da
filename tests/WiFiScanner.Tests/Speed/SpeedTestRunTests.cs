/*
 * Runs the download and upload managers against a loopback speed-test server and checks the events
 * they raise. Before the download, the preflight runs first. It must leave TestConfigSelector
 * reporting it done with a positive speed before the download profile is taken from that selector.
 * The download start returns at once and raises its events later, so handlers lock the shared list
 * and the test waits on a handle. The upload start is read as finished when it returns. A refused
 * connection must end each leg with only its failure event.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using NSpeedTest.Models;
using SpeedTestNet;
using SpeedTestServer;
using Xunit;

namespace WiFiScanner.Tests.Speed
{
    /// <summary>
    /// Download leg of the survey speed test: preflight (which picks the profiles), then the
    /// download, against the loopback server. Each leg runs the code's fixed 10 s.
    /// </summary>
    public class SpeedTestDownloadTests
    {
        [Fact]
        public void PreflightThenDownloadReportDelaySpeedThenFinished()
        {
            using (LoopbackSpeedTestServer stub = new LoopbackSpeedTestServer())
            {
                stub.Start();
                Server server = new Server { Host = stub.Host, Name = "Loopback" };

                // The failure handler also sets this handle, so a failed preflight ends the wait
                // early instead of timing out, and the next assert reports it.
                ManualResetEvent preflightEnded = new ManualResetEvent(false);
                bool preflightFailed = false;
                DownloadManager preflight = new DownloadManager(server, TestConfigSelector.getPreConfig());
                preflight.DonePreConfigTestEvent += () => preflightEnded.Set();
                preflight.PreConfigTestFailedEvent += () => { preflightFailed = true; preflightEnded.Set(); };
                preflight.StartPreConfigTest();
                // 30 s leaves room beyond the fixed 10 s leg on a slow machine.
                Assert.True(preflightEnded.WaitOne(TimeSpan.FromSeconds(30)));
                Assert.False(preflightFailed);
                Assert.True(TestConfigSelector.isPreConfigDone());
                Assert.True(TestConfigSelector.GetPreConfigDowloadSpeed() > 0);
                // Cleans up the preflight manager before a second manager is built against the
                // same server.
                preflight.PerformCleanup();

                List<string> events = new List<string>();
                float delay = -1;
                double speed = -1;
                ManualResetEvent ended = new ManualResetEvent(false);
                DownloadManager manager = new DownloadManager(server, TestConfigSelector.getBestConfigForSpeedForDownload());
                // Handlers may run off the test thread, so each append to the shared list takes
                // its lock.
                manager.DidReceiveConnectionDelayEvent += d => { delay = d; lock (events) events.Add("delay"); };
                manager.ReportFinalSpeedOfTestEvent += s => { speed = s; lock (events) events.Add("speed"); };
                manager.DownloadDidFinishedEvent += () => { lock (events) events.Add("finished"); ended.Set(); };
                manager.DownloadDidFailedWithReasonEvent += r => { lock (events) events.Add("failed: " + r); ended.Set(); };

                Stopwatch call = Stopwatch.StartNew();
                manager.StartDownloadSpeedTest();
                // 2 s is far below the 10 s leg, so a start that ran the test inline would fail
                // here.
                Assert.True(call.Elapsed < TimeSpan.FromSeconds(2), "StartDownloadSpeedTest must not block its caller");
                Assert.True(ended.WaitOne(TimeSpan.FromSeconds(30)));
                manager.PerformCleanup();

                // Exact order and count: delay before speed before finished. A failure event would
                // add a "failed: reason" entry and break the match.
                Assert.Equal(new[] { "delay", "speed", "finished" }, events.ToArray());
                Assert.True(delay > 0);
                Assert.True(speed > 0);
            }
        }
    }

    /// <summary>Upload leg through UploadManager and SpeedTestSocket against the loopback server.</summary>
    public class SpeedTestUploadTests
    {
        [Fact]
        public void UploadReportsPositiveFinalSpeed()
        {
            using (LoopbackSpeedTestServer stub = new LoopbackSpeedTestServer())
            {
                stub.Start();
                Server server = new Server { Host = stub.Host, Name = "Loopback" };
                List<string> events = new List<string>();
                double speed = -1;
                UploadManager manager = new UploadManager(server, TestConfigSelector.getSlowConfig());
                manager.ReportFinalSpeedOfTestForUploadEvent += s => { speed = s; lock (events) events.Add("speed"); };
                manager.UploadDidFailedWithReasonEvent += r => { lock (events) events.Add("failed: " + r); };

                // No wait follows: the asserts below need the event to have been raised before
                // this call returns.
                manager.StartUploadSpeedTest();

                Assert.Equal(new[] { "speed" }, events.ToArray());
                Assert.True(speed > 0);
                // The stub counts the test connections it accepted, and that count must equal the
                // slow profile's concurrency.
                Assert.Equal((int)TestConfigSelector.getSlowConfig().concurrency, stub.TestConnections);

                // A worker made from the server object connects to that server's host and port.
                SpeedTestSocket worker = new SpeedTestSocket(server, TestConfigSelector.getSlowConfig());
                bool started = false;
                // Cancelling inside the started handler stops the worker right after it connects.
                // The callback then runs directly on this thread with a null state, so started is
                // set before the assert.
                worker.SpeedTestStartedEvent += w => { started = true; w.CancelSpeedTest(); };
                worker.ThreadPoolCallBackForUpload(null);
                Assert.True(started);
            }
        }
    }

    /// <summary>A server that refuses the connection ends each leg with its failure event, quickly.</summary>
    public class SpeedTestFailureTests
    {
        [Fact]
        public void RefusedConnectionEndsDownloadAndUploadWithFailure()
        {
            // A port freed just before use has no listener, so each connect is refused.
            Server server = new Server { Host = "127.0.0.1:" + SpeedTestServerListTests.ClosedPort(), Name = "Closed" };

            List<string> events = new List<string>();
            ManualResetEvent ended = new ManualResetEvent(false);
            DownloadManager download = new DownloadManager(server, TestConfigSelector.getSlowConfig());
            download.ReportFinalSpeedOfTestEvent += s => { lock (events) events.Add("download speed"); };
            download.DownloadDidFinishedEvent += () => { lock (events) events.Add("download finished"); ended.Set(); };
            download.DownloadDidFailedWithReasonEvent += r => { lock (events) events.Add("download failed"); ended.Set(); };
            download.StartDownloadSpeedTest();
            // The failure must arrive within 10 s, the length of one full leg.
            Assert.True(ended.WaitOne(TimeSpan.FromSeconds(10)));

            UploadManager upload = new UploadManager(server, TestConfigSelector.getSlowConfig());
            upload.ReportFinalSpeedOfTestForUploadEvent += s => { lock (events) events.Add("upload speed"); };
            upload.UploadDidFailedWithReasonEvent += r => { lock (events) events.Add("upload failed"); };
            Stopwatch watch = Stopwatch.StartNew();
            upload.StartUploadSpeedTest();

            // The refused upload must return within 10 s rather than run a full leg.
            Assert.True(watch.Elapsed < TimeSpan.FromSeconds(10));
            // Only the two failures: no speed and no finished event from either leg.
            Assert.Equal(new[] { "download failed", "upload failed" }, events.ToArray());
        }
    }
}
