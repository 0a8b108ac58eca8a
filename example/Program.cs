// The start: the plugins of this folder loaded as the mod loader does, then the player's commands
// from standard input played in a session of the game.
using System;

Game.Load(AppContext.BaseDirectory, Console.Out);
if (Game.survivorDef == null)
    Console.WriteLine("No loaded content pack holds a survivor (is pykeassetbundle beside Pyke.dll?)");
else
    new Game(Console.Out).Run(Console.In);
