/*
 * The library's caller in its smallest form: restores the settings from a backup file when one is
 * given, loads the user and settings, starts the hot folders with console notifications and runs
 * until Enter is pressed. Start: MelbeNor.Example.exe [settings backup]
 */
using System;
using MelbeNor.Logic.HotFolders;
using MelbeNor.Logic.Models;

namespace MelbeNor.Example
{
    static class Program
    {
        static void Main(string[] args)
        {
            if (args.Length > 0)
            {
                MelbeNor.Logic.Settings.Data.Settings.current.UpdateFromBackup(args[0]);
            }
            StaticStorage.Init();
            Hotfolders.Start(new ConsoleNotifications());
            Console.WriteLine("Watching the hot folders; press Enter to stop.");
            // This thread is the only reader of the console: while a notification asks, lines go
            // to it; otherwise a line ends the program.
            while (true)
            {
                string line = Console.ReadLine();
                if (!ConsoleNotification.Answer(line))
                {
                    return;
                }
            }
        }
    }
}
