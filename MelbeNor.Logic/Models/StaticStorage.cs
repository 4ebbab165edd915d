/*
 * Keeps process-wide state that other code reads directly: the signed-in user and the settings.
 * Init copies both from their lazily loaded current properties, so it must run before anything
 * reads them.
 */


namespace MelbeNor.Logic.Models
{
    public static class StaticStorage
    {
        public static User loggedUser;
        public static bool photoPositionMove = true;
        public static Settings.Data.Settings settings;

        private static string _currentVersion;
        public static string currentVersion {
            get { return _currentVersion; }
            set { _currentVersion = value; }
        }
        public static void Init()
        {
            loggedUser = User.current;
            settings = MelbeNor.Logic.Settings.Data.Settings.current;
        }

        /// <summary>
        /// Clearing the cache first makes User.current load again from encrypted storage instead of
        /// returning the old instance.
        /// </summary>
        public static void refreshUser()
        {
            User.refreshUser();
            loggedUser = User.current;
        }
    }
}
