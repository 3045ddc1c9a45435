/*
 * A window that checks a licence without blocking its UI. On Loaded it starts a BackgroundWorker
 * that calls GarvarenLicenseManager.CheckLicense with the constructor's name, alias and version,
 * stores the result in appLicense, and closes itself when the work ends.
 */
using System.ComponentModel;
using System.Windows;

namespace GARVAREN
{
    /// <summary>
    /// Interaction logic for ValidationDialog.xaml
    /// </summary>
    public partial class ValidationDialog : Window
    {
        #region Properties
        public string AppName { get; set; }
        public string AppAlias { get; set; }
        internal AppLicense appLicense { get; set; }
        #endregion Properties

        #region Fields
        BackgroundWorker bw = new BackgroundWorker();
        string Ver = "";
        #endregion Fields

        #region Methods
        public ValidationDialog(string appName, string appAlias, string ver)
        {
            InitializeComponent();

            bw.DoWork += new DoWorkEventHandler(Bw_DoWork);
            bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(Bw_RunWorkerCompleted);

            AppName = appName;
            AppAlias = appAlias;
            Ver = ver;

            this.DataContext = this;
        }

        private void Bw_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Runs on the UI thread that started the worker, so Close can be called directly. It
            // also runs when CheckLicense throws, and appLicense is then left null.
            Close();
        }

        private void Bw_DoWork(object sender, DoWorkEventArgs e)
        {
            // Runs on a worker thread, so CheckLicense must not touch this window.
            appLicense = GarvarenLicenseManager.CheckLicense(AppName, AppAlias, Ver);
        }

        private void Win_Loaded(object sender, RoutedEventArgs e)
        {
            bw.RunWorkerAsync();
        }
        #endregion Methods
    }
}
