// The example host's entry: boots the game, then hands each line of standard input to the game's console.
using Corvette.Example;
using UnityEngine;

Host.Boot(args.Length > 0 ? args[0] : null);
Frame.Run(50);
string line;
while ((line = System.Console.In.ReadLine()) != null)
{
    global::Console.instance.TryRunCommand(line);
    Frame.Run(50);
}
// Ten seconds more, for what the last line started to end (an invasion's ships come 0.6 s apart).
Frame.Run(500);
