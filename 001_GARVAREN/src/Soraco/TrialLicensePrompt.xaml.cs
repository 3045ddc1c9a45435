/*
 * WPF dialog that collects first name, last name, work email and company website before a trial
 * license, with captions picked once from the installed UI language. The window is its own
 * DataContext. The XAML binds captions to the read-only Lbl properties and the text boxes to the
 * four input properties. Each input setter raises PropertyChanged and re-runs ResetEnabledOk,
 * which sets EnableOk and so enables or disables the OK button. OkClicked and the input properties
 * stay readable after the window closes and show whether OK ended it and what was typed.
 */
using GARVAREN.Soraco;
using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;

namespace GARVAREN.Soraco
{
    /// <summary>
    /// Interaction logic for TrialLicensePrompt.xaml
    /// </summary>
    public partial class TrialLicensePrompt : Window, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Tells WPF bindings that a property changed so they refresh; does nothing when no handler
        /// is attached.
        /// </summary>
        internal void OnPropertyChanged(string name)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(name));
        }

        /// <summary>
        /// These caption fields have no setters and raise no change notice. They must be filled
        /// before DataContext is set in the constructor, or the screen would not show them.
        /// </summary>
        string appName;
        string lblTrialLicense;
        string lblThankYou;
        string lblComment;
        string lblFirstName;
        string lblLastName;
        string lblEmail;
        string lblWeb;
        string lblOk;
        string lblCancel;
        public string AppName { get { return appName; } }
        public string LblTrialLicense { get { return lblTrialLicense; } }
        public string LblThankYou { get { return lblThankYou; } }
        public string LblComment { get { return lblComment; } }
        public string LblFirstName { get { return lblFirstName; } }
        public string LblLastName { get { return lblLastName; } }
        public string LblEmail { get { return lblEmail; } }
        public string LblWeb { get { return lblWeb; } }
        public string LblOk { get { return lblOk; } }
        public string LblCancel { get { return lblCancel; } }

        string firstName;
        public string FirstName
        {
            get { return firstName; }
            set
            {
                firstName = value;
                OnPropertyChanged("FirstName");
                ResetEnabledOk();
            }
        }
        string lastName;
        public string LastName
        {
            get { return lastName; }
            set
            {
                lastName = value;
                OnPropertyChanged("LastName");
                ResetEnabledOk();
            }
        }
        string email;
        public string Email
        {
            get { return email; }
            set
            {
                email = value;
                OnPropertyChanged("Email");
                ResetEnabledOk();
            }
        }

        /// <summary>
        /// Web is optional. Its setter re-checks the form, but ResetEnabledOk never tests the Web
        /// value itself.
        /// </summary>
        string web;
        public string Web
        {
            get { return web; }
            set
            {
                web = value;
                OnPropertyChanged("Web");
                ResetEnabledOk();
            }
        }
        /// <summary>
        /// Starts false, so OK is disabled until the required fields pass. The setter raises a
        /// notice only when the value actually changes.
        /// </summary>
        bool enableOk;
        public bool EnableOk
        {
            get { return enableOk; }
            set
            {
                if (enableOk != value)
                {
                    enableOk = value;
                    OnPropertyChanged("EnableOk");
                }
            }
        }

        /// <summary>
        /// Order matters: the controls are built, then captions and AppName are set, then
        /// DataContext. The first binding pass therefore already sees the final text.
        /// </summary>
        public TrialLicensePrompt(string _appName)
        {
            InitializeComponent();
            appName = _appName;

            SetLabels();
            this.DataContext = this;
        }

        void SetLabels()
        {
            // InstalledUICulture is the language the operating system was installed with, not the
            // current thread's UI culture. For example, "de" selects German; any other code, such
            // as "pt", falls back to English.
            switch (CultureInfo.InstalledUICulture.TwoLetterISOLanguageName.ToLower())
            {
                case "es":
                    SetLabelsSpanish();
                    break;
                case "de":
                    SetLabelsGerman();
                    break;
                case "it":
                    SetLabelsItalian();
                    break;
                case "fr":
                    SetLabelsFrench();
                    break;
                default:
                    SetLabelsEnglish();
                    break;
            }
        }

        void SetLabelsEnglish()
        {
            lblTrialLicense = "Trial License";
            lblThankYou = "Thank you for evaluating";
            lblComment = "To receive a trial license, please provide the following information.";
            lblFirstName = "First Name:";
            lblLastName = "Last Name:";
            lblEmail = "Business/Work Email:";
            lblWeb = "Company Website:";
            lblOk = "OK";
            lblCancel = "Cancel";
        }

        void SetLabelsSpanish()
        {
            lblTrialLicense = "Licencia de Prueba";
            lblThankYou = "Gracias por evaluar";
            lblComment = "Para recibir una licencia de prueba, proporcione la siguiente información.";
            lblFirstName = "Nombre de Pila:";
            lblLastName = "Apellido:";
            lblEmail = "Correo electrónico comercial/trabajo:";
            lblWeb = "Página Web de la compañía:";
            lblOk = "Bueno";
            lblCancel = "Cancelar";
        }

        void SetLabelsFrench()
        {
            lblTrialLicense = "Licence D'essai";
            lblThankYou = "Merci d'avoir évalué";
            lblComment = "Pour recevoir une licence d'essai, veuillez fournir les informations suivantes.";
            lblFirstName = "Prénom:";
            lblLastName = "Nom de Famille:";
            lblEmail = "Courriel Professionnel/Travail:";
            lblWeb = "Site Web d'entreprise:";
            lblOk = "Bien";
            lblCancel = "Annuler";
        }

        void SetLabelsItalian()
        {
            lblTrialLicense = "Licenza di Prova";
            lblThankYou = "Grazie per la valutazione";
            lblComment = "Per ricevere una licenza di prova, fornire le seguenti informazioni.";
            lblFirstName = "Nome di battesimo:";
            lblLastName = "Cognome:";
            lblEmail = "E-mail aziendale/di lavoro:";
            lblWeb = "Sito web aziendale:";
            lblOk = "OK";
            lblCancel = "Annulla";
        }

        void SetLabelsGerman()
        {
            lblTrialLicense = "Testlizenz";
            lblThankYou = "Vielen Dank für Ihre Bewertung";
            lblComment = "Um eine Testlizenz zu erhalten, geben Sie bitte die folgenden Informationen an.";
            lblFirstName = "Vorname:";
            lblLastName = "Familienname, Nachname:";
            lblEmail = "Geschäftliche/berufliche E-Mail:";
            lblWeb = "Unternehmenswebseite:";
            lblOk = "OK";
            lblCancel = "Stornieren";
        }

        void ResetEnabledOk()
        {
            // This local shadows the field. The result is written once through EnableOk at the
            // end, so at most one change notice is raised per check.
            bool enableOk = true;
            if (string.IsNullOrEmpty(FirstName) || string.IsNullOrWhiteSpace(FirstName))
            {
                enableOk = false;
            }
            if (enableOk == true)
            {
                if (string.IsNullOrEmpty(LastName) || string.IsNullOrWhiteSpace(LastName))
                {
                    enableOk = false;
                }
            }
            if (enableOk == true)
            {
                if (string.IsNullOrEmpty(Email) || string.IsNullOrWhiteSpace(Email))
                {
                    enableOk = false;
                }
                else
                {
                    int i = Email.IndexOf("@");
                    int j = Email.LastIndexOf(".");
                    // A missing '@' gives i = -1, which also fails i <= 0.
                    if (i <= 0 || i == Email.Length - 1)
                    {
                        enableOk = false;
                    }
                    if (enableOk == true)
                    {
                        // Only the last '.' counts, so a dot in the part before the '@' alone
                        // cannot satisfy this check.
                        if (j <= 0 || j == Email.Length - 1)
                        {
                            enableOk = false;
                        }
                        else if (j < i)
                        {
                            enableOk = false;
                        }
                    }
                }
            }
            EnableOk = enableOk;
        }

        /// <summary>
        /// Stays false when the window is closed by Cancel, by Escape (IsCancel) or from the title
        /// bar. Only the OK button sets it, and that button is disabled until validation passes.
        /// </summary>
        public bool OkClicked = false;
        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            // The flag is set before Close so it is already true when the dialog returns.
            OkClicked = true;
            this.Close();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

    }
}
