// Starts the game as Unity would: loads the scene, runs the frames (the first calls
// GameManager.Start) and plays the commands typed on standard input, one a line, until quit.
using System;

Scene scene = new Scene();
Console.Write(scene.Run(""));
string line;
while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
{
    Console.WriteLine("> " + line);
    Console.Write(scene.Run(line));
}
