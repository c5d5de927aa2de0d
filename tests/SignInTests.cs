using System.IO;
using System.Linq;
using System.Windows.Forms;
using App.Properties;
using RenmeLin.response;
using Xunit;

public class SignInTests
{
    /// <summary>
    /// Each country label adds its visibility, so hiding a slot also counts as a change.
    /// </summary>
    static string[] Screen()
    {
        return new[] { Ui.Text("lblStatus"), Ui.Text("lblData"), Ui.Text("lblRegMessage") }
            .Concat(Ui.Form.getCountryLabels().Select(l => l.Text + l.Visible)).ToArray();
    }

    [Fact]
    public void SignInShowsTheAccountsStatusDataMessageAndCountries()
    {
        // This sets a status first, so the check below shows that sign-in replaced it.
        Ui.Feed("EVENT_{39684}");
        Ui.SignIn("alice");

        Assert.Equal("{25725}", Ui.Text("lblStatus"));
        Assert.Equal("5 GB", Ui.Text("lblData"));
        Assert.Equal("Welcome alice: 5 GB a month on the free plan.", Ui.Text("lblRegMessage"));
        Label[] labels = Ui.Form.getCountryLabels();
        Assert.Equal(new[] { "United States", "United Kingdom", "Germany" },
            labels.Where(l => l.Visible).Select(l => l.Text));
    }

    [Fact]
    public void AnUnknownNameChangesNothingOnScreenAndLogsTheServersMessage()
    {
        Ui.SignIn("bob");
        string[] before = Screen();

        Ui.SignIn("nobody", false);

        // A refusal only writes to the log, so the test waits for that line.
        Assert.True(Ui.Until(() => Ui.Log().Contains("Sign-in refused for nobody: Unknown account: nobody")));
        Assert.Equal(before, Screen());
        // The earlier account's ID is kept.
        Assert.Equal("bob", AppSession.Instance().GetMyID());
    }

    [Fact]
    public void EachFlagReadsItsOwnFieldAndOnlyExactlyOneIsTrue()
    {
        RegisterResponse response = new RegisterResponse();
        // Neither "true" nor a padded " 1" counts. Only what the setter writes reads as true.
        foreach (string value in new[] { null, "0", "true", " 1" })
        {
            response.fullVersion = value;
            Assert.False(response.isFullVersion());
        }
        response.setFullVersion(true);
        Assert.True(response.isFullVersion());

        Assert.False(response.getEmailConfirmed());
        response.setEmailConfirmed(true);
        Assert.True(response.getEmailConfirmed());

        // The done flag and the enabled flag are separate fields. Setting one leaves the other
        // false.
        response.setFacebookPromo(true);
        Assert.True(response.hasDoneFacebookPromo());
        Assert.False(response.isFacebookPromoEnabled());
        response.setShowFacebookIcon(true);
        Assert.True(response.isFacebookPromoEnabled());

        // A new response has the Twitter promotion enabled and no tweet recorded.
        Assert.True(response.isTwitterPromoEnabled());
        Assert.False(response.hasTweeted());
        response.setTwitterPromo(true);
        Assert.True(response.hasTweeted());
    }
}
