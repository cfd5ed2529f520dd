/*
 * Checks the rules the game's jobs rest on: credits for reaching a score, which cards may be
 * chosen, how a deck finds covering and top cards, how undo replays its steps, and how save lines,
 * encryption and text entry behave. Most tests drive the shared running game through the fixture.
 * The deck and undo tests instead build a small separate Deck inside Invoke and step it by hand.
 * Tests that touch the save file, the options or the names put them back in finally.
 */
using System;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;
using PlayingCardEngine;
using Xunit;
using static PyramidSolitaire.Tests.GameFixture;

namespace PyramidSolitaire.Tests;

/// <summary>
/// The rules that the jobs rest on.
/// </summary>
[Collection("Game")]
public class RuleTests(GameFixture game)
{
    [Fact]
    public void ExtraCreditIsPaidOnceWhenTheHandScoreReachesThirty()
    {
        game.NewHand();
        game.Arrange(13, 6, 7, 5, 8);

        // Starting at 29, a king makes 30 and pays one credit, leaving 3.
        game.Set("_scoreCount", 29);
        game.ClickBottom(0);
        game.WaitIdle();
        Assert.Equal((30, 3), (game.Get<int>("_scoreCount"), game.Get<int>("_creditsCount")));

        // From 29 again, a pair jumps to 31 and still pays, so passing 30 counts as well as
        // landing on it.
        game.Set("_scoreCount", 29);
        game.ClickBottom(1);
        game.ClickBottom(2);
        game.WaitIdle();
        Assert.Equal((31, 4), (game.Get<int>("_scoreCount"), game.Get<int>("_creditsCount")));

        // From 30, the pair reaches 32 without a credit, because the score was already at 30
        // before the play.
        game.Set("_scoreCount", 30);
        game.ClickBottom(3);
        game.ClickBottom(4);
        game.WaitIdle();
        Assert.Equal((32, 4), (game.Get<int>("_scoreCount"), game.Get<int>("_creditsCount")));
    }

    [Fact]
    public void OnlyTheWasteTopPlaysAndNeverWithAnotherWasteCard()
    {
        // Two draws put two cards in the waste, and the later one, waste[1], is on top.
        game.NewHand();
        game.Click(1010, 115);
        game.WaitIdle();
        game.Click(1010, 115);
        game.WaitIdle();
        (Card top, Card under) = game.Invoke(() =>
        {
            Card[] waste = game.Deck.Card.Where(card => card.Area == WASTE).ToArray();
            waste[1].Value = 6;
            waste[0].Value = 7;
            game.Pyramid(6, 0).Value = 7;
            return (waste[1], waste[0]);
        });

        // The first click takes the top 6 as Card 1. The second click reaches the 7 beneath it,
        // which stays in the waste even though 6 + 7 = 13, so no Card 2 is chosen.
        game.Click(750, 115);
        game.WaitIdle();
        Assert.Equal(CARD1, top.Area);
        game.Click(750, 115);
        game.WaitIdle();
        Assert.Equal(WASTE, under.Area);
        Assert.Null(game.Get<Card>("_card2"));

        // The held 6 then pairs with the pyramid's 7, leaving one card in the waste.
        game.ClickBottom(0);
        game.WaitIdle();
        Assert.Equal(PLAYED, top.Area);
        Assert.Equal(1, game.Get<int>("_wasteCount"));
    }

    [Fact]
    public void CardCoveredFindsOnlyLaterOverlappingCardsAndCardAtTopTheLastInItsArea()
    {
        game.Invoke(() =>
        {
            // Uses a separate five-card deck, so the shared game's cards are untouched.
            Deck deck = new(game.Game, game.Game.Content);
            for (int i = 0; i < 5; i++)
                deck.AddCard(i, 0);
            Card[] card = deck.Card;
            // Card 1 lies in the pyramid; card 0 overlaps it but comes before it, card 2 covers it
            // from a row down, card 3 lies beside it and card 4 two rows down.
            card[0].PositionCard(390, 117, 2);
            card[2].PositionCard(510, 117, 2);
            card[3].PositionCard(570, 50, 2);
            card[4].PositionCard(450, 184, 2);
            card[1].PositionCard(450, 50, 2);

            // Card 2 comes later and overlaps card 1, so it covers it. Once card 2 is moving it is
            // skipped and nothing covers card 1. Card 1, later than card 0, covers card 0.
            Assert.Same(card[2], deck.CardCovered(card[1]));
            card[2].Moving = true;
            Assert.Null(deck.CardCovered(card[1]));
            Assert.Same(card[1], deck.CardCovered(card[0]));

            // With cards 0 and 3 both in area 6, CardAtTop returns card 3, the later of the two in
            // deck order.
            card[0].Area = 6;
            card[3].Area = 6;
            Assert.Same(card[3], deck.CardAtTop(6));
        });
    }

