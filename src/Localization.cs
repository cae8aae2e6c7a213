/*
 * Serves the game's display strings from a fixed in-memory table that maps each language code to
 * its text keys and strings; the English and Italian entries have the same set of keys. GetText is
 * the only lookup, and it falls back to the key itself when the language or key is missing.
 */
using System.Collections.Generic;
using UnityEngine;

public static class Localization
{
    /// <summary>
    /// To add a language, add another inner dictionary here under its code. Any key left out of
    /// that dictionary appears on screen as the key name.
    /// </summary>
    static Dictionary<string, Dictionary<string, string>> texts = new Dictionary<string, Dictionary<string, string>>()
    {
        ["EN"] = new Dictionary<string, string>()
        {
            { "PLAY_BUTTON", "PACIFY" },
            { "LANGUAGES_BUTTON", "LANGUAGES" },
            { "CREDITS_BUTTON", "CREDITS" },
            { "QUIT_BUTTON", "QUIT" },
            { "BACK_BUTTON", "BACK" },
            { "COLOR_BUTTON", "SELECT YOUR COLOR" },
            { "DONE_BUTTON", "DONE" },
            { "CONTROL_BUTTON", "CONTROL" },
            { "RESTART_BUTTON", "RESTART" },
            { "MENU_BUTTON", "QUIT" },
            { "timeout", "TIME OUT!" },
            { "RENAME", "How do you want to rename your lands?" },
            { "INPUTNAME", "Choose the name of your territories" },
            { "haivinto", "YOU'VE CLAIMED THE MOST LAND. YOU MIGHT CALL THAT A VICTORY..." },
            { "haiperso", "YOUR ADVERSARY CLAIMED MORE TERRITORY THAN YOU. SOME WOULD SAY YOU LOST. MAYBE YOU WERE LOOKING FOR SOMETHING ELSE." },
            { "congratulazioni", "CONGRATULATIONS!" },
            { "grosso", "DON'T YOU FEEL LESS 'GROSSO' NOW?" }
        },

        ["IT"] = new Dictionary<string, string>()
        {
            { "PLAY_BUTTON", "COMBATTI PER LA PACE" },
            { "LANGUAGES_BUTTON", "LINGUE" },
            { "CREDITS_BUTTON", "CREDITI" },
            { "QUIT_BUTTON", "ESCI" },
            { "BACK_BUTTON", "INDIETRO" },
            { "COLOR_BUTTON", "SELEZIONA IL TUO COLORE" },
            { "DONE_BUTTON", "FATTO" },
            { "CONTROL_BUTTON", "CONTROLLA" },
            { "RESTART_BUTTON", "RIAVVIA" },
            { "MENU_BUTTON", "\tESCI" },
            { "timeout", "TIME OUT!" },
            { "RENAME", "Come vuoi battezzare le tue terre?" },
            { "INPUTNAME", "Scegli il nome dei tuoi territori\u200B" },
            { "haivinto", "TI SEI APPROPRIATO DEL MAGGIOR NUMERO DI TERRE. POTRESTI CONSIDERARLA UNA VITTORIA..." },
            { "haiperso", "HAI CONQUISTATO MENO TERRE DEL TUO AVVERSARIO. QUALCUNO DIREBBE CHE HAI PERSO. FORSE AVEVI ALTRO DA CERCARE." },
            { "congratulazioni", "CONGRATULAZIONI!" },
            { "grosso", "NON TI SENTI PIU' GROSSO ORA?" }
        }
    };

    public static string GetText(string key, string lang)
    {
        // Lookups are case-sensitive and ordinal. "PLAY_BUTTON" in "IT" gives "COMBATTI PER LA
        // PACE", while "it" or "FR" misses and returns "PLAY_BUTTON". A null key or language makes
        // ContainsKey throw.
        if (texts.ContainsKey(lang) && texts[lang].ContainsKey(key))
            return texts[lang][key];
        return key;
    }
}
