namespace SymeNix.SyncManager.GlicemyExport
{
    /// <summary>
    /// Un centro con il suo codice AMD; la griglia di CenterAmdNames modifica CodiceAMD.
    /// </summary>
    public class CentroAMD
    {
        public string Descrizione { get; set; }

        public string CodiceAMD { get; set; }
    }
}
