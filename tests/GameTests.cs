// Choozy's jobs, played on the example's scene with its commands; the scene is cleared before each test.
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The tests share engine state through static members: the Host scene, A_Controller's static
/// fields, Console and PlayerPrefs.txt in the working folder. They stay independent only because
/// each one starts from a clear.
/// </summary>
public class GameTests
{
    /// <summary>
    /// AudioSource.Play writes "sound: " and the clip's name to the console, so the tests check
    /// which sounds played by searching this text.
    /// </summary>
    private readonly StringWriter output = new StringWriter();

    /// <summary>
    /// xUnit makes a new instance for each test, so every test begins on a freshly built scene with
    /// Random seeded at 1.
    /// </summary>
    public GameTests()
    {
        start(1);
    }

    /// <summary>
    /// Host.clear must come before the build, because it destroys every object and resets the
    /// scripts' static fields. Calling start again inside a test throws away the scene the
    /// constructor built and rebuilds it with another seed.
    /// </summary>
    private void start(int seed)
    {
        // A fixed seed makes the offered blocks the same on every run, which is what lets later
        // steps rely on particular sizes and counts.
        Host.clear(seed);
        // PlayerPrefs writes to a file that outlives the process, so a high score saved by an
        // earlier test would otherwise show up here.
        PlayerPrefs.DeleteKey("HS");
        // Redirected before the build, so sounds played while the scene is made are captured too.
        Console.SetOut(output);
        Example.build();
    }

    /// <summary>
    /// Read on each use, so after a rebuild it gives the current controller rather than one from
    /// the destroyed scene.
    /// </summary>
    private static A_Controller game => A_Controller.instance;

    private static void run(params string[] commands) => Array.ForEach(commands, Example.command);

    // The text of a visible Text, else null.
    private static string text(string name) => Host.all<Text>().FirstOrDefault(t => t.enabled && t.name == name)?.text;

    /// <summary>
    /// Single throws unless exactly one Button of that name sits on an active object.
    /// </summary>
    private static bool clickable(string name) => Host.all<Button>().Single(b => b.name == name).interactable;

    // The offered previews, from Spawn1 down to Spawn3.
    private static A_Block[] offers() => Host.all<A_Block>().Where(b => b.transform.localScale.x < 1).OrderByDescending(b => b.transform.position.y).ToArray();

    /// <summary>
    /// Units on inactive children are left out, because GetComponentsInChildren skips inactive
    /// objects.
    /// </summary>
    private static A_Unit[] units(A_Block b) => b.GetComponentsInChildren<A_Unit>();

    /// <summary>
    /// The board covers cells -3 to 3 on each axis, and a unit centred within 3.5 of the origin
    /// counts as on it. For example, a unit at x = 4 is off the board.
    /// </summary>
    private static bool onBoard(Component c) => Math.Abs(c.transform.position.x) <= 3.5f && Math.Abs(c.transform.position.y) <= 3.5f;

    // Buys the offer at that spawn and drops it at x, y, holding the button long enough not to turn it.
    private static A_Block buy(int spawn, int x, int y)
    {
        // Taken before pressing, because the press buys the block: it grows to scale 1 and leaves
        // offers(), and the other two offers are destroyed. The press height maps spawn 1 to y 6,
        // spawn 2 to 0 and spawn 3 to -6.
        var b = offers()[spawn - 1];
        run($"down 9 {12 - 6 * spawn}", $"move {x} {y}", "wait 0.2", "up");
        return b;
    }

    // Plays a week: each offer is dropped by drop(i), and each day is ended.
    private static void playWeek(Action<int> drop)
    {
        // The first offers appear between 0.9 s and 1.1 s after the build, so the week starts
        // after this wait.
        run("wait 1.1");
        for (int day = 0; day < 5; day++)
        {
            for (int i = 0; i < 5; i++)
            {
                drop(i);
                run("wait 1.1");
            }
            // After EndDay the next day's offers need about 2.2 s. The last day only waits long
            // enough to reach the week's result.
            run("click EndDay", day < 4 ? "wait 2.2" : "wait 0.5");
        }
    }

    /// <summary>
    /// Drop i lands at x = -8 - 7i, from -8 down to -36, so the five drops of a day never share a
    /// place. A day's blocks are gone after EndDay, so the spots can be reused.
    /// </summary>
    private static void dropOffBoard(int i) => buy(1, -8 - 7 * i, 0);

