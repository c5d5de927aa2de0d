/*
 * Sets up one shared instance of the program for the test process: it installs the adapter, starts
 * the account server on port 8780, and runs the main window on its own STA thread. It then counts
 * sign-ins and session starts through singleton events. Tests drive the window with reflection
 * helpers that read private fields, write them and call private methods, run work on the UI thread
 * with Do, and poll with Until. SignIn and Connect note a counter before acting and wait for it to
 * rise.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using App.Properties;
using RenmeLin.main;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// The program as its README starts it: the adapter and account-server stand-ins beside it and the
/// main window on its own UI thread. Shared by every test.
/// </summary>
static class Ui
{
    public static readonly MainForm Form;
    public static readonly string LogFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "RenmeLin.log");
    /// <summary>
    /// Raised by the event handlers added at the end of the constructor; the helpers compare them
    /// with a copy taken before acting.
    /// </summary>
    static int signIns;
    static int sessions;
    const BindingFlags Members = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;

    static Ui()
    {
        Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
        // Clearing the log means Log() returns only text written during this test run.
        File.Delete(LogFile);
        Start("AdapterTool.exe", "install").WaitForExit();
        Process server = Start("AccountServer.exe", "8780");
        // Blocks until the server writes its first line, so it is running before the window opens.
        server.StandardOutput.ReadLine();
        AppDomain.CurrentDomain.DomainUnload += delegate { server.Kill(); };
        AppDomain.CurrentDomain.ProcessExit += delegate { server.Kill(); };

        MainForm form = null;
        ManualResetEvent shown = new ManualResetEvent(false);
        Thread ui = new Thread(() =>
        {
            form = new MainForm();
            form.Shown += delegate { shown.Set(); };
            Application.Run(form);
        });
        ui.SetApartmentState(ApartmentState.STA);
        ui.IsBackground = true;
        ui.Start();
        // Waiting for Shown means form has been assigned on the UI thread and the window exists
        // before Form.Invoke is used.
        shown.WaitOne();
        Form = form;
        VpnMonitor.Instance();
        AppSession.Instance().CountriesChanged += delegate { signIns++; };
        BridgeClient.GetInstance().SessionStarted += delegate { sessions++; };
    }

    static Process Start(string file, string args)
    {
        ProcessStartInfo info = new ProcessStartInfo(file, args);
        info.UseShellExecute = false;
        info.RedirectStandardOutput = true;
        return Process.Start(info);
    }

    public static T Field<T>(object target, string name)
    {
        // A Type as target reads a static field, so no instance is passed to GetValue.
        Type type = target as Type ?? target.GetType();
        return (T)type.GetField(name, Members).GetValue(target is Type ? null : target);
    }

    public static void SetField(object target, string name, object value)
    {
        target.GetType().GetField(name, Members).SetValue(target, value);
    }

    public static object Call(object target, string name, params object[] args)
    {
        Type type = target.GetType();
        // DeclaredOnly finds only methods declared on that exact type, so the loop walks up the
        // base types until one declares the name.
        while (type.GetMethod(name, Members | BindingFlags.DeclaredOnly) == null)
        {
            type = type.BaseType;
        }
        return type.GetMethod(name, Members | BindingFlags.DeclaredOnly).Invoke(target, args);
    }

    public static void Do(Action action)
    {
        Form.Invoke((MethodInvoker)delegate { action(); });
    }

    public static bool Until(Func<bool> condition)
    {
        // Polls at most 200 times, 100 ms apart (about 20 seconds), then checks once more for the
        // result.
        for (int i = 0; i < 200 && !condition(); i++)
        {
            Thread.Sleep(100);
        }
        return condition();
    }

    public static string Text(string control)
    {
        return Field<Control>(Form, control).Text;
    }

    public static string Log()
    {
        return File.ReadAllText(LogFile);
    }

    /// <summary>Types the name and a password into the window and clicks Sign in.</summary>
    public static void SignIn(string name, bool succeeds = true)
    {
        int before = signIns;
        Do(() =>
        {
            Field<TextBox>(Form, "txtUsername").Text = name;
            Field<TextBox>(Form, "txtPassword").Text = "secret";
            Field<Button>(Form, "btnSignIn").PerformClick();
        });
        if (succeeds)
        {
            // Only an expected success waits; with succeeds false the method returns right after
            // the click.
            Assert.True(Until(() => signIns > before), "no sign-in for " + name);
        }
    }

    public static void Power(bool on)
    {
        Do(() => Field<CheckBox>(Form, "btnPower").Checked = on);
    }

    /// <summary>Runs the trigger (the power button by default) and waits until a helper reports a
    /// started session, which it does only once it has read the username and password.</summary>
    public static void Connect(Action trigger = null)
    {
        int before = sessions;
        (trigger ?? (() => Power(true)))();
        Assert.True(Until(() => sessions > before), "no session started");
    }

    /// <summary>A line from the helper, as BridgeClient's reader hands it on.</summary>
    public static void Feed(string line)
    {
        // Passes the line straight to BridgeClient's private parsingCallback, as if the helper had
        // written it.
        Call(BridgeClient.GetInstance(), "parsingCallback", line);
    }
}
