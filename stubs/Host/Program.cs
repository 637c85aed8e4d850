// Stand-in for the game's console: one line of standard input at a time.
using System;
using Host;

Game.Start();
string line;
while ((line = Console.ReadLine()) != null)
{
    Console.WriteLine("> " + line);
    try { Game.Run(line); }
    catch (Exception e) { Console.WriteLine("error: " + e.Message); }
}
