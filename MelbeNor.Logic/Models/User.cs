/*
 * Holds the signed-in user, saved as JSON and encrypted through EncryptedUserStorage under the
 * name "user". The static current property loads it once and then caches it, and refreshUser drops
 * that cache. Every successful load runs checkDataIntegrity, which stamps the start time and
 * writes the file back.
 */
using System;
using System.Web.Script.Serialization;
using MelbeNor.Logic.Helpers;

namespace MelbeNor.Logic.Models
{
    public class User
    {
        public virtual bool Exists { get; set; }

        public virtual string Name { get; set; }

        public virtual string Surname { get; set; }

        public virtual string Email { get; set; }

        public virtual bool Subscription { get; set; }

        public virtual string Password { get; set; }

        public License license = new License();

        public virtual DateTime lastAppStart { get; set; }

        private static User _current = null;

        public static User current
        {
            get 
            {
                if (_current == null)
                {
                    _current = User.Load();
                }

                return _current;
            }
        }

        private static User Load()
        {
            var json = EncryptedUserStorage.LoadFile("user");

            User user;
            if (json != null)
            {
                user = new JavaScriptSerializer().Deserialize<User>(json);
            }
            else
            {
                // LoadFile returns null for a missing or undecryptable file, so the result is a
                // blank user marked as not existing, with no integrity check and no save.
                user = new User();
                user.Exists = false;
                return user;
            }
            user.checkDataIntegrity();
            return user;

        }

        public virtual bool Save()
        {
            var serialized = new JavaScriptSerializer().Serialize(this);
            EncryptedUserStorage.SaveFile("user", serialized);

            return true;
        }

        public virtual bool Logout()
        {
            // The cache now holds a blank user whose Exists is false, so current keeps returning
            // it until refreshUser clears the cache.
            _current = new User();
            return EncryptedUserStorage.RemoveFile("user");
        }


        /// <summary>
        /// Ověři, že se čas nemanipuloval. Jestli ano, odhlaš uživatele.
        /// </summary>
        public virtual void checkDataIntegrity()
        {
            // If the clock is not later than the recorded last start, the password is cleared and
            // the user is marked as not existing. In both cases the current time is recorded and
            // saved.
            if (DateTime.Now <= lastAppStart)
            {
                Password = "";
                Exists = false;
            }

            lastAppStart = DateTime.Now;
            Save();
        }

        /// <summary>
        /// Smazat nebo updatovat _current, při příštím čtení proměnné
        /// se naplní znovu aktuálními daty
        /// </summary>
        public static void refreshUser()
        {
            User._current = null;
        }

    }
}
