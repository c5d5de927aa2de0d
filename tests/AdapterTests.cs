using System;
using System.IO;
using System.Windows.Forms;
using RenmeLin.vpn;
using Xunit;

public class AdapterTests
{
    /// <summary>
    /// Both tests read and rewrite this one state file, so each sets it up itself first.
    /// </summary>
    static readonly string State = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "adapters.state");

    [Fact]
    public void OkInstallsTheAdaptersCancelClosesAndEnableDevicesEnablesThem()
    {
        // With no state file, no adapter exists.
        File.Delete(State);
        Assert.False(AdapterInstallForm.deviceExists());
        AdapterInstallForm dialog = null;

        Ui.Do(() =>
        {
            dialog = new AdapterInstallForm();
            dialog.Show();
            Ui.Field<Button>(dialog, "btnOk").PerformClick();
        });

        Assert.True(Ui.Field<Label>(dialog, "lblComplete").Visible);
        Assert.False(Ui.Field<Button>(dialog, "btnOk").Visible);
        Assert.True(AdapterInstallForm.deviceExists());
        Ui.Do(() => Ui.Field<Button>(dialog, "btnCancel").PerformClick());
        Assert.True(dialog.IsDisposed);

        // After install, three disabled adapters are written. enableDevices must bring the first
        // one up.
        File.WriteAllText(State, "RenmeLinTap-tun\tDisabled\nRenmeLinTap-tap\tDisabled\nRenmeLinTap-tapnew\tDisabled\n");
        AdapterInstallForm.enableDevices();
        Assert.Equal("RenmeLinTap-tun\tUp", File.ReadAllLines(State)[0]);
    }

    [Fact]
    public void OnlyAnAdapterThatIsNeitherUnpluggedNorDisabledCounts()
    {
        File.WriteAllText(State, "RenmeLinTap-tun\tUnplugged\n");
        Assert.False(AdapterInstallForm.deviceExists());
        File.WriteAllText(State, "RenmeLinTap-tun\tDisabled\n");
        Assert.False(AdapterInstallForm.deviceExists());
        File.Delete(State);
        Assert.False(AdapterInstallForm.deviceExists());
        // A single adapter that is up is enough, even alongside a disabled one.
        File.WriteAllText(State, "RenmeLinTap-tun\tDisabled\nRenmeLinTap-tap\tUp\n");
        Assert.True(AdapterInstallForm.deviceExists());
    }
}