    [Fact]
    public void UndoReplaysTheLastStepFirstAndTheNextOnceCardsStop()
    {
        game.Invoke(() =>
        {
            Deck deck = new(game.Game, game.Game.Content);
            deck.AddCard(0, 0);
            deck.AddCard(1, 0);
            Card first = deck.Card[0], second = deck.Card[1];
            // Each update is a sixtieth of a second. Settle runs at most 600 of them, ten seconds
            // of game time, while an undo is running or cards are moving or turning.
            GameTime frame = new(TimeSpan.Zero, TimeSpan.FromSeconds(1 / 60.0));
            void Settle()
            {
                for (int i = 0; i < 600 && (deck.Undoing || deck.CardsMoving() || second.Turning); i++)
                    deck.Update(frame);
            }

            // A pair as the game records it: step 1 takes both to Card 1 and Card 2, turning the
            // second, and step 2 plays the first.
            first.PositionCard(100, 100, 2);
            second.PositionCard(200, 100, 2);
            // Both cards are recorded under step 1 before they move to areas 3 and 4, and the
            // first is recorded under step 2 before it goes to area 7.
            deck.CreateUndo(1, first);
            deck.CreateUndo(1, second);
            deck.MoveCard(first, 880, 250, 3, 10);
            deck.MoveCard(second, 1010, 250, 4, 10);
            second.TurnCard();
            Settle();
            deck.CreateUndo(2, first);
            deck.MoveCard(first, 1010, 450, 7, 10);
            Settle();

            // Undo starts with step 2. After one update the first card is in area 3 heading for
            // 880, 250. The second card is still in area 4 after the next update, because step 1
            // waits until the first card stops.
            deck.Undo();
            deck.Update(frame);
            Assert.Equal((3, new Vector2(880, 250)), (first.Area, first.Destination));
            deck.Update(frame);
            Assert.Equal(4, second.Area);

            // Once everything settles, step 1 has put both cards back in area 2 at their first
            // places, with the second card face down again.
            Settle();
            Assert.Equal((2, new Vector2(100, 100)), (first.Area, first.Position));
            Assert.Equal((2, new Vector2(200, 100), false), (second.Area, second.Position, second.FaceUp));
        });
    }

    [Fact]
    public void WithAFirstCardChosenOnlyItsPartnerCountsAsPlayable()
    {
        game.NewHand();
        // The bottom row is a 6 followed by 2s, the stock is a 2, the 6 is chosen and the deck is
        // empty. With no 7 in play nothing counts as playable; turning the next card into a 7
        // gives the 6 its partner.
        game.Arrange(6, 2, 2, 2, 2, 2, 2);
        game.Invoke(() => game.Read<Card>("_stock").Value = 2);
        game.ClickBottom(0);
        game.WaitIdle();
        game.Set("_deckCount", 0);

        Assert.False((bool)game.Call("CardsAvailableToPlay")!);
        game.Invoke(() => game.Pyramid(6, 1).Value = 7);
        Assert.True((bool)game.Call("CardsAvailableToPlay")!);
    }

