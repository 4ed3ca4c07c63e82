using System;
using UnityEngine;

namespace Player
{
    /// <summary>
    /// Plays the game on the engine stand-in: prints the screen, then reads one command a line (a
    /// number clicks that button; esc, swipe up/down/left/right, type TEXT, quit).
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            var scene = new Scene();
            scene.Start();
            string command;
            while (!Application.quitRequested)
            {
                Console.WriteLine(scene.Screen());
                Console.WriteLine("----");
                command = Console.ReadLine();
                if (command == null)
                {
                    break;
                }
                scene.Command(command.Trim());
            }
            scene.Quit();
        }
    }
}
