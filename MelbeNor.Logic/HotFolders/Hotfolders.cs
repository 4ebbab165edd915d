/*
 * Starts one Watcher per configured hotfolder from StaticStorage.settings and keeps them in a
 * static list. restart stops them all and starts a fresh set from the current settings, reusing
 * the notifications sink saved by Start, so Start must run first.
 */
using System.Collections.Generic;
using MelbeNor.Logic.Models;
using MelbeNor.Logic.Notifications;

namespace MelbeNor.Logic.HotFolders
{
    public class Hotfolders
    {
        static List<Watcher> watchers = new List<Watcher>();
        static INotifications notifications;

        public static void Start(INotifications not)
        {
            notifications = not;
            foreach(var hotfolder in StaticStorage.settings.hotfolders)
            {
                var w = new Watcher(hotfolder, notifications);
                w.StartWatching();
                watchers.Add(w);
            }
        }
        public static void restart()
        {
            foreach (var w in watchers)
            {
                w.endWatching();
            }
            watchers.Clear();
            Hotfolders.Start(notifications);
        }
    }
}
