/*
 * This control finds the device's recordings in a date range, loads the chosen one, shows it as a
 * table and as charts, and saves it or loads a saved file. A search fills data_list through worker
 * progress and sets listDatas when it completes. Selecting an item passes its storage addresses to
 * GetDataController and chains two background jobs: measurements first, then the pulse wave.
 * ShowData draws whatever listView_datas and fpg_datas hold, whether they came from the device or
 * from a file. loadBlock, set while saving, stops both kinds of loading.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Shapes;
using Microsoft.Win32;

namespace PulseOximeter_PC_Client
{
    /// <summary>
    /// Interaction logic for PatientControl.xaml
    /// </summary>
    public partial class PatientControl : UserControl
    {
        public static PatientControl Instance;
        public static bool recordShown = false; //запись показана, графики можно располагать
        /// <summary>
        /// Set by the save click when an item is selected and checked by both the selection handler
        /// and the load click.
        /// </summary>
        public static bool loadBlock = false; //идёт сохранение, новая запись не загружается
        /// <summary>
        /// The selection handler indexes this list by data_list.SelectedIndex, so it has to stay in
        /// step with data_list.Items; it is cleared together with the list and replaced only when a
        /// search completes.
        /// </summary>
        public static List<GetDataController.ListData> listDatas = new List<GetDataController.ListData>(); //найденные записи в порядке data_list.Items
        public static List<GetDataController.fpg_data> fpg_datas = new List<GetDataController.fpg_data>(); //ФПГ показанной записи
        public static List<GetDataController.MnData> listView_datas = new List<GetDataController.MnData>(); //измерения показанной записи
        public static DateTime last_selected_start_date;
        public static DateTime last_selected_end_date;

        public PatientControl()
        {
            InitializeComponent();
            Instance = this;
            from_date.SelectedDate = to_date.SelectedDate = DateTime.Today;
            // Each toggle button is paired with its chart; one handler serves both Checked and
            // Unchecked, so any change re-runs the layout.
            PlotsLogic.checking.Add(hrb, hr_chart);
            PlotsLogic.checking.Add(satb, sat_chart);
            PlotsLogic.checking.Add(perb, per_chart);
            PlotsLogic.checking.Add(pulb, pul_chart);
            foreach (ToggleButton button in PlotsLogic.checking.Keys)
            {
                button.Checked += plots_Changed;
                button.Unchecked += plots_Changed;
            }
        }
        public static void SetVisible(UIElement elem)
        {
            elem.Visibility = Visibility.Visible;
        }
        /// <summary>
        /// True when the worker failed or returned null; the message is shown here, so callers just
        /// return.
        /// </summary>
        private static bool NoResult(RunWorkerCompletedEventArgs e) //фоновый процесс завершился ошибкой или без результата
        {
            if (e.Error == null && e.Result != null) { return false; }
            MainWindow.ShowMessage("Прибор не отвечает");
            return true;
        }
        private void show_Button_Click(object sender, RoutedEventArgs e) //поиск записей прибора за период
        {
            if (from_date.SelectedDate == null || to_date.SelectedDate == null)
            {
                MainWindow.ShowMessage("Выберите дату");
                return;
            }
            GetDataController.startTime = from_date.SelectedDate.Value.Date;
            // The end is moved to 23:59:59 so the whole last day counts, e.g. a To date of 5 March
            // gives 5 March 23:59:59.
            GetDataController.endTime = to_date.SelectedDate.Value.Date.Add(new TimeSpan(23, 59, 59));
            data_list.Items.Clear();
            listDatas.Clear();
            // The list stays disabled while searching, because items appear through progress
            // before listDatas is filled; a selection then would index an empty list.
            data_list.IsEnabled = show_Button.IsEnabled = false;
            // Each progress item is a text line for one recording; the tests show that
            // DataController.Parser turns it back into its start and end. On failure the partial
            // list is cleared.
            MainWindow.RunWorker(GetDataController.Main_Data_DoWork, (s, a) => data_list.Items.Add(a.UserState), (s, a) =>
            {
                data_list.IsEnabled = show_Button.IsEnabled = true;
                if (NoResult(a)) { data_list.Items.Clear(); return; }
                listDatas = (List<GetDataController.ListData>)a.Result;
            });
        }
        private void data_list_SelectionChanged(object sender, SelectionChangedEventArgs e) //загрузка выбранной записи с прибора
        {
            // SelectedIndex is -1 when the selection is cleared, as the search's Items.Clear and
            // the load's UnselectAll do.
            if (loadBlock || data_list.SelectedIndex < 0) { return; }
            GetDataController.ListData item = listDatas[data_list.SelectedIndex];
            // GetData_DoWork reads sdLoc and GetFPG_DoWork reads sdLocFPG, so both are set before
            // the first worker starts.
            GetDataController.sdLoc = item.sdLocDate;
            GetDataController.sdLocFPG = item.sdLocFPG;
            last_selected_start_date = item.startDate;
            last_selected_end_date = item.endDate;
            MainWindow.RunWorker(GetDataController.GetData_DoWork, null, (s, a) =>
            {
                if (NoResult(a)) { return; }
                listView_datas = (List<GetDataController.MnData>)a.Result;
                // The pulse wave is requested only after the measurements succeed, so the two
                // requests to the port never overlap; if either fails, the charts keep the
                // previous record.
                MainWindow.RunWorker(GetDataController.GetFPG_DoWork, null, (s2, a2) =>
                {
                    if (NoResult(a2)) { return; }
                    fpg_datas = (List<GetDataController.fpg_data>)a2.Result;
                    ShowData(item.startDate);
                });
            });
        }
        private static void Draw(Polyline line, IEnumerable<Point> points) //график по точкам (ось Y вверх)
        {
            // WPF's Y axis points down, so Y is negated to draw larger values higher, e.g. (3, 72)
            // becomes (3, -72).
            line.Points = new PointCollection(points.Select(p => new Point(p.X, -p.Y)));
        }
        private static IEnumerable<Point> Histogram(IEnumerable<double> values) //столбцы распределения значений
        {
            // Equal values form one bar of width 1 centred on the value, with height equal to
            // their count, outlined by four points. For values 72, 72, 75 this gives (71.5,0),
            // (71.5,2), (72.5,2), (72.5,0), (74.5,0), (74.5,1), (75.5,1), (75.5,0). Bars sit in
            // ascending order, so the polyline runs left to right.
            return values.GroupBy(v => v).OrderBy(g => g.Key).SelectMany(g => new[]
            {
                new Point(g.Key - 0.5, 0), new Point(g.Key - 0.5, g.Count()), new Point(g.Key + 0.5, g.Count()), new Point(g.Key + 0.5, 0)
            });
        }
        private void ShowData(DateTime start) //показ записи в таблице и на графиках
        {
            data_grid.ItemsSource = listView_datas;
            // X is the number of seconds since the record's start, e.g. a measurement at 10:00:01
            // in a record from 10:00:00 is drawn at 1.
            Draw(hr_line, listView_datas.Select(d => new Point((d.date - start).TotalSeconds, d.PR)));
            Draw(sat_line, listView_datas.Select(d => new Point((d.date - start).TotalSeconds, d.spo2)));
            Draw(per_line, listView_datas.Select(d => new Point((d.date - start).TotalSeconds, d.perfusion)));
            // The pulse wave has no timestamps, so each sample is placed at its index.
            Draw(pul_line, fpg_datas.Select((d, i) => new Point(i, d.fpg)));
            Draw(hist1_line, Histogram(listView_datas.Select(d => (double)d.PR)));
            Draw(hist2_line, Histogram(listView_datas.Select(d => d.spo2)));
            record_Text.Text = $"Запись от {start}";
            recordShown = true;
            // Called with nulls to apply the current toggle states to the newly drawn charts.
            plots_Changed(null, null);
            // Saving is allowed only when there are measurements to save.
            save_Button.IsEnabled = listView_datas.Count != 0;
        }
        private void plots_Changed(object sender, RoutedEventArgs e) //скрытие выключенных графиков и расположение остальных
        {
            foreach (var elem in PlotsLogic.checking)
            {
                // This loop only hides charts; it makes none visible.
                if (elem.Key.IsChecked != true) { elem.Value.Visibility = Visibility.Collapsed; }
            }
            // The two histograms are built from PR and spo2, so they follow the heart-rate and
            // saturation buttons.
            if (hrb.IsChecked != true) { hist1.Visibility = Visibility.Collapsed; }
            if (satb.IsChecked != true) { hist2.Visibility = Visibility.Collapsed; }
            PlotsLogic.LocationLogic();
            PlotsLogic.LocationLogicHist();
        }
        private void chart_button_Changed(object sender, RoutedEventArgs e) //переключение между таблицей и графиками
        {
            bool charts_shown = chart_button.IsChecked == true;
            charts.Visibility = charts_shown ? Visibility.Visible : Visibility.Collapsed;
            data_grid.Visibility = charts_shown ? Visibility.Collapsed : Visibility.Visible;
        }
        private void save_Button_Click(object sender, RoutedEventArgs e)
        {
            // With no selection, as after loading a file, the save still runs but without the
            // progress state and without loadBlock.
            if (data_list.SelectedItems.Count != 0) //сохранение выбранной записи: отображение прогресса, его снимает DataController.resSave
            {
                save_Button.Content = "Сохранение...";
                save_Button.Background = Brushes.LightGray;
                data_list.IsHitTestVisible = save_Button.IsHitTestVisible = false;
                loadBlock = true;
            }
            new DataController().SaveDataLogic(listView_datas, listDatas, fpg_datas, data_list.SelectedItems);
        }
        private void load_Button_Click(object sender, RoutedEventArgs e) //загрузка сохранённого файла
        {
            OpenFileDialog dialog = new OpenFileDialog() { Filter = "Telsatix files (*.TELSATIXDATA)|*.TELSATIXDATA" };
            // loadBlock is checked first, so no dialog opens while a save runs.
            if (loadBlock || dialog.ShowDialog() != true) { return; }
            DataController.AllDatas all;
            DateTime start;
            try
            {
                (object datas, start) = new DataController().LoadData(dialog.FileName);
                all = (DataController.AllDatas)datas;
            }
            catch (Exception) //чужой или переименованный файл
            {
                MainWindow.ShowMessage("Не удалось загрузить файл");
                return;
            }
            listView_datas = all.mndata;
            fpg_datas = all.fpdata;
            last_selected_start_date = all.start_date;
            last_selected_end_date = all.end_date;
            // Clears the device selection, since the shown data no longer belongs to it; the
            // resulting SelectionChanged has index -1 and is ignored.
            data_list.UnselectAll();
            ShowData(start);
        }
    }
}