    [Fact]
    public void SaveLinesFillWhatTheyHoldAndABadOptionLineStopsTheRead()
    {
        string[] fields = ["_cardBack", "_soundEnabled", "_fullScreenEnabled"];
        object[] kept = fields.Select(field => game.Get<object>(field)).ToArray();
        string[] names = game.Invoke(() => game.Read<ScreenText[]>("_highScoreName").Select(name => name.Text).ToArray());
        byte[] saved = File.ReadAllBytes(game.SaveFile);
        object[] Options() => fields.Select(field => game.Get<object>(field)).ToArray();
        string Name(int i) => game.Invoke(() => game.Read<ScreenText[]>("_highScoreName")[i].Text);
        try
        {
            // Two lines set only the back and sound, so full screen and the high-score names keep
            // their values.
            game.Call("ApplySaveLines", [new[] { "4", "False" }]);
            Assert.Equal(new object[] { 4, false, true }, Options());
            Assert.Equal(names[0], Name(0));

            // Entries come in threes of name, date and score. The complete first entry fills slot
            // 0, while the second lacks its score and leaves slot 1 unchanged.
            game.Call("ApplySaveLines", [new[] { "1", "True", "True", "ONE", "date", "5", "TWO", "date" }]);
            Assert.Equal(new object[] { 1, true, true }, Options());
            Assert.Equal(("ONE", names[1]), (Name(0), Name(1)));

            // The sound line here is not a boolean. The back 2 before it is applied and the read
            // stops there, so sound, full screen and the names keep their earlier values.
            game.WriteSave("2", "maybe", "False", "BAD", "date", "9");
            game.Call("LoadData");
            Assert.Equal(new object[] { 2, true, true }, Options());
            Assert.Equal("ONE", Name(0));
        }
        finally
        {
            // Restores the file, the three options and all 10 names.
            File.WriteAllBytes(game.SaveFile, saved);
            for (int i = 0; i < fields.Length; i++)
                game.Set(fields[i], kept[i]);
            game.Invoke(() =>
            {
                for (int i = 0; i < 10; i++)
                    game.Read<ScreenText[]>("_highScoreName")[i].Text = names[i];
            });
        }
    }

    [Fact]
    public void EncryptDecryptRoundTripsWithAGeneratedKey()
    {
        string folder = Directory.CreateTempSubdirectory("pyramid").FullName;
        string plain = Path.Combine(folder, "plain"), secret = Path.Combine(folder, "secret"), back = Path.Combine(folder, "back");
        // The bytes after the text are not UTF-8, and still come back unchanged.
        File.WriteAllBytes(plain, [.. "3\nTrue\nANNE\n120\n"u8, 0xC3, 0x28, 0xFF]);
        // The encrypted file must differ from the plain one and decrypt back to it byte for byte.
        string key = EncryptDecrypt.GenerateKey();

        EncryptDecrypt.EncryptFile(plain, secret, key);
        Assert.NotEqual(File.ReadAllBytes(plain), File.ReadAllBytes(secret));
        EncryptDecrypt.DecryptFile(secret, back, key);
        Assert.Equal(File.ReadAllBytes(plain), File.ReadAllBytes(back));
        // A generated key keeps its bytes above 127 instead of turning them all into '?'.
        Assert.Contains(Enumerable.Range(0, 20).SelectMany(_ => EncryptDecrypt.GenerateKey()), c => c > 127);
    }

    [Fact]
    public void TextEditStopsAtItsLimitButStillTakesBackspaceAndEnter()
    {
        // The edit starts one character short of its 15-character limit.
        TextEdit edit = new() { UserText = "ABCDEFGHIJKLMN" };
        ScreenText text = new();
        int entered = 0;
        // Like the game, GetInput is no longer called once Enter has been taken.
        game.EachFrame = () => entered += entered == 0 ? edit.GetInput(text, 15) : 0;
        try
        {
            // The x fills the last place and the y is dropped; letters are stored in upper case.
            game.Press("x", "y");
            Assert.Equal("ABCDEFGHIJKLMNX", game.Invoke(() => edit.UserText));
            // BackSpace and z still work at the limit, Return is counted once, and the screen text
            // ends up showing the same string.
            game.Press("BackSpace", "z", "Return");
            Assert.Equal(("ABCDEFGHIJKLMNZ", "ABCDEFGHIJKLMNZ", 1), game.Invoke(() => (edit.UserText, text.Text, entered)));
        }
        finally
        {
            // Clears the hook so GetInput is not called after this test.
            game.EachFrame = null;
        }
    }
}
