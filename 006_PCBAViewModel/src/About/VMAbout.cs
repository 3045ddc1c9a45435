/*
 * View model for an about screen: it exposes the shared localizer and the shared about-information
 * object, refreshes four pieces of that information when constructed, and offers a command that
 * passes the information to AboutDialog.CreateEmail.
 */
using System.ComponentModel;
using PCBA.Data.Localization;
using PCBA.Data.About;
using PCBA.Data.Interfaces;
using PCBA.Logic.About;

namespace PCBA.ViewModel.About
{
    public class VMAbout : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;


        private void OnPropertyChanged(string name)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }


        /// <summary>
        /// Reads the singleton on each get, so bindings see AppLocalization.Instance directly.
        /// </summary>
        public AppLocalization Localizer
        {
            get
            {
                return (AppLocalization.Instance);
            }
        }


        public IAboutInfo AboutInformation
        {
            get
            {
                return (AboutInfo.Instance);
            }
        }


        private RelayCommand cmdEmail = null;
        /// <summary>
        /// Created on first read and reused after that, so every binding gets the same command
        /// instance.
        /// </summary>
        public RelayCommand CmdEmail
        {
            get
            {
                if (cmdEmail == null)
                {
                    cmdEmail = new RelayCommand(CreateEmail);
                }
                return (cmdEmail);
            }
        }


        /// <summary>
        /// The four updates run on the same shared instance that AboutInformation returns, so the
        /// view reads refreshed values as soon as it binds.
        /// </summary>
        public VMAbout()
        {
            AboutInformation.UpdateProjectCount();
            AboutInformation.UpdateParentProject();
            AboutInformation.UpdateRootFolder();
            AboutInformation.UpdateLocalCacheFolder();
        }


        private void CreateEmail()
        {
            AboutDialog.CreateEmail(AboutInformation);
        }
    }
}
