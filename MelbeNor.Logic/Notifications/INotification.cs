/*
 * One notification of a hot-folder run, implemented by the library's caller: Worker updates its
 * text, removes it, asks the user through showMessage and takes its texts from the getRes getters.
 */
using System.Windows;

namespace MelbeNor.Logic.Notifications
{
    public interface INotification
    {
        void update(string text);
        void remove();
        MessageBoxResult showMessage(string heading, string text, MessageBoxButton buttons);

        string getResZpracovavamHf();
        string getResPresunujiSoubory();
        string getResKontrolujiSoubory();
        string getResZruseno();
        string getResGenerujiPdf();
        string getResGenerujiStranky();
        string getResPdfVygenerovano();
        string getResNelzeVygenerovat();
        string getResNenalezenyFotografie();
        string getResChybiNastaveni();
        string getResNepodporovaneSoubory();
        string getResNizkeDpi();
        string getResNevhodnyPS();
        string getResPoskozeneNeboVelke();
        string getResPrejeteSiZpracovat();
    }
}
