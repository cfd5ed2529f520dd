// Creates the game, runs its loop until the game exits, and disposes it at the end.
using var game = new PyramidSolitaire.Game1();
game.Run();
