/*
 * Drives the settings slider and field, the hover toggle and the quit button through
 * Program.Execute, and checks the shown values.
 */
using Xunit;

public class MenuTests : GameTest
{
    [Fact]
    public void TheSettingsSliderKeepsItsFieldWithinTheRange()
    {
        int changes = 0;
        Program.settings.OnChange.AddListener(() => changes++);
        Program.Execute("slider 0.5");
        // The slider's 0 to 1 maps onto 1 to 200: 1 + 0.5 × 199 = 100.5.
        Assert.Equal("100.5", Program.settings.inputField.text);
        Assert.Equal(1, changes);
        Program.Execute("type value 500");
        // Typed values are clamped: 500 becomes 200 with the slider at its end, and -3 becomes 1
        // with the slider at 0.
        Assert.Equal("200", Program.settings.inputField.text);
        Assert.Equal(1, Program.settings.slider.value);
        Program.Execute("type value -3");
        Assert.Equal("1", Program.settings.inputField.text);
        Assert.Equal(0, Program.settings.slider.value);
    }

    [Fact]
    public void TheToggleFlipsOnClickAndItsHoverFollows()
    {
        Frames(1);
        var toggle = Program.toggle;
        Program.Execute("toggle enter");
        // Hovering while off shows the hover-off color; after a click, hover and exit switch
        // between the hover-on and on colors.
        Assert.Equal(toggle.hoverOffColor, toggle.targetGraphic.color);
        Program.Execute("toggle click");
        Assert.Equal("On", toggle.targetText.text);
        Assert.Equal(toggle.onColor, toggle.targetGraphic.color);
        Program.Execute("toggle enter");
        Assert.Equal(toggle.hoverOnColor, toggle.targetGraphic.color);
        Program.Execute("toggle exit");
        Assert.Equal(toggle.onColor, toggle.targetGraphic.color);
        Program.Execute("toggle click");
        Assert.Equal("Off", toggle.targetText.text);
    }

    [Fact]
    public void QuittingEndsTheGame()
    {
        using (var game = new OtherPlayer("click quit"))
        {
            Assert.True(game.Ends());
        }
    }
}
