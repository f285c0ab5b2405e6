/*
 * On load, the main window lists the serial ports that GetDataController.GetComPort finds for the
 * VID and PID constants. Picking one connects, then reads the device's general data and software
 * versions on a background worker and fills the info texts. ShowMessage and RunWorker are static
 * helpers that the other controls call, and both rely on the static Instance set in the
 * constructor. Closing the window disconnects the port.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace PulseOximeter_PC_Client
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        public static MainWindow Instance;
        /// <summary>
        /// Set from the general data read after a successful connect; it stays 0 until a device has
        /// answered.
        /// </summary>
        public static int Snum; //серийный номер подключенного прибора
        const string VID = "0483";
        const string PID = "5740";

        public MainWindow()
        {
            Instance = this;
            InitializeComponent();
            KeyDown += HotKeys.keyDown_loader;
            Home_Button.IsChecked = true;
        }
        public static void ShowMessage(string text) //сообщение с размытием окна, как в DataController.resSave
        {
            DataController.ApplyBlurEffect(Instance.win);
            // Needs Instance to be set, so it can be called only after the window has been
            // constructed; the blur is removed only when the box returns OK.
            if (Xceed.Wpf.Toolkit.MessageBox.Show(text) == MessageBoxResult.OK) { DataController.ClearBlurEffect(Instance.win); }
        }
        public static void RunWorker(DoWorkEventHandler work, ProgressChangedEventHandler progress, RunWorkerCompletedEventHandler completed) //фоновый процесс работы с прибором
        {
            // WorkerReportsProgress must be true, or ReportProgress calls inside the DoWork
            // handler throw; a null progress handler just adds nothing.
            BackgroundWorker worker = new BackgroundWorker() { WorkerReportsProgress = true };
            worker.DoWork += work;
            worker.ProgressChanged += progress;
            worker.RunWorkerCompleted += completed;
            worker.RunWorkerAsync();
        }
        private void win_Loaded(object sender, RoutedEventArgs e)
        {
            // The port list is built once, when the window loads; a device plugged in later does
            // not appear.
            portsList.ItemsSource = GetDataController.GetComPort(VID, PID);
        }
        private void win_Closing(object sender, CancelEventArgs e)
        {
            GetDataController.disconnect();
        }
        private void page_Checked(object sender, RoutedEventArgs e) //переход на страницу выбранной кнопки меню
        {
            // Each menu button's Tag must be a string holding the tab index, or int.Parse throws.
            tabControl.SelectedIndex = int.Parse((string)((RadioButton)sender).Tag);
        }
        private void portsList_SelectionChanged(object sender, SelectionChangedEventArgs e) //подключение к выбранному порту
        {
            string port = (string)portsList.SelectedItem;
            // SelectedItem is null when the selection is cleared, which also raises this event.
            if (port == null) { return; }
            if (!GetDataController.Connect(port))
            {
                ShowMessage("Не удалось подключиться к " + port);
                return;
            }
            // Both requests run in one DoWork and return as a tuple. The tests show that each
            // request gives null when the device is silent.
            RunWorker((s, a) => a.Result = (GetDataController.GeneralData(), GetDataController.GetSoftVersion()), null, (s, a) =>
            {
                (GetDataController.GenData gen, List<byte[]> soft) = a.Error == null ? ((GetDataController.GenData, List<byte[]>))a.Result : (null, null);
                // A worker error and a null part of the result both end here; nothing shown before
                // is changed.
                if (gen == null || soft == null)
                {
                    ShowMessage("Прибор не отвечает");
                    return;
                }
                Snum = gen.serial;
                serial_Text.Text = $"Серийный номер: {gen.serial}";
                battery_Text.Text = $"Состояние аккумулятора: {gen.statBatt}";
                // Each version part is printed as its bytes joined by dots, e.g. bytes 1, 2, 17
                // give "1.2.17"; soft must hold at least four parts.
                soft1_Text.Text = $"Версия ПО 1: {string.Join(".", soft[0])}";
                soft2_Text.Text = $"Версия ПО 2: {string.Join(".", soft[1])}";
                soft3_Text.Text = $"Версия ПО 3: {string.Join(".", soft[2])}";
                soft4_Text.Text = $"Версия ПО 4: {string.Join(".", soft[3])}";
            });
        }
        private void monitoring_Button_Click(object sender, RoutedEventArgs e)
        {
            RunWorker((s, a) => a.Result = GetDataController.turnOffMonitoring(), null, (s, a) =>
            {
                // turnOffMonitoring gives a nullable bool: in the tests, a device answer of 3
                // gives true, 0 gives false, and no answer gives null, which is shown the same as
                // an error.
                bool? res = a.Error == null ? (bool?)a.Result : null;
                ShowMessage(res == true ? "Мониторинг выключен" : res == false ? "Мониторинг не выключен" : "Прибор не отвечает");
            });
        }
    }
}
