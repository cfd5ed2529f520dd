/*
 * Runs a Pyramid Solitaire game on MonoGame as a state machine: each Update switches on _gameState
 * to step through the title screen, the options screen, dealing a hand, play, the won-hand
 * animation, game end and high-score entry. Cards live in three Deck components and are tracked by
 * an Area code. A King is removed on its own, and any two cards summing to 13 are removed as a
 * pair; a chosen card passes through the Card1/Card2 slots and is then sent to the played pile or
 * returned to where it came from. ClearUndo snapshots the counters, and Undo restores them along
 * with the deck's own undo list. Everything is drawn into a fixed 1100x660 render target that is
 * scaled into a letterboxed rectangle, and VirtualX/VirtualY use the same scale to place text.
 * Options and the top-ten table are written as lines of text, encrypted into a save file by way of
 * a temp file, and read back in LoadContent.
 */
using System;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using PlayingCardEngine;

namespace PyramidSolitaire;

/// <summary>
/// Main game class for Pyramid Solitaire.
/// </summary>
public class Game1 : Game
{
    #region Constants

    /// <summary>
    /// Card.Area and Card.LastArea hold these values.
    /// </summary>
    private const int AREA_OFFSCREEN = 0;                 // Card not being used
    private const int AREA_DECK = 1;                      // Undealt cards
    private const int AREA_PYRAMID = 2;                   // Main game area
    /// <summary>
    /// Card1 and Card2 are holding slots for a pending selection. A card there has not been
    /// discarded yet and keeps its LastArea and LastPosition, so it can be sent back if the pair
    /// fails.
    /// </summary>
    private const int AREA_CARD1 = 3;                     // Area for 1st card of a pair
    private const int AREA_CARD2 = 4;                     // Area for 2nd card of a pair
    private const int AREA_STOCK = 5;                     // Current stock card
    private const int AREA_WASTE = 6;                     // Waste pile
    private const int AREA_PLAYED = 7;                    // Discarded cards

    /// <summary>
    /// Values of _gameState, switched on in Update. The usual cycle is TITLE, then NEW_HAND
    /// (through NewGame), then PLAYING. From PLAYING it goes back to NEW_HAND on a paid deal, or to
    /// WON_GAME_ANIMATION and then NEW_HAND after a cleared pyramid. A game finishes through
    /// ENDGAME, then NEW_HIGH_SCORE, then TITLE. OPTIONS is entered from and left back to TITLE.
    /// </summary>
    private const int GAME_STATE_TITLE = 0;
    private const int GAME_STATE_OPTIONS = 1;
    private const int GAME_STATE_NEW_HAND = 2;
    private const int GAME_STATE_PLAYING = 3;
    private const int GAME_STATE_WON_GAME_ANIMATION = 4;
    private const int GAME_STATE_ENDGAME = 5;
    private const int GAME_STATE_NEW_HIGH_SCORE = 6;

    /// <summary>
    /// These item numbers follow the order of the item lists given to CreateMenu in LoadContent,
    /// starting at 1. Update treats an ItemSelected of 0 as no item under the mouse.
    /// </summary>
    private const int MAIN_MENU_NEW_GAME = 1;
    private const int MAIN_MENU_OPTIONS = 2;
    private const int MAIN_MENU_QUIT = 3;
    private const int OPTIONS_MENU_BACK = 1;

    /// <summary>
    /// Item numbers for the in-game menu built as Deal, Undo, Hint in LoadContent.
    /// </summary>
    private const int IN_GAME_MENU_DEAL = 1;
    private const int IN_GAME_MENU_UNDO = 2;
    private const int IN_GAME_MENU_HINT = 3;

    // Default location of cards on main animation screen
    private const int POS_WASTE_LEFT = 750;
    /// <summary>
    /// All POS_ values are left/top coordinates in the fixed 1100x660 render-target space, not
    /// window pixels. Card1 sits under Stock, Card2 under Deck, and the played pile under Card2.
    /// </summary>
    private const int POS_WASTE_TOP = 50;

    private const int POS_STOCK_LEFT = 880;
    private const int POS_STOCK_TOP = 50;

    private const int POS_DECK_LEFT = 1010;
    private const int POS_DECK_TOP = 50;

    private const int POS_CARD1_LEFT = 880;
    private const int POS_CARD1_TOP = 250;

    private const int POS_CARD2_LEFT = 1010;
    private const int POS_CARD2_TOP = 250;

    private const int POS_CARD_PLAYED_LEFT = 1010;
    private const int POS_CARD_PLAYED_TOP = 450;

    /// <summary>
    /// Options-screen slots. The chosen card back is parked low at the back slot, and the sound and
    /// full-screen toggle cards sit side by side above it.
    /// </summary>
    private const int POS_CARD_BACK_SELECTED_TOP = 388;
    private const int POS_CARD_BACK_SELECTED_LEFT = 800;
    private const int POS_CARD_SOUND_TOP = 120;
    private const int POS_CARD_SOUND_LEFT = 800;
    private const int POS_CARD_FULLSCREEN_TOP = 120;
    private const int POS_CARD_FULLSCREEN_LEFT = 930;

    #endregion

    #region Member data

    /// <summary>
    /// Created in the constructor, because MonoGame needs the graphics device manager to exist
    /// before Initialize runs.
    /// </summary>
    private readonly GraphicsDeviceManager _graphics;
    /// <summary>
    /// Fixed virtual resolution. The whole scene is drawn at this size into _targetRender and then
    /// scaled, so game coordinates never depend on the window size.
    /// </summary>
    private const int GRAPHICS_WIDTH = 1100;
    private const int GRAPHICS_HEIGHT = 660;
    /// <summary>
    /// Created in LoadContent with the fixed virtual size; it stays null until then.
    /// </summary>
    private RenderTarget2D? _targetRender;
    /// <summary>
    /// Letterboxed area of the back buffer that the render target is stretched into.
    /// UpdateRenderMetrics recomputes it; it is first set when LoadContent calls ApplyDisplayMode.
    /// </summary>
    private Rectangle _renderDestination;
    private SpriteBatch? _spriteBatch;
    private Texture2D? _background;

    /// <summary>
    /// Used only for the random scatter, scale and spin speeds of the won-hand animation.
    /// </summary>
    private readonly Random _rand = new();
    /// <summary>
    /// _deck holds the 52 playing cards, _optionsDeck the 15 card-back choices, and _yesNoDeck the
    /// two toggle cards for sound and full screen.
    /// </summary>
    private Deck? _deck;
    private Deck? _optionsDeck;
    private Deck? _yesNoDeck;
    /// <summary>
    /// Cards currently in the Card1 and Card2 slots, null when a slot is empty. _card2 is only
    /// assigned while _card1 is set.
    /// </summary>
    private Card? _card1;
    private Card? _card2;
    /// <summary>
    /// Card currently in the stock area. It becomes null when the stock card is played and the deck
    /// is empty. _stockUndo is the value Undo puts back.
    /// </summary>
    private Card? _stock;
    private Card? _stockUndo;
    /// <summary>
    /// A card clicked while _disableMouseClicking was true. It is replayed as a normal selection
    /// once all cards stop moving.
    /// </summary>
    private Card? _cardSelectedInQueue;
    /// <summary>
    /// The three menus are separate components, and only one of them is made visible at a time by
    /// the state changes.
    /// </summary>
    private InGameMenu? _mainMenu;
    private InGameMenu? _optionsMenu;
    private InGameMenu? _inGameMenu;

    /// <summary>
    /// Saving and loading both pass this same key to EncryptDecrypt, so the two must stay in step
    /// for a save file to be read back.
    /// </summary>
    private const string DECRYPT_KEY = "?\"\u0003R\t\u0006#?";
    /// <summary>
    /// Set in Initialize to a game folder under Documents, which is created there if missing.
    /// LoadData and SaveData build the .sco and .tmp paths from it.
    /// </summary>
    private string? _folderSaveData;
    /// <summary>
    /// Outline slots created from _deck in LoadContent at alpha 0. FadeTexts fades them in with a
    /// new game and out at game end.
    /// </summary>
    private CardHolder? _cardholderWaste;
    private CardHolder? _cardholderStock;
    private CardHolder? _cardholderDeck;
    private CardHolder? _cardholderCard1;
    private CardHolder? _cardholderCard2;
    private CardHolder? _cardholderPlayed;
    /// <summary>
    /// Slots on the options screen, faded in by the Options menu item and out by Back.
    /// </summary>
    private CardHolder? _cardholderOptionsBack;
    private CardHolder? _cardholderOptionsSound;
    private CardHolder? _cardholderOptionsFullScreen;
    /// <summary>
    /// Two text collections registered on either side of the decks in Initialize. Board labels go
    /// in _textBeneathCards; messages, title letters and the high-score table go in
    /// _textAboveCards.
    /// </summary>
    private ScreenTexts? _textBeneathCards;
    private ScreenTexts? _textAboveCards;
    private ScreenText? _textWaste;
    private ScreenText? _textStock;
    private ScreenText? _textDeck;
    private ScreenText? _textCard1;
    private ScreenText? _textCard2;
    /// <summary>
    /// Labels rewritten from the counters at the end of every Update, whatever the state.
    /// </summary>
    private ScreenText? _textScore;
    private ScreenText? _textCredits;
    private ScreenText? _textGameNo;
    private ScreenText? _textTotalScore;
    /// <summary>
    /// The shadow gets the same text and effects as the message, placed 4 pixels right and down
    /// from it.
    /// </summary>
    private ScreenText? _textMessage;
    private ScreenText? _textMessageShadow;
    private ScreenText? _textOptionsBack;
    private ScreenText? _textSoundOnOff;
    private ScreenText? _textFullScreenOnOff;
    /// <summary>
    /// One text per letter: indices 0 to 6 spell the first title word and 7 to 15 the second, so
    /// each letter can be animated on its own.
    /// </summary>
    private readonly ScreenText?[] _textTitle = new ScreenText?[16];
    private ScreenText? _highScoreNumberCaption;
    private ScreenText? _highScoreNameCaption;
    private ScreenText? _highScoreDateCaption;
    private ScreenText? _highScoreCaption;
    /// <summary>
    /// Ten high-score rows held as parallel text arrays. The ENDGAME step parses _highScore[i].Text
    /// as an integer, so it must always contain digits only; the defaults of "0" in LoadContent
    /// ensure that before any save is loaded.
    /// </summary>
    private readonly ScreenText?[] _highScoreNumber = new ScreenText?[10];
    private readonly ScreenText?[] _highScoreName = new ScreenText?[10];
    private readonly ScreenText?[] _highScoreDate = new ScreenText?[10];
    private readonly ScreenText?[] _highScore = new ScreenText?[10];
    private ScreenText? _newHighScoreMessage;
    private ScreenText? _highScoreInstructions;
    private ScreenText? _copyrightMessage;
    private ScreenText? _optionsTitle;
    private ScreenText? _optionsMessage;
    /// <summary>
    /// Editor used in NEW_HIGH_SCORE to type a name directly into the row's text object.
    /// </summary>
    private TextEdit? _userInput;
    /// <summary>
    /// Index 0 to 9 of the high-score row being edited, or -1 when no name entry is pending.
    /// </summary>
    private int _newHighScorePosition;
    /// <summary>
    /// Counts Update calls on the title screen. It drives the schedule at ticks 1, 600 and 1200 and
    /// wraps to 0.
    /// </summary>
    private int _screenTimer;
    /// <summary>
    /// Cards removed this hand: 1 for a King and 2 for a pair. Reaching 52 wins the hand. Each
    /// counter has an Undo twin that ClearUndo fills and Undo restores.
    /// </summary>
    private int _scoreCount;
    private int _scoreCountUndo;
    /// <summary>
    /// Waste and deck counts shown on the board. A fresh deal sets the deck count to 23: 52 cards,
    /// minus 28 in the pyramid, minus 1 on the stock.
    /// </summary>
    private int _wasteCount;
    private int _wasteCountUndo;
    private int _deckCount;
    private int _deckCountUndo;
    /// <summary>
    /// Hands the player can still pay for. It starts at 2, and a 0 turns the Deal item into End
    /// Game.
    /// </summary>
    private int _creditsCount;
    private int _creditsCountUndo;
    /// <summary>
    /// Game number within a session, and total score summed across hands; the total is what enters
    /// the high-score table.
    /// </summary>
    private int _gameNoCount;
    private int _totalScoreCount;
    private int _totalScoreCountUndo;
    /// <summary>
    /// True while a played card is still animating. Clicks made then are only recorded into
    /// _cardSelectedInQueue.
    /// </summary>
    private bool _disableMouseClicking;
    /// <summary>
    /// Single-level undo. It is set after each recorded move and cleared when a card is returned, a
    /// hand ends, or Undo runs.
    /// </summary>
    private bool _undoEnabled;
    private int _gameState;
    /// <summary>
    /// Read from a menu's ItemSelected each frame and then acted on by MainMenuOption,
    /// OptionsMenuOption or InGameMenuOption.
    /// </summary>
    private int _menuItemSelected;
    /// <summary>
    /// Window size to restore when leaving full screen. It is updated only while windowed.
    /// </summary>
    private int _windowedWidth;
    private int _windowedHeight;

