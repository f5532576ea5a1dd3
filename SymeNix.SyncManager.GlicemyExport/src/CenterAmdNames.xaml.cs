/*
 * A modal WPF window that holds a list of centres in a dependency property and returns that list
 * once the user closes the window. OK closes it only when every centre has an AMD code.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace SymeNix.SyncManager.GlicemyExport
{
    public partial class CenterAmdNames : Window
    {
        /// <summary>
        /// The default is null, so CodiciCentri stays null until SetCodiciAMD assigns it.
        /// </summary>
        public static readonly DependencyProperty CodiciCentriProperty =
                    DependencyProperty.Register("CodiciCentri",
                    typeof(List<CentroAMD>), typeof(CenterAmdNames),
                    new PropertyMetadata(null));

        public List<CentroAMD> CodiciCentri
        {
            get { return (List<CentroAMD>)GetValue(CodiciCentriProperty); }
            set { SetValue(CodiciCentriProperty, value); }
        }

        public CenterAmdNames()
        {
            this.InitializeComponent();
        }

        public List<CentroAMD> SetCodiciAMD(List<CentroAMD> Codici)
        {
            this.CodiciCentri = Codici;
            // ShowDialog blocks until the window closes, and the property's value is then returned
            // whatever DialogResult is.
            this.ShowDialog();
            return this.CodiciCentri;
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            // Any centre whose CodiceAMD is null or empty keeps the window open and shows a
            // message.
            if (this.CodiciCentri.Count(c => String.IsNullOrEmpty(c.CodiceAMD)) > 0)
            {
                MessageBox.Show("Sono ancora presenti centri senza codice AMD.");
                return;
            }
            // Setting DialogResult closes the modal window, which ends ShowDialog.
            this.DialogResult = true;
        }
    }
}
