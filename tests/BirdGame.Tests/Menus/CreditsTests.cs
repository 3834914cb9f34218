/*
 * Drives the main menu's Credits button and checks the popup's text, its upward scroll and its
 * self-close, stepping frames at 60 to a second. The text mixes Credits.txt with an appended
 * Thanks.txt, so the test checks both the start of the parsed text and the first line of
 * Thanks.txt.
 */
using BirdGame.UI;
using Godot;
using Xunit;

namespace BirdGame.Tests.Menus;

public class CreditsTests
{
    [Fact]
    public void TheCreditsShowCreditsTxtScrollOneLineASecondAndClose()
    {
        using var run = new GameRun();
        run.Press("ui_cancel");
        run.Click("/root/GameCore/MainMenuScreen/Buttons/Credits");
        var credits = Assert.IsType<Credits>(run.TopPopup);
        var text = credits.GetNode<RichTextLabel>("CreditsText");
        run.Step(3);

        var shown = text.GetParsedText();
        Assert.StartsWith("Bird Game\nA game about watching birds with friends.\n\nDesign\nThe design team\n", shown);
        // %append brings in Credits/Thanks.txt, double spaced.
        Assert.Contains(File.ReadAllLines(ProjectSettings.GlobalizePath("res://Credits/Thanks.txt"))[0] + "\n\n", shown);
        var start = text.GlobalPosition.Y;
        run.Step(60);
        Assert.True(text.GlobalPosition.Y < start);

        // Credits.txt has 22 lines: 22 seconds of scrolling, then the popup closes itself.
        run.Step(60 * 20);
        // Three frames plus 21 seconds have passed, so the 22-second scroll is not over and the
        // same popup is still on top.
        Assert.Same(credits, run.TopPopup);
        Assert.True(run.StepUntil(() => run.TopPopup == null, 60 * 2));
    }
}