    // Buys the cheapest offer and drops it where its Carbon, Energy and Volume units lie on the board, else off it.
    private static void fit(int i)
    {
        // Offers run from Spawn1 down to Spawn3 with points that never rise, so index 2 is the
        // cheapest.
        var b = offers()[2];
        run("down 9 -6", "move -20 -20");
        // There are 49 candidate cells, visited by column from (-3,-3) to (3,3). The sequence is
        // lazy, so each move is run only when Any reaches it.
        var cells = Enumerable.Range(-3, 7).SelectMany(x => Enumerable.Range(-3, 7).Select(y => $"move {x} {y}"));
        // Any stops at the first move where every unit that is not NA lies on the board. The block
        // is then left at that first fitting cell, and empty units may hang off the edge.
        if (!cells.Any(move => { run(move); return units(b).All(u => u.unitType == A_Unit.unitTypes.NA || onBoard(u)); }))
        {
            // If no cell fits, the block is sent to the same off-board spot that dropOffBoard
            // would use.
            run($"move {-8 - 7 * i} 0");
        }
        run("wait 0.2", "up");
    }

    [Fact]
    public void startShowsTheHudThenMorningOffersAndTheIntroFades()
    {
        // Set before the first frame so that the HUD reads it when it starts.
        PlayerPrefs.SetInt("HS", 42);
        var intro = Host.all<TimedFade>().Single().GetComponent<CanvasGroup>();
        run("wait 0.9");
        Assert.Equal(("Points: 0", "High Score: 42", "Last Score: 0"), (text("Score"), text("HighScore"), text("LastScore")));
        Assert.Empty(offers());
        run("wait 0.2");
        var o = offers();
        Assert.Equal("Morning: how to get to work?", text("RoundTitle"));
        // Previews sit at x 9, at y 6, 0 and -6, and at 0.6 scale.
        Assert.Equal(new[] { (9f, 6f), (9f, 0f), (9f, -6f) }, o.Select(b => (b.transform.position.x, b.transform.position.y)));
        Assert.All(o, b => Assert.Equal(0.6f, b.transform.localScale.x, 3));
        Assert.True(o[0].points >= o[1].points && o[1].points >= o[2].points);
        Assert.Equal(new[] { "Car\n" + o[0].points, "Bus\n" + o[1].points, "Bike\n" + o[2].points }, new[] { text("Title1"), text("Title2"), text("Title3") });
        // At 4.9 s the intro is still fully shown, and by 6.1 s it has faded out completely.
        run("wait 3.8");
        Assert.Equal(1f, intro.alpha);
        run("wait 1.2");
        Assert.Equal(0f, intro.alpha);
        Assert.Contains("sound: select", output.ToString());
    }

    /// <summary>
    /// Space is not a KeyCode, but it still counts for Input.anyKeyDown. A mouse press counts too,
    /// even one that hits nothing.
    /// </summary>
    [Theory]
    [InlineData("key Space")]
    [InlineData("down 20 20")]
    public void aKeyOrAClickFadesTheIntroAtOnce(string press)
    {
        run("wait 0.5", press);
        Assert.Contains("sound: select", output.ToString());
        run("up", "wait 1");
        Assert.Equal(0f, Host.all<TimedFade>().Single().GetComponent<CanvasGroup>().alpha);
    }

    [Fact]
    public void buyingAddsTheCostRemovesTheOtherOffersAndFliesTheToken()
    {
        run("wait 1.1");
        var o = offers();
        // The purchase happens on the press itself. The cost is added and the other offers are
        // destroyed before any drag.
        run("down 9 0");
        Assert.Equal(o[1].points, A_Controller.points);
        Assert.True(!o[0] && o[1] && !o[2]);
        Assert.Equal(1f, o[1].transform.localScale.x);
        Assert.Contains("sound: click", output.ToString());
        // The token is the parent of the Cost2 text. It flies left after the purchase and returns
        // to x 9 once the cost text is hidden.
        var token = Host.all<Text>().Single(t => t.name == "Cost2").transform.parent;
        run("wait 1");
        Assert.True(token.position.x < 0);
        run("move -8 0", "wait 0.2", "up", "wait 3");
        Assert.Null(text("Cost2"));
        Assert.Equal(9f, token.position.x);
        Assert.Equal("Points: " + o[1].points, text("Score"));

        // The placed block is no longer on offer: clicking it buys nothing.
        run("down -8 0", "up");
        Assert.Equal(o[1].points, A_Controller.points);
        Assert.Equal(3, offers().Length);
    }

