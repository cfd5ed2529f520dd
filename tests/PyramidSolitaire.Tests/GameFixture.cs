/*
 * Starts a single game on a background thread inside a fresh temporary current folder, after
 * writing an encrypted save file there for it to load, and records what it showed at start. Test
 * code reaches the game's private fields and methods by reflection, but only through Invoke: each
 * request is queued and run by the Hook component in the game's next Update, and the caller blocks
 * until it answers. Input is real, sent with xdotool, and clicks are mapped from the 1100×660
 * layout to screen pixels using the window's geometry from xwininfo. ToTitle and NewHand combine
 * these calls to bring the game into a known state between tests.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Xna.Framework;
using PlayingCardEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PyramidSolitaire.Tests;

/// <summary>
/// Every test in the "Game" collection shares this one fixture, so a whole test run uses a single
/// game window.
/// </summary>
[CollectionDefinition("Game")]
public class GameCollection : ICollectionFixture<GameFixture>
{
}

/// <summary>
/// Runs the one Game1 of this process on its own thread, as Program runs it, in a temporary
/// current folder that holds its save file, and drives it with real clicks and keys through the X
/// server. Private state is read and set on the game thread, between two frames.
/// </summary>
public sealed class GameFixture : IDisposable
{
    // Game1's area and state numbers.
    public const int DECK = 1, PYRAMID = 2, CARD1 = 3, STOCK = 5, WASTE = 6, PLAYED = 7;
    public const int TITLE = 0, OPTIONS = 1, PLAYING = 3, WON = 4, NEW_HIGH_SCORE = 6;

    /// <summary>
    /// Static is included so that constants such as DECRYPT_KEY, read by Key, are found along with
    /// instance fields.
    /// </summary>
    private const BindingFlags ALL = BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;
    private readonly ConcurrentQueue<Action> _actions = new();
    private readonly Thread _thread;
    /// <summary>
    /// Looked up once, on first use of Window, and then reused.
    /// </summary>
    private string? _window;

    public Game1 Game { get; private set; }
    /// <summary>
    /// Runs on the game thread in each frame, after that frame's queued requests.
    /// </summary>
    public Action? EachFrame { get; set; }
    public string Folder { get; }
    public string SaveFile => Path.Combine(Folder, "\\My Games\\Pyramid Solitaire\\Pyramid.sco");
    public static string Key => (string)typeof(Game1).GetField("DECRYPT_KEY", ALL)!.GetRawConstantValue()!;

    // What the game held after its start, with the save file written below.
    public int StartCardBack { get; }
    public string StartTopName { get; }
    public string StartTopScore { get; }
    public bool StartFullScreen { get; }

    public GameFixture()
    {
        // The save file is written before the thread starts, so the game finds it when it starts
        // up.
        Folder = Directory.CreateTempSubdirectory("pyramid").FullName;
        Directory.SetCurrentDirectory(Folder);
        Directory.CreateDirectory(Path.GetDirectoryName(SaveFile)!);
        WriteSave("3", "True", "True", "SAVED", "Thursday, 01 January 2026", "77");

        _thread = new Thread(() =>
        {
            Game = new Game1();
            Game.Components.Add(new Hook(this));
            Game.Run();
        });
        _thread.Start();
        // Each check goes through the game's own Update, so once a check answers, frames are
        // already running.
        WaitFor(() => Game is not null && Read<int>("_screenTimer") > 1, 60);

        StartCardBack = Get<int>("_cardBack");
        StartTopName = Invoke(() => Read<ScreenText[]>("_highScoreName")[0].Text);
        StartTopScore = Invoke(() => Read<ScreenText[]>("_highScore")[0].Text);
        StartFullScreen = Invoke(() => Read<GraphicsDeviceManager>("_graphics").IsFullScreen);
    }

    public void Dispose()
    {
        // Exit is requested from inside a frame; the join then gives the loop up to ten seconds to
        // end.
        Invoke(() => { Game.Exit(); return 0; });
        _thread.Join(10000);
    }

    public void WriteSave(params string[] lines)
    {
        // The plain text is written to a file next to the save, encrypted into the save with the
        // game's key, and left in place; ReadSave overwrites the same file.
        string plain = Path.Combine(Folder, "plain.txt");
        File.WriteAllLines(plain, lines);
        EncryptDecrypt.EncryptFile(plain, SaveFile, Key);
    }

    public string[] ReadSave()
    {
        string plain = Path.Combine(Folder, "plain.txt");
        EncryptDecrypt.DecryptFile(SaveFile, plain, Key);
        return File.ReadAllLines(plain);
    }

    #region Game thread

    public T Invoke<T>(Func<T> func)
    {
        // With asynchronous continuations, nothing waiting on the task runs inline on the game
        // thread.
        TaskCompletionSource<T> done = new(TaskCreationOptions.RunContinuationsAsynchronously);
        _actions.Enqueue(() =>
        {
            try { done.SetResult(func()); }
            catch (Exception e) { done.SetException(e); }
        });
        // Blocks the calling thread. Calling this from the game thread, for example from
        // EachFrame, would wait on the very frame that drains the queue and end in the timeout.
        if (!((IAsyncResult)done.Task).AsyncWaitHandle.WaitOne(TimeSpan.FromSeconds(30)))
            throw new TimeoutException("The game thread did not answer");
        // Gives back the result, or rethrows the exception that func threw on the game thread.
        return done.Task.GetAwaiter().GetResult();
    }

    public void Invoke(Action action) => Invoke(() => { action(); return 0; });

    /// <summary>Reads a private field of Game1; only for code already on the game thread.</summary>
    public T Read<T>(string name) => (T)typeof(Game1).GetField(name, ALL)!.GetValue(Game)!;

    public T Get<T>(string name) => Invoke(() => Read<T>(name));

    public void Set(string name, object? value) => Invoke(() => typeof(Game1).GetField(name, ALL)!.SetValue(Game, value));

    public object? Call(string name, params object?[] args) =>
        Invoke(() => typeof(Game1).GetMethod(name, ALL)!.Invoke(Game, BindingFlags.DoNotWrapExceptions, null, args, null));

    public Deck Deck => Read<Deck>("_deck");

    public int State => Get<int>("_gameState");

    /// <summary>
    /// Every check costs one frame, so this polls at the frame rate. The time limit is tested only
    /// after a failed check, so a condition that is already true always succeeds.
    /// </summary>
    public void WaitFor(Func<bool> condition, int seconds = 30)
    {
        Stopwatch watch = Stopwatch.StartNew();
        while (!Invoke(condition))
        {
            if (watch.Elapsed.TotalSeconds > seconds)
                throw new TimeoutException("Condition not met in " + seconds + " s");
        }
    }

    /// <summary>Playing, with no card moving, turning, queued or being undone.</summary>
    public void WaitIdle() => WaitFor(() => Read<int>("_gameState") == PLAYING && !Deck.CardsMoving() &&
                                            Deck.DealQueueCount() == 0 && !Deck.Undoing &&
                                            Deck.Card.All(card => !card.Turning));

    /// <summary>The pyramid card at row (0 to 6) and column, where the deal put it.</summary>
    public Card Pyramid(int row, int column) =>
        Deck.Card.Single(card => card.Area == PYRAMID &&
                                 card.Position == new Vector2(450 - 60 * row + 120 * column, 50 + 67 * row));

    /// <summary>Gives the bottom row's cards, from the left, these values.</summary>
    public void Arrange(params int[] values) => Invoke(() =>
    {
        for (int i = 0; i < values.Length; i++)
            Pyramid(6, i).Value = values[i];
    });

    /// <summary>
    /// The x is the same as the bottom-row card's left edge from Pyramid, and y is 65 below its
    /// top.
    /// </summary>
    public void ClickBottom(int column) => Click(90 + 120 * column, 517);

    #endregion

    #region Ways through the game

    /// <summary>Ends whatever runs, through End Game with no high score, and waits for the title.</summary>
    public void ToTitle()
    {
        // At most five rounds. A state with no case here, such as WON, is left to change on its
        // own within the wait below.
        for (int i = 0; i < 5 && State != TITLE; i++)
        {
            switch (State)
            {
                case PLAYING:
                    WaitIdle();
                    // Both counts are zeroed before the click, so that ending the game does not
                    // bring up a high score entry.
                    Set("_creditsCount", 0);
                    Set("_totalScoreCount", 0);
                    Click(105, 50);
                    break;
                case OPTIONS:
                    // The click is sent only after the first card of the game's deck has faded out
                    // completely.
                    WaitFor(() => Deck.Card[0].Alpha <= 0);
                    Click(105, 50);
                    break;
                case NEW_HIGH_SCORE:
                    Press("Return");
                    break;
            }
            WaitFor(() => Read<int>("_gameState") is TITLE or NEW_HIGH_SCORE or OPTIONS);
        }
        // The title is used only after the options deck has faded out.
        WaitFor(() => Read<Deck>("_optionsDeck").Card[0].Alpha <= 0);
    }

    /// <summary>Deals a new hand through New Game or Deal and waits until it lies still.</summary>
    public void NewHand()
    {
        if (State != PLAYING)
            ToTitle();
        else
            WaitIdle();
        Set("_creditsCount", 2);
        // The test sets this value itself, so a change away from 1000 shows that the click started
        // a new deal.
        Set("_gameNoCount", 1000);
        Click(105, 50);
        WaitFor(() => Read<int>("_gameNoCount") != 1000);
        WaitIdle();
        Set("_creditsCount", 2);
        Set("_totalScoreCount", 0);
    }

    #endregion

    #region X server

    public static string Run(string file, string arguments)
    {
        using Process process = Process.Start(new ProcessStartInfo(file, arguments) { RedirectStandardOutput = true })!;
        // Standard output is read to its end before waiting, so the child never stalls on a full
        // pipe.
        string output = process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        return output;
    }

    public string Window => _window ??= WindowOf(Environment.ProcessId);

    public static string WindowOf(int pid) =>
        Run("xdotool", $"search --sync --onlyvisible --pid {pid}").Split('\n')[0].Trim();

    /// <summary>The client area's left, top, width and height on the screen.</summary>
    public static int[] Geometry(string window)
    {
        string[] lines = Run("xwininfo", "-id " + window).Split('\n');
        // Finds the first line that starts with the label and parses the number after its colon.
        int Value(string label) => int.Parse(lines.First(line => line.Trim().StartsWith(label)).Split(':')[1]);
        return [Value("Absolute upper-left X"), Value("Absolute upper-left Y"), Value("Width"), Value("Height")];
    }

    /// <summary>
    /// Clicks a point of the 1100×660 layout, found in the letterboxed picture from the window's
    /// real size alone.
    /// </summary>
    public static void Click(string window, float x, float y)
    {
        int[] client = Geometry(window);
        float width = client[2], height = client[3];
        // The layout keeps its aspect ratio. For example, a 1200×660 client keeps 1100 of its
        // width and leaves 50-pixel side bars, so x = 105 lands 155 pixels from its left. A
        // 1100×800 client keeps a height of 660 and leaves 70-pixel bars above and below.
        if (width / height > 1100f / 660)
            width = MathF.Round(height * 1100 / 660);
        else
            height = MathF.Round(width * 660 / 1100);
        int screenX = client[0] + (client[2] - (int)width) / 2 + (int)(x * width / 1100);
        int screenY = client[1] + (client[3] - (int)height) / 2 + (int)(y * height / 660);
        Run("xdotool", $"mousemove {screenX} {screenY}");
        // The pointer is first moved one pixel away and back, and then a pause follows, before the
        // button goes down. The pauses between steps give the game frames in which to see each
        // change.
        Run("xdotool", "mousemove_relative -- 1 0");
        Run("xdotool", "mousemove_relative -- -1 0");
        Thread.Sleep(200);
        Run("xdotool", "mousedown 1");
        Thread.Sleep(250);
        Run("xdotool", "mouseup 1");
        Thread.Sleep(100);
    }

    public void Click(float x, float y) => Click(Window, x, y);

    public void Press(params string[] keys)
    {
        // The window is raised and focused first, with --sync, so that the keys go to it.
        Run("xdotool", "windowactivate --sync " + Window);
        foreach (string key in keys)
        {
            Run("xdotool", "keydown " + key);
            Thread.Sleep(100);
            Run("xdotool", "keyup " + key);
            Thread.Sleep(100);
        }
    }

    #endregion

    private sealed class Hook(GameFixture fixture) : GameComponent(fixture.Game)
    {
        public override void Update(GameTime gameTime)
        {
            // Requests queued by Invoke are run here, on the game thread, in the order they were
            // queued.
            while (fixture._actions.TryDequeue(out Action? action))
                action();
            fixture.EachFrame?.Invoke();
        }
    }
}
