/*
 * Console implementations of the notifications that the hot folders report through: each update
 * is written as a line, and a question is answered with y or n on the console.
 */
using System;
using System.Collections.Concurrent;
using System.Windows;
using MelbeNor.Logic.Notifications;

namespace MelbeNor.Example
{
    /// <summary>
    /// CreateNotification ignores its text and returns a new instance on each call; every instance
    /// shares the static fields below.
    /// </summary>
    class ConsoleNotifications : INotifications
    {
        public INotification CreateNotification(string text)
        {
            return new ConsoleNotification();
        }
    }

    class ConsoleNotification : INotification
    {
        /// <summary>
        /// Questions from hot folders running at the same time queue on this lock, so only one of
        /// them takes answers from the console at a time.
        /// </summary>
        private static readonly object asking = new object();
        /// <summary>
        /// Carries lines from the thread that reads the console (Program.Main) to the thread asking
        /// a question; Take blocks until a line arrives.
        /// </summary>
        private static readonly BlockingCollection<string> answers = new BlockingCollection<string>();
        /// <summary>
        /// Volatile because Answer reads it on another thread; lines typed while it is false are
        /// refused, and Program.Main then ends.
        /// </summary>
        private static volatile bool waiting;

        /// <summary>
        /// Hands a console line to the question being asked; returns false when none is.
        /// </summary>
        public static bool Answer(string line)
        {
            // ReadLine gives null at the end of input, which is also refused.
            if (!waiting || line == null)
            {
                return false;
            }
            answers.Add(line);
            return true;
        }

        public void update(string text)
        {
            Console.WriteLine(text);
        }

        /// <summary>
        /// Nothing to remove, because lines already written stay on the console.
        /// </summary>
        public void remove()
        {
        }

        public MessageBoxResult showMessage(string heading, string text, MessageBoxButton buttons)
        {
            lock (asking)
            {
                Console.WriteLine(heading);
                Console.WriteLine(text);
                // The buttons argument is ignored and the result is always Yes or No. The answer
                // is trimmed and lower-cased, so " Y " counts as yes, and any other answer prompts
                // again.
                while (true)
                {
                    Console.Write("y/n: ");
                    waiting = true;
                    string answer = answers.Take().Trim().ToLower();
                    waiting = false;
                    if (answer == "y" || answer == "n")
                    {
                        return answer == "y" ? MessageBoxResult.Yes : MessageBoxResult.No;
                    }
                }
            }
        }

        /// <summary>
        /// Each getter returns fixed English text.
        /// </summary>
        public string getResZpracovavamHf() { return "Processing hot folder"; }
        public string getResPresunujiSoubory() { return "moving files"; }
        public string getResKontrolujiSoubory() { return "checking files"; }
        public string getResZruseno() { return "cancelled"; }
        public string getResGenerujiPdf() { return "generating PDF"; }
        public string getResGenerujiStranky() { return "generating pages"; }
        public string getResPdfVygenerovano() { return "PDF generated"; }
        public string getResNelzeVygenerovat() { return "could not generate the PDF"; }
        public string getResNenalezenyFotografie() { return "no photos found"; }
        public string getResChybiNastaveni() { return "has no output settings"; }
        public string getResNepodporovaneSoubory() { return "Unsupported files"; }
        public string getResNizkeDpi() { return "Low DPI"; }
        public string getResNevhodnyPS() { return "Unsuitable print size"; }
        public string getResPoskozeneNeboVelke() { return "Damaged or too large"; }
        public string getResPrejeteSiZpracovat() { return "Do you want to process them?"; }
    }
}
