using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using App.Properties;
using RenmeLin.main;
using Xunit;

public class CountryDialTests
{
    /// <summary>
    /// The form adds exactly one CountryPanel.
    /// </summary>
    static CountryPanel Panel()
    {
        return Ui.Form.Controls.OfType<CountryPanel>().Single();
    }

    [Fact]
    public void TheDialShowsTheCountriesAndAKnobClickSelectsTheNextOneWrapping()
    {
        Ui.SignIn("alice");
        Label[] labels = Ui.Form.getCountryLabels();
        PictureBox knob = Ui.Form.getCountryKnob();
        // The first account has three countries. They fill slots 0, 2 and 3, and the other slots
        // are hidden.
        Assert.Equal(new[] { true, false, true, true, false, false }, labels.Select(l => l.Visible));
        Assert.Equal(new[] { true, false, true, true, false, false }, Ui.Form.getLines().Select(l => l.Visible));
        // Labels on the left align toward the knob on their right, and right-hand ones toward the
        // knob on their left.
        Assert.Equal(ContentAlignment.MiddleRight, labels[2].TextAlign);
        Assert.Equal(ContentAlignment.MiddleLeft, labels[3].TextAlign);
        Assert.Equal(new Point(315, 172), Panel().Location);
        Panel().setCountryToCode("US");

        // Slots 0, 2 and 3 are filled: the second country sits in slot 2, and a third click wraps.
        string[] codes = { "UK", "DE", "US" };
        // Each country gives the knob image a different red value at its corner pixel.
        int[] shades = { 100, 130, 40 };
        for (int i = 0; i < codes.Length; i++)
        {
            int shade = 0;
            Ui.Do(() =>
            {
                // PictureBox has no PerformClick, so OnClick is called directly.
                Ui.Call(knob, "OnClick", System.EventArgs.Empty);
                shade = ((Bitmap)knob.Image).GetPixel(0, 0).R;
            });
            Assert.Equal(codes[i], AppSession.Instance().GetSelectedCountryCode());
            Assert.Equal(shades[i], shade);
        }
    }

    [Fact]
    public void SevenCountriesKeepSixUnknownCodesTakeTheFirstAndAnUnchangedListIsNotRedrawn()
    {
        Ui.SignIn("carol");
        Label[] labels = Ui.Form.getCountryLabels();
        // This account has seven countries. Only the first six get slots.
        Assert.Equal(new[] { "Netherlands", "Sweden", "Spain", "Italy", "Norway", "Ireland" }, labels.Select(l => l.Text));

        // A code that is not in the list selects the first country.
        Panel().setCountryToCode("ZZ");
        Assert.Equal("NL", AppSession.Instance().GetSelectedCountryCode());

        // The hand-edited text survives a sign-in with the same list. A different list rewrites
        // it.
        Ui.Do(() => labels[0].Text = "unchanged");
        Ui.SignIn("carol");
        Assert.Equal("unchanged", labels[0].Text);
        Ui.SignIn("alice");
        Assert.Equal("United States", labels[0].Text);
    }
}
