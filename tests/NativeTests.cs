/*
 * Runs the wrapper around the native detection library end to end against a loopback TCP listener
 * that sends one fixed text frame. The frame holds a platform line, a line expected to be skipped,
 * two tag lines, two object lines and an end line, and AssertFrame checks the decoded fields. Each
 * test starts either the built program or the wrapper against that listener. Every test that calls
 * InitAndRunEx also calls ShutdownAndReleaseEx afterwards. Passing port 0 lets the system pick a
 * free port, which PortOf reads back.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

// One class, so that the tests that share the native library's state run one at a time.
public class NativeTests
{
    /// <summary>
    /// The object lines end in free text, "red cup" and "blue block", which the tests expect back
    /// as the type description with its inner space.
    /// </summary>
    const string Frame = "platform SN42 640 480\nskipped line\ntag 3 1 2 10.5 20.25 4 4\ntag 4 0 1 30 40 4 4\n"
        + "object 9 2 1 50 60 8 8 red cup\nobject 11 5 0 70 80 8 8 blue block\nend\n";

    // Accepts one client, sends it the text and keeps the connection open until the client goes.
    static TcpListener Serve(int port, string text)
    {
        TcpListener listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        Task.Run(() =>
        {
            using TcpClient client = listener.AcceptTcpClient();
            NetworkStream stream = client.GetStream();
            stream.Write(Encoding.ASCII.GetBytes(text));
            // This blocks until the client sends a byte or disconnects, so the socket stays open
            // while the native side reads; without it, the using would close the connection right
            // after the write.
            stream.ReadByte();
        });
        return listener;
    }

    static ushort PortOf(TcpListener listener)
    {
        // Once Start has run, LocalEndpoint holds the real port, which matters when 0 was passed.
        return (ushort)((IPEndPoint)listener.LocalEndpoint).Port;
    }

    static void AssertFrame(DetectionData data)
    {
        Assert.Equal((2, 2), (data.tagsCount, data.objectsCount));
        Assert.Equal((3, 1, 2, 10.5f, 20.25f), (data.tags[0].id, data.tags[0].type, data.tags[0].status, data.tags[0].cx, data.tags[0].cy));
        Assert.Equal(4, data.tags[1].id);
        Assert.Equal((9, 2, 1, 50f, 60f, 8f), (data.objects[0].id, data.objects[0].type, data.objects[0].status, data.objects[0].cx, data.objects[0].cy, data.objects[0].h));
        // The description comes back padded with zero bytes, so trailing NULs are trimmed before
        // comparing.
        Assert.Equal("blue block", Encoding.ASCII.GetString(data.objects[1].type_description).TrimEnd('\0'));
    }

    // Runs the built program and reads its first lines; null stands for a line after its output ended.
    static async Task<string[]> RunProgram(int count)
    {
        ProcessStartInfo info = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "TestSDK_CS.dll"));
        info.RedirectStandardOutput = true;
        using Process program = Process.Start(info);
        try
        {
            string[] lines = new string[count];
            for (int i = 0; i < count; i++)
                lines[i] = await program.StandardOutput.ReadLineAsync().WaitAsync(TimeSpan.FromSeconds(10));
            return lines;
        }
        finally
        {
            // Kill runs after success and after a timeout alike, so no program outlives the test.
            program.Kill();
        }
    }

    [Fact]
    public async Task ProgramPrintsEachFrameOrInitError()
    {
        // With nothing listening yet, the program prints only the init error and its output ends,
        // so the second line is null.
        Assert.Equal(new[] { "Init error.", null }, await RunProgram(2));

        using TcpListener listener = Serve(53607, Frame);
        string[] lines = await RunProgram(4);
        Assert.Contains("tagId: 3,", lines[0]);
        Assert.Contains("nY: 20.25", lines[0]);
        Assert.Contains("tagId: 4,", lines[1]);
        Assert.Contains("eyesid: 9,", lines[2]);
        Assert.Contains("type_description: red cup \t", lines[2]);
        Assert.Contains("nX: 70.00", lines[3]);
    }

    [Fact]
    public void DefaultModeHandsOutEachNewFrameOnce()
    {
        using TcpListener listener = Serve(0, Frame);
        PQDetectionSDKTool tool = new PQDetectionSDKTool();
        DetectionData data = new DetectionData();
        Assert.Equal(0, tool.InitAndRunEx("localhost", PortOf(listener)));

        Stopwatch watch = Stopwatch.StartNew();
        // This polls every 10 ms until the call returns 0, meaning a frame was copied into data,
        // and fails once ten seconds pass.
        while (tool.ProcessDetectedFrameEx(ref data) != 0)
        {
            Assert.True(watch.ElapsedMilliseconds < 10000);
            Thread.Sleep(10);
        }
        AssertFrame(data);
        // A frame is handed out once, so an immediate second call returns nonzero.
        Assert.NotEqual(0, tool.ProcessDetectedFrameEx(ref data));

        tool.ShutdownAndReleaseEx();
        // After shutdown, no frame is handed out.
        Assert.NotEqual(0, tool.ProcessDetectedFrameEx(ref data));
    }

    [Fact]
    public async Task CallbackModeCallsTheDelegateWithEachFrame()
    {
        using TcpListener listener = Serve(0, Frame);
        PQDetectionSDKTool tool = new PQDetectionSDKTool();
        TaskCompletionSource<DetectionData> received = new TaskCompletionSource<DetectionData>();
        // TrySetResult keeps only the first frame; later callbacks are ignored instead of
        // throwing.
        Assert.Equal(0, tool.InitAndRunEx("127.0.0.1", PortOf(listener), GET_DETECTION_DATA_MODE.CALLBACK_MODE, d => received.TrySetResult(d)));
        try
        {
            AssertFrame(await received.Task.WaitAsync(TimeSpan.FromSeconds(10)));
        }
        finally
        {
            tool.ShutdownAndReleaseEx();
        }
    }

    [Fact]
    public void GetPlatFormInfoReportsTheDeviceOnlyAfterInit()
    {
        PQDetectionSDKTool tool = new PQDetectionSDKTool();
        string serial = null;
        int width = 0, height = 0;
        // Before init there is no platform data, so the call reports false.
        Assert.False(tool.GetPlatFormInfo(ref serial, ref width, ref height));

        using TcpListener listener = Serve(0, Frame);
        Assert.Equal(0, tool.InitAndRunEx("127.0.0.1", PortOf(listener)));
        Assert.True(tool.GetPlatFormInfo(ref serial, ref width, ref height));
        tool.ShutdownAndReleaseEx();
        // The serial comes back as a 14-character string: the four characters of SN42 followed by
        // ten NUL characters.
        Assert.Equal(("SN42".PadRight(14, '\0'), 640, 480), (serial, width, height));
    }

    [Fact]
    public void InitAndRunExReturnsTheNativeFailureWhenNothingListens()
    {
        // Binding to port 0 and then stopping yields a port with nothing listening, so the connect
        // inside InitAndRunEx fails.
        TcpListener closed = new TcpListener(IPAddress.Loopback, 0);
        closed.Start();
        ushort port = PortOf(closed);
        closed.Stop();

        PQDetectionSDKTool tool = new PQDetectionSDKTool();
        Assert.Equal(-1, tool.InitAndRunEx("127.0.0.1", port));
        tool.ShutdownAndReleaseEx();
    }
}
