/*
 * Exports a center's patient, meal-schedule and glycemia data from a SQL Server or Oracle database
 * to an XML file, and turns such XML files into CSV. Login_Click reads the connection string,
 * which is built from an ini file and Dbserver.dat on first use and also sets m_DbType, then
 * checks the credentials and fills the center list. Export_Click copies the chosen center and
 * dates into fields and starts a worker thread running StartExport, which calls GetFromDb, asks
 * for a target file on the UI thread and runs ExportToFile, sending every UI change through
 * Dispatcher.Invoke. Convert_Click needs no login: it reads an exported XML back and writes one
 * CSV row per glycemia reading.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using System.Xml;
using SymeNix.SyncManager.MSMCommon.DataAccess;
using SymeNix.SyncManager.StudioService.Data;
using Microsoft.Win32;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Data.OracleClient;

namespace SymeNix.SyncManager.GlicemyExport
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Dependency property behind Version, so the window's markup can bind to the version text
        /// set in the constructor.
        /// </summary>
        public static readonly DependencyProperty VersionProperty =
            DependencyProperty.Register("Version", typeof(string), typeof(MainWindow));

        /// <summary>
        /// Lazily built and cached: the first read calls CreaStringaConnessioneET_TipoDb, which
        /// also sets m_DbType, so m_DbType is only meaningful after this getter has run at least
        /// once.
        /// </summary>
        private string ConnectionString
        {
            get
            {
                try
                {
                    // An empty cache means not yet built; once built, later reads return the
                    // cached string without touching the ini or Dbserver.dat again.
                    if (string.IsNullOrEmpty(m_ConnectionString))
                    {
                        m_ConnectionString = CreaStringaConnessioneET_TipoDb();
                    }
                    return m_ConnectionString;
                }
                catch (Exception)
                {
                    // Any failure while reading the ini, opening Dbserver.dat or parsing its
                    // numbers ends up here; the original exception is replaced by this generic
                    // message and is not attached as inner exception.
                    throw new Exception("Errore durante la lettura della stringa di connessione al database");
                }
            }
        }
        /// <summary>
        /// Empty string marks "not computed yet" for the ConnectionString getter.
        /// </summary>
        private string m_ConnectionString = string.Empty;

        public string Version
        {
            get { return (string)GetValue(VersionProperty); }
            set { SetValue(VersionProperty, value); }
        }
        
        /// <summary>
        /// Default range is the last year up to today; Export_Click overwrites both with the date
        /// pickers before each export.
        /// </summary>
        private DateTime m_FromDate = DateTime.Today.AddYears(-1);
        private DateTime m_ToDate =  DateTime.Today;
        int m_DbType = 0;
        /// <summary>
        /// Center id passed to the extraction; Login_Click offers -1 for the "all centers" entry,
        /// and Export_Click copies the combo's selected key here.
        /// </summary>
        int m_Center = 0;

        public MainWindow()
        {
            InitializeComponent();

            Version = string.Format("ver. {0}", Assembly.GetExecutingAssembly().GetName().Version.ToString(4));

            try
            {
                // Pickers start on the same one-year range as the field defaults; any failure here
                // is shown and the window closes.
                txtFromDate.SelectedDate = DateTime.Now.Date.AddYears(-1);
                txtToDate.SelectedDate = DateTime.Now.Date;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), Title, MessageBoxButton.OK, MessageBoxImage.Error);
                Close();
            }
        }

        /// <summary>
        /// Shared with the worker: studioEngine is rebuilt on every GetFromDb call, exportThread is
        /// the running export, and isThreadRunning lets This_Closing know whether to abort it.
        /// </summary>
        StudioEngine studioEngine;
        Thread exportThread;
        /// <summary>
        /// Set and cleared only by StartExport on the worker thread, and read by This_Closing on
        /// the UI thread.
        /// </summary>
        bool isThreadRunning = false;


        /// <summary>
        /// Runs on the export thread. It picks the SQL dialect by m_DbType, registers four named
        /// queries on a new StudioEngine, extracts the data for m_Center and the date range, then
        /// fills in missing AMD codes on the UI thread before returning the result. It tests
        /// m_DbType before touching ConnectionString, so it relies on the connection string having
        /// been read already, as Login_Click does.
        /// </summary>
        private CenterData GetFromDb()
        {
            try
            {
                studioEngine = null;

                // Both branches define the same four queries with the same column aliases; they
                // differ only in parameter prefix (@ versus :), COALESCE versus NVL, YEAR versus
                // EXTRACT and the quoting of the Date alias.
                if (m_DbType == 0)
                {
                    studioEngine = new StudioEngine(ConnectionString, DBEngineType.SqlServer);

                    // COALESCE(@IdCentro, IdCentro) turns the filter into IdCentro = IdCentro when
                    // the parameter is null, so a null center matches every row.
                    studioEngine.SetQuery("CenterData", "SELECT IdCentro, Descrizione as Descrizione, CodiceAMD FROM Centri WHERE IdCentro = COALESCE(@IdCentro,IdCentro)");
                    // Two left joins to the targets table: AT holds the patient's own targets, ATD
                    // the row with IdAna = 0; COALESCE takes the patient's value first and falls
                    // back to the IdAna = 0 row, e.g. a patient with no own Target1 gets
                    // ATD.Target1.
                    studioEngine.SetQuery("PatientData", "SELECT AnagDati.IdAna, AnagDati.IdAna AS PatientCode, YEAR(DDN) AS YearOfBirth, Sesso AS Gender, Centri.Descrizione AS CenterName,Centri.CodiceAMD, COALESCE(AT.Target1,ATD.Target1) AS MinValuePreMeal, COALESCE(AT.Target2,ATD.Target2) AS MaxValuePreMeal, COALESCE(AT.Target3,ATD.Target3) AS MinValuePostMeal, COALESCE(AT.Target4,ATD.Target4) AS MaxValuePostMeal FROM AnagDati INNER JOIN Centri ON Centri.IdCentro = AnagDati.IdCentro LEFT JOIN AutocontrolloTarget AS AT ON AnagDati.IdAna = AT.IdAna LEFT JOIN AutocontrolloTarget AS ATD ON ATD.IdAna = 0 WHERE Centri.IdCentro = COALESCE(@IdCentro,Centri.IdCentro)");
                    // The subquery keeps, for each patient, only the row with the latest Data, so
                    // each patient gets the meal schedule from the most recent setting date.
                    studioEngine.SetQuery("MealSetting", "SELECT AutoControlloOrariPasti.IdAna, Pasto0 AS Night ,Pasto1 AS Sunrise ,Pasto2 AS PreBreakfast ,Pasto10 AS PostBreakfast ,Pasto3 AS MorningSnack ,Pasto4 AS PreLunch ,Pasto11 AS PostLunch ,Pasto5 AS AfternoonSnack ,Pasto6 AS PreDinner ,Pasto7 AS PostDinner ,Pasto8 AS Bedtime ,Pasto9 AS Night FROM AutoControlloOrariPasti INNER JOIN AnagDati ON AutoControlloOrariPasti.IdAna = AnagDati.IdAna INNER JOIN (SELECT IdAna,Max(DATA) AS Data FROM AutoControlloOrariPasti Group By IdAna) AS FT ON AutoControlloOrariPasti.IdAna = FT.IdAna AND AutoControlloOrariPasti.Data = FT.Data WHERE AnagDati.IdCentro = COALESCE(@IdCentro,AnagDati.IdCentro)");

                    // Only readings whose IDDato is in the listed tag set are taken, and both date
                    // bounds are inclusive.
                    studioEngine.SetQuery("GlicemyData", "SELECT AutocontrolloDati.IdAna, Data AS [Date],Valore AS Value,IDDato AS Tag FROM AutocontrolloDati INNER JOIN AnagDati ON AutocontrolloDati.IdAna = AnagDati.IdAna WHERE AnagDati.IdCentro = COALESCE(@IdCentro,AnagDati.IdCentro) AND IDDato IN (1,2,3,4,5,6,7,8,10,11) AND AutocontrolloDati.Data >= @FromDate AND AutocontrolloDati.Data <= @ToDate");
                }
                else
                {
                    studioEngine = new StudioEngine(ConnectionString, DBEngineType.Oracle);

                    // Oracle version of the same queries; keep aliases in step with the SQL Server
                    // branch, since both feed the same extraction.
                    studioEngine.SetQuery("CenterData", "SELECT IdCentro, Descrizione as Descrizione, CodiceAMD FROM Centri WHERE IdCentro = NVL(:IdCentro,IdCentro)");
                    studioEngine.SetQuery("PatientData", "SELECT AnagDati.IdAna, AnagDati.IdAna AS PatientCode, EXTRACT(year FROM DDN) AS YearOfBirth, Sesso AS Gender, Centri.Descrizione AS CenterName,Centri.CodiceAMD, COALESCE(AT.Target1,ATD.Target1) AS MinValuePreMeal, COALESCE(AT.Target2,ATD.Target2) AS MaxValuePreMeal, COALESCE(AT.Target3,ATD.Target3) AS MinValuePostMeal, COALESCE(AT.Target4,ATD.Target4) AS MaxValuePostMeal FROM AnagDati INNER JOIN Centri ON Centri.IdCentro = AnagDati.IdCentro LEFT JOIN AutocontrolloTarget AT ON AnagDati.IdAna = AT.IdAna LEFT JOIN AutocontrolloTarget ATD ON ATD.IdAna = 0 WHERE Centri.IdCentro = NVL(:IdCentro,Centri.IdCentro)");
                    studioEngine.SetQuery("MealSetting", "SELECT AutoControlloOrariPasti.IdAna, Pasto0 AS Night ,Pasto1 AS Sunrise ,Pasto2 AS PreBreakfast ,Pasto10 AS PostBreakfast ,Pasto3 AS MorningSnack ,Pasto4 AS PreLunch ,Pasto11 AS PostLunch ,Pasto5 AS AfternoonSnack ,Pasto6 AS PreDinner ,Pasto7 AS PostDinner ,Pasto8 AS Bedtime ,Pasto9 AS Night FROM AutoControlloOrariPasti INNER JOIN AnagDati ON AutoControlloOrariPasti.IdAna = AnagDati.IdAna INNER JOIN (SELECT IdAna,Max(DATA) AS Data FROM AutoControlloOrariPasti Group By IdAna) FT ON AutoControlloOrariPasti.IdAna = FT.IdAna AND AutoControlloOrariPasti.Data = FT.Data WHERE AnagDati.IdCentro = NVL(:IdCentro,AnagDati.IdCentro)");

                    studioEngine.SetQuery("GlicemyData", "SELECT AutocontrolloDati.IdAna, Data AS \"Date\",Valore AS Value,IDDato AS Tag FROM AutocontrolloDati INNER JOIN AnagDati ON AutocontrolloDati.IdAna = AnagDati.IdAna WHERE AnagDati.IdCentro = NVL(:IdCentro,AnagDati.IdCentro) AND IDDato IN (1,2,3,4,5,6,7,8,10,11) AND AutocontrolloDati.Data >= :FromDate AND AutocontrolloDati.Data <= :ToDate");
                }

                // The actual query execution and mapping into CenterData happen inside
                // StudioEngine; any exception propagates to StartExport, which shows it.
                var outResult = studioEngine.ExtractFromCenter(m_Center, m_FromDate, m_ToDate);

                // Groups patients by center name case-insensitively and treats a center as lacking
                // an AMD code when the first patient of its group has an empty CodiceAMD; the list
                // holds one entry per such center.
                List<CentroAMD> centersNoAMD = outResult.Patients
                                                .GroupBy(p => p.CenterName, StringComparer.OrdinalIgnoreCase)
                                                .Select(pgroup => new CentroAMD
                                                {
                                                    Descrizione = pgroup.Key,
                                                    CodiceAMD = pgroup.First().CodiceAMD
                                                }).Where(p => string.IsNullOrEmpty(p.CodiceAMD)).ToList<CentroAMD>();

                // Runs synchronously on the UI thread, so the code-entry step below can use UI
                // objects and the worker waits until it finishes.
                Dispatcher.Invoke(new Action(() =>
                {
                    // Drops the wait cursor so the user can interact with the AMD code entry;
                    // StartExport sets it again before writing the file.
                    Mouse.OverrideCursor = null;

                    if (centersNoAMD.Count > 0)
                    {
                        CenterAmdNames cn = new CenterAmdNames();
                        centersNoAMD = cn.SetCodiciAMD(centersNoAMD);
                        // Copies each returned code onto every patient whose center name matches
                        // ignoring case, e.g. codes returned for "Centro A" also reach patients
                        // stored under "CENTRO A".
                        centersNoAMD.ForEach(c =>
                        {
                            outResult.Patients.FindAll(p => string.Equals(p.CenterName, c.Descrizione, StringComparison.OrdinalIgnoreCase)).ForEach(
                                p =>
                                {
                                    p.CodiceAMD = c.CodiceAMD;
                                });
                        });
                    }
                }));
                return outResult;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Writes the XML by hand, one patient at a time, so the file grows as it goes instead of
        /// serializing the whole CenterData at once. Patient fields are emitted as text, while each
        /// glycemia and meal setting is serialized with DataContractSerializer. The element order
        /// is alphabetical, the default order DataContractSerializer uses for members without an
        /// explicit Order, and Convert_Click reads these files back with that serializer, so the
        /// order matters.
        /// </summary>
        private void ExportToFile(string fileName, CenterData outResult)
        {
            StreamWriter outStream = null;
            try
            {
                // Overwrites an existing file; AutoFlush pushes every WriteLine to disk
                // immediately.
                outStream = new StreamWriter(fileName);
                outStream.AutoFlush = true;

                // The root element and its default namespace must match the CenterData data
                // contract for Convert_Click to deserialize the file.
                outStream.WriteLine("<CenterData xmlns:i=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns=\"http://syncservice.example/SyncService\">");
                outStream.WriteLine("<Patients>");

                int patientNumber = 0;
                 foreach (PatientData patient in outResult.Patients)
                {
                    patientNumber = outResult.Patients.IndexOf(patient);
                    // patientNumber is the zero-based position from IndexOf, and the glycemia
                    // counter is a literal 0 until the inner loop updates it; each
                    // Dispatcher.Invoke blocks until the UI has updated the text.
                    Dispatcher.Invoke(new Action(() => txtWaiting.Text = string.Format("Paziente {0}/{1} - glicemia {2}/{3}", patientNumber, outResult.Patients.Count, 00, patient.GlicemyDatas.Count)));
                    outStream.WriteLine("<PatientData>");
                    // Center name and AMD code are escaped because they are free text that may
                    // contain characters such as & or <; the remaining patient fields are written
                    // unescaped.
                    outStream.WriteLine(string.Format("<CenterName>{0}</CenterName>", System.Security.SecurityElement.Escape(patient.CenterName)));
                    outStream.WriteLine(string.Format("<CodiceAMD>{0}</CodiceAMD>", System.Security.SecurityElement.Escape(patient.CodiceAMD)));
                    outStream.WriteLine(string.Format("<Gender>{0}</Gender>", patient.Gender));

                    outStream.WriteLine("<GlicemyDatas>");
                    // One serializer per patient, reused for each of that patient's readings.
                    DataContractSerializer glicemySerializer = new DataContractSerializer(typeof(GlicemyData));
                    foreach (var glicemy in patient.GlicemyDatas)
                    {
                        using (StringWriter sw = new StringWriter())
                        {
                            // Each item goes into its own StringWriter and is then written as a
                            // single line inside GlicemyDatas.
                            using (MyXmlWriter xwriter = new MyXmlWriter(sw) { Formatting = Formatting.None })
                            {
                                Dispatcher.Invoke(new Action(() => txtWaiting.Text = string.Format("Paziente {0}/{1} - glicemia {2}/{3}", patientNumber, outResult.Patients.Count, patient.GlicemyDatas.IndexOf(glicemy), patient.GlicemyDatas.Count)));
                                glicemySerializer.WriteObject(xwriter, glicemy);
                                outStream.WriteLine(sw.GetStringBuilder().ToString());
                            }
                        }
                    }
                    outStream.WriteLine("</GlicemyDatas>");
                    outStream.WriteLine(string.Format("<MaxValuePostMeal>{0}</MaxValuePostMeal>", patient.MaxValuePostMeal));
                    outStream.WriteLine(string.Format("<MaxValuePreMeal>{0}</MaxValuePreMeal>", patient.MaxValuePreMeal));

                    outStream.WriteLine("<MealSettings>");
                    DataContractSerializer mealSerializer = new DataContractSerializer(typeof(MealSetting));
                    foreach (var meal in patient.MealSettings)
                    {
                        using (StringWriter sw = new StringWriter())
                        {
                            using (MyXmlWriter xwriter = new MyXmlWriter(sw) { Formatting = Formatting.None })
                            {
                                mealSerializer.WriteObject(xwriter, meal);
                                outStream.WriteLine(sw.GetStringBuilder().ToString());
                            }
                        }
                    }
                    outStream.WriteLine("</MealSettings>");
                    outStream.WriteLine(string.Format("<MinValuePostMeal>{0}</MinValuePostMeal>", patient.MinValuePostMeal));
                    outStream.WriteLine(string.Format("<MinValuePreMeal>{0}</MinValuePreMeal>", patient.MinValuePreMeal));
                    outStream.WriteLine(string.Format("<PatientCode>{0}</PatientCode>", patient.PatientCode));
                    outStream.WriteLine(string.Format("<YearOfBirth>{0}</YearOfBirth>", patient.YearOfBirth));
                    outStream.WriteLine("</PatientData>");
                }
                outStream.WriteLine("</Patients>");
                outStream.WriteLine("</CenterData>");
                // Closing here flushes the completed document; the finally block's second Close is
                // harmless because closing an already closed StreamWriter does nothing.
                outStream.Close();

                // Restores the normal cursor; StartExport's finally block also clears it.
                Dispatcher.Invoke(new Action(() => Mouse.OverrideCursor = null));
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                // Ensures the file handle is released when any write or serialization step throws.
                if (outStream != null)
                    outStream.Close();
            }
        }

        /// <summary>
        /// Deserializes a previously exported XML into CenterData and writes a CSV with one row per
        /// glycemia reading, repeating the patient fields and meal schedule on each row. Fields are
        /// separated by the current culture's list separator, e.g. ";" under many European cultures
        /// and "," under en-US. Cancelling either dialog ends the method without writing; any error
        /// is shown as its message only.
        /// </summary>
        private void Convert_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                OpenFileDialog fileDialog = new OpenFileDialog();
                fileDialog.Title = "Selezionare il file xml da convertire in csv";
                fileDialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                fileDialog.Filter = "XML file (*.xml)|*.xml";
                if (fileDialog.ShowDialog() == true)
                {
                    SaveFileDialog saveDialog = new SaveFileDialog();
                    saveDialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                    saveDialog.Filter = "CSV file (*.csv)|*.csv";
                    saveDialog.Title = "Selezionare il file csv di destinazione";
                    if (saveDialog.ShowDialog() == true)
                    {
                        CenterData outResult;
                        using (FileStream fstream = File.OpenRead(fileDialog.FileName))
                        {
                            DataContractSerializer deserializer = new DataContractSerializer(typeof(CenterData));
                            // Reads the whole file into memory before the CSV is opened, so a
                            // malformed XML stops the conversion before the target file is
                            // created.
                            outResult = (CenterData)deserializer.ReadObject(fstream);
                        }

                        using (StreamWriter strwriter = new StreamWriter(saveDialog.FileName))
                        {
                            strwriter.AutoFlush = true;
                            // Twelve fixed column names, each followed by the separator, so the
                            // header ends with a trailing separator ready for the meal columns.
                            string headerString = string.Format("{1}{0}{2}{0}{3}{0}{4}{0}{5}{0}{6}{0}{7}{0}{8}{0}{9}{0}{10}{0}{11}{0}{12}{0}",
                                                        CultureInfo.CurrentCulture.TextInfo.ListSeparator, "PatientCode", "CenterName", "CodiceAMD", "Gender", "Year Of Birth",
                                                        "Min Value Pre Meal", "Max Value Pre Meal", "Min Value Post Meal", "Max Value Post Meal",
                                                        "Glicemy Date", "Glicemy Tag", "Glicemy Value");

                            // Adds a Start and End column for every MealTypes name in enum
                            // declaration order; with n meal types the header has 12 + 2n columns.
                            Enum.GetNames(typeof(MealTypes)).ToList<string>().ForEach(mt => headerString += string.Format("Start {1}{0}End {1}{0}", CultureInfo.CurrentCulture.TextInfo.ListSeparator, mt));

                            strwriter.WriteLine(headerString);

                            // Patients with no glycemia readings produce no rows at all.
                            outResult.Patients.ForEach(patient =>
                            {
                                // Nine patient fields with no trailing separator; the row format
                                // below supplies the separator after it.
                                string patientString = string.Format("{1}{0}{2}{0}{3}{0}{4}{0}{5}{0}{6}{0}{7}{0}{8}{0}{9}",
                                                         CultureInfo.CurrentCulture.TextInfo.ListSeparator, patient.PatientCode, patient.CenterName, patient.CodiceAMD, patient.Gender, patient.YearOfBirth,
                                                         patient.MinValuePreMeal, patient.MaxValuePreMeal, patient.MinValuePostMeal, patient.MaxValuePostMeal);

                                string mealString = string.Empty;
                                Enum.GetNames(typeof(MealTypes)).ToList<string>().ForEach(mt =>
                                {
                                    // Matches a meal setting to the column by the enum name; when
                                    // none exists, both Start and End cells are left empty so the
                                    // columns stay aligned.
                                    MealSetting ms = patient.MealSettings.FirstOrDefault<MealSetting>(pmt => pmt.MealType.ToString() == mt);
                                    mealString += string.Format("{1}{0}{2}{0}", CultureInfo.CurrentCulture.TextInfo.ListSeparator, ms != null ? ms.StartTime.ToString() : string.Empty, ms != null ? ms.EndTime.ToString() : string.Empty);
                                });

                                // Each row is patient fields, then date, tag and value, then the
                                // meal pairs: 9 + 3 + 2n cells, matching the header; values use
                                // their default ToString, so dates follow the current culture.
                                patient.GlicemyDatas.ForEach(glicemy =>
                                {
                                    string glicemyString = string.Format("{1}{0}{2}{0}{3}{0}{4}{0}{5}",
                                                            CultureInfo.CurrentCulture.TextInfo.ListSeparator, patientString, glicemy.Date, glicemy.Tag, glicemy.Value, mealString);

                                    strwriter.WriteLine(glicemyString);
                                });
                            });
                        }
                        MessageBox.Show("Conversione effettuata con successo", "", MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Worker-thread body started by Export_Click; every UI access goes through
        /// Dispatcher.Invoke because the window's objects belong to the UI thread. The parameter it
        /// receives is not read; it works from m_Center, m_FromDate and m_ToDate. Whatever happens,
        /// the finally block clears isThreadRunning, hides the wait overlay and restores the
        /// cursor.
        /// </summary>
        private void StartExport(object o)
        {
            try
            {
                // Lets This_Closing know there is a thread to abort if the window closes during
                // the export.
                isThreadRunning = true;
                 Dispatcher.Invoke(new Action(() => Mouse.OverrideCursor = Cursors.Wait));  
                Dispatcher.Invoke(new Action(() => waitBorder.Visibility = System.Windows.Visibility.Visible));

                // GetFromDb clears the wait cursor while the AMD code entry is shown.
                CenterData outResult = GetFromDb();
                if (outResult == null)
                    return;

                string fileName = string.Empty;
                // The save dialog must be shown on the UI thread; its chosen name is passed back
                // through the captured fileName variable, and Invoke waits for the dialog to
                // close.
                Dispatcher.Invoke(new Action(() =>
                {
                    SaveFileDialog saveDialog = new SaveFileDialog();
                    saveDialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                    saveDialog.Filter = "XML file (*.xml)|*.xml";
                    if (saveDialog.ShowDialog() == true)
                    {
                        fileName = saveDialog.FileName;
                    }
                }));

                // An empty name means the dialog was cancelled; the extracted data is discarded
                // and the finally block still resets the UI.
                if (string.IsNullOrEmpty(fileName))
                    return;

                // Restores the wait cursor that GetFromDb cleared, for the duration of the file
                // writing.
                Dispatcher.Invoke(new Action(() => Mouse.OverrideCursor = Cursors.Wait));
                ExportToFile(fileName, outResult);
                Dispatcher.Invoke(new Action(() => MessageBox.Show("Esportazione effettuata con successo", "", MessageBoxButton.OK, MessageBoxImage.Information)));
            }               
            catch (Exception ex)
            {
                Dispatcher.Invoke(new Action(() => MessageBox.Show(ex.ToString(), Title, MessageBoxButton.OK, MessageBoxImage.Error)));
            }
            finally
            {
                // Resetting the flag here, before the UI calls, means a close arriving after this
                // point no longer aborts the thread.
                isThreadRunning = false;
                Dispatcher.Invoke(new Action(() => waitBorder.Visibility = System.Windows.Visibility.Hidden));
                Dispatcher.Invoke(new Action(() => Mouse.OverrideCursor = null));  
            }
        }


        /// <summary>
        /// Copies the UI selection into fields on the UI thread so the worker never reads controls
        /// directly, then starts the export thread. SelectedValue is the int key of the center
        /// dictionary set by Login_Click (-1 for all centers). A picker with no date makes
        /// SelectedDate.Value throw, which is caught and shown.
        /// </summary>
        private void Export_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (cmbCenterName.SelectedValue == null)
                {
                    MessageBox.Show("Selezionare un centro prima di estrarre i dati", Title, MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }

                m_Center = (int)cmbCenterName.SelectedValue;
                m_FromDate = txtFromDate.SelectedDate.Value;
                m_ToDate = txtToDate.SelectedDate.Value;

                // A new Thread is created per click; it is a foreground thread, so This_Closing
                // aborts it when the window closes mid-export.
                exportThread = new Thread(new ParameterizedThreadStart(StartExport));
                exportThread.Start(cmbCenterName.SelectedValue);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), Title, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Builds a connection string from the database kind: 0 SQL Server (SQL login or Windows
        /// integrated security), 1 Access through the Jet OLE DB provider, 2 Oracle. Any other kind
        /// falls through the switch and returns an empty string.
        /// </summary>
        private static string CreaStringaConnessione(int TipoDB, string DataPath, string DbServer, string DbName, bool SQLSecurity, string passwordDB)
        {
            string Result = "";
            string et8PassDB = passwordDB;

            switch (TipoDB)
            {
                case 0:		// SQL Server
                    if (SQLSecurity)
                    {
                        // With SQL authentication and no password from Dbserver.dat, the built-in
                        // default password is used instead.
                        if (et8PassDB.Length <= 0)
                        {
                            et8PassDB = "<db-password>";
                        }
                        Result = "server=" + DbServer + ";database=" + DbName + ";uid=UserEtWeb;pwd=" + et8PassDB;
                    }
                    else
                    {
                        Result = "server=" + DbServer + ";database=" + DbName + ";Integrated Security=SSPI;";
                    }
                    break;
                case 1:		// Microsoft Access
                    // The Access file path is DataPath and DbServer joined as-is, e.g.
                    // "C:\Prog\Dati\" plus "archive.mdb" gives "C:\Prog\Dati\archive.mdb", so
                    // DataPath needs its trailing backslash.
                    Result = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + DataPath +
                        DbServer + ";Persist Security Info=False;Jet OLEDB:Database Password=<mdb-password>;";
                    break;
                case 2:		// Oracle
                    if (et8PassDB.Length <= 0)
                    {
                        et8PassDB = "<db-password>";
                    }
                    Result = "Data Source=" + DbServer + ";User ID=UserEtWeb;Password=" + et8PassDB + ";";

                    break;
            } // End select
            // Empty when TipoDB matches no case.
            return (Result);
        }


        /// <summary>
        /// Returns the parent of the folder holding the entry assembly, with a trailing backslash,
        /// e.g. an executable in C:\A\B\ yields C:\A\. Used as the program path when the ini has no
        /// ProgramPath.
        /// </summary>
        private string getEtDefaultProgramPath()
        {
            Assembly myAssembly = Assembly.GetEntryAssembly();
            string AppDir = Path.GetDirectoryName(myAssembly.Location);
            DirectoryInfo Parent = Directory.GetParent(AppDir);
            string strParent = Parent.FullName;
            // Adds the trailing separator only when missing, so callers can append file names
            // directly.
            if (strParent.Substring(strParent.Length - 1, 1) != "\\")
            {
                strParent = strParent + "\\";
            }
            return strParent;
        }

        /// <summary>
        /// Locates ETCS.ini, reads database name, server, program and data paths and the security
        /// mode from it, then reads Dbserver.dat in the program path for the database kind, the
        /// security mode and the encoded password, and passes everything to CreaStringaConnessione.
        /// As a side effect it sets m_DbType, which Login_Click and GetFromDb use to choose between
        /// SQL Server and Oracle.
        /// </summary>
        private string CreaStringaConnessioneET_TipoDb()
        {
            // Reset first so m_DbType stays 0 when Dbserver.dat has no type line.
            m_DbType = 0;
            string winUser = Generale.GetUserProfileDir();

            string winDir = Generale.GetWindowsDir();
            string ETIni = "";

            // The ini is looked up in the user profile directory, or in the Windows directory when
            // that lookup returns an empty string.
            if (winUser == "")
            {
                ETIni = winDir;
            }
            else
            {
                ETIni = winUser;
            }

            // Creazione del pathfile etini 
            // --------------------------------------    
            if (ETIni.Substring(ETIni.Length - 1, 1) != "\\")
            {
                // Ensures a trailing backslash before appending the ini file name.
                ETIni = ETIni + "\\";
            }
            ETIni = ETIni + "ETCS.ini";


            // The third argument is the default used when the key is absent, e.g. "." as server.
            string DbNome = Generale.LeggiIni("General", "DbNome", "ETWeb", ETIni);
            string DbServer = Generale.LeggiIni("General", "DbServer", ".", ETIni);
            string ETPath = Generale.LeggiIni("General", "ProgramPath", "", ETIni);
            if (ETPath == "")
            {
                ETPath = getEtDefaultProgramPath();
            }
            string DataPath = Generale.LeggiIni("General", "DataPath", "", ETIni);
            if (DataPath == "")
            {
                DataPath = ETPath + "Dati\\";
            }
            // -1 means "not set in the ini"; int.Parse throws on a non-numeric value, which the
            // ConnectionString getter turns into its generic error.
            int SQLServerSecurity = int.Parse(Generale.LeggiIni("General", "SQLSecurity", "-1", ETIni));

            string buffer = "";
            int i = 0;

            StreamReader DbServerFile = new StreamReader(ETPath + "Dbserver.dat");
            // Peek returns -1 at end of stream, which ends the loop.
            while (DbServerFile.Peek() > 0)
            {
                string tmpLeggiRiga = DbServerFile.ReadLine();
                // i counts lines from zero, so case 1 is the second line of the file.
                switch (i)
                {
                    case 1:	// Legge il tipo di Database
                        m_DbType = int.Parse(tmpLeggiRiga);
                        break;
                    case 2:	// Legge la modalità di sicurezza di sql server
                        if (tmpLeggiRiga != String.Empty)
                        {
                            if (SQLServerSecurity < 0)
                                SQLServerSecurity = int.Parse(tmpLeggiRiga);
                        }
                        break;
                    case 3:	// Legge la password di sql server
                        // A non-empty password line is decoded and then given the "ET_" prefix; an
                        // empty line leaves buffer empty, so CreaStringaConnessione uses its
                        // default password.
                        buffer = tmpLeggiRiga.Trim();
                        if (tmpLeggiRiga.Length > 0)
                        {
                            buffer = Generale.DecodificaPassword(buffer);
                            buffer = "ET_" + buffer;
                        }
                        break;
                } // End select                    
                i = i + 1;
            }
            DbServerFile.Close();

            // Neither the ini nor Dbserver.dat gave a mode, so SQL authentication (1) is assumed;
            // only an explicit 0 selects integrated security.
            if (SQLServerSecurity < 0)
            {
                SQLServerSecurity = 1;
            }

            // Any non-zero mode, including values above 1, counts as SQL authentication.
            return CreaStringaConnessione(m_DbType, DataPath, DbServer, DbNome, SQLServerSecurity == 0 ? false : true, buffer);
        }


        /// <summary>
        /// Authenticates the user against the Login table and, on success, loads the centers the
        /// user may export into the combo and enables the export controls. Reading ConnectionString
        /// first also sets m_DbType, which chooses between the SQL Server and Oracle branches. Both
        /// branches follow the same steps: look up the user, compare the encoded password, then
        /// query the centers. Any failure shows the message and empties the center list; the
        /// finally block closes the connection if still open.
        /// </summary>
        private void Login_Click(object sender, RoutedEventArgs e)
        {
            IDbConnection conn = null;
            // Read outside the try, so a connection-string failure is not caught here and
            // propagates out of the click handler.
            string connectionString = ConnectionString;

            try
            {
                Dictionary<int, string> centers = new Dictionary<int, string>();

                // The SQL Server and Oracle branches are parallel copies; a change to one usually
                // needs the same change in the other.
                if (m_DbType == 0)
                {
                    conn = new SqlConnection(connectionString);
                    conn.Open();

                    var sqlCmd = new SqlCommand("Select Password, Amministratore, IdCentro from Login where Login=@Login and Disabilitato<>-1", (SqlConnection)conn);
                    // The parameter size is the username length, so the full typed name is sent;
                    // disabled users (Disabilitato = -1) are excluded by the query.
                    sqlCmd.Parameters.Add("@Login", SqlDbType.VarChar, txtUsername.Text.Length);
                    sqlCmd.Parameters["@Login"].Value = txtUsername.Text;

                    string pws = string.Empty;
                    int idCenter = -1;
                    bool isAdmin = false;

                    using (var dataReader = sqlCmd.ExecuteReader())
                    {
                        // An unknown user gets the same message as a wrong password.
                        if (!dataReader.HasRows)
                        {
                            throw new Exception("Username o Password errati");
                        }
                        dataReader.Read();

                        pws = dataReader["Password"].ToString();
                        // A null IdCentro leaves idCenter at -1.
                        if (dataReader["IdCentro"] != DBNull.Value)
                        {
                            idCenter = Convert.ToInt32(dataReader["IdCentro"]);
                        }
                        // Any non-zero Amministratore value means administrator.
                        isAdmin = (Convert.ToInt32(dataReader["Amministratore"]) == 0 ? false : true);
                    }

                    // The stored password is trimmed and compared to the encoded form of what was
                    // typed, so the comparison is case-sensitive on the encoded text.
                    if (pws.Trim() == CodificaPws(txtPassword.Password))
                    {
                        // Administrators see every center; others only their own, and a user
                        // without a center queries IdCentro = -1.
                        if (isAdmin)
                             sqlCmd.CommandText = "SELECT IdCentro,Descrizione FROM Centri";
                        else
                            sqlCmd.CommandText = "SELECT IdCentro,Descrizione FROM Centri WHERE IdCentro = " + idCenter;

                         // The -1 entry stands for all centers and becomes m_Center in
                         // Export_Click; Dictionary.Add throws if the table also holds a center
                         // with id -1 or repeats an id.
                         if(isAdmin)
                             centers.Add(-1, "Tutti i centri");

                        using (var dataReader = sqlCmd.ExecuteReader())
                        {
                            while (dataReader.Read())
                            {
                                centers.Add(Convert.ToInt32(dataReader["IdCentro"]), dataReader["Descrizione"].ToString());
                            }
                        }
                        conn.Close();

                        // The combo shows the description and its SelectedValue is the int key,
                        // which Export_Click casts directly.
                        cmbCenterName.DisplayMemberPath = "Value";
                        cmbCenterName.SelectedValuePath = "Key";
                        cmbCenterName.ItemsSource = centers;
                        cmbCenterName.IsEnabled = true;
                        txtFromDate.IsEnabled = true;
                        txtToDate.IsEnabled = true;
                        BtnExport.IsEnabled = true;
                        txtToDate.SelectedDate = DateTime.Now.Date;
                        txtFromDate.SelectedDate = DateTime.Now.Date.AddYears(-1);
                    }
                    else
                    {
                        // After a failed password check the export button and center list are
                        // cleared before the error is raised.
                        cmbCenterName.IsEnabled = true;
                        txtFromDate.IsEnabled = false;
                        txtToDate.IsEnabled = true;
                        BtnExport.IsEnabled = false;
                        cmbCenterName.ItemsSource = null;

                        throw new Exception("Username o Password errati");
                    }

                    MessageBox.Show("Login effettuato con successo", "", MessageBoxButton.OK, MessageBoxImage.Information);
                }
                else
                {
                    conn = new OracleConnection(connectionString);
                    conn.Open();

                    var oracleCmd = new OracleCommand("Select Password, Amministratore, IdCentro from Login where Login=:Login and Disabilitato<>-1", (OracleConnection)conn);
                    oracleCmd.Parameters.Add(":Login", OracleType.VarChar, txtUsername.Text.Length);
                    oracleCmd.Parameters[":Login"].Value = txtUsername.Text;

                    string pws = string.Empty;
                    int idCenter = -1;
                    bool isAdmin = false;

                    using (var dataReader = oracleCmd.ExecuteReader())
                    {
                        if (!dataReader.HasRows)
                        {
                            throw new Exception("Username o Password errati");
                        }
                        dataReader.Read();

                        pws = dataReader["Password"].ToString();
                        if (dataReader["IdCentro"] != DBNull.Value)
                        {
                            idCenter = Convert.ToInt32(dataReader["IdCentro"]);
                        }
                        isAdmin = (Convert.ToInt32(dataReader["Amministratore"]) == 0 ? false : true);
                    }

                    if (pws.Trim() == CodificaPws(txtPassword.Password))
                    {
                        // The reused command's :Login parameter is removed because the centers
                        // query has no placeholder for it.
                        oracleCmd.Parameters.Clear();
                        if (isAdmin)
                            oracleCmd.CommandText = "SELECT IdCentro,Descrizione FROM Centri";
                        else
                            oracleCmd.CommandText = "SELECT IdCentro,Descrizione FROM Centri WHERE IdCentro = " + idCenter;

                        if (isAdmin)
                            centers.Add(-1, "Tutti i centri");

                        using (var dataReader = oracleCmd.ExecuteReader())
                        {
                            while (dataReader.Read())
                            {
                                centers.Add(Convert.ToInt32(dataReader["IdCentro"]), dataReader["Descrizione"].ToString());
                            }
                        }
                        conn.Close();

                        cmbCenterName.DisplayMemberPath = "Value";
                        cmbCenterName.SelectedValuePath = "Key";
                        cmbCenterName.ItemsSource = centers;
                        cmbCenterName.IsEnabled = true;
                        txtFromDate.IsEnabled = true;
                        txtToDate.IsEnabled = true;
                        BtnExport.IsEnabled = true;
                        txtToDate.SelectedDate = DateTime.Now.Date;
                        txtFromDate.SelectedDate = DateTime.Now.Date.AddYears(-1);
                    }
                    else
                    {
                        cmbCenterName.IsEnabled = true;
                        txtFromDate.IsEnabled = false;
                        txtToDate.IsEnabled = false;
                        BtnExport.IsEnabled = false;
                        cmbCenterName.ItemsSource = null;

                        throw new Exception("Username o Password errati");
                    }

                    MessageBox.Show("Login effettuato con successo", "", MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }
            catch (Exception ex)
            {
                cmbCenterName.ItemsSource = null;
                MessageBox.Show(ex.Message);
            }
            finally
            {
                // Covers every exit path, including exceptions thrown before the explicit Close
                // calls.
                if (conn != null && conn.State != System.Data.ConnectionState.Closed)
                {
                    conn.Close();
                }
            }
        }

        /// <summary>
        /// Encodes a password by uppercasing and trimming it, then shifting each character's code
        /// by 5 plus its 1-based position. For example "ab" becomes "AB", then A (65) + 5 + 1 = 71
        /// 'G' and B (66) + 5 + 2 = 73 'I', giving "GI". Login_Click compares this result with the
        /// stored value.
        /// </summary>
        public string CodificaPws(string pws)
        {
            string RetValue = string.Empty;
            try
            {
                string Password = "";
                char x = ' ';
                string Result = "";
                Password = pws.ToUpper().Trim();
                // The loop runs once per character of the trimmed input, consuming Password from
                // the front one character at a time.
                for (int i = 1; i <= pws.Trim().Length; i++)
                {
                    x = System.Convert.ToChar(Password.Substring(0, 1));
                    Password = Password.Substring(1, Password.Length - 1);
                    // i is the 1-based position, so the shift grows along the string: 6 for the
                    // first character, 7 for the second, and so on.
                    int xInt = Convert.ToInt32(x) + 5 + i;
                    // Codes that leave the 1-255 range are replaced by 42 (the '*' character).
                    if (xInt < 1 || xInt > 255)
                        xInt = 42;
                    x = Convert.ToChar(xInt);
                    Result = Result + x;
                }
                RetValue = Result;
            }
            catch (Exception)
            {
                throw;
            }
            return RetValue;
        }

        /// <summary>
        /// Aborts the export thread if an export is still running when the window closes, since it
        /// is a foreground thread and would otherwise keep the process alive.
        /// </summary>
        private void This_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (isThreadRunning)
            {
                // Abort raises ThreadAbortException in the worker, so StartExport's catch and
                // finally blocks still run and try to reach the closing window through
                // Dispatcher.Invoke.
                exportThread.Abort();
                exportThread = null;
            }
        }
    }
}
