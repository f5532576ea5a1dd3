// STAND-IN, not this project's code: the host suite's common module "Generale", which reads the
// suite's ETCS.ini and Dbserver.dat. Only the members GlicemyExport calls are here.
// DecodificaPassword does NOT decode: the suite keeps that password hidden and its encoding is not
// reproduced, so the stored text is handed back unchanged.
using System;
using System.IO;

/// <summary>
/// Funzioni comuni della suite: cartelle di sistema e lettura dei file INI.
/// </summary>
public static class Generale
{
    /// <summary>
    /// La cartella del profilo dell'utente, "" quando non ce n'è una.
    /// </summary>
    public static string GetUserProfileDir()
    {
        return Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
    }

    /// <summary>
    /// La cartella di Windows.
    /// </summary>
    public static string GetWindowsDir()
    {
        return Environment.GetFolderPath(Environment.SpecialFolder.Windows);
    }

    /// <summary>
    /// Il valore di "Chiave=" nella sezione [Sezione] del file INI; Default quando mancano il file,
    /// la sezione o la chiave. Sezioni e chiavi non distinguono maiuscole e minuscole.
    /// </summary>
    public static string LeggiIni(string Sezione, string Chiave, string Default, string FileIni)
    {
        if (!File.Exists(FileIni))
            return Default;

        bool inSezione = false;
        foreach (string riga in File.ReadAllLines(FileIni))
        {
            string testo = riga.Trim();
            if (testo.StartsWith("[") && testo.EndsWith("]"))
            {
                inSezione = string.Equals(testo.Substring(1, testo.Length - 2).Trim(), Sezione, StringComparison.OrdinalIgnoreCase);
                continue;
            }

            int uguale = testo.IndexOf('=');
            if (inSezione && uguale > 0 && string.Equals(testo.Substring(0, uguale).Trim(), Chiave, StringComparison.OrdinalIgnoreCase))
                return testo.Substring(uguale + 1).Trim();
        }
        return Default;
    }

    /// <summary>
    /// Stand-in: restituisce il testo memorizzato così com'è (nessuna decodifica).
    /// </summary>
    public static string DecodificaPassword(string Password)
    {
        return Password;
    }
}