    [Fact]
    public void draggingSnapsUnitsToCellsAndIsRefusedOverAnotherBlock()
    {
        run("wait 1.1");
        var a = buy(1, 0, 0);
        // A block whose width is even is centred on a half cell, so that its units land on whole
        // cells. For example, a 2-wide block dropped at 0 sits at x 0.5.
        Assert.Equal((a.evenX ? 0.5f : 0f, a.evenY ? 0.5f : 0f), (a.transform.position.x, a.transform.position.y));
        Assert.All(units(a), u => Assert.Equal(Math.Round(u.transform.position.x), u.transform.position.x, 3));
        Assert.All(units(a), u => Assert.Equal(Math.Round(u.transform.position.y), u.transform.position.y, 3));
        run("wait 1.1");
        var b = offers()[0];
        // The move onto a's cell is refused, so b stays where the previous move left it.
        run("down 9 6", "move -10 0", "move 0 0");
        Assert.Equal((-10f, 0f), (b.transform.position.x, b.transform.position.y));
    }

    [Fact]
    public void aShortClickTurnsABlockUnlessItWouldOverlap()
    {
        run("wait 1.1");
        var a = buy(1, 0, 0);
        run("wait 1.1");
        // With seed 1 the offers are fixed, and one of them has sides that differ by at least 2,
        // so turning it changes its footprint.
        int s = Array.FindIndex(offers(), o => Math.Abs(o.w - o.h) >= 2);
        var b = offers()[s];
        // A press and release within the same frame is a short click, so the block turns 90° and
        // its width and height swap.
        run($"down 9 {6 - 6 * s}", "up");
        Assert.Equal(90f, b.transform.rotation.eulerAngles.z, 3);
        Assert.Equal((b.h, b.w), (b.width, b.height));

        // Put it against a's side so that turning back would reach into a.
        float x = b.evenX ? 0.5f : 0f, y = b.evenY ? 0.5f : 0f;
        if (b.width > b.height)
        {
            // For example, with a at y 0 and height 2 and b of height 1, y is 0 + 1.5 = 1.5, flush
            // above a. Turned back, b would grow taller and reach into a.
            y = a.transform.position.y + (a.height + b.height) / 2f;
        }
        else
        {
            x = a.transform.position.x + (a.width + b.width) / 2f;
        }
        run($"down 9 {6 - 6 * s}", "move -20 -20", $"move {Math.Floor(x)} {Math.Floor(y)}", "wait 0.2", "up");
        Assert.Equal((x, y), (b.transform.position.x, b.transform.position.y));
        // Turning back would overlap a, so the click leaves the rotation as it was.
        run($"down {Math.Floor(x)} {Math.Floor(y)}", "up");
        Assert.Equal(90f, b.transform.rotation.eulerAngles.z, 3);
        Assert.Equal((b.h, b.w), (b.width, b.height));
    }

    [Fact]
    public void eachFirstDropBringsTheNextRoundUntilNightThenEndDay()
    {
        run("wait 1.1");
        var titles = new[] { "Morning: how to get to work?", "Noon: what is for lunch?", "Afternoon: a break", "Evening: what is for dinner?", "Night: how to wind down?" };
        for (int i = 0; i < 5; i++)
        {
            Assert.Equal((A_Controller.TOD.Morning + i, titles[i]), (game.timeOfDay, text("RoundTitle")));
            Assert.False(clickable("EndDay"));
            var b = buy(1, -8 - 7 * i, 0);
            // At 0.9 s after the drop the old offers are gone, and by 1.1 s the next round's
            // offers have appeared.
            run("wait 0.9");
            Assert.Empty(offers());
            run("wait 0.2");
            if (i == 0)
            {
                // Moving a placed block again brings no offer.
                run("down -8 0", "move -8 8", "wait 0.2", "up", "wait 1.1");
                Assert.Equal(A_Controller.TOD.Noon, game.timeOfDay);
            }
        }
        Assert.Equal("", text("RoundTitle"));
        Assert.True(clickable("EndDay"));
    }

