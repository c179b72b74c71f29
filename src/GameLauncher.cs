/*
 * Entry point: creates the game, runs its loop, and disposes it on exit.
 */
using IceSkater;

class Program {
    static void Main(string[] args) {
        using (var game = new GameControl()) game.Run();
    }
}
