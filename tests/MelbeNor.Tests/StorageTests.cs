/*
 * Saves a user and settings to disk and reads them back through User, StaticStorage,
 * EncryptedUserStorage and Settings. The cases check the saved fields, the start-time check,
 * logout, a damaged user file, the settings backup and output-profile keys. StoredUser saves a
 * logged-in user whose last start was a day ago, and the cases that need it reload it with
 * refreshUser.
 */
using System;
using System.IO;
using MelbeNor.Logic.Helpers;
using MelbeNor.Logic.Models;
using MelbeNor.Logic.Settings.Data;
using Xunit;

namespace MelbeNor.Tests
{
    /// <summary>
    /// The user and settings are stored under the scratch HOME that build-and-test.sh sets.
    /// </summary>
    public class StorageTests
    {
        private static User StoredUser()
        {
            User user = new User();
            user.Exists = true;
            user.Name = "Jana";
            user.Surname = "Nováková";
            user.Email = "jana@example.com";
            user.Subscription = true;
            user.Password = "secret";
            user.lastAppStart = DateTime.Now.AddDays(-1);
            user.Save();
            return user;
        }

        [Fact]
        public void SavedUserLoadsAgainWithItsFields()
        {
            DateTime before = DateTime.Now;
            StoredUser();

            // Loading the user sets StaticStorage.loggedUser and User.current to one and the same
            // object.
            StaticStorage.refreshUser();

            User loaded = StaticStorage.loggedUser;
            Assert.Same(User.current, loaded);
            Assert.True(loaded.Exists);
            Assert.Equal("Jana", loaded.Name);
            Assert.Equal("Nováková", loaded.Surname);
            Assert.Equal("jana@example.com", loaded.Email);
            Assert.True(loaded.Subscription);
            Assert.Equal("secret", loaded.Password);
            Assert.False(loaded.license.licenseValid);
            // The saved start was a day ago, yet the loaded value is no earlier than the test's
            // own start, so loading records a new start.
            Assert.True(loaded.lastAppStart >= before);
        }

        [Fact]
        public void StartEarlierThanTheLastOneClearsThePasswordAndRecordsTheNewStart()
        {
            User user = StoredUser();
            // A last start in the future cannot have happened, so checkDataIntegrity clears the
            // password, marks the user as not existing and sets the start to no later than now.
            user.lastAppStart = DateTime.Now.AddDays(1);

            user.checkDataIntegrity();

            Assert.Equal("", user.Password);
            Assert.False(user.Exists);
            Assert.True(user.lastAppStart <= DateTime.Now);
        }

        [Fact]
        public void LogoutRemovesTheStoredUserAndADamagedFileLoadsAsABlankUser()
        {
            StoredUser();
            StaticStorage.refreshUser();

            // Logout reports success, removes the stored user file and leaves a blank current
            // user.
            Assert.True(User.current.Logout());

            Assert.Null(EncryptedUserStorage.LoadFile("user"));
            Assert.False(User.current.Exists);
            Assert.Null(User.current.Name);

            StoredUser();
            // Overwriting the stored file with plain text makes it unreadable. LoadFile then
            // returns null, and refreshUser falls back to a blank user without throwing.
            File.WriteAllText(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Photopose", "user"), "damaged");
            Assert.Null(EncryptedUserStorage.LoadFile("user"));
            User.refreshUser();
            Assert.False(User.current.Exists);
            Assert.Null(User.current.Name);
        }

        [Fact]
        public void SettingsBackupRestoresOutputsAndHotFoldersUnderTheirKeys()
        {
            Settings settings = new Settings();
            Output output = new Output();
            output.name = "Shop";
            string guid = settings.AddOutput(output);
            Hotfolder hotfolder = new Hotfolder();
            hotfolder.name = "Orders";
            hotfolder.inputFolder = "in";
            hotfolder.outputFolder = "out";
            hotfolder.outputSettingsGuid = guid;
            settings.hotfolders.Add(hotfolder);
            string backup = Path.Combine(TestFiles.NewFolder(), "settings.json");

            settings.SaveToBackup(backup);
            Settings restored = new Settings();
            // The restored Settings takes its profiles and hot folders from the backup file. The
            // profile keeps its key and its default 10x15cm print size, and the hot folder still
            // points at that key.
            restored.UpdateFromBackup(backup);

            Assert.Equal(new[] { guid }, restored.outputs.Keys);
            Assert.Equal("Shop", restored.outputs[guid].name);
            Assert.Equal("10x15cm", restored.outputs[guid].photoFormat.name);
            Assert.Equal(guid, Assert.Single(restored.hotfolders).outputSettingsGuid);
            Assert.Equal("in", restored.hotfolders[0].inputFolder);
            // After the round trip the encrypted settings store also holds the key.
            Assert.Contains(guid, EncryptedUserStorage.LoadFile("settings"));
        }

        [Fact]
        public void EqualProfilesGetTwoKeysAndAreFoundAndRemovedByReference()
        {
            Settings settings = new Settings();
            Output first = new Output(), second = new Output();

            string firstGuid = settings.AddOutput(first);
            string secondGuid = settings.AddOutput(second);

            // Two equal default profiles still get separate keys.
            Assert.NotEqual(firstGuid, secondGuid);
            Assert.Equal(secondGuid, settings.GetOuptutGuid(second));
            // Lookup works by reference: once the second profile is removed it has no key, while
            // the equal first profile keeps its own.
            settings.RemoveOutput(secondGuid);
            Assert.Null(settings.GetOuptutGuid(second));
            Assert.Equal(firstGuid, settings.GetOuptutGuid(first));
        }
    }
}
