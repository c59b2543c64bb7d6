// The start: one action of the player a line on standard input, as the README says.
using System;

BusScene.Load();
for (string line; (line = Console.ReadLine()) != null;)
    BusScene.Perform(line);
