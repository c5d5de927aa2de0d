using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using App.Properties;
using Xunit;

public class TunnelTests
{
    static long LastTraffic()
    {
        return Ui.Field<long>(VpnMonitor.Instance(), "lastTraffic");
    }

    static int GraphPoints()
    {
        return Ui.Field<List<int>>(Ui.Form, "graphPoints").Count;
    }

    static BridgeClient NewBridgeClient()
    {
        // The constructor is not public. This builds a fresh client apart from the shared
        // instance.
        return (BridgeClient)Activator.CreateInstance(typeof(BridgeClient), true);
    }

    [Fact]
    public void PowerOnStartsTheHelperOnTheNextPortAndSendsTheCredentials()
    {
        Ui.SignIn("alice");
        int port = Ui.Field<int>(BridgeClient.GetInstance(), "port");
        StringWriter console = new StringWriter();
        TextWriter stdout = Console.Out;
        // The helper's output is written from other threads, hence the synchronized writer.
        Console.SetOut(TextWriter.Synchronized(console));

        Ui.Connect();

        // Five start commands and the two credential lines are sent; the password never shows.
        Assert.True(Ui.Until(() => console.ToString().Split('\n').Count(l => l.StartsWith("SENDED")) >= 7));
        Console.SetOut(stdout);
        Assert.DoesNotContain("secret", console.ToString());
        // Each helper start moves to the next port.
        Assert.Equal(port + 1, Ui.Field<int>(BridgeClient.GetInstance(), "port"));
        Ui.Power(false);
    }

    [Fact]
    public void PowerOffTellsListenersShowsDisconnectedAndTheHelperExits()
    {
        Ui.SignIn("alice");
        Ui.Connect();
        Process helper = Ui.Field<Process>(typeof(BridgeClient), "midTcpProcess");
        bool heard = false;
        BridgeClient.DisconnectedHandler listener = delegate { heard = true; };
        BridgeClient.GetInstance().Disconnected += listener;

        Ui.Power(false);

        BridgeClient.GetInstance().Disconnected -= listener;
        Assert.True(heard);
        Assert.Equal("{17871}", Ui.Text("lblStatus"));
        Assert.Null(Ui.Field<StreamReader>(BridgeClient.GetInstance(), "reader"));
        // The helper process must exit within five seconds of power off.
        Assert.True(helper.WaitForExit(5000));
    }

    [Fact]
    public void TheConnectionClosedEventStartsANewHelperOnTheNextPort()
    {
        Ui.SignIn("alice");
        Ui.Connect();
        Process first = Ui.Field<Process>(typeof(BridgeClient), "midTcpProcess");
        int port = Ui.Field<int>(BridgeClient.GetInstance(), "port");

        Ui.Connect(() => Ui.Feed("EVENT_{39555}"));

        // The restart after the event also took the next port and ended the first helper.
        Assert.Equal(port + 1, Ui.Field<int>(BridgeClient.GetInstance(), "port"));
        Assert.True(first.WaitForExit(5000));
        Ui.Power(false);
    }

    [Fact]
    public void AByteCountShowsTheRemainingDataAndAddsAGraphPoint()
    {
        Ui.SignIn("alice");
        long last = LastTraffic();
        int points = GraphPoints();

        // The two figures add to 1,048,576 bytes past the baseline. Remaining drops by that from
        // 5,368,709,120, and the point is 1048, a thousandth rounded down.
        Ui.Feed("{39282}:" + (last + 1000000) + ",48576");

        Assert.Equal(ShellUtils.FormatByteSize(5368709120 - last - 1048576), Ui.Text("lblData"));
        Assert.Equal(points + 1, GraphPoints());
        Assert.Equal(1048, Ui.Field<List<int>>(Ui.Form, "graphPoints")[points]);
    }

