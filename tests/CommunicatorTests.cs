/*
 * Tests one shared Communicator by calling its non-public Start, Update and OnDestroy through
 * reflection, while a UDP socket on loopback port 8888 sends commands to port 8889 and reads the
 * packets that arrive. The static constructor calls Start once and keeps the first packet. Step
 * measures one frame's change in height and in turn about up, and WaitFor repeats it until a
 * wanted change shows. The script and socket are shared, so motion set by one test carries into
 * the next.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using Xunit;

// Drives one Communicator as the engine does; a socket on 8888 plays the controller.
public class CommunicatorTests
{
    /// <summary>
    /// Per-frame changes: up and down move y by 0.01, and turn adds 1 to the y angle.
    /// </summary>
    private static readonly (double, double) Up = (0.01, 0), Down = (-0.01, 0), Turn = (0, 1);
    private static readonly UdpClient controller = new UdpClient(new IPEndPoint(IPAddress.Loopback, 8888));
    private static readonly Communicator script = new Communicator();
    private static readonly byte[] ready;

    static CommunicatorTests()
    {
        // With this timeout, Receive throws after five seconds without a packet instead of
        // hanging.
        controller.Client.ReceiveTimeout = 5000;
        Call("Start");
        ready = Receive();
    }

    private static void Call(string method)
    {
        typeof(Communicator).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(script, null);
    }

    private static byte[] Receive()
    {
        IPEndPoint from = null;
        return controller.Receive(ref from);
    }

    private static void Send(params byte[] packet)
    {
        controller.Send(packet, packet.Length, new IPEndPoint(IPAddress.Loopback, 8889));
    }

    // One frame: how far the object moved up and turned about up.
    private static (double, double) Step()
    {
        float y = script.transform.position.y, turn = script.transform.eulerAngles.y;
        Call("Update");
        // Rounding to four places absorbs float error, so 0.0100001 becomes 0.01 and equals Up.
        return (Math.Round(script.transform.position.y - y, 4), Math.Round(script.transform.eulerAngles.y - turn, 4));
    }

    // Runs frames until one makes the given step, for a few seconds at most.
    private static bool WaitFor((double, double) step)
    {
        // 3000 frames with 1 ms sleeps give the script a few seconds to take in the sent packet.
        for (int i = 0; i < 3000; i++)
        {
            if (Step() == step)
            {
                return true;
            }
            Thread.Sleep(1);
        }
        return false;
    }

    [Fact]
    public void StartAnnouncesReadiness()
    {
        byte[] expected = new byte[100];
        expected[0] = 0x53;
        Assert.Equal(expected, ready);
        // Start after OnDestroy must announce readiness again.
        Call("OnDestroy");
        Call("Start");
        Assert.Equal(expected, Receive());
    }

    [Fact]
    public void CommandsSetTheMotionAndOthersLeaveIt()
    {
        Send(0x43, 0x02, 0x00);
        Assert.True(WaitFor(Up));
        Assert.Equal(Up, Step());
        Send(0x43, 0x01, 0x00);
        Assert.True(WaitFor(Turn));
        Assert.Equal(Turn, Step());
        Send(0x43, 0x03, 0x00);
        Assert.True(WaitFor(Down));

        // An unknown code, a nonzero third byte and a 0x53 first byte must each leave the down
        // motion unchanged.
        foreach (byte[] packet in new[] { new byte[] { 0x43, 0x04, 0x00 }, new byte[] { 0x43, 0x02, 0x01 }, new byte[] { 0x53, 0x02, 0x00 } })
        {
            Send(packet);
            for (int i = 0; i < 50; i++)
            {
                Assert.Equal(Down, Step());
                Thread.Sleep(1);
            }
        }
    }

    [Fact]
    public void ReportsTheMotionEvery5000Frames()
    {
        Send(0x43, 0x01, 0x00);
        Assert.True(WaitFor(Turn));
        // Draining queued packets makes the next Receive see only the report.
        while (controller.Available > 0)
        {
            Receive();
        }

        int frames = 0;
        // Poll with zero blocks for no time; counting stops at the first report, since where the
        // 5000-frame count stands is unknown.
        while (frames < 5000 && !controller.Client.Poll(0, SelectMode.SelectRead))
        {
            Call("Update");
            frames++;
        }
        byte[] expected = new byte[100];
        expected[0] = 0x43;
        expected[1] = 0x01;
        expected[7] = 0x34;
        expected[8] = 0xF8;
        Assert.Equal(expected, Receive());

        for (int i = 1; i < 5000; i++)
        {
            Call("Update");
        }
        // After 4999 more frames nothing arrives; the 5000th sends the same report.
        Assert.False(controller.Client.Poll(100000, SelectMode.SelectRead));
        Call("Update");
        Assert.Equal(expected, Receive());
    }
}
