/*
 * Supplies the main window's title and two commands that open the settings and help popups.
 */
using System.Runtime.CompilerServices;
using System.Windows.Input;
using ObdaDex.Views;
using ZaldaNor.Models.Devices;
using ObdaDex.Commands;
using System;
using System.Windows;
using System.Reflection;

namespace ObdaDex.ViewModels
{
    class MainWindowViewModel : BaseViewModel
    {
        public string Title
        {
            get
            {
                var version = Assembly.GetEntryAssembly().GetName().Version;
                var title = Assembly.GetExecutingAssembly().GetCustomAttribute<AssemblyTitleAttribute>().Title;
                return title + " - Version: " + version.ToString();
            }
        }

        /// <summary>
        /// A new command is built on each read and can always execute.
        /// </summary>
        public ICommand ShowSettings => new RelayCommand((obj) => {
            App.ShowPopup("Settings", new SettingsView());
        }, (param) => true);

        public ICommand ShowHelp => new RelayCommand((obj) => {
            App.ShowPopup("Help", new HelpWindow());
        }, (param) => true);
    }
}