    // Options
    private bool _soundEnabled;
    /// <summary>
    /// Both options are saved, and they decide the starting face of the two toggle cards.
    /// </summary>
    private bool _fullScreenEnabled;
    /// <summary>
    /// Index 0 to 14 of the chosen design in _optionsDeck. It is passed to CreateDeck and
    /// ChangeCardBacks and saved as the first save line.
    /// </summary>
    private int _cardBack;

    // Option Values
    private const int OPTIONS_SOUND = 0;
    /// <summary>
    /// These values match the indices of the sound card (0) and the full-screen card (1) in
    /// _yesNoDeck.
    /// </summary>
    private const int OPTIONS_FULLSCREEN = 1;

    private const string WEB_SAVE_KEY = "PyramidSolitaireSave";

    #endregion

    #region Constructors

    /// <summary>
    /// Constructs the game and its graphics manager.
    /// </summary>
    public Game1()
    {
        _graphics = new GraphicsDeviceManager(this);
        // Relative root for every Content.Load made here and by the components sharing this
        // ContentManager.
        Content.RootDirectory = "Content";
    }
    
    /// <summary>
    /// Called after the game has finished initialising.
    /// </summary>
    protected override void Initialize()
    {
        // Scale down in 0.5 steps until the window fits the current display mode.
        int displayWidth = Math.Max(GraphicsAdapter.DefaultAdapter.CurrentDisplayMode.Width, 1);
        // Clamping the display size to at least 1 makes sure the loop below ends: each pass lowers
        // the requested size, which eventually fits any display of one pixel or more.
        int displayHeight = Math.Max(GraphicsAdapter.DefaultAdapter.CurrentDisplayMode.Height, 1);
        int requestedWidth, requestedHeight;
        // The scale grows in 0.5 steps until the virtual size divided by it fits. For example,
        // with a scale of 1.0 on a 1024x768 display, 1100 is wider than 1024, so the scale becomes
        // 1.5 and the window is 733x440.
        do
        {
            requestedWidth = (int)(GRAPHICS_WIDTH / Engine.ScreenScaleX);
            requestedHeight = (int)(GRAPHICS_HEIGHT / Engine.ScreenScaleY);
            if (requestedWidth > displayWidth || requestedHeight > displayHeight)
            {
                Engine.ScreenScaleX += 0.5f;
                Engine.ScreenScaleY += 0.5f;
            }
        }
        while (requestedWidth > displayWidth || requestedHeight > displayHeight);

        // The starting window is the virtual size divided by the chosen scale. It is also stored
        // as the windowed size so that leaving full screen returns to it.
        _graphics.PreferredBackBufferWidth = (int)(GRAPHICS_WIDTH / Engine.ScreenScaleX);
        _graphics.PreferredBackBufferHeight = (int)(GRAPHICS_HEIGHT / Engine.ScreenScaleY);
        _windowedWidth = _graphics.PreferredBackBufferWidth;
        _windowedHeight = _graphics.PreferredBackBufferHeight;
        _graphics.ApplyChanges();
        // Resizing is allowed because WindowClientSizeChanged recomputes the letterbox for any
        // window shape.
        Window.AllowUserResizing = true;
        Window.ClientSizeChanged += WindowClientSizeChanged;
        Window.Title = "Pyramid Solitaire";

        // The parent folder is created first, then the game's own folder. LoadData and SaveData
        // expect the folder to exist.
        _folderSaveData = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments) + "\\My Games";
        if (!Directory.Exists(_folderSaveData))
        {
            Directory.CreateDirectory(_folderSaveData);
        }
        _folderSaveData = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments) + "\\My Games\\Pyramid Solitaire";
        if (!Directory.Exists(_folderSaveData))
        {
            Directory.CreateDirectory(_folderSaveData);
        }

        IsMouseVisible = true;

        // Components are added before base.Initialize. The base call then initializes them and
        // runs LoadContent, which configures every one of them.
        _textBeneathCards = new ScreenTexts(this, Content);
        Components.Add(_textBeneathCards);

        _deck = new Deck(this, Content);
        Components.Add(_deck);

        _optionsDeck = new Deck(this, Content);
        Components.Add(_optionsDeck);

        _yesNoDeck = new Deck(this, Content);
        Components.Add(_yesNoDeck);

        _textAboveCards = new ScreenTexts(this, Content);
        Components.Add(_textAboveCards);

        _mainMenu = new InGameMenu(this, Content);
        Components.Add(_mainMenu);

        _optionsMenu = new InGameMenu(this, Content);
        Components.Add(_optionsMenu);

        _inGameMenu = new InGameMenu(this, Content);
        Components.Add(_inGameMenu);

        // MonoGame calls LoadContent from inside this base call.
        base.Initialize();
    }

    /// <summary>
    /// Loads the games content.
    /// </summary>
    protected override void LoadContent()
    {
        _background = Content.Load<Texture2D>("Background");

        _spriteBatch = new SpriteBatch(GraphicsDevice);

        // Always the fixed 1100x660 size, whatever the window size. Draw scales it to fit the
        // window.
        _targetRender = new RenderTarget2D(
            GraphicsDevice,
            GRAPHICS_WIDTH,
            GRAPHICS_HEIGHT);

        // Each slot starts fully transparent and becomes visible only when a game starts.
        _cardholderWaste = _deck!.CreateCardHolder(POS_WASTE_LEFT, POS_WASTE_TOP);
        _cardholderWaste.Alpha = 0.0f;

        _cardholderStock = _deck.CreateCardHolder(POS_STOCK_LEFT, POS_STOCK_TOP);
        _cardholderStock.Alpha = 0.0f;

        _cardholderDeck = _deck.CreateCardHolder(POS_DECK_LEFT, POS_DECK_TOP);
        _cardholderDeck.Alpha = 0.0f;

        _cardholderCard1 = _deck.CreateCardHolder(POS_CARD1_LEFT, POS_CARD1_TOP);
        _cardholderCard1.Alpha = 0.0f;

        _cardholderCard2 = _deck.CreateCardHolder(POS_CARD2_LEFT, POS_CARD2_TOP);
        _cardholderCard2.Alpha = 0.0f;

        _cardholderPlayed = _deck.CreateCardHolder(POS_CARD_PLAYED_LEFT, POS_CARD_PLAYED_TOP);
        _cardholderPlayed.Alpha = 0.0f;

        _cardholderOptionsBack = _deck.CreateCardHolder(POS_CARD_BACK_SELECTED_LEFT, POS_CARD_BACK_SELECTED_TOP);
        _cardholderOptionsBack.Alpha = 0.0f;
        
        _cardholderOptionsSound = _deck.CreateCardHolder(POS_CARD_SOUND_LEFT, POS_CARD_SOUND_TOP);
        _cardholderOptionsSound.Alpha = 0.0f;

        _cardholderOptionsFullScreen = _deck.CreateCardHolder(POS_CARD_FULLSCREEN_LEFT, POS_CARD_FULLSCREEN_TOP);
        _cardholderOptionsFullScreen.Alpha = 0.0f;

        // Adds 15 cards, one per back design. The options screen uses a card's index in this deck
        // as the _cardBack value when it is picked.
        for (int i = 0; i < 15; i++)
        {
            _optionsDeck!.AddCard(i, i);
            _optionsDeck.Card[i].Alpha = 0.0f;
        }

        // Parked far off screen and inactive until the Options menu item deals it in.
        _optionsDeck!.PositionDeck(-1000, -1000, AREA_OFFSCREEN, false);
        _optionsDeck.Active = false;

        _yesNoDeck!.AddYesNoCard(0);
        _yesNoDeck.AddYesNoCard(1);

        _yesNoDeck.PositionDeck(-1000, -1000, AREA_OFFSCREEN, false);

        // At this point the option fields still hold their type defaults. The faces are set again
        // after LoadData below.
        _yesNoDeck.Card[0].FaceUp = _soundEnabled;
        _yesNoDeck.Card[1].FaceUp = _fullScreenEnabled;

        _yesNoDeck.Active = false;

        // Board labels are created transparent and faded in by NewGame. The x values match the
        // card slots they label.
        _textWaste = _textBeneathCards!.CreateText(ScreenTexts.SMALL_FONT, "Waste: 0", 750, 30, Color.Yellow, true);
        _textWaste.Alpha = 0.0f;

        _textStock = _textBeneathCards.CreateText(ScreenTexts.SMALL_FONT, "Stock", 880, 30, Color.Yellow, true);
        _textStock.Alpha = 0.0f;

        _textDeck = _textBeneathCards.CreateText(ScreenTexts.SMALL_FONT, "Deck: 0", 1010, 30, Color.Yellow, true);
        _textDeck.Alpha = 0.0f;

        _textCard1 = _textBeneathCards.CreateText(ScreenTexts.SMALL_FONT, "Card 1", 880, 230, Color.Yellow, true);
        _textCard1.Alpha = 0.0f;

        _textCard2 = _textBeneathCards.CreateText(ScreenTexts.SMALL_FONT, "Card 2", 1010, 230, Color.Yellow, true);
        _textCard2.Alpha = 0.0f;

        _textScore = _textBeneathCards.CreateText(ScreenTexts.SMALL_FONT, "Score: 0", 1010, 430, Color.Yellow, true);
        _textScore.Alpha = 0.0f;

        // Session counters share the bottom row at y 630.
        _textCredits = _textBeneathCards.CreateText(ScreenTexts.MEDIUM_FONT, "Credits: 0", 160, 630, Color.Yellow, true);
        _textCredits.Alpha = 0.0f;

        _textGameNo = _textBeneathCards.CreateText(ScreenTexts.MEDIUM_FONT, "Game: 0", 450, 630, Color.Yellow, true);
        _textGameNo.Alpha = 0.0f;

        _textTotalScore = _textBeneathCards.CreateText(ScreenTexts.MEDIUM_FONT, "Total Score: 0", 700, 630, Color.Yellow, true);
        _textTotalScore.Alpha = 0.0f;

        // The large message pair starts empty and transparent. AddBonusCredits and EndGame give it
        // text and a fade-in/fade-out effect.
        _textMessageShadow = _textAboveCards!.CreateText(ScreenTexts.LARGE_FONT, "", 0, 0, Color.Black, true);
        _textMessageShadow.Alpha = 0.0f;

        _textMessage = _textAboveCards.CreateText(ScreenTexts.LARGE_FONT, "", 0, 0, Color.LightBlue, true);
        _textMessage.Alpha = 0.0f;

        // Labels for the options-screen slots, faded in only on that screen.
        _textOptionsBack = _textBeneathCards.CreateText(ScreenTexts.SMALL_FONT, "Selected Deck", 800, 368, Color.Yellow, true);
        _textOptionsBack.Alpha = 0.0f;
        
        _textSoundOnOff = _textBeneathCards.CreateText(ScreenTexts.SMALL_FONT, "Sound", 800, 100, Color.Yellow, true);
        _textSoundOnOff.Alpha = 0.0f;

        _textFullScreenOnOff = _textBeneathCards.CreateText(ScreenTexts.SMALL_FONT, "Full Screen", 930, 100, Color.Yellow, true);
        _textFullScreenOnOff.Alpha = 0.0f;

        // One text per title letter, so the title sequence can move each letter on its own path.
        _textTitle[0] = _textAboveCards.CreateText(ScreenTexts.TITLE_FONT, "P", 0, 0, Color.Cyan, true);
        _textTitle[1] = _textAboveCards.CreateText(ScreenTexts.TITLE_FONT, "Y", 0, 0, Color.Cyan, true);
        _textTitle[2] = _textAboveCards.CreateText(ScreenTexts.TITLE_FONT, "R", 0, 0, Color.Cyan, true);
        _textTitle[3] = _textAboveCards.CreateText(ScreenTexts.TITLE_FONT, "A", 0, 0, Color.Cyan, true);
        _textTitle[4] = _textAboveCards.CreateText(ScreenTexts.TITLE_FONT, "M", 0, 0, Color.Cyan, true);
        _textTitle[5] = _textAboveCards.CreateText(ScreenTexts.TITLE_FONT, "I", 0, 0, Color.Cyan, true);
        _textTitle[6] = _textAboveCards.CreateText(ScreenTexts.TITLE_FONT, "D", 0, 0, Color.Cyan, true);
        _textTitle[7] = _textAboveCards.CreateText(ScreenTexts.TITLE_FONT, "S", 0, 0, Color.Cyan, true);
        _textTitle[8] = _textAboveCards.CreateText(ScreenTexts.TITLE_FONT, "O", 0, 0, Color.Cyan, true);
        _textTitle[9] = _textAboveCards.CreateText(ScreenTexts.TITLE_FONT, "L", 0, 0, Color.Cyan, true);
        _textTitle[10] = _textAboveCards.CreateText(ScreenTexts.TITLE_FONT, "I", 0, 0, Color.Cyan, true);
        _textTitle[11] = _textAboveCards.CreateText(ScreenTexts.TITLE_FONT, "T", 0, 0, Color.Cyan, true);
        _textTitle[12] = _textAboveCards.CreateText(ScreenTexts.TITLE_FONT, "A", 0, 0, Color.Cyan, true);
        _textTitle[13] = _textAboveCards.CreateText(ScreenTexts.TITLE_FONT, "I", 0, 0, Color.Cyan, true);
        _textTitle[14] = _textAboveCards.CreateText(ScreenTexts.TITLE_FONT, "R", 0, 0, Color.Cyan, true);
        _textTitle[15] = _textAboveCards.CreateText(ScreenTexts.TITLE_FONT, "E", 0, 0, Color.Cyan, true);

        // Resting rows: the first word is spaced 65 apart from 355 at y 50, the second 50 apart
        // from 350 at y 100. The middle letters land at x 550, the centre of 1100: i 3 gives
        // 355+195, and i 11 gives 350+200.
        for (int i = 0; i < 7; i++)
        {
            _textTitle[i]!.PositionText(VirtualX(355 + (65 * i)), VirtualY(50));
        }

        for (int i = 7; i < 16; i++)
        {
            _textTitle[i]!.PositionText(VirtualX(350 + (50 * (i - 7))), VirtualY(100));
        }

        // Letters stay hidden, with a fade-in queued, until the title sequence makes them visible.
        for (int i = 0; i < 16; i++)
        {
            _textTitle[i]!.Alpha = 0.0f;
            _textTitle[i]!.Visible = false;
            _textTitle[i]!.AddEffect(Engine.EFFECT_FADEIN, 0.08f);
        }

        // Bottom-centre credit line. It is hidden here and brought in by the title sequence.
        _copyrightMessage = _textAboveCards.CreateText(ScreenTexts.SMALL_FONT, "v2.1.2 - Copyright (c) Sam Example, 2013 to 2026", 0, 0, Color.Cyan, true);
        _copyrightMessage.PositionText(VirtualX(550), VirtualY(630));
        _copyrightMessage.Alpha = 0;
        _copyrightMessage.Visible = false;

        // Column captions start hidden and transparent; ShowHighScores places them and fades them
        // in.
        _highScoreNumberCaption = _textAboveCards.CreateText(ScreenTexts.MEDIUM_FONT, "No", 0, 0, Color.Cyan, false);
        _highScoreNumberCaption.Visible = false;
        _highScoreNumberCaption.Alpha = 0;

        _highScoreNameCaption = _textAboveCards.CreateText(ScreenTexts.MEDIUM_FONT, "Name", 0, 0, Color.Cyan, false);
        _highScoreNameCaption.Visible = false;
        _highScoreNameCaption.Alpha = 0;

        _highScoreDateCaption = _textAboveCards.CreateText(ScreenTexts.MEDIUM_FONT, "Date", 0, 0, Color.Cyan, false);
        _highScoreDateCaption.Visible = false;
        _highScoreDateCaption.Alpha = 0;

        _highScoreCaption = _textAboveCards.CreateText(ScreenTexts.MEDIUM_FONT, "Score", 0, 0, Color.Cyan, false);
        _highScoreCaption.Visible = false;
        _highScoreCaption.Alpha = 0;

        // Shown only while a new high-score name is being typed.
        _newHighScoreMessage = _textAboveCards.CreateText(ScreenTexts.LARGE_FONT, "New High Score!", 0, 0, Color.Cyan, true);
        _newHighScoreMessage.Visible = false;
        _newHighScoreMessage.Alpha = 0;

        _highScoreInstructions = _textAboveCards.CreateText(ScreenTexts.MEDIUM_FONT, "Enter your name for the High Score Table and press ENTER", 0, 0, Color.Cyan, true);
        _highScoreInstructions.Visible = false;
        _highScoreInstructions.Alpha = 0;

        // Default rows: a placeholder name, "-" as the date and "0" as the score, so a first
        // game's total can be compared before any save exists.
        for (int i = 0; i < 10; i++)
        {
            _highScoreNumber[i] = _textAboveCards.CreateText(ScreenTexts.MEDIUM_FONT, (i + 1).ToString(System.Globalization.CultureInfo.InvariantCulture), 0, 0, Color.LightBlue, false);
            _highScoreNumber[i]!.Visible = false;
            _highScoreNumber[i]!.Alpha = 0;

            _highScoreName[i] = _textAboveCards.CreateText(ScreenTexts.MEDIUM_FONT, "Pyramid Solitaire", 0, 0, Color.LightBlue, false);
            _highScoreName[i]!.Visible = false;
            _highScoreName[i]!.Alpha = 0;

            _highScoreDate[i] = _textAboveCards.CreateText(ScreenTexts.MEDIUM_FONT, "-", 0, 0, Color.LightBlue, false);
            _highScoreDate[i]!.Visible = false;
            _highScoreDate[i]!.Alpha = 0;

            _highScore[i] = _textAboveCards.CreateText(ScreenTexts.MEDIUM_FONT, "0", 0, 0, Color.LightBlue, false);
            _highScore[i]!.Visible = false;
            _highScore[i]!.Alpha = 0;
        }

        _userInput = new TextEdit();

        // Defaults before loading: back design 0, sound on, full screen on. LoadData overwrites
        // them only if the save file can be read.
        _cardBack = 0;
        _soundEnabled = true;
        _fullScreenEnabled = true;
        LoadData();

        // The toggle cards are synced with the loaded options. ApplyDisplayMode also runs
        // UpdateRenderMetrics, which sets the scale used by VirtualX/VirtualY from here on.
        _yesNoDeck.Card[0].FaceUp = _soundEnabled;
        _yesNoDeck.Card[1].FaceUp = _fullScreenEnabled;
        ApplyDisplayMode(_fullScreenEnabled);

        // The main deck is built with the chosen back and parked off screen for the title sequence
        // to shuffle.
        _deck.CreateDeck(_cardBack);
        _deck.PositionDeck(-1000, -1000, AREA_OFFSCREEN, false);

        _optionsTitle = _textAboveCards.CreateText(ScreenTexts.MEDIUM_FONT, "Options", 0, 0, Color.Cyan, true);
        _optionsTitle.PositionText(VirtualX(550), VirtualY(50));
        _optionsTitle.Alpha = 0;
        _optionsTitle.Visible = false;

        _optionsMessage = _textAboveCards.CreateText(ScreenTexts.MEDIUM_FONT, "Select a card design from the pyramid, or a card on the right to toggle other options.", 0, 0, Color.Cyan, true);
        _optionsMessage.PositionText(VirtualX(550), VirtualY(630));
        _optionsMessage.Alpha = 0;
        _optionsMessage.Visible = false;

        // All three menus share the same corner. Only the main menu starts visible.
        _mainMenu!.CreateMenu(30, 30, ["New Game", "Options", "Quit"]);
        _mainMenu.Visible = true;

        _optionsMenu!.CreateMenu(30, 30, ["Back"]);
        _optionsMenu.Visible = false;

        _inGameMenu!.CreateMenu(30, 30, ["Deal", "Undo", "Hint"]);
        _inGameMenu.Visible = false;

        // Begin on the title screen with no name entry pending.
        _newHighScorePosition = -1;
        _gameState = GAME_STATE_TITLE;
    }

    /// <summary>
    /// Unloads the games content.
    /// </summary>
    protected override void UnloadContent()
    {
    }

    /// <summary>
    /// Allows the game to run logic such as updating the world, checking for
    /// collisions, gathering input and playing audio.
    /// </summary>
    /// <param name="gameTime">Provides a snapshot of timing values.</param>
    protected override void Update(GameTime gameTime)
    {
        // Refreshed once at the start of each frame, so the IsMouseDownOnce checks below compare
        // this frame with the previous one.
        InputHelper.Update();

        switch (_gameState)
        {
            case GAME_STATE_TITLE :       // Title screen with moving cards and title

                // One tick per Update. At the default 60 updates per second, tick 600 comes about
                // ten seconds in and tick 1200 about twenty.
                _screenTimer++;

                switch (_screenTimer)
                {
                    case 1 :

                        // The title animation runs silently. NewGame and the Options item switch
                        // sound back on as configured.
                        Engine.SoundEnabled = false;

                        // Shuffles and stacks the deck off screen at the top right, so the dealt
                        // cards fly in from there.
                        _deck!.ShuffleDeck();
                        _deck.PositionDeck(1200, -100, AREA_DECK, false);

                        Engine.Dealspeed = 0.03;

                        // A 15-card, 5-row title pyramid: row i holds i+1 cards 120 apart, and its
                        // first x moves 60 left per row, so every row is centred on x 610 minus
                        // 60. Row 0 sits at 550; row 4 runs from 310 to 790, 67 pixels per row
                        // below y 120.
                        int pos = 550;
                        for (int i = 0; i < 5; i++)
                        {
                            for (int j = 0; j < i + 1; j++)
                            {
                                _deck.DealCard(AREA_DECK, AREA_PYRAMID, pos + (120 * j), 120 + (67 * i), 5, false);
                            }
                            pos = pos - 60;
                        }

                        // Every one of the 52 cards is set spinning, including those still in the
                        // stack. CardWidth and Scale are reset in case a previous hand or
                        // animation changed them.
                        for (int i = 51; i >= 0; i--)
                        {
                            _deck.Card[i].TurningContinuously = true;
                            _deck.Card[i].TurningSpeed = 10.0f;
                            _deck.Card[i].Turning = false;
                            _deck.Card[i].FaceUp = false;
                            _deck.Card[i].CardWidth = _deck.Card[i].ImageFront!.Width;
                            _deck.Card[i].Scale = 1.0f;
                        }

                        // The first word forms an arch. top goes 295, 220, 145, 70 for letters 0
                        // to 3, then back down 145, 220, 295, so letter 3 peaks at y 70 while x
                        // steps 80 from 310.
                        int top = 370;
                        for (int i = 0; i < 7; i++)
                        {
                            if (i < 4)
                            {
                                top = top - 75;
                            }
                            else
                            {
                                top = top + 75;
                            }
                            _textTitle[i]!.MoveText(VirtualX(310 + (80 * i)), VirtualY(top), 2);
                            _textTitle[i]!.Visible = true;
                        }

                        // The second word is lined up along y 580 with x 270, 340 … 830 (200 +
                        // 70×(i−6)).
                        for (int i = 7; i < 16; i++)
                        {
                            _textTitle[i]!.MoveText(VirtualX(200 + (70 * (i - 6))), VirtualY(580), 2);
                            _textTitle[i]!.Visible = true;
                        }

                        _copyrightMessage!.MoveText(VirtualX(550), VirtualY(630), 3);
                        _copyrightMessage.AddEffect(Engine.EFFECT_FADEIN, 0.02f);
                        _copyrightMessage.Visible = true;

                        break;

                    // Halfway through the cycle the title pyramid is dealt back to the off-screen
                    // stack, the letters return to their resting rows, and the high-score table
                    // flies in.
                    case 600 :

                        Engine.Dealspeed = 0.03;

                        // Only cards still in the pyramid area are collected. The rest never left
                        // the stack.
                        for (int i = 51; i >= 0; i--)
                        {
                            if (_deck!.Card[i].Area == AREA_PYRAMID)
                            {
                                _deck.DealCard(_deck.Card[i].Area, AREA_DECK, 1200, -100, 5, false);
                            }
                        }
                        for (int i = 0; i < 7; i++)
                        {
                            _textTitle[i]!.MoveText(VirtualX(355 + (65 * i)), VirtualY(50), 3);
                        }
                        for (int i = 7; i < 16; i++)
                        {
                            _textTitle[i]!.MoveText(VirtualX(350 + (50 * (i - 7))), VirtualY(100), 3);
                        }
                        _copyrightMessage!.AddEffect(Engine.EFFECT_FADEOUT, 0.08f);
                        _copyrightMessage.MoveText(VirtualX(550), VirtualY(680), 3);

                        ShowHighScores();

                        break;

                    // The table leaves, and resetting to 0 makes the next frame hit tick 1 again,
                    // which reshuffles and restarts the sequence.
                    case 1200 :

                        HideHighScores();

                        _screenTimer = 0;

                        break;

                }

                // Main-menu clicks count only once options card 0 is fully transparent, so clicks
                // are ignored while the options screen is still fading out after Back.
                if (InputHelper.IsMouseDownOnce(InputHelper.MouseButton.LeftButton))
                {
                    if (_optionsDeck!.Card[0].Alpha <= 0.0f)
                    {
                        _menuItemSelected = _mainMenu!.ItemSelected;
                        // ItemSelected is 0 when no item is under the mouse, and disabled items
                        // are skipped.
                        if ((_menuItemSelected != 0) && (_mainMenu.ItemEnabled(_menuItemSelected)))
                            MainMenuOption();
                    }
                }

                break;

            case GAME_STATE_OPTIONS :      // Options screen

                // A click first tries the 15 back designs. A card still moving cannot be picked,
                // which stops a second pick while the previous rearrangement is animating.
                if (InputHelper.IsMouseDownOnce(InputHelper.MouseButton.LeftButton))
                {
                    Card? selected = _optionsDeck!.CardAtMouseCoordinates();

                    if ((selected is not null) && (selected.Moving is false))
                    {
                        // Rebuilds the same 5-row layout used when entering Options, with x
                        // starting at 350. Every card goes back to its own slot except the picked
                        // one, which moves to the selected slot. The previously selected design
                        // therefore returns to the pyramid.
                        int pos = 350;
                        int idx = 0;
                        for (int i = 0; i < 5; i++)
                        {
                            for (int j = 0; j < i + 1; j++)
                            {
                                if (_optionsDeck.Card[idx] == selected)
                                {
                                    _optionsDeck.Card[idx].MoveCard(POS_CARD_BACK_SELECTED_LEFT, POS_CARD_BACK_SELECTED_TOP, AREA_OFFSCREEN, 5);
                                    _cardBack = idx;
                                    // The main deck is re-skinned at once, so the new back is in
                                    // use without restarting.
                                    _deck!.ChangeCardBacks(Content, _cardBack);
                                }
                                else
                                {
                                    _optionsDeck.Card[idx].MoveCard(pos + (120 * j), 120 + (67 * i), AREA_PYRAMID, 5);
                                }
                                idx++;
                            }
                            pos -= 60;
                        }
                        _deck!.PlaySound(Engine.SFX_DEALCARD);
                    }
                    else
                    {
                        // Reached when no options card is hit or the hit card is still moving; the
                        // click is then tested against the two toggle cards.
                        selected = _yesNoDeck!.CardAtMouseCoordinates();

                        if ((selected is not null) && (selected.Moving is false))
                        {
                            // The card's face shows the option's new state. Sound takes effect in
                            // the engine immediately, and the display mode is switched
                            // immediately.
                            selected.TurnCard();

                            if (selected == _yesNoDeck.Card[0])
                            {
                                _soundEnabled = !_soundEnabled;
                                Engine.SoundEnabled = _soundEnabled;
                            }
                            else if (selected == _yesNoDeck.Card[1])
                            {
                                _fullScreenEnabled = !_fullScreenEnabled;
                                ApplyDisplayMode(_fullScreenEnabled);
                            }
                            _deck!.PlaySound(Engine.SFX_DEALCARD);
                        }
                    }
                }

                // The Back item is honoured only once main-deck card 0 has fully faded out. That
                // fade is started by the Options item, so an early click does nothing.
                if (InputHelper.IsMouseDownOnce(InputHelper.MouseButton.LeftButton))
                {
                    if (_deck!.Card[0].Alpha <= 0.0f)
                    {
                        _menuItemSelected = _optionsMenu!.ItemSelected;
                        if ((_menuItemSelected != 0) && (_optionsMenu.ItemEnabled(_menuItemSelected)))
                        {
                            OptionsMenuOption();
                        }
                    }
                }

                break;

            case GAME_STATE_NEW_HAND :       // New Hand
                // Waits until the previous hand's cards have stopped or all left the screen. The
                // off-screen test lets the won-hand fall be cut short.
                if ((_deck!.CardsMoving() is false) || (_deck.CardsOffScreen()))
                {
                    // Undoes the effects of the previous hand's exit: alpha back to 1 after the
                    // fade-out, spinning stopped after the win animation, width and scale reset.
                    // The cards are then shuffled and dealt.
                    for (int i = 51; i >= 0; i--)
                    {
                        _deck.Card[i].Alpha = 1.0f;
                        _deck.Card[i].TurningContinuously = false;
                        _deck.Card[i].TurningSpeed = 0.0f;
                        _deck.Card[i].Turning = false;
                        _deck.Card[i].FaceUp = false;
                        _deck.Card[i].CardWidth = _deck!.Card[i].ImageFront!.Width;
                        _deck.Card[i].Scale = 1.0f;
                    }

                    DealCards();

                    _gameState = GAME_STATE_PLAYING;
                }

                break;

            case GAME_STATE_PLAYING :     // Playing the game

                // Menu state is refreshed each frame. Undo follows _undoEnabled, Deal becomes End
                // Game at 0 credits, and Hint is enabled only when CardsAvailableToPlay finds a
                // move.
                _menuItemSelected = _inGameMenu!.ItemSelected;

                _inGameMenu.EnableItem(IN_GAME_MENU_UNDO, _undoEnabled);
                _inGameMenu.Text(IN_GAME_MENU_DEAL, _creditsCount > 0 ? "Deal" : "End Game");
                _inGameMenu.EnableItem(IN_GAME_MENU_HINT, CardsAvailableToPlay());

                // The block runs on a fresh click, or without a click when a queued card is
                // waiting and clicking has been re-enabled by the settle step below.
                if ((InputHelper.IsMouseDownOnce(InputHelper.MouseButton.LeftButton)) || ((_disableMouseClicking is false) && (_cardSelectedInQueue is not null)))
                {
                    // No card or menu input is taken while the deck is replaying an undo.
                    if (_deck!.Undoing is false)  // No mouse movement during Undo
                    {
                        // While locked, a click only records the card under the mouse. This may be
                        // null, and it replaces any earlier queued card.
                        if (_disableMouseClicking)
                        {
                            _cardSelectedInQueue = _deck.CardAtMouseCoordinates();
                        }
                        else
                        {
                            // Menu items act only when no card is moving. The break leaves the
                            // state switch, so the settle step below is skipped for this frame.
                            if ((_deck.CardsMoving() is false) && (_menuItemSelected != 0) && (_inGameMenu.ItemEnabled(_menuItemSelected)))
                            {
                                InGameMenuOption();
                                break;
                            }

                            // A queued card takes priority over the current mouse position and is
                            // consumed here.
                            Card? cardSelected = _cardSelectedInQueue ?? _deck.CardAtMouseCoordinates();
                            _cardSelectedInQueue = null;

                            if ((cardSelected is not null) && (cardSelected.Moving is false))
                            {
                                switch (cardSelected.Area)
                                {
                                    case AREA_PYRAMID:
                                    case AREA_STOCK:
                                    case AREA_WASTE:

                                        // Face-down cards cannot be chosen. Pyramid cards become
                                        // selectable as CheckPyramidForExposedCards turns them up.
                                        if (cardSelected.FaceUp)
                                        {
                                            // First pick. ClearUndo snapshots the counters before
                                            // anything changes, so Undo returns to the position
                                            // before this pick.
                                            if (_card1 is null)  // First card selection, same for pyramid, stock or waste
                                            {
                                                _card1 = cardSelected;
                                                ClearUndo();
                                                _undoEnabled = true;
                                                _deck.CreateUndo(1, _card1);
                                                _deck.MoveCard(_card1, POS_CARD1_LEFT, POS_CARD1_TOP, AREA_CARD1, 10);
                                                _deck.PlaySound(Engine.SFX_DEALCARD);

                                                // A King scores the moment it is picked, and clicks
                                                // stay locked until it lands. The settle step below
                                                // then sends it to the played pile.
                                                if (_card1.Value == 13)
                                                {
                                                    _disableMouseClicking = true;
                                                    _scoreCount++;
                                                    _textScore!.AddEffect(Engine.EFFECT_GROWSHRINK, 0.1f);
                                                    // A King adds exactly 1, so reaching 30 exactly is
                                                    // the only crossing of the bonus threshold on this
                                                    // path.
                                                    if (_scoreCount == 30)
                                                    {
                                                        AddBonusCredits("Extra credit awarded!", 1);
                                                        _deck.PlaySound(Engine.SFX_SMALL_APPLAUSE);
                                                    }
                                                    _totalScoreCount++;
                                                    // Removing a card may uncover pyramid cards. They
                                                    // are turned now and recorded for undo.
                                                    CheckPyramidForExposedCards();
                                                    // If the King came from the stock, the next deck
                                                    // card is dealt into the stock. With an empty deck,
                                                    // _stock stays null. _stockUndo keeps the played
                                                    // card for Undo.
                                                    if (_card1 == _stock)
                                                    {
                                                        _stockUndo = _stock;
                                                        _stock = null;
                                                        if (_deck.CardsInArea(AREA_DECK) > 0)
                                                        {
                                                            _deckCount--;
                                                            _stock = _deck.CardAtTop(AREA_DECK);
                                                            _deck.CreateUndo(1, _stock);
                                                            _deck.DealCard(AREA_DECK, AREA_STOCK, POS_STOCK_LEFT, POS_STOCK_TOP, 10, true);
                                                        }
                                                    }
                                                    else if (_card1.LastArea == AREA_WASTE)
                                                    {
                                                        _wasteCount--;
                                                    }
                                                }
                                            }
                                            else if ((_card2 is null) && ((cardSelected.Area != AREA_WASTE) || (_card1.LastArea != AREA_WASTE)))     // Second card selection
                                            {
                                                _disableMouseClicking = true;
                                                _card2 = cardSelected;
                                                _deck.CreateUndo(1, _card2);
                                                _undoEnabled = true;
                                                _deck.MoveCard(_card2, POS_CARD2_LEFT, POS_CARD2_TOP, AREA_CARD2, 10);
                                                _deck.PlaySound(Engine.SFX_DEALCARD);

                                                // Only a pair summing to 13 scores. A failed pair is
                                                // sent back by the settle step.
                                                if (_card1.Value + _card2.Value == 13)
                                                {
                                                    _scoreCount += 2;
                                                    _textScore!.AddEffect(Engine.EFFECT_GROWSHRINK, 0.1f);
                                                    // A pair adds 2, so the count can jump from 29 to
                                                    // 31. Checking both 30 and 31 awards the bonus once
                                                    // either way.
                                                    if ((_scoreCount == 30) || (_scoreCount == 31))
                                                    {
                                                        AddBonusCredits("Extra credit awarded!", 1);
                                                        _deck.PlaySound(Engine.SFX_SMALL_APPLAUSE);
                                                    }
                                                    _totalScoreCount += 2;
                                                    CheckPyramidForExposedCards();
                                                    // Either card may have been the stock, and the stock
                                                    // is refilled from the deck the same way as for a
                                                    // King.
                                                    if ((_card1 == _stock) || (_card2 == _stock))
                                                    {
                                                        _stockUndo = _stock;
                                                        _stock = null;
                                                        if (_deck.CardsInArea(AREA_DECK) > 0)
                                                        {
                                                            _deckCount--;
                                                            _stock = _deck.CardAtTop(AREA_DECK);
                                                            _deck.CreateUndo(1, _stock);
                                                            _deck.DealCard(AREA_DECK, AREA_STOCK, POS_STOCK_LEFT, POS_STOCK_TOP, 10, true);
                                                        }
                                                    }
                                                    // The check on the second pick allows at most one
                                                    // card of the pair to come from the waste, so one
                                                    // decrement is enough.
                                                    if ((_card1.LastArea == AREA_WASTE) || (_card2.LastArea == AREA_WASTE))
                                                    {
                                                        _wasteCount--;
                                                    }
                                                }
                                            }
                                        }

                                        break;

                                    case AREA_DECK:     // Deck

                                        // The deck can be turned only when nothing is selected.
                                        // The current stock card moves to the waste, and the top
                                        // deck card is dealt into the stock.
                                        if (_card1 is null)  // Not selecting a card to make a pair
                                        {
                                            ClearUndo();
                                            _undoEnabled = true;

                                            // On the first turn after the stock was played with
                                            // nothing to refill it, _stock is null and nothing
                                            // moves to the waste.
                                            if (_stock is not null)
                                            {
                                                _wasteCount++;
                                                _deck.CreateUndo(1, _stock);
                                                _stockUndo = _stock;
                                                _deck.MoveCard(_stock, POS_WASTE_LEFT, POS_WASTE_TOP, AREA_WASTE, 10, true);
                                            }
                                            // The deck area holds at least the clicked card, so
                                            // one card is always available to draw here.
                                            _deckCount--;
                                            _stock = _deck.CardAtTop(AREA_DECK);
                                            _deck.CreateUndo(1, _stock);
                                            _deck.DealCard(AREA_DECK, AREA_STOCK, POS_STOCK_LEFT, POS_STOCK_TOP, 10, true);
                                        }

                                        break;

                                    case AREA_CARD1:

                                        // Clicking the card in Card1 cancels the pick. It goes
                                        // back to its recorded position and area, and undo is
                                        // dropped because nothing changed.
                                        ClearUndo();
                                        _undoEnabled = false;
                                        _deck.MoveCard(_card1!, _card1!.LastPosition.X, _card1.LastPosition.Y, _card1.LastArea, 10, (_card1.LastArea != AREA_WASTE) && (_card1.LastArea != AREA_PYRAMID));
                                        _deck.PlaySound(Engine.SFX_DEALCARD);
                                        _card1 = null;

                                        break;
                                }
                            }
                        }
                    }
                }

                // Settle step. It runs once every card has stopped: clicks are unlocked and any
                // pending selection is resolved.
                if (_deck!.CardsMoving() is false)
                {
                    _disableMouseClicking = false;

                    if (_card1 is not null)     // If a pair is chosen, play it when it sums to 13, otherwise return both cards
                    {
                        // A King in Card1 goes straight to the played pile, and the slot is freed.
                        if (_card1.Value == 13)
                        {
                            _deck.CreateUndo(2, _card1);
                            _undoEnabled = true;
                            _deck.MoveCard(_card1, POS_CARD_PLAYED_LEFT, POS_CARD_PLAYED_TOP, AREA_PLAYED, 10, true);
                            _card1 = null;
                        }
                        else if (_card2 is not null)
                        {
                            // A matching pair goes to the played pile. The undo entries are added
                            // so Undo can reverse the discard along with the picks.
                            if (_card1.Value + _card2.Value == 13)
                            {
                                _deck.CreateUndo(2, _card1);
                                _undoEnabled = true;
                                _deck.MoveCard(_card1, POS_CARD_PLAYED_LEFT, POS_CARD_PLAYED_TOP, AREA_PLAYED, 10, true);
                                _card1 = null;

                                _deck.CreateUndo(2, _card2);
                                _deck.MoveCard(_card2, POS_CARD_PLAYED_LEFT, POS_CARD_PLAYED_TOP, AREA_PLAYED, 10, true);
                                _card2 = null;
                            }
                            else
                            {
                                // A non-matching pair returns both cards to where they came from,
                                // and undo is cleared and disabled.
                                ClearUndo();
                                _undoEnabled = false;
                                _deck.MoveCard(_card2, _card2.LastPosition.X, _card2.LastPosition.Y, _card2.LastArea, 10, (_card2.LastArea != AREA_WASTE) && (_card2.LastArea != AREA_PYRAMID));
                                _card2 = null;
                                _deck.MoveCard(_card1, _card1.LastPosition.X, _card1.LastPosition.Y, _card1.LastArea, 10, (_card1.LastArea != AREA_WASTE) && (_card1.LastArea != AREA_PYRAMID));
                                _card1 = null;
                            }
                        }
                    }
                    else if (_scoreCount >= 52)
                    {
                        NewHand(true);
                    }
                }

                break;

            case GAME_STATE_WON_GAME_ANIMATION :       // Run away Cards, game won

                // Waits until NewHand's scatter has put every card off screen.
                if (_deck!.CardsOffScreen())
                {
                    for (int i = 51; i >= 0; i--)
                    {
                        // Next(5, 20) gives 5 to 19, so the scale is 0.5 to 1.9. Each card drops
                        // from its current x to below the bottom at a speed of its scale divided
                        // by 3, so larger cards fall faster.
                        _deck.Card[i].Scale = _rand.Next(5, 20) / 10.0f;
                        _deck.Card[i].MoveCard(_deck.Card[i].Position.X, GRAPHICS_HEIGHT + (_deck.Card[i].CardHeight * 4), AREA_OFFSCREEN, (_deck.Card[i].Scale / 3));
                        _deck.Card[i].TurningContinuously = true;
                        _deck.Card[i].TurningSpeed = _rand.Next(1, 10);
                    }
                    _gameState = GAME_STATE_NEW_HAND;
                }

                break;

            case GAME_STATE_ENDGAME:

                // Waits for EndGame's collect-to-deck deal to finish before clearing the board.
                if (_deck!.CardsMoving() is false)
                {
                    for (int i = 51; i >= 0; i--)
                    {
                        // Every card slides off to the right.
                        _deck.Card[i].MoveCard(1200, 50, AREA_OFFSCREEN, 10);
                    }

                    _textTotalScore!.AddEffect(Engine.EFFECT_FADEOUT, 0.03f);

                    _newHighScorePosition = -1;
                    // Inserts the total before the first row it strictly beats. The rows below
                    // shift down one, and the last row drops off. Example: with scores 40, 30, 20
                    // and a total of 30, 30 beats neither 40 nor the equal 30, so it goes into row
                    // 2.
                    for (int i = 0; i < 10; i++)
                    {
                        if (_totalScoreCount > Convert.ToInt32(_highScore[i]!.Text, System.Globalization.CultureInfo.InvariantCulture))
                        {
                            for (int j = 9; j > i; j--)
                            {
                                _highScoreName[j]!.Text = _highScoreName[j - 1]!.Text;
                                _highScoreDate[j]!.Text = _highScoreDate[j - 1]!.Text;
                                _highScore[j]!.Text = _highScore[j - 1]!.Text;
                            }
                            _newHighScorePosition = i;
                            // The name starts empty for typing, and the date is today's long date
                            // in invariant culture.
                            _highScoreName[_newHighScorePosition]!.Text = "";
                            _highScoreDate[_newHighScorePosition]!.Text = DateTime.Today.ToString("D", System.Globalization.CultureInfo.InvariantCulture);
                            _highScore[_newHighScorePosition]!.Text = _totalScoreCount.ToString(System.Globalization.CultureInfo.InvariantCulture);
                            break;
                        }
                    }
                    ShowHighScores();

                    // Clears the editor's buffer before name entry starts.
                    _userInput!.UserText = "";

                    _gameState = GAME_STATE_NEW_HIGH_SCORE;
                }

                break;

            case GAME_STATE_NEW_HIGH_SCORE:

                // While a row is being edited, GetInput edits that row's text with a 15-character
                // limit. A result of 1 ends entry.
                if (_newHighScorePosition >= 0)
                {
                    int result = _userInput!.GetInput(_highScoreName[_newHighScorePosition]!, 15);
                    if (result == 1)
                    {
                        // An empty name is replaced before saving.
                        if (_highScoreName[_newHighScorePosition]!.Text == "")
                        {
                            _highScoreName[_newHighScorePosition]!.Text = "Anonymous";
                        }
                        SaveData();
                        _newHighScoreMessage!.AddEffect(Engine.EFFECT_FADEOUT, 0.1f);
                        _highScoreInstructions!.AddEffect(Engine.EFFECT_FADEOUT, 0.1f);
                        // With the position back at -1, the next frame takes the else branch and
                        // returns to the title.
                        _newHighScorePosition = -1;
                    }
                }
                else
                {
                    // Starting past 600 skips the title deal and the collect step. The table shown
                    // by ShowHighScores stays up until tick 1200 hides it and the cycle restarts.
                    _screenTimer = 601; // Move Title into position straight away

                    for (int i = 0; i < 7; i++)
                    {
                        _textTitle[i]!.PositionText(VirtualX(355 + (65 * i)), VirtualY(50));
                    }
                    for (int i = 7; i < 16; i++)
                    {
                        _textTitle[i]!.PositionText(VirtualX(350 + (50 * (i - 7))), VirtualY(100));
                    }

                    for (int i = 0; i < 16; i++)
                    {
                        _textTitle[i]!.Alpha = 0.0f;
                        _textTitle[i]!.Visible = true;
                        _textTitle[i]!.AddEffect(Engine.EFFECT_FADEIN, 0.08f);
                    }

                    _mainMenu!.Visible = true;

                    // The title plays silently again, as on first start.
                    Engine.SoundEnabled = false;

                    _gameState = GAME_STATE_TITLE;
                }

                break;
        }

        // Counters are pushed to the labels every frame, whatever the state.
        _textScore!.Text = "Score: " + _scoreCount;
        _textWaste!.Text = "Waste: " + _wasteCount;
        // The deck label adds the deck's DealQueueCount to _deckCount.
        _textDeck!.Text = "Deck: " + (_deckCount + _deck!.DealQueueCount());
        _textCredits!.Text = "Credits: " + _creditsCount;
        _textGameNo!.Text = "Game: " + _gameNoCount;
        _textTotalScore!.Text = "Total Score: " + _totalScoreCount;

        base.Update(gameTime);
    }

    private void NewGame()
    {
        // The high-score table, title and credit line are hidden at once rather than faded, since
        // a game starts straight from the title.
        _highScoreNumberCaption!.Alpha = 0.0f;
        _highScoreNumberCaption.Visible = false;
        _highScoreNameCaption!.Alpha = 0.0f;
        _highScoreNameCaption.Visible = false;
        _highScoreDateCaption!.Alpha = 0.0f;
        _highScoreDateCaption.Visible = false;
        _highScoreCaption!.Alpha = 0.0f;
        _highScoreCaption.Visible = false;
        _newHighScoreMessage!.Alpha = 0.0f;
        _newHighScoreMessage.Visible = false;
        _highScoreInstructions!.Alpha = 0.0f;
        _highScoreInstructions.Visible = false;

        for (int i = 0; i < 10; i++)
        {
            _highScoreNumber[i]!.Alpha = 0.0f;
            _highScoreNumber[i]!.Visible = false;
            _highScoreName[i]!.Alpha = 0.0f;
            _highScoreName[i]!.Visible = false;
            _highScoreDate[i]!.Alpha = 0.0f;
            _highScoreDate[i]!.Visible = false;
            _highScore[i]!.Alpha = 0.0f;
            _highScore[i]!.Visible = false;
        }

        _mainMenu!.Visible = false;

        // Options decks are deactivated so they stop being hit by mouse queries during play.
        _optionsDeck!.Active = false;
        _yesNoDeck!.Active = false;

        for (int i = 0; i < 16; i++)
        {
            _textTitle[i]!.Alpha = 0;
            _textTitle[i]!.Visible = false;
        }

        _copyrightMessage!.Alpha = 0;
        _copyrightMessage.Visible = false;

        // Stops the title spin and turns cards face down before they are stacked.
        for (int i = 51; i >= 0; i--)
        {
            _deck!.Card[i].TurningContinuously = false;
            _deck.Card[i].TurningSpeed = 0.0f;
            _deck.Card[i].Turning = false;
            _deck.Card[i].FaceUp = false;
        }

        // Sound goes back to the saved preference after the silent title.
        Engine.SoundEnabled = _soundEnabled;

        // A game starts with two paid deals in hand; the first hand itself is free.
        _creditsCount = 2;
        _gameNoCount = 0;
        _totalScoreCount = 0;

        _deck!.PositionDeck(POS_DECK_LEFT, POS_DECK_TOP, AREA_DECK, false);

        // The total-score label is faded separately because FadeTexts does not include it.
        _textCredits!.AddEffect(Engine.EFFECT_FADEIN, 0.05f);
        _textGameNo!.AddEffect(Engine.EFFECT_FADEIN, 0.05f);
        _textTotalScore!.AddEffect(Engine.EFFECT_FADEIN, 0.05f);
        FadeTexts(Engine.EFFECT_FADEIN, 0.05f, 1);

        _undoEnabled = false;

        _inGameMenu!.Visible = true;

        // NEW_HAND deals once the cards settle.
        _gameState = GAME_STATE_NEW_HAND;
    }

    private void NewHand(bool wonHand)
    {
        // A win adds two credits, flings every card to a random point 200 to 500 pixels above the
        // screen, and starts the falling animation once they are all off screen.
        if (wonHand)
        {
            AddBonusCredits("Two extra credits awarded!", 2);
            _deck!.PlaySound(Engine.SFX_LARGE_APPLAUSE);
            for (int i = 51; i >= 0; i--)
            {
                _deck.Card[i].MoveCard(_rand.Next(0, GRAPHICS_WIDTH), _rand.Next(-500, -200), AREA_OFFSCREEN, 4);
            }
            _undoEnabled = false;
            _gameState = GAME_STATE_WON_GAME_ANIMATION;
        }
        else
        {
            // A paid redeal drops each card 610 pixels straight down (660 + y − 50) while fading
            // it out. A card at y 50 therefore ends at y 660.
            for (int i = 51; i >= 0; i--)
            {
                _deck!.Card[i].MoveCard(_deck.Card[i].Position.X, 660 + _deck.Card[i].Position.Y - 50, AREA_OFFSCREEN, 4);
                _deck.Card[i].AddEffect(Engine.EFFECT_FADEOUT, 0.1f);
            }
            _undoEnabled = false;
            _gameState = GAME_STATE_NEW_HAND;
        }
    }

    private void EndGame()
    {
        // A slightly slower deal speed than the 0.03 used elsewhere is used for collecting the
        // cards.
        Engine.Dealspeed = 0.05;
        for (int i = 51; i >= 0; i--)
        {
            // The offset grows by 1 pixel for every 10 cards counted in the deck area when each
            // deal is issued, giving the stack a stepped edge.
            int offset = _deck!.CardsInArea(AREA_DECK) / 10;
            // Every card is dealt from whatever area it is in, including the played pile and cards
            // already in the deck.
            _deck.DealCard(_deck.Card[i].Area, AREA_DECK, POS_DECK_LEFT - offset, POS_DECK_TOP - offset, 5, false);
        }

        _inGameMenu!.Visible = false;

        // Game Over is centred at (550, 330), with the shadow at the usual 4-pixel offset.
        _textMessage!.Text = "Game Over";
        _textMessageShadow!.Text = _textMessage.Text;
        _textMessageShadow.AddEffect(Engine.EFFECT_FADEINFADEOUT, 0.05f);
        _textMessageShadow.AddEffect(Engine.EFFECT_GROW, 0.03f);
        _textMessage.AddEffect(Engine.EFFECT_FADEINFADEOUT, 0.05f);
        _textMessage.AddEffect(Engine.EFFECT_GROW, 0.03f);
        _textMessageShadow.PositionText(VirtualX(554), VirtualY(334));
        _textMessage.PositionText(VirtualX(550), VirtualY(330));

        // Labels and slots fade to 0. ENDGAME then waits for the cards to settle before the
        // high-score check.
        FadeTexts(Engine.EFFECT_FADEOUT, 0.03f, 0);

        _gameState = GAME_STATE_ENDGAME;
    }

    /// <summary>
    /// Applies the same effect, speed and end value to the eight board labels and six board slots,
    /// so they fade together.
    /// </summary>
    private void FadeTexts(int effect, float speed, float endValue)
    {
        _textWaste!.AddEffect(effect, speed, endValue);
        _textStock!.AddEffect(effect, speed, endValue);
        _textDeck!.AddEffect(effect, speed, endValue);
        _textCard1!.AddEffect(effect, speed, endValue);
        _textCard2!.AddEffect(effect, speed, endValue);
        _textScore!.AddEffect(effect, speed, endValue);
        _textCredits!.AddEffect(effect, speed, endValue);
        _textGameNo!.AddEffect(effect, speed, endValue);

        _cardholderWaste!.AddEffect(effect, speed, endValue);
        _cardholderStock!.AddEffect(effect, speed, endValue);
        _cardholderDeck!.AddEffect(effect, speed, endValue);
        _cardholderCard1!.AddEffect(effect, speed, endValue);
        _cardholderCard2!.AddEffect(effect, speed, endValue);
        _cardholderPlayed!.AddEffect(effect, speed, endValue);
    }

    /// <summary>
    /// Turns up every face-down pyramid card that CardCovered reports as uncovered. Each flip is
    /// recorded for undo first, so Undo turns it back down.
    /// </summary>
    private void CheckPyramidForExposedCards()
    {
        for (int i = 0; i < 52; i++)
        {
            if ((_deck!.Card[i].Area == AREA_PYRAMID) && (_deck.Card[i].FaceUp is false) && (_deck.CardCovered(_deck.Card[i]) is null))
            {
                _deck.CreateUndo(1, _deck.Card[i]);
                _deck.Card[i].TurnCard();
            }
        }
    }

    /// <summary>
    /// Decides whether the Hint item is enabled. Any movement, or a non-zero deck count, counts as
    /// a move being available.
    /// </summary>
    private bool CardsAvailableToPlay()
    {
        if (_deck!.CardsMoving() || (_deckCount > 0))
        {
            return true;  // Always able to deal if cards are moving or are available in the deck
        }

        // Candidates are face-up, unplayed cards, but waste cards count only when they are the top
        // of the waste.
        for (int i = 0; i < 52; i++)  // Loop for Card1
        {
            // Open Card
            if (_deck.Card[i] is { FaceUp: true, Area: not AREA_PLAYED })
            {
                // Open Card is Pyramid, Stock or Waste
                if ((_deck.Card[i].Area != AREA_WASTE) || (_deck.Card[i] == _deck.CardAtTop(AREA_WASTE)))
                {
                    // With a pick pending, any candidate that sums to 13 with it is a move. Card1
                    // itself is scanned too, but 2×Value is even and never 13, so it cannot match
                    // itself.
                    if (_card1 is not null)
                    {
                        if ((_deck.Card[i].Value + _card1.Value) == 13)
                        {
                            return true;
                        }
                    }
                    else
                    {
                        // With no pick, a King alone is a move.
                        if (_deck.Card[i].Value == 13)
                        {
                            return true;
                        }

                        // j starts after i, so each pair is checked once. The partner gets the
                        // same top-of-waste rule.
                        for (int j = i + 1; j < 52; j++)  // Loop for Card2
                        {
                            if (_deck.Card[j].FaceUp && (_deck.Card[j].Area != AREA_PLAYED))
                            {
                                if ((_deck.Card[i].Value + _deck.Card[j].Value) == 13)
                                {
                                    if ((_deck.Card[j].Area != AREA_WASTE) || (_deck.Card[j] == _deck.CardAtTop(AREA_WASTE)))
                                    {
                                        return true;
                                    }
                                }
                            }
                        }

                        // Cards still in the deck area also count as a move when nothing is
                        // selected.
                        if ((_deck.CardsInArea(AREA_DECK) > 0) && (_card1 is null))
                        {
                            return true;
                        }
                    }
                }
            }
        }
        // False disables Hint.
        return false;
    }

    private void DealCards()
    {
        // The deck is reshuffled and restacked at the deck slot before every hand.
        _deck!.ShuffleDeck();
        _deck.PositionDeck(POS_DECK_LEFT, POS_DECK_TOP, AREA_DECK, false);

        Engine.Dealspeed = 0.03; // Fast

        // The 28-card, 7-row pyramid: row i has i+1 cards 120 apart, and the row start moves 60
        // left per row. Row 6 runs from x 90 to 810 at y 452. Only the bottom row gets true as the
        // last DealCard argument.
        int pos = 450;
        for (int i = 0; i < 7; i++)
        {
            for (int j = 0; j < i + 1; j++)
            {
                _deck.DealCard(AREA_DECK, AREA_PYRAMID, pos + 120 * j, 50 + (67 * i), 5, i == 6);
            }
            pos = pos - 60;
        }

        _scoreCount = 0;
        _wasteCount = 0;
        // 23 is 52 minus the 28 pyramid cards minus the 1 stock card.
        _deckCount = 23;
        _gameNoCount++;

        _card1 = null;
        _card2 = null;
        // DealCard returns the card it deals, and that card becomes the stock.
        _stock = _deck.DealCard(AREA_DECK, AREA_STOCK, POS_STOCK_LEFT, POS_STOCK_TOP, 5, true);

        // Takes the undo baseline for the new hand.
        ClearUndo();
    }

    private void AddBonusCredits(string message, int credits)
    {
        // Credits are added before the effect, so the label animates with the new value.
        _creditsCount = _creditsCount + credits;
        _textCredits!.AddEffect(Engine.EFFECT_GROWSHRINK, 0.2f);

        _textMessage!.Text = message;
        _textMessageShadow!.Text = _textMessage.Text;
        _textMessageShadow.AddEffect(Engine.EFFECT_FADEINFADEOUT, 0.03f);
        _textMessageShadow.AddEffect(Engine.EFFECT_GROW, 0.03f);
        _textMessage.AddEffect(Engine.EFFECT_FADEINFADEOUT, 0.03f);
        _textMessage.AddEffect(Engine.EFFECT_GROW, 0.03f);
        // The message starts at the centre of the viewport and glides up to y 30, with the shadow
        // 4 pixels off. Viewport sizes are used here, not virtual coordinates.
        _textMessageShadow.PositionText((_graphics.GraphicsDevice.Viewport.Width / 2) + 4, (_graphics.GraphicsDevice.Viewport.Height / 2) + 4);
        _textMessage.PositionText(_graphics.GraphicsDevice.Viewport.Width / 2, _graphics.GraphicsDevice.Viewport.Height / 2);
        _textMessageShadow.MoveText((_graphics.GraphicsDevice.Viewport.Width / 2) + 4, 34, 0.5f);
        _textMessage.MoveText(_graphics.GraphicsDevice.Viewport.Width / 2, 30, 0.5f);
    }

    /// <summary>
    /// Empties the deck's undo list and snapshots the stock card and all five counters. These are
    /// exactly the values Undo restores.
    /// </summary>
    private void ClearUndo()
    {
        _deck!.ClearUndo();

        _stockUndo = _stock;

        _scoreCountUndo = _scoreCount;
        _wasteCountUndo = _wasteCount;
        _deckCountUndo = _deckCount;
        _totalScoreCountUndo = _totalScoreCount;
        _creditsCountUndo = _creditsCount;
    }

    private void Undo()
    {
        // The deck reverses its recorded moves and flips. The selection slots are then cleared
        // because the recorded moves put their cards back.
        _deck!.Undo();

        _card1 = null;
        _card2 = null;
        _stock = _stockUndo;
        // Only one level of undo is kept, so it is disabled once used.
        _undoEnabled = false;

        // Score and credits animate only when Undo actually changes them.
        if (_scoreCount != _scoreCountUndo)
        {
            _scoreCount = _scoreCountUndo;
            _textScore!.AddEffect(Engine.EFFECT_GROWSHRINK, 0.1f);
        }
        _wasteCount = _wasteCountUndo;
        _deckCount = _deckCountUndo;
        _totalScoreCount = _totalScoreCountUndo;

        if (_creditsCount != _creditsCountUndo)
        {
            _creditsCount = _creditsCountUndo;
            _textCredits!.AddEffect(Engine.EFFECT_GROWSHRINK, 0.2f);
        }

        _deck.PlaySound(Engine.SFX_DEALCARD);
    }

    private void ShowHighScores()
    {
        // Local copies of the VirtualX/VirtualY scaling.
        int HighScoreX(int x) => (int)MathF.Round(x / Engine.ScreenScaleX);
        int HighScoreY(int y) => (int)MathF.Round(y / Engine.ScreenScaleY);

        // Captions drop from y −200 to y 200 while fading in.
        _highScoreNumberCaption!.PositionText(HighScoreX(40), HighScoreY(-200));
        _highScoreNumberCaption.MoveText(HighScoreX(40), HighScoreY(200), 4);
        _highScoreNumberCaption.AddEffect(Engine.EFFECT_FADEIN, 0.05f);
        _highScoreNumberCaption.Visible = true;

        _highScoreNameCaption!.PositionText(HighScoreX(100), HighScoreY(-200));
        _highScoreNameCaption.MoveText(HighScoreX(100), HighScoreY(200), 4);
        _highScoreNameCaption.AddEffect(Engine.EFFECT_FADEIN, 0.05f);
        _highScoreNameCaption.Visible = true;

        _highScoreDateCaption!.PositionText(HighScoreX(500), HighScoreY(-200));
        _highScoreDateCaption.MoveText(HighScoreX(500), HighScoreY(200), 4);
        _highScoreDateCaption.AddEffect(Engine.EFFECT_FADEIN, 0.05f);
        _highScoreDateCaption.Visible = true;

        _highScoreCaption!.PositionText(HighScoreX(1000), HighScoreY(-200));
        _highScoreCaption.MoveText(HighScoreX(1000), HighScoreY(200), 4);
        _highScoreCaption.AddEffect(Engine.EFFECT_FADEIN, 0.05f);
        _highScoreCaption.Visible = true;

        // The "New High Score" prompt and instructions appear only when ENDGAME has opened a row
        // for name entry.
        if (_newHighScorePosition >= 0)
        {
            _newHighScoreMessage!.PositionText(HighScoreX(550), HighScoreY(70));
            _newHighScoreMessage.AddEffect(Engine.EFFECT_FADEIN, 0.02f);
            _newHighScoreMessage.AddEffect(Engine.EFFECT_GROWSHRINK, 0.05f);
            _newHighScoreMessage.Visible = true;

            _highScoreInstructions!.PositionText(HighScoreX(550), HighScoreY(630));
            _highScoreInstructions.AddEffect(Engine.EFFECT_FADEIN, 0.02f);
            _highScoreInstructions.Visible = true;
        }
        else
        {
            _newHighScoreMessage!.Visible = false;
            _highScoreInstructions!.Visible = false;
        }

        for (int i = 0; i < 10; i++)
        {
            // Even rows enter from the left (x −200) and odd rows from the right (x 1200). All end
            // at y 250 + 35×i, so row 3 ends at y 355.
            if ((i % 2) == 0)
            {
                _highScoreNumber[i]!.PositionText(HighScoreX(-200), HighScoreY(-200 + (35 * i)));
                _highScoreName[i]!.PositionText(HighScoreX(-200), HighScoreY(-200 + (35 * i)));
                _highScoreDate[i]!.PositionText(HighScoreX(-200), HighScoreY(-200 + (35 * i)));
                _highScore[i]!.PositionText(HighScoreX(-200), HighScoreY(-200 + (35 * i)));
            }
            else
            {
                _highScoreNumber[i]!.PositionText(HighScoreX(1200), HighScoreY(-200 + (35 * i)));
                _highScoreName[i]!.PositionText(HighScoreX(1200), HighScoreY(-200 + (35 * i)));
                _highScoreDate[i]!.PositionText(HighScoreX(1200), HighScoreY(-200 + (35 * i)));
                _highScore[i]!.PositionText(HighScoreX(1200), HighScoreY(-200 + (35 * i)));
            }

            _highScoreNumber[i]!.MoveText(HighScoreX(50), HighScoreY(250 + (35 * i)), 4);
            _highScoreNumber[i]!.AddEffect(Engine.EFFECT_FADEIN, 0.05f);
            _highScoreNumber[i]!.Visible = true;

            _highScoreName[i]!.MoveText(HighScoreX(100), HighScoreY(250 + (35 * i)), 4);
            _highScoreName[i]!.AddEffect(Engine.EFFECT_FADEIN, 0.05f);
            _highScoreName[i]!.Visible = true;

            _highScoreDate[i]!.MoveText(HighScoreX(500), HighScoreY(250 + (35 * i)), 4);
            _highScoreDate[i]!.AddEffect(Engine.EFFECT_FADEIN, 0.05f);
            _highScoreDate[i]!.Visible = true;

            _highScore[i]!.MoveText(HighScoreX(1000), HighScoreY(250 + (35 * i)), 4);
            _highScore[i]!.AddEffect(Engine.EFFECT_FADEIN, 0.05f);
            _highScore[i]!.Visible = true;
        }
    }

    private void HideHighScores()
    {
        // Local copies of the VirtualX/VirtualY scaling.
        int HighScoreX(int x) => (int)MathF.Round(x / Engine.ScreenScaleX);
        int HighScoreY(int y) => (int)MathF.Round(y / Engine.ScreenScaleY);

        // Captions rise to y −400 while fading.
        _highScoreNumberCaption!.MoveText(HighScoreX(50), HighScoreY(-400), 4);
        _highScoreNumberCaption.AddEffect(Engine.EFFECT_FADEOUT, 0.05f);

        _highScoreNameCaption!.MoveText(HighScoreX(100), HighScoreY(-400), 4);
        _highScoreNameCaption.AddEffect(Engine.EFFECT_FADEOUT, 0.05f);

        _highScoreDateCaption!.MoveText(HighScoreX(600), HighScoreY(-400), 4);
        _highScoreDateCaption.AddEffect(Engine.EFFECT_FADEOUT, 0.05f);

        _highScoreCaption!.MoveText(HighScoreX(1000), HighScoreY(-400), 4);
        _highScoreCaption.AddEffect(Engine.EFFECT_FADEOUT, 0.05f);

        // The prompts are cut at once instead of moving with the table.
        if (_highScoreInstructions!.Visible)
        {
            _newHighScoreMessage!.Alpha = 0;
            _newHighScoreMessage.Visible = false;
            _highScoreInstructions.Alpha = 0;
            _highScoreInstructions.Visible = false;
        }

        for (int i = 0; i < 10; i++)
        {
            // Rows leave upward to y −400 + 40×i, alternating sides like their entry.
            if ((i % 2) == 0)
            {
                _highScoreNumber[i]!.MoveText(HighScoreX(-20), HighScoreY(-400 + (40 * i)), 4);
                _highScoreName[i]!.MoveText(HighScoreX(-200), HighScoreY(-400 + (40 * i)), 4);
                _highScoreDate[i]!.MoveText(HighScoreX(-200), HighScoreY(-400 + (40 * i)), 4);
                _highScore[i]!.MoveText(HighScoreX(-200), HighScoreY(-400 + (40 * i)), 4);
            }
            else
            {
                _highScoreNumber[i]!.MoveText(HighScoreX(1200), HighScoreY(-400 + (40 * i)), 4);
                _highScoreName[i]!.MoveText(HighScoreX(1200), HighScoreY(-400 + (40 * i)), 4);
                _highScoreDate[i]!.MoveText(HighScoreX(1200), HighScoreY(-400 + (40 * i)), 4);
                _highScore[i]!.MoveText(HighScoreX(1200), HighScoreY(-400 + (40 * i)), 4);
            }

            _highScoreNumber[i]!.AddEffect(Engine.EFFECT_FADEOUT, 0.05f);
            _highScoreName[i]!.AddEffect(Engine.EFFECT_FADEOUT, 0.05f);
            _highScoreDate[i]!.AddEffect(Engine.EFFECT_FADEOUT, 0.05f);
            _highScore[i]!.AddEffect(Engine.EFFECT_FADEOUT, 0.05f);
        }
    }

    private void MainMenuOption()
    {
        switch (_menuItemSelected)
        {
            // Starts a game from the title.
            case MAIN_MENU_NEW_GAME:

                NewGame();

                break;

            case MAIN_MENU_OPTIONS:
                // The title deck fades out while the table and title letters leave upward.
                for (int i = 51; i >= 0; i--)
                {
                    _deck!.Card[i].AddEffect(Engine.EFFECT_FADEOUT, 0.05f);
                }
                HideHighScores();
                for (int i = 0; i < 7; i++)
                {
                    _textTitle[i]!.MoveText(VirtualX(355 + (65 * i)), VirtualY(-200), 3);
                }
                for (int i = 7; i < 16; i++)
                {
                    _textTitle[i]!.MoveText(VirtualX(350 + (50 * (i - 7))), VirtualY(-200), 3);
                }
                _copyrightMessage!.MoveText(VirtualX(550), VirtualY(680), 3);
                _copyrightMessage.AddEffect(Engine.EFFECT_FADEOUT, 0.05f);
                _mainMenu!.Visible = false;
                _optionsTitle!.AddEffect(Engine.EFFECT_FADEIN, 0.05f);
                _optionsTitle.Visible = true;
                _optionsMessage!.AddEffect(Engine.EFFECT_FADEIN, 0.05f);
                _optionsMessage.Visible = true;

                // The options deck is activated so CardAtMouseCoordinates can hit its cards, then
                // stacked off screen as the deal origin.
                _optionsDeck!.Active = true;

                _optionsDeck.PositionDeck(1200, -100, AREA_DECK, false);

                Engine.Dealspeed = 0.03;

                // The same 5-row layout as the title pyramid, but starting at x 350 so the right
                // side is free for the slots. The design currently in use goes to the selected
                // slot instead of the pyramid.
                int pos = 350;
                int idx = 0;
                for (int i = 0; i < 5; i++)
                {
                    for (int j = 0; j < i + 1; j++)
                    {
                        if (idx == _cardBack)
                        {
                            _optionsDeck.DealCard(idx, AREA_PYRAMID, AREA_DECK, POS_CARD_BACK_SELECTED_LEFT, POS_CARD_BACK_SELECTED_TOP, 5, false);
                        }
                        else
                        {
                            _optionsDeck.DealCard(idx, AREA_DECK, AREA_PYRAMID, pos + (120 * j), 120 + (67 * i), 5, false);
                        }
                        // Alpha is reset because Back fades these cards out.
                        _optionsDeck.Card[idx].Alpha = 1.0f;
                        idx++;
                    }
                    pos = pos - 60;
                }

                _yesNoDeck!.Active = true;

                // The toggle cards fly in from the bottom left and land face up or face down to
                // match the current setting.
                _yesNoDeck.PositionDeck(-100, 760, AREA_DECK, false);
                _yesNoDeck.DealCard(0, AREA_DECK, AREA_PYRAMID, POS_CARD_SOUND_LEFT, POS_CARD_SOUND_TOP, 5, _soundEnabled);
                _yesNoDeck.DealCard(1, AREA_DECK, AREA_PYRAMID, POS_CARD_FULLSCREEN_LEFT, POS_CARD_FULLSCREEN_TOP, 5, _fullScreenEnabled);
                _yesNoDeck.Card[0].Alpha = 1.0f;
                _yesNoDeck.Card[1].Alpha = 1.0f;

                _cardholderOptionsBack!.AddEffect(Engine.EFFECT_FADEIN, 0.05f);
                _cardholderOptionsSound!.AddEffect(Engine.EFFECT_FADEIN, 0.05f);
                _cardholderOptionsFullScreen!.AddEffect(Engine.EFFECT_FADEIN, 0.05f);
                _textOptionsBack!.AddEffect(Engine.EFFECT_FADEIN, 0.05f);
                _textSoundOnOff!.AddEffect(Engine.EFFECT_FADEIN, 0.05f);
                _textFullScreenOnOff!.AddEffect(Engine.EFFECT_FADEIN, 0.05f);

                _optionsMenu!.Visible = true;

                // Sound is re-enabled so the option clicks are heard.
                Engine.SoundEnabled = _soundEnabled;

                _gameState = GAME_STATE_OPTIONS;

                break;

            case MAIN_MENU_QUIT:

                Exit();

                break;
        }
    }

    private void InGameMenuOption()
    {
        switch (_menuItemSelected)
        {
            case IN_GAME_MENU_DEAL:

                // A credit pays for abandoning this hand and dealing a new one. With no credits
                // left, the item reads End Game and ends the session.
                if (_creditsCount > 0)
                {
                    _creditsCount--;
                    _textCredits!.AddEffect(Engine.EFFECT_GROWSHRINK, 0.2f);
                    _deck!.PlaySound(Engine.SFX_DEALCARD);
                    NewHand(false);
                }
                else
                {
                    EndGame();
                }

                break;

            case IN_GAME_MENU_UNDO:

                // Undo reverses everything since the last ClearUndo.
                Undo();
                _gameState = GAME_STATE_PLAYING;

                break;

            case IN_GAME_MENU_HINT:

                // Uses the same rules as CardsAvailableToPlay, but instead of returning it pulses
                // every matching card: a partner for Card1, a lone King, or both cards of each
                // 13-pair.
                for (int i = 0; i < 52; i++)
                {
                    if ((_deck!.Card[i].FaceUp) && (_deck.Card[i].Area != AREA_PLAYED))
                    {
                        if ((_deck.Card[i].Area != AREA_WASTE) || (_deck.Card[i] == _deck.CardAtTop(AREA_WASTE)))
                        {
                            if (_card1 is not null)
                            {
                                if ((_deck.Card[i].Value + _card1.Value) == 13)
                                {
                                    _deck.Card[i].AddEffect(Engine.EFFECT_GROWSHRINK, 0.02f);
                                    _card1.AddEffect(Engine.EFFECT_GROWSHRINK, 0.02f);
                                }
                            }
                            else
                            {
                                if (_deck.Card[i].Value == 13)
                                {
                                    _deck.Card[i].AddEffect(Engine.EFFECT_GROWSHRINK, 0.02f);
                                }
                                else
                                {
                                    for (int j = i + 1; j < 52; j++)  // Loop for Card2
                                    {
                                        if (_deck.Card[j].FaceUp && (_deck.Card[j].Area != AREA_PLAYED))
                                        {
                                            if ((_deck.Card[i].Value + _deck.Card[j].Value) == 13)
                                            {
                                                if ((_deck.Card[j].Area != AREA_WASTE) || (_deck.Card[j] == _deck.CardAtTop(AREA_WASTE)))
                                                {
                                                    _deck.Card[i].AddEffect(Engine.EFFECT_GROWSHRINK, 0.02f);
                                                    _deck.Card[j].AddEffect(Engine.EFFECT_GROWSHRINK, 0.02f);
                                                }
                                            }
                                        }
                                    }
                                }
                            }

                            // The top deck card is pulsed as a move whenever the deck area still
                            // has cards and nothing is selected.
                            if ((_deck.CardsInArea(AREA_DECK) > 0) && (_card1 is null))
                            {
                                _deck.CardAtTop(AREA_DECK).AddEffect(Engine.EFFECT_GROWSHRINK, 0.02f);
                            }
                        }
                    }
                }

                _gameState = GAME_STATE_PLAYING;

                break;

            // Other item numbers leave the game in play.
            default:

                _gameState = GAME_STATE_PLAYING;

                break;
        }
    }

    private void OptionsMenuOption()
    {
        switch (_menuItemSelected)
        {
            case OPTIONS_MENU_BACK :

                // Options are saved as soon as the player leaves the screen.
                SaveData();

                for (int i = 14; i >= 0; i--)
                {
                    _optionsDeck!.Card[i].AddEffect(Engine.EFFECT_FADEOUT, 0.05f);
                }
                _yesNoDeck!.Card[0].AddEffect(Engine.EFFECT_FADEOUT, 0.05f);
                _yesNoDeck.Card[1].AddEffect(Engine.EFFECT_FADEOUT, 0.05f);

                _cardholderOptionsBack!.AddEffect(Engine.EFFECT_FADEOUT, 0.05f);
                _cardholderOptionsSound!.AddEffect(Engine.EFFECT_FADEOUT, 0.05f);
                _cardholderOptionsFullScreen!.AddEffect(Engine.EFFECT_FADEOUT, 0.05f);
                _textOptionsBack!.AddEffect(Engine.EFFECT_FADEOUT, 0.05f);
                _textSoundOnOff!.AddEffect(Engine.EFFECT_FADEOUT, 0.05f);
                _textFullScreenOnOff!.AddEffect(Engine.EFFECT_FADEOUT, 0.05f);
                _optionsMenu!.Visible = false;
                _optionsTitle!.AddEffect(Engine.EFFECT_FADEOUT, 0.05f);
                _optionsMessage!.AddEffect(Engine.EFFECT_FADEOUT, 0.05f);

                // The main deck fades back in for the title.
                for (int i = 0; i < 52; i++)
                {
                    _deck!.Card[i].AddEffect(Engine.EFFECT_FADEIN, 0.05f);
                }

                // Zero makes the next title tick 1, which reshuffles and restarts the title deal.
                _screenTimer = 0;

                _mainMenu!.Visible = true;

                _gameState = GAME_STATE_TITLE;

                break;

        }
    }

    /// <summary>
    /// Applies the high-score table and persistent options recovered from
    /// the save data. <see langword="null"/> and empty input are ignored
    /// so the current defaults remain in place.
    /// </summary>
    private void ApplySaveLines(string[] lines)
    {
        if (lines is null || lines.Length == 0)
        {
            return;
        }

        // Parsing exceptions go to LoadData's handler. Any values already assigned stay, and the
        // rest keep their defaults.
        _cardBack = Convert.ToInt32(lines[0], System.Globalization.CultureInfo.InvariantCulture);
        _soundEnabled = lines.Length <= 1 || Convert.ToBoolean(lines[1]);
        _fullScreenEnabled = lines.Length <= 2 || Convert.ToBoolean(lines[2]);

        int lineIndex = 3;
        for (int i = 0; i < 10 && lineIndex + 2 < lines.Length; i++)
        {
            _highScoreName[i]!.Text = lines[lineIndex++];
            _highScoreDate[i]!.Text = lines[lineIndex++];
            _highScore[i]!.Text = lines[lineIndex++];
        }
    }

    /// <summary>
    /// Serializes the high-score table and persistent options as
    /// line-separated text.
    /// </summary>
    private string BuildSaveText()
    {
        // Writes the lines in exactly the order ApplySaveLines reads them.
        System.Text.StringBuilder builder = new();

        builder.AppendLine(_cardBack.ToString(System.Globalization.CultureInfo.InvariantCulture));
        // bool.ToString gives "True" or "False", which Convert.ToBoolean parses back.
        builder.AppendLine(_soundEnabled.ToString());
        builder.AppendLine(_fullScreenEnabled.ToString());

        for (int i = 0; i < 10; i++)
        {
            builder.AppendLine(_highScoreName[i]!.Text);
            builder.AppendLine(_highScoreDate[i]!.Text);
            builder.AppendLine(_highScore[i]!.Text);
        }

        return builder.ToString();
    }

    private void LoadData()
    {
        // A temp file left by an earlier run is removed before decrypting into the same name.
        if (File.Exists(_folderSaveData + "\\Pyramid.tmp"))
        {
            File.Delete(_folderSaveData + "\\Pyramid.tmp");
        }

        if (File.Exists(_folderSaveData + "\\Pyramid.sco"))
        {
            try
            {
                // The encrypted .sco file is decrypted into the .tmp file. If that fails, the
                // defaults stay.
                EncryptDecrypt.DecryptFile(_folderSaveData + "\\Pyramid.sco", _folderSaveData + "\\Pyramid.tmp", DECRYPT_KEY);
            }
            catch (Exception decryptException)
            {
                Console.WriteLine("Could not decrypt Pyramid.sco : " + decryptException.Message);
                return;
            }

            try
            {
                // The plain-text temp file exists only while it is being read, and it is deleted
                // on both success and failure.
                ApplySaveLines(File.ReadAllLines(_folderSaveData + "\\Pyramid.tmp"));
                File.Delete(_folderSaveData + "\\Pyramid.tmp");
            }
            catch (Exception e)
            {
                Console.WriteLine("Read High Scores Exception: " + e.Message);
                try
                {
                    File.Delete(_folderSaveData + "\\Pyramid.tmp");
                }
                catch (Exception ex2)
                {
                    Console.WriteLine("Cannot delete the tmp file: " + ex2.Message);
                }
            }
        }
    }

    /// <summary>
    /// Errors are only logged, so a failed save never interrupts the game.
    /// </summary>
    private void SaveData()
    {
        try
        {
            // Write the serialized save state to the temp file first.
            File.WriteAllText(_folderSaveData + "\\Pyramid.tmp", BuildSaveText());

            // Then encrypt it into the save file.
            if (File.Exists(_folderSaveData + "\\Pyramid.sco"))
            {
                // Any old save is deleted before the new encrypted file is written under the same
                // name.
                File.Delete(_folderSaveData + "\\Pyramid.sco");
            }

            EncryptDecrypt.EncryptFile(_folderSaveData + "\\Pyramid.tmp", _folderSaveData + "\\Pyramid.sco", DECRYPT_KEY);
            // The plain-text copy is removed once the encrypted file is written.
            File.Delete(_folderSaveData + "\\Pyramid.tmp");
        }
        catch (Exception ex)
        {
            Console.WriteLine("Exception: " + ex.Message);
        }
    }

    private void WindowClientSizeChanged(object? sender, EventArgs e)
    {
        // The windowed size is remembered only while windowed, so resizes in full screen do not
        // overwrite it.
        if (_graphics.IsFullScreen is false)
        {
            _windowedWidth = _graphics.GraphicsDevice.Viewport.Width;
            _windowedHeight = _graphics.GraphicsDevice.Viewport.Height;
        }
        // Every size change recomputes the letterbox and scale.
        UpdateRenderMetrics();
    }

    private void ApplyDisplayMode(bool fullScreen)
    {
        if (fullScreen)
        {
            // The current windowed size is stored first so leaving full screen can restore it.
            if (_graphics.IsFullScreen is false)
            {
                _windowedWidth = _graphics.GraphicsDevice.Viewport.Width;
                _windowedHeight = _graphics.GraphicsDevice.Viewport.Height;
            }

            // Full screen uses the desktop's current resolution as the back buffer.
            DisplayMode displayMode = GraphicsAdapter.DefaultAdapter.CurrentDisplayMode;
            _graphics.PreferredBackBufferWidth = displayMode.Width;
            _graphics.PreferredBackBufferHeight = displayMode.Height;
            _graphics.IsFullScreen = true;
        }
        else
        {
            _graphics.IsFullScreen = false;
            _graphics.PreferredBackBufferWidth = _windowedWidth;
            _graphics.PreferredBackBufferHeight = _windowedHeight;
        }

        // ApplyChanges resizes the back buffer. The render metrics are then recomputed from the
        // new viewport.
        _graphics.ApplyChanges();
        UpdateRenderMetrics();
    }

    private void UpdateRenderMetrics()
    {
        int clientWidth = _graphics.GraphicsDevice.Viewport.Width;
        int clientHeight = _graphics.GraphicsDevice.Viewport.Height;

        // A zero-size viewport, as when minimised, keeps the previous metrics and avoids dividing
        // by zero.
        if ((clientWidth <= 0) || (clientHeight <= 0))
        {
            return;
        }

        const float TargetAspectRatio = GRAPHICS_WIDTH / (float)GRAPHICS_HEIGHT;
        float clientAspectRatio = clientWidth / (float)clientHeight;

        int destinationWidth = clientWidth;
        int destinationHeight = clientHeight;

        // Fits 1100:660 (about 1.667) inside the client area. Example: 1920x1080 is wider, so the
        // width becomes round(1080×1.667) = 1800 with 60-pixel bars on each side. 800x600 is
        // taller, so the height becomes 480 with 60-pixel bars above and below.
        if (clientAspectRatio > TargetAspectRatio)
        {
            destinationWidth = (int)MathF.Round(clientHeight * TargetAspectRatio);
        }
        else if (clientAspectRatio < TargetAspectRatio)
        {
            destinationHeight = (int)MathF.Round(clientWidth / TargetAspectRatio);
        }

        int offsetX = (clientWidth - destinationWidth) / 2;
        int offsetY = (clientHeight - destinationHeight) / 2;

        _renderDestination = new Rectangle(offsetX, offsetY, destinationWidth, destinationHeight);
        // Scale is virtual pixels per screen pixel. For 1800x1080 both come to 1100/1800 ≈ 0.611.
        // The engine uses these values and the offsets to map the window to the virtual space.
        Engine.ScreenScaleX = GRAPHICS_WIDTH / (float)destinationWidth;
        Engine.ScreenScaleY = GRAPHICS_HEIGHT / (float)destinationHeight;
        Engine.ScreenOffsetX = offsetX;
        Engine.ScreenOffsetY = offsetY;
        Engine.PresentationWidth = destinationWidth;
        Engine.PresentationHeight = destinationHeight;
        Engine.UiTransform = Matrix.Identity;
    }

    /// <summary>
    /// Divides by the current scale, so results change after every resize. With a scale of 0.611,
    /// VirtualX(550) is 900.
    /// </summary>
    private static int VirtualX(int x) => (int)MathF.Round(x / Engine.ScreenScaleX);
    private static int VirtualY(int y) => (int)MathF.Round(y / Engine.ScreenScaleY);

    /// <summary>
    /// Draw the current frame.
    /// </summary>
    /// <param name="gameTime">Provides a snapshot of timing values.</param>
    protected override void Draw(GameTime gameTime)
    {
        // The first pass renders the background and all components into the fixed-size target,
        // clipped to its 1100x660 area.
        GraphicsDevice.SetRenderTarget(_targetRender);
        GraphicsDevice.Clear(Color.DarkGreen);
        GraphicsDevice.ScissorRectangle = new Rectangle(0, 0, GRAPHICS_WIDTH, GRAPHICS_HEIGHT);

        _spriteBatch!.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.LinearClamp, DepthStencilState.None, Engine.UiRasterizer, null, null);
        Rectangle backgroundDest = new(0, 0, GRAPHICS_WIDTH, GRAPHICS_HEIGHT);
        _spriteBatch.Draw(_background!, backgroundDest, Color.White);
        _spriteBatch.End();

        // Components draw while the render target is still bound, so they share its virtual
        // coordinates.
        base.Draw(gameTime);

        // The second pass clears the real back buffer to black, which shows as the letterbox bars,
        // and stretches the target into _renderDestination with opaque blending.
        GraphicsDevice.SetRenderTarget(null);
        GraphicsDevice.Clear(Color.Black);

        _spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Opaque, SamplerState.LinearClamp, DepthStencilState.None, RasterizerState.CullNone, null, null);
        _spriteBatch.Draw(_targetRender!, _renderDestination, Color.White);
        _spriteBatch.End();
    }

    #endregion

}