    [Fact]
    public void SpikesAndMalformedCountsAreIgnoredAndAnOverdrawnAllowanceShowsZero()
    {
        Ui.SignIn("alice");
        long last = LastTraffic();
        string data = Ui.Text("lblData");
        int points = GraphPoints();

        // 1,901,001 bytes past the baseline counts as a spike: nothing is shown or graphed.
        Ui.Feed("{39282}:" + (last + 1900001) + ",1000");
        // A non-numeric figure logs a FormatException and changes nothing.
        Ui.Feed("{39282}:12,x");

        Assert.Equal(data, Ui.Text("lblData"));
        Assert.Equal(points, GraphPoints());
        Assert.Contains("{25340}System.FormatException", Ui.Log());
        // The ignored spike still becomes the baseline, so the next ordinary count is shown.
        Ui.Feed("{39282}:" + (last + 1900001) + ",2000");
        // That count is 1,000 above the spike's 1,901,001, small enough to be graphed.
        Assert.Equal(points + 1, GraphPoints());

        bool raised = false;
        VpnMonitor.VpnStatusHandler listener = delegate { raised = true; };
        VpnMonitor.Instance().StatusChanged += listener;
        // With the baseline at the whole allowance, 1,000 more leaves a negative remainder, which
        // shows as zero and raises StatusChanged.
        Ui.SetField(VpnMonitor.Instance(), "lastTraffic", 5368709120L);
        Ui.Feed("{39282}:5368709120,1000");
        VpnMonitor.Instance().StatusChanged -= listener;
        // This is reset before the assertions, so a failure leaves no baseline for later tests.
        Ui.SetField(VpnMonitor.Instance(), "lastTraffic", 0L);
        Assert.Equal("0 B", Ui.Text("lblData"));
        Assert.True(raised);
    }

    [Fact]
    public void TunnelEventsSetTheStatusInUpdateStatusOrder()
    {
        Ui.Feed("EVENT_{39684}");
        // The same event can show differently by what came before. The fifth entry repeats the
        // first yet keeps the fourth's status.
        string[] events = { "{39516}", "{39525}", "{39534}", "{39665}", "{39516}", "{39684}", "{39516}", "{39525}", "{39516}" };
        string[] shown = { "{25785}", "{25806}", "{25835}", "{25766}", "{25766}", "{17871}", "{25785}", "{25806}", "{25785}" };
        for (int i = 0; i < events.Length; i++)
        {
            Ui.Feed("EVENT_" + events[i]);
            Assert.Equal(shown[i], Ui.Text("lblStatus"));
        }
    }

    [Fact]
    public void TheFirstMatchingMarkerWinsAndSetCmdRecognizedFallsThrough()
    {
        BridgeClient client = NewBridgeClient();
        List<string> raised = new List<string>();
        client.DataReceived += delegate { raised.Add("data"); };
        client.SessionStarted += delegate { raised.Add("session"); };
        client.Stop += delegate { raised.Add("stop"); };

        // Two markers in one line raise only the first one's event.
        Ui.Call(client, "parsingCallback", "{39282}:1,2 {39301}");
        // setCmdRecognized raises stop and also queues the reconnect command.
        Ui.Call(client, "parsingCallback", "EVENT_{39534} setCmdRecognized");

        Assert.Equal(new[] { "data", "stop" }, raised);
        Assert.Equal("respCheckAndReconnect", client.DequeueCommand());
    }

    [Fact]
    public void CredentialsAreQueuedInOrderWithThePasswordEscaped()
    {
        BridgeClient client = NewBridgeClient();
        VpnMonitor.Instance().SetUsername("alice");
        VpnMonitor.Instance().SetPassword("a{37524}b{37527}c\nd");

        // The username and the password are queued in that order.
        Ui.Call(client, "sigStartCallback", null, EventArgs.Empty);

        Assert.Equal("{37543}alice\n", client.DequeueCommand());
        // The embedded newline is escaped, so the password line ends only at its trailing newline.
        Assert.Equal("{37578}a{78}b{37530}c{37538}d\n", client.DequeueCommand());
    }
}
