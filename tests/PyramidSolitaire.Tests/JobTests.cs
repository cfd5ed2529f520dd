/*
 * Drives the running game end to end through the shared fixture, one test per job. Each test first
 * puts the game in a known state. It then clicks or presses keys and waits until the expected
 * state is reached or the cards stop moving. Finally it checks the game's non-public fields, cards
 * and screen texts by name. The classes share the "Game" collection, so xUnit runs them one at a
 * time against the same game, and a test that changes options or the save file puts them back in a
 * finally block. Two tests start separate game processes in temporary folders, one to check where
 * the window lands on a small display and one to check quitting.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Microsoft.Xna.Framework;
using PlayingCardEngine;
using Xunit;
using static PyramidSolitaire.Tests.GameFixture;

namespace PyramidSolitaire.Tests;

/// <summary>
/// One test for each job of the game, through the running Game1 and real input.
/// </summary>
[Collection("Game")]
public class JobTests(GameFixture game)
{
    /// <summary>
    /// Reads the full-screen flag from the game's graphics manager inside Invoke, so a test can
    /// tell whether the display mode must be switched before it starts.
    /// </summary>
    private bool FullScreen => game.Invoke(() => game.Read<GraphicsDeviceManager>("_graphics").IsFullScreen);

    /// <summary>
    /// Shortcuts that read a single ScreenText field, or an array of them, by name.
    /// </summary>
    private ScreenText Text(string name) => game.Read<ScreenText>(name);

    private ScreenText[] Texts(string name) => game.Read<ScreenText[]>(name);

    [Fact]
    public void StartShowsTheTitleAndTheHighScoresComeAndGo()
    {
        // The fixture records whether the game started full screen; the title sequence is then
        // checked from the start of its timed cycle.
        Assert.True(game.StartFullScreen);
        game.ToTitle();
        game.Set("_screenTimer", 1199);
        game.WaitFor(() => game.Read<int>("_screenTimer") is > 1 and < 100);
        game.Invoke(() =>
        {
            Assert.Equal(15, game.Deck.CardsInArea(PYRAMID));
            Assert.All(game.Deck.Card, card => Assert.True(card.TurningContinuously));
            Assert.All(Texts("_textTitle"), letter => Assert.True(letter.Visible));
            Assert.True(Text("_copyrightMessage").Visible);
            Assert.True(game.Read<InGameMenu>("_mainMenu").Visible);
        });

        // At 590 the timer is just short of 600. Past that point the pyramid is cleared and the
        // high-score table shows, with its caption on screen at a Y above 0.
        game.Set("_screenTimer", 590);
        game.WaitFor(() => game.Read<int>("_screenTimer") > 600);
        game.Invoke(() =>
        {
            Assert.Equal(0, game.Deck.CardsInArea(PYRAMID));
            Assert.True(Text("_highScoreCaption").Visible);
            Assert.True(Text("_highScoreCaption").Destination.Y > 0);
            Assert.True(Texts("_highScoreName")[0].Visible);
        });

        // Jumping to 1190 rolls the timer over again, and by then the caption has moved above the
        // top edge, to a Y below 0.
        game.Set("_screenTimer", 1190);
        game.WaitFor(() => game.Read<int>("_screenTimer") is > 0 and < 100);
        Assert.True(game.Invoke(() => Text("_highScoreCaption").Destination.Y < 0));
    }

    [Fact]
    public void OptionsChooseABackTurnSoundAndFullScreenOffAndBackSaves()
    {
        // Full screen and sound are forced on first, so each of the two option clicks below can be
        // seen to turn its setting off.
        game.ToTitle();
        if (!FullScreen)
        {
            game.Call("ApplyDisplayMode", true);
            game.Set("_fullScreenEnabled", true);
        }
        game.Set("_soundEnabled", true);
        game.Click(105, 95);
        Deck options = game.Get<Deck>("_optionsDeck"), yesNo = game.Get<Deck>("_yesNoDeck");
        // The click on the title opens the options. The wait also lets both the options deck and
        // the yes/no deck finish moving before anything else is clicked.
        game.WaitFor(() => game.Read<int>("_gameState") == OPTIONS && !options.CardsMoving() && !yesNo.CardsMoving());

        // Backs 4 and 5 lie in the third row, at x 350 and 470.
        int back = game.Get<int>("_cardBack") == 5 ? 4 : 5;
        // Picking whichever of backs 4 and 5 is not current guarantees a change, so the wait on
        // _cardBack cannot pass early.
        game.Click(back == 5 ? 470 : 350, 319);
        game.WaitFor(() => game.Read<int>("_cardBack") == back && !options.CardsMoving());
        game.Invoke(() =>
        {
            // The chosen back settles at 800, 388, and every card of the main deck now uses its
            // back image.
            Assert.Equal(new Vector2(800, 388), options.Card[back].Position);
            Assert.All(game.Deck.Card, card => Assert.Same(options.Card[back].ImageBack, card.ImageBack));
        });

        // Clicks on the sound row and then the full-screen row. The sound change is confirmed
        // through the game's flag and through the engine's global switch.
        game.Click(800, 185);
        game.WaitFor(() => !game.Read<bool>("_soundEnabled"));
        Assert.False(Engine.SoundEnabled);

        game.Click(930, 185);
        game.WaitFor(() => !game.Read<GraphicsDeviceManager>("_graphics").IsFullScreen);
        // Half a second lets the window take its windowed size, which must be the 1100 by 660
        // layout.
        Thread.Sleep(500);
        Assert.Equal(1100, Geometry(game.Window)[2]);
        Assert.Equal(660, Geometry(game.Window)[3]);

        // Waits until the first card of the main deck has faded out, then leaves the options. The
        // first three save lines must then hold the back number and False for both sound and full
        // screen.
        game.WaitFor(() => game.Deck.Card[0].Alpha <= 0);
        game.Click(105, 50);
        game.WaitFor(() => game.Read<int>("_gameState") == TITLE);
        Assert.Equal([back.ToString(), "False", "False"], game.ReadSave().Take(3));

        // Started windowed on a display smaller than the layout, the window still fits it.
        string folder = Directory.CreateTempSubdirectory("pyramid").FullName, plain = Path.Combine(folder, "plain.txt");
        // Writes a save with back 0, sound on and full screen off, and encrypts it with the
        // fixture's key inside a temporary folder. That folder is the new process's working
        // directory.
        File.WriteAllLines(plain, ["0", "True", "False"]);
        EncryptDecrypt.EncryptFile(plain, Path.Combine(folder, "\\My Games\\Pyramid Solitaire\\Pyramid.sco"), Key);
        using Process xvfb = Process.Start(new ProcessStartInfo("Xvfb", "-displayfd 1 -screen 0 1024x600x24") { RedirectStandardOutput = true })!;
        // Xvfb runs with a 1024 by 600 screen, smaller than the layout. With -displayfd 1 it
        // prints the display number it picked, and DISPLAY is pointed at that number so the
        // process started next opens there. The old value is kept for the finally block.
        string display = Environment.GetEnvironmentVariable("DISPLAY")!;
        Environment.SetEnvironmentVariable("DISPLAY", ":" + xvfb.StandardOutput.ReadLine());
        using Process small = Process.Start(new ProcessStartInfo(Path.Combine(AppContext.BaseDirectory, "PyramidSolitaire")) { WorkingDirectory = folder })!;
        try
        {
            // After the window appears and a second passes, its client rectangle must lie fully
            // inside the 1024 by 600 screen. On failure, the assertion message shows the
            // rectangle.
            string window = WindowOf(small.Id);
            Thread.Sleep(1000);
            int[] client = Geometry(window);
            Assert.True(client[0] >= 0 && client[1] >= 0 && client[0] + client[2] <= 1024 && client[1] + client[3] <= 600, string.Join(" ", client));
        }
        finally
        {
            // Both processes are killed and DISPLAY is restored even when the check fails, so the
            // tests that follow keep using the main display.
            small.Kill();
            xvfb.Kill();
            Environment.SetEnvironmentVariable("DISPLAY", display);
        }
    }

    [Fact]
    public void NewGameDealsThePyramidAndTheStock()
    {
        game.ToTitle();
        game.Click(105, 50);
        game.WaitFor(() => game.Read<int>("_gameState") == PLAYING);
        game.WaitIdle();
        // After the deal, the cards add up to all 52: 28 in the pyramid, with only the 7 of the
        // bottom row face up at Y 452, one stock card and 23 left in the deck. The first game
        // starts with 2 credits and game number 1.
        game.Invoke(() =>
        {
            Card[] pyramid = game.Deck.Card.Where(card => card.Area == PYRAMID).ToArray();
            Assert.Equal(28, pyramid.Length);
            Assert.Equal(7, pyramid.Count(card => card.FaceUp));
            Assert.All(pyramid.Where(card => card.FaceUp), card => Assert.Equal(452, card.Position.Y));
            Assert.Equal(1, game.Deck.CardsInArea(STOCK));
            Assert.Equal(23, game.Deck.CardsInArea(DECK));
            Assert.Equal("Deck: 23", Text("_textDeck").Text);
            Assert.Equal(2, game.Read<int>("_creditsCount"));
            Assert.Equal(1, game.Read<int>("_gameNoCount"));
        });
    }

    [Fact]
    public void PlayKingsAndPairsOfThirteenAndSendOtherPairsBack()
    {
        // The bottom row holds, left to right, a king, 6 and 7, 5 and 9, then 4. The card
        // positions are kept so the test can check that unplayed cards return to exactly the same
        // place.
        game.NewHand();
        game.Arrange(13, 6, 7, 5, 9, 4);
        Card[] bottom = game.Invoke(() => Enumerable.Range(0, 6).Select(column => game.Pyramid(6, column)).ToArray());
        // Row 5, column 1 rests on bottom columns 1 and 2, so it turns face up once both of those
        // are played.
        Card covered = game.Invoke(() => game.Pyramid(5, 1));
        Vector2[] places = bottom.Select(card => card.Position).ToArray();

        // A king plays alone and scores 1.
        game.ClickBottom(0);
        game.WaitIdle();
        Assert.Equal(PLAYED, bottom[0].Area);
        Assert.Equal(1, game.Get<int>("_scoreCount"));

        // 6 + 7 = 13, so both cards play and add 2, taking the score from 1 to 3.
        game.ClickBottom(1);
        game.ClickBottom(2);
        game.WaitIdle();
        Assert.Equal(PLAYED, bottom[1].Area);
        Assert.Equal(PLAYED, bottom[2].Area);
        Assert.Equal(3, game.Get<int>("_scoreCount"));
        Assert.True(covered.FaceUp);

        // 5 + 9 = 14 is not 13, so both cards go back to their places and the score stays at 3.
        game.ClickBottom(3);
        game.ClickBottom(4);
        game.WaitIdle();
        Assert.Equal((PYRAMID, places[3]), (bottom[3].Area, bottom[3].Position));
        Assert.Equal((PYRAMID, places[4]), (bottom[4].Area, bottom[4].Position));
        Assert.Equal(3, game.Get<int>("_scoreCount"));

        // A lone 4 is held as Card 1. Clicking it again at 880, 315 sends it back to its place and
        // leaves _card1 empty.
        game.ClickBottom(5);
        game.WaitIdle();
        Assert.Equal(CARD1, bottom[5].Area);
        game.Click(880, 315);
        game.WaitIdle();
        Assert.Equal((PYRAMID, places[5]), (bottom[5].Area, bottom[5].Position));
        Assert.Null(game.Get<Card>("_card1"));
    }

    [Fact]
    public void DrawMovesTheStockToTheWasteAndDealsTheNextCard()
    {
        game.NewHand();
        Card stock = game.Get<Card>("_stock");
        // Clicking the stock moves its card to the waste and deals a new face-up stock card, so
        // both the deck counter and the deck area drop from 23 to 22.
        game.Click(1010, 115);
        game.WaitIdle();
        Card next = game.Get<Card>("_stock");
        Assert.Equal(WASTE, stock.Area);
        Assert.NotSame(stock, next);
        Assert.Equal((STOCK, true), (next.Area, next.FaceUp));
        Assert.Equal(1, game.Get<int>("_wasteCount"));
        Assert.Equal(22, game.Get<int>("_deckCount"));
        Assert.Equal(22, game.Invoke(() => game.Deck.CardsInArea(DECK)));
    }

    [Fact]
    public void UndoTakesBackAPairWithItsTurnedCardAndCounters()
    {
        game.NewHand();
        // An ace, 6 and 7 on the bottom row. Playing the 6 and 7 scores 2 and turns over the card
        // resting on them.
        game.Arrange(1, 6, 7);
        Card six = game.Invoke(() => game.Pyramid(6, 1)), seven = game.Invoke(() => game.Pyramid(6, 2));
        Card covered = game.Invoke(() => game.Pyramid(5, 1));
        Vector2 place = six.Position;

        game.ClickBottom(1);
        game.ClickBottom(2);
        game.WaitIdle();
        Assert.Equal(2, game.Get<int>("_scoreCount"));
        Assert.True(covered.FaceUp);

        // On the playing screen this click undoes the pair. Both cards return to the pyramid, the
        // 6 to its old place and face up, the covered card turns back down, both scores return to
        // 0, and menu item 2 is switched off.
        game.Click(105, 95);
        game.WaitIdle();
        Assert.Equal((PYRAMID, place, true), (six.Area, six.Position, six.FaceUp));
        Assert.Equal(PYRAMID, seven.Area);
        Assert.False(covered.FaceUp);
        Assert.Equal(0, game.Get<int>("_scoreCount"));
        Assert.Equal(0, game.Get<int>("_totalScoreCount"));
        Assert.False(game.Invoke(() => game.Read<InGameMenu>("_inGameMenu").ItemEnabled(2)));
    }

    [Fact]
    public void HintPulsesEveryPlayableCardAndIsOffWhenNothingPlays()
    {
        game.NewHand();
        // King, 6, 7 and four 2s on the bottom row, with a stock card of 3. The hint must pulse
        // the king, the 6, the 7 and the top card of the deck, and nothing else.
        game.Arrange(13, 6, 7, 2, 2, 2, 2);
        game.Invoke(() => game.Read<Card>("_stock").Value = 3);
        Card[] bottom = game.Invoke(() => Enumerable.Range(0, 7).Select(column => game.Pyramid(6, column)).ToArray());
        Card top = game.Invoke(() => game.Deck.CardAtTop(DECK));
        Card[] pulsed = [];
        // Each frame adds every card drawn above normal scale, so the set collects all the cards
        // pulsed during the second after the hint click. The hook is cleared in finally so later
        // tests do not keep running it.
        game.EachFrame = () => pulsed = pulsed.Union(game.Deck.Card.Where(card => card.Scale > 1)).ToArray();
        try
        {
            game.Click(105, 140);
            Thread.Sleep(1000);
        }
        finally
        {
            game.EachFrame = null;
        }
        Assert.Equal(new[] { bottom[0], bottom[1], bottom[2], top }.ToHashSet(), game.Invoke(() => pulsed.ToHashSet()));

        InGameMenu menu = game.Get<InGameMenu>("_inGameMenu");
        Assert.True(game.Invoke(() => menu.ItemEnabled(3)));
        // The rest of the deck is moved to the played area and every face-up card is set to 2.
        // With no king or pair of 13 left, menu item 3 must turn off within the wait.
        game.Set("_deckCount", 0);
        game.Invoke(() =>
        {
            foreach (Card card in game.Deck.Card.Where(card => card.Area == DECK))
                card.Area = PLAYED;
            foreach (Card card in game.Deck.Card.Where(card => card.FaceUp))
                card.Value = 2;
        });
        game.WaitFor(() => !menu.ItemEnabled(3), 5);
    }

    [Fact]
    public void DealSpendsACreditAndWithNoneLeftEndsTheGame()
    {
        game.NewHand();
        // With two credits, a deal spends one, moves to the next game number and lays out a fresh
        // 28-card pyramid.
        game.Set("_creditsCount", 2);
        int number = game.Get<int>("_gameNoCount");
        game.Click(105, 50);
        game.WaitFor(() => game.Read<int>("_gameNoCount") == number + 1);
        game.WaitIdle();
        Assert.Equal(1, game.Get<int>("_creditsCount"));
        Assert.Equal(28, game.Invoke(() => game.Deck.CardsInArea(PYRAMID)));

        // With no credits and no total score, the first menu item reads End Game. Choosing it
        // shows Game Over at 550, 330, the centre of the 1100 by 660 layout, and then returns to
        // the title.
        game.Set("_creditsCount", 0);
        game.Set("_totalScoreCount", 0);
        InGameMenu menu = game.Get<InGameMenu>("_inGameMenu");
        game.WaitFor(() => Caption(menu, 0) == "End Game");
        game.Click(105, 50);
        game.WaitFor(() => game.Read<int>("_gameState") != PLAYING);
        (string message, Vector2 place) = game.Invoke(() => (Text("_textMessage").Text, Text("_textMessage").Position));
        Assert.Equal("Game Over", message);
        Assert.True(Vector2.Distance(new Vector2(550, 330), place) < 1);
        game.WaitFor(() => game.Read<int>("_gameState") == TITLE);
    }

    /// <summary>
    /// Reads a menu item's caption through reflection, since InGameMenu keeps its items in the
    /// non-public menuItem field. If the field or the MenuText property is renamed, the lookup
    /// throws.
    /// </summary>
    private static string Caption(InGameMenu menu, int index)
    {
        object item = ((IList)typeof(InGameMenu).GetField("menuItem", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)!.GetValue(menu)!)[index]!;
        return ((ScreenText)item.GetType().GetProperty("MenuText")!.GetValue(item)!).Text;
    }

    [Fact]
    public void WinningAHandPaysTwoCreditsAndDealsANewOne()
    {
        game.NewHand();
        // Only a king is arranged, and the score is set to 51, so playing it brings the hand to 52
        // and wins. Credits reach 4, and a new hand is dealt with the score back at 0.
        game.Arrange(13);
        game.Set("_scoreCount", 51);
        int number = game.Get<int>("_gameNoCount");
        game.ClickBottom(0);
        game.WaitFor(() => game.Read<int>("_gameState") == WON);
        Assert.Equal(4, game.Get<int>("_creditsCount"));
        game.WaitFor(() => game.Read<int>("_gameNoCount") == number + 1);
        game.WaitIdle();
        Assert.Equal(0, game.Get<int>("_scoreCount"));
        Assert.Equal(28, game.Invoke(() => game.Deck.CardsInArea(PYRAMID)));
    }

    [Fact]
    public void HighScoreTakesATypedNameOrAnonymousAndIsSaved()
    {
        game.NewHand();
        // The total is 100 above the current best, so it must enter the table at position 0.
        int total = int.Parse(game.Invoke(() => Texts("_highScore")[0].Text)) + 100;
        EndWith(total, 0);
        game.Press("a", "b", "c", "BackSpace", "d", "Return");
        game.WaitFor(() => game.Read<int>("_newHighScorePosition") == -1);
        Assert.Equal("ABD", game.Invoke(() => Texts("_highScoreName")[0].Text));
        string[] lines = game.ReadSave();
        Assert.Equal(("ABD", total.ToString()), (lines[3], lines[5]));

        // The same total again goes below the equal entry.
        game.NewHand();
        // The same total again ranks at position 1, below the equal entry already there, and
        // Return with nothing typed records Anonymous.
        EndWith(total, 1);
        game.Press("Return");
        game.WaitFor(() => game.Read<int>("_gameState") == TITLE);
        Assert.Equal(["ABD", "Anonymous"], game.Invoke(() => Texts("_highScoreName").Take(2).Select(name => name.Text)));
        Assert.Contains("Anonymous", game.ReadSave());
    }

    /// <summary>
    /// Ends the current game with the given total by leaving no credits and choosing the first menu
    /// item. It then checks that the game enters the new-high-score state at the expected table
    /// position.
    /// </summary>
    private void EndWith(int total, int position)
    {
        game.Set("_totalScoreCount", total);
        game.Set("_creditsCount", 0);
        game.Click(105, 50);
        game.WaitFor(() => game.Read<int>("_gameState") == NEW_HIGH_SCORE);
        Assert.Equal(position, game.Get<int>("_newHighScorePosition"));
    }

    [Fact]
    public void SavedDataIsReadAtStartAndAnUnreadableFileLeavesTheDefaults()
    {
        // The fixture's save file sets back 3 and a top entry of SAVED with 77, and the game read
        // it when it started.
        Assert.Equal(3, game.StartCardBack);
        Assert.Equal(("SAVED", "77"), (game.StartTopName, game.StartTopScore));

        byte[] saved = File.ReadAllBytes(game.SaveFile);
        object[] kept = game.Invoke(() => new object[] { game.Read<int>("_cardBack"), game.Read<bool>("_soundEnabled"), game.Read<bool>("_fullScreenEnabled") });
        try
        {
            // The options are set to 0, True, True before LoadData reads a file that is not a
            // save. Finding them still at those values shows the unreadable file applied nothing.
            // The real file and the options are restored in finally.
            File.WriteAllText(game.SaveFile, "not a save file");
            game.Set("_cardBack", 0);
            game.Set("_soundEnabled", true);
            game.Set("_fullScreenEnabled", true);
            game.Call("LoadData");
            Assert.Equal((0, true, true), game.Invoke(() => (game.Read<int>("_cardBack"), game.Read<bool>("_soundEnabled"), game.Read<bool>("_fullScreenEnabled"))));
        }
        finally
        {
            File.WriteAllBytes(game.SaveFile, saved);
            game.Set("_cardBack", kept[0]);
            game.Set("_soundEnabled", kept[1]);
            game.Set("_fullScreenEnabled", kept[2]);
        }
    }

    [Fact]
    public void ResizingKeepsTheLetterboxAndTheClicksAligned()
    {
        // The game must be windowed before xdotool can resize it.
        if (FullScreen)
        {
            game.Call("ApplyDisplayMode", false);
            game.Set("_fullScreenEnabled", false);
        }
        try
        {
            // At 900 by 700, the 1100 by 660 layout scales by 900 / 1100 to 900 by 540. That
            // leaves (700 − 540) / 2 = 80 pixels above and below, and both the render rectangle
            // and the engine offsets must match.
            Run("xdotool", $"windowsize {game.Window} 900 700");
            game.WaitFor(() => game.Read<GraphicsDeviceManager>("_graphics").GraphicsDevice.Viewport.Height == 700);
            Assert.Equal(new Rectangle(0, 80, 900, 540), game.Get<Rectangle>("_renderDestination"));
            Assert.Equal((0f, 80f), (Engine.ScreenOffsetX, Engine.ScreenOffsetY));

            // A draw click must still hit the stock inside the letterboxed window.
            game.NewHand();
            game.Click(1010, 115);
            game.WaitIdle();
            Assert.Equal(1, game.Get<int>("_wasteCount"));
        }
        finally
        {
            // The window goes back to 1100 by 660 even if an assertion failed.
            Run("xdotool", $"windowsize {game.Window} 1100 660");
            game.WaitFor(() => game.Read<GraphicsDeviceManager>("_graphics").GraphicsDevice.Viewport.Height == 660);
        }
    }

    [Fact]
    public void QuitClosesTheGame()
    {
        // The game runs as its own process in an empty temporary folder, so quitting it leaves the
        // shared game running.
        string folder = Directory.CreateTempSubdirectory("pyramid").FullName;
        using Process process = Process.Start(new ProcessStartInfo(Path.Combine(AppContext.BaseDirectory, "PyramidSolitaire")) { WorkingDirectory = folder })!;
        try
        {
            // The window is looked up once the game has settled on the title.
            Thread.Sleep(3000);
            // On the title, the click at 105, 140 must make the process exit within 15 seconds;
            // otherwise it is killed in finally.
            Click(WindowOf(process.Id), 105, 140);
            Assert.True(process.WaitForExit(15000));
        }
        finally
        {
            if (!process.HasExited)
                process.Kill();
        }
    }
}