    [Fact]
    public void unitsOffTheBoardShowTheirTileOutOrFadeWhenEmpty()
    {
        run("wait 1.1");
        var a = buy(1, 4, 0);
        run("wait 2");
        Assert.Contains(units(a), u => !onBoard(u));
        foreach (var u in units(a))
        {
            bool off = !onBoard(u), empty = u.unitType == A_Unit.unitTypes.NA;
            // Index 1 is the first renderer below the unit's own, which is the tile shown only
            // when a non-empty unit is off the board.
            Assert.Equal(off && !empty, u.GetComponentsInChildren<MeshRenderer>()[1].enabled);
            Assert.Equal(off && empty ? 0.5f : 1f, u.GetComponent<MeshRenderer>().material.color.a, 2);
        }
    }

    [Fact]
    public void endDayTurnsWhatIsOffTheBoardIntoWasteOnTheBoard()
    {
        run("wait 1.1");
        for (int i = 0; i < 5; i++)
        {
            dropOffBoard(i);
            run("wait 1.1");
        }
        var blocks = Host.all<A_Block>().ToList();
        // Waste is taken before EndDay: the live, colliding units that are not NA.
        var waste = A_Block.globalUnits.Where(u => u && u.collide && u.unitType != A_Unit.unitTypes.NA).ToList();
        int count(A_Unit.unitTypes t) => waste.Count(u => u.unitType == t);
        run("click EndDay", "wait 0.2");
        // Volume units are counted in i_Waste.
        Assert.Equal((count(A_Unit.unitTypes.Carbon), count(A_Unit.unitTypes.Energy), count(A_Unit.unitTypes.Volume)), (game.i_Carbon, game.i_Energy, game.i_Waste));
        Assert.All(blocks, b => Assert.False(b));
        int sum = waste.Count;
        // For example, 12 units show "Warning", and exactly 20 is the lowest count that shows
        // "Danger".
        Assert.Equal(sum >= 20 ? "Danger" : sum >= 10 ? "Warning" : sum >= 5 ? "Ok" : sum > 0 ? "Good" : "Nice!", text("Popup"));
        Assert.Equal(sum > 15, text("WasteWarning") != null);
        run("wait 2");
        // Waste is laid out by column from the bottom left. Unit k goes to (k/7 - 3, k%7 - 3), so
        // k = 8 lands at (-2, -2), and only the first 49 fit.
        Assert.Equal(waste.Take(49).Select((u, k) => (k / 7 - 3f, k % 7 - 3f)), waste.Take(49).Select(u => (u.transform.position.x, u.transform.position.y)));
        Assert.InRange(Host.all<Slider>().Single().value, 1f, 1.2f);

        // The waste blocks the next day: a drag onto it is refused.
        var next = offers()[0];
        // The drag onto waste at (-3, -3) is refused, so the block stays at x -12.
        run("down 9 6", "move -12 0", "move -3 -3");
        Assert.Equal(-12f, next.transform.position.x);
    }

    [Fact]
    public void exactlyTwentyWasteUnitsShowDanger()
    {
        // With seed 19, buying one block off the board and fitting the rest is expected to leave
        // exactly 20 waste units.
        start(19);
        run("wait 1.1");
        buy(3, -8, 0);
        for (int i = 1; i < 5; i++)
        {
            run("wait 1.1");
            fit(i);
        }
        run("wait 1.1", "click EndDay", "wait 0.2");
        Assert.Equal((20, "Danger"), (game.i_Carbon + game.i_Energy + game.i_Waste, text("Popup")));
    }

    [Fact]
    public void aWeekThatEndsWithWasteLosesAndKeepsTheHighScore()
    {
        PlayerPrefs.SetInt("HS", 1);
        playWeek(dropOffBoard);
        Assert.Equal(("You lose: the last day left waste.", null), (text("Lose"), text("Win")));
        Assert.Contains("sound: failure", output.ToString());
        Assert.Empty(Host.all<Image>());
        Assert.Equal((1, "Last Score: 0"), (PlayerPrefs.GetInt("HS", 0), text("LastScore")));
        // After the loss the game restarts on Monday with its points reset.
        run("wait 2.6");
        Assert.Equal((A_Controller.days.Monday, 0, null), (game.day, A_Controller.points, text("Lose")));
    }

    [Fact]
    public void aWeekThatEndsWithoutWasteWinsAndSavesTheHighScore()
    {
        PlayerPrefs.SetInt("HS", 1);
        playWeek(fit);
        Assert.Equal("Nice!", text("Popup"));
        Assert.NotNull(text("Win"));
        Assert.Contains("sound: success", output.ToString());
        Assert.Equal((A_Controller.points, "Last Score: " + A_Controller.points), (PlayerPrefs.GetInt("HS", 0), text("LastScore")));
    }

