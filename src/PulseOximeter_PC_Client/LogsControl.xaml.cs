/*
 * Shows the device's event log for one chosen day. The button passes the day to GetDataController
 * through its static date field and starts GetLogs_DoWork through MainWindow.RunWorker. Entries
 * reach the window through GetDataController.worker_ProgressChanged, and the completion handler
 * only restores the button and reports a failure.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace PulseOximeter_PC_Client
{
    /// <summary>
    /// Interaction logic for LogsControl.xaml
    /// </summary>
    public partial class LogsControl : UserControl
    {
        public static LogsControl Instance;

        public LogsControl()
        {
            InitializeComponent();
            Instance = this;
            // Defaults to today, so a click without picking a date still has one; the null check
            // in the click handler covers a cleared picker.
            log_date.SelectedDate = DateTime.Today;
        }
        private void show_Button_Click(object sender, RoutedEventArgs e) //выгрузка журнала прибора за выбранный день
        {
            if (log_date.SelectedDate == null)
            {
                MainWindow.ShowMessage("Выберите дату");
                return;
            }
            // GetLogs_DoWork reads this static field, so it has to be set before the worker
            // starts.
            GetDataController.date = log_date.SelectedDate.Value;
            lgsgrid.Items.Clear();
            // The button stays disabled until the worker completes, so a second request can't
            // start while one runs; it is enabled again on failure too.
            show_Button.IsEnabled = false;
            MainWindow.RunWorker(GetDataController.GetLogs_DoWork, GetDataController.worker_ProgressChanged, (s, a) =>
            {
                show_Button.IsEnabled = true;
                if (a.Error != null) { MainWindow.ShowMessage("Прибор не отвечает"); }
            });
        }
    }
}