    [Fact]
    public void medalsFollowThePoints()
    {
        // 24 drops cover four full days and four rounds of a fifth. The week never ends, so the
        // points are never reset. For example, 350 points must show Medal2 alone, because
        // SingleOrDefault allows at most one Image.
        start(4);
        run("wait 1.1");
        for (int i = 0; i < 24; i++)
        {
            dropOffBoard(i % 5);
            run("wait 1.1");
            if (i % 5 == 4)
            {
                run("click EndDay", "wait 2.2");
            }
            int p = A_Controller.points;
            Assert.Equal(p > 400 ? "Medal1" : p > 300 ? "Medal2" : p > 200 ? "Medal3" : null, Host.all<Image>().SingleOrDefault()?.name);
        }
        Assert.True(A_Controller.points > 400);
    }

    [Fact]
    public void escapeStartsANewGameAndRClearsTheSavedHighScore()
    {
        PlayerPrefs.SetInt("HS", 77);
        run("wait 1.1");
        Assert.Equal("High Score: 77", text("HighScore"));
        var a = buy(1, -8, 0);
        run("wait 1.1", "key Escape");
        Assert.Equal((0, A_Controller.TOD.Start, ""), (A_Controller.points, game.timeOfDay, text("RoundTitle")));
        Assert.False(a);
        run("wait 1.1");
        Assert.Equal((A_Controller.TOD.Morning, 3), (game.timeOfDay, offers().Length));
        run("key R");
        // R deletes the key, so GetInt falls back to its default of -1.
        Assert.Equal(("High Score: 0", -1), (text("HighScore"), PlayerPrefs.GetInt("HS", -1)));
    }

    [Fact]
    public void theExitButtonEndsTheProgram()
    {
        // Main runs on an emptied host, and its commands come from Console.In.
        Host.clear(1);
        Console.SetIn(new StringReader("wait 1\nclick Exit\nshow\n"));
        Example.Main();
        Assert.True(Host.quit);
        Assert.DoesNotContain("Score:", output.ToString());
    }

    [Fact]
    public void screenshotsAreSavedEveryTwoSecondsFromTenSecondsOn()
    {
        // Files left by earlier runs are removed first, because they stay in the working folder.
        Array.ForEach(Directory.GetFiles(".", "ChoozySS_*.jpg"), File.Delete);
        run("wait 9.9");
        Assert.False(File.Exists("ChoozySS_0.jpg"));
        run("wait 0.2");
        // A screenshot is the screen as text, so the Score Text shows up as its name followed by
        // its text.
        Assert.Contains("Score: Points: 0", File.ReadAllText("ChoozySS_0.jpg"));
        run("wait 2");
        Assert.Equal(2, Directory.GetFiles(".", "ChoozySS_*.jpg").Length);
    }

    [Fact]
    public void withoutPreGenerateEachOfferIsANewFullSizeRandomBlock()
    {
        // Set before the first offers, which appear at about 1 s.
        game.preGenerate = false;
        run("wait 1.1");
        var o = Host.all<A_Block>().OrderByDescending(b => b.transform.position.y).ToArray();
        Assert.Equal(3, o.Length);
        for (int k = 0; k < 3; k++)
        {
            var b = o[k];
            Assert.True(b.w is >= 1 and <= 6 && b.h is >= 1 and <= 6);
            Assert.Equal((b.w * b.h, 1f), (b.points, b.transform.localScale.x));
            Assert.EndsWith("\n" + b.points, text("Title" + (k + 1)));
            // Units are filled in order: Carbon, Energy, Volume, then NA, each count capped by the
            // cells left. For example, a 2×2 block with r_Carbon 3, r_Energy 2 and r_Volume 1 gets
            // 3 Carbon, 1 Energy, 0 Volume and 0 NA.
            int n = b.w * b.h, c = Math.Min(b.r_Carbon, n), e = Math.Min(b.r_Energy, n - c), v = Math.Min(b.r_Volume, n - c - e);
            var expected = Enumerable.Repeat(A_Unit.unitTypes.Carbon, c).Concat(Enumerable.Repeat(A_Unit.unitTypes.Energy, e))
                .Concat(Enumerable.Repeat(A_Unit.unitTypes.Volume, v)).Concat(Enumerable.Repeat(A_Unit.unitTypes.NA, n - c - e - v));
            Assert.Equal(expected, units(b).Select(u => u.unitType));
        }
    }
}
