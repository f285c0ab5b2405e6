/*
 * Saves device recordings to disk and loads them back. SaveDataLogic decides what to save. With
 * nothing selected it saves the data already on screen. Otherwise it maps the first selected
 * interval to its device addresses and either reuses data already loaded or fetches it with
 * GetDataController background workers, running the measurement download before the FPG download.
 * Every path that saves ends in resSave, which calls Saving to write a tab-separated .csv and a
 * Slim-serialized AllDatas file; the static resData carries the record being built across these
 * asynchronous callbacks. LoadData reads such a file back and recovers the start time from its
 * name.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.IO;
using System.Windows.Forms;
using System.Windows.Media.Effects;
using System.Windows;
using NFX.Serialization.Slim;
using System.Runtime.Serialization;
using System.Collections.Generic;

namespace PulseOximeter_PC_Client
{
    class DataController //класс для занятия сохранением и загрузкой
    {
        [Serializable]
        [DataContract(IsReference = true)]
        public class AllDatas //класс для хранения всех данных
        {
            [DataMember]
            public DateTime start_date;  //дата начала сбора данных
            [DataMember]
            public DateTime end_date; //дата окончания сбора данных
            [DataMember]
            public List<GetDataController.MnData> mndata = new List<GetDataController.MnData>(); //все данные от прибора
            [DataMember]
            public List<GetDataController.fpg_data> fpdata = new List<GetDataController.fpg_data>(); //все данные ФПГ объединенные в листы по 300 точек
        }
        readonly private SlimSerializer slim_formatter = new SlimSerializer(typeof(AllDatas)); //из файла собирается только AllDatas
        /// <summary>
        /// Set by Saving: true only when the user confirmed the save dialog. resSave reads it
        /// afterwards to decide whether to show the "saved" confirmation.
        /// </summary>
        private bool checkSave = false;
        static public BlurEffect blur = new BlurEffect();
        /// <summary>
        /// Replaced at the start of every SaveDataLogic call; the worker callbacks fill its mndata
        /// and fpdata before resSave runs.
        /// </summary>
        private static AllDatas resData; //финальный экземпляр класса полученнык данных для сохранения
        /// <summary>
        /// _name and _ext keep the file name and extension chosen in SaveDataLogic, so that
        /// resSave, running later from a worker callback, can pass them to Saving.
        /// </summary>
        static string _name = "";
        static string _ext = "";
        static string _filter = "";

        /// <summary>
        /// Deserializes the whole file into an AllDatas and writes its FPG values, one per line, to
        /// a file named after the full path with .csv appended, overwriting any existing one. It
        /// returns the raw object together with the start time parsed from the file name. The name
        /// must follow the serial_Y.M.D_h.m.s_Y.M.D_h.m.s pattern that SaveDataLogic builds, or
        /// ParserFromFileName throws.
        /// </summary>
        public (object,DateTime) LoadData(string fileName)                //ф-я для загрузки файла
        {
            using (FileStream file = new FileStream(fileName, FileMode.OpenOrCreate)) //открытие выбранного файла
            {
                object DatasFromFile = slim_formatter.Deserialize(file);            //десериализация всех мона данных из файла в объект
                AllDatas datas = (AllDatas)DatasFromFile;                            //преобразование объекта к нужному классу

                StreamWriter w = new StreamWriter(fileName+".csv");                 //запись данных в формат csv в текущей папке
                foreach (var item in datas.fpdata)
                {
                    w.WriteLine($"{item.fpg}");
                }
                w.Close();

                return (DatasFromFile, ParserFromFileName(fileName));                               //возврат объекта классу PatientControl для дальнейшей обработки
            }
        }

        /// <summary>
        /// Used by Parser to reach the end of a string by reading the reversed string from its
        /// front.
        /// </summary>
        static string StringReverse(string s) //функция переворота строки на обратную сторону
        {
            char[] charArray = s.ToCharArray();
            Array.Reverse(charArray);
            return new string(charArray);
        }
        /// <summary>
        /// Parser relies on it returning the text before the first '-', including any trailing
        /// space, which DateTime.Parse accepts.
        /// </summary>
        static string DelimiterString(string s) //функция считывания строки до первого встреченного символа -
        {
            string outp_st = "";
            for (int i = 0; i < s.Length-1; i++)
            {              
                if (s[i] == '-')
                    break;
                outp_st += s[i];
            }
            return outp_st;
        }
        /// <summary>
        /// Takes the part after the last backslash and splits it on '_'. Element 1 is the start
        /// date as Y.M.D and element 2 the start time as h.m.s, matching the names SaveDataLogic
        /// builds. For serial_Y.M.D_h.m.s_Y.M.D_h.m.s.ext only these two parts are read, so the end
        /// time and the extension are ignored. Missing parts or non-numeric pieces make it throw.
        /// </summary>
        public DateTime ParserFromFileName(string fileName) //функция получения даты и времени из имени файла
        {
            string[] str = fileName.Split('\\');
            string[] str1 = str[str.Length - 1].Split('_');
            string[] date1 = str1[1].Split('.');
            string[] date2 = str1[2].Split('.');


            DateTime st_date = new DateTime(int.Parse(date1[0]), int.Parse(date1[1]), int.Parse(date1[2]),
                                                 int.Parse(date2[0]), int.Parse(date2[1]), int.Parse(date2[2]));
            
            return st_date;
        }
        /// <summary>
        /// Splits a "start - end" list entry. The start is the text before the first '-'. The end
        /// is found by reversing the string, taking the text before its first '-' and reversing
        /// that back, which yields the text after the last '-'. Both parts go through
        /// DateTime.Parse under the current culture, so the dates themselves must contain no '-'
        /// and must be in a format that culture parses.
        /// </summary>
        public (DateTime,DateTime)  Parser(string list_item) //функция-парсер списка дат для выделения нужной для сохранения данных
        {
            DateTime st_date = DateTime.Parse(DelimiterString(list_item));
            DateTime ed_date = DateTime.Parse(StringReverse(DelimiterString(StringReverse(list_item))));
            return (st_date, ed_date);
        }


        //функция для сохранения файла
        private void Saving(object datas,string fileName, string defaultExt)
        {
            // On Cancel it clears checkSave and writes nothing. Otherwise it writes two files from
            // the chosen name. The first is a .csv with one tab-separated line per FPG point,
            // where line j also carries the SpO2 and pulse rate of measurement j while such a
            // measurement exists. The second is the serialized datas object with defaultExt
            // appended. The .csv is built from the static resData, not from the datas argument.
            // Example: 3 FPG points and 2 measurements give two three-column lines and one line
            // holding only the FPG value.
            SaveFileDialog saveFileDialog1 = new SaveFileDialog();

            saveFileDialog1.Filter = "Telsatix files (*.TELSATIXDATA)|*.TELSATIXDATA";
            saveFileDialog1.FileName = fileName;
            if (saveFileDialog1.ShowDialog() == System.Windows.Forms.DialogResult.Cancel)
            {
                checkSave = false;
                return;
            }
            checkSave = true;
            string fname = Path.GetFullPath(saveFileDialog1.FileName);

            StreamWriter w = new StreamWriter(fname + ".csv");
            for (int j = 0; j < resData.fpdata.Count; j++)
            {
                if (j < resData.mndata.Count)
                {
                    w.WriteLine($"{resData.fpdata[j].fpg}\t{resData.mndata[j].spo2}\t{resData.mndata[j].PR}");
                }
                else
                {
                    w.WriteLine($"{resData.fpdata[j].fpg}");
                }
            }
            w.Close();
            // FileMode.Create overwrites an existing file of the same name.
            using (FileStream file = new FileStream(fname + defaultExt, FileMode.Create, FileAccess.Write))
            {
                slim_formatter.Serialize(file, datas);
            }
        }
        /// <summary>
        /// Blurs the whole window with radius 4 while the save confirmation box is open; each call
        /// creates a new effect.
        /// </summary>
        public static void ApplyBlurEffect(Window win)
        {
            BlurEffect blur = new BlurEffect();
            blur.Radius = 4;
            win.Effect = blur;
        }
        public static void ClearBlurEffect(Window win)
        {
            win.Effect = null;
        }

        /// <summary>
        /// listView_datas and fpg_datas are the data currently loaded, main_datas holds the device
        /// addresses of each interval, and selectedItems are the chosen "start - end" entries. An
        /// index found in PatientControl.listDatas is also used in main_datas and in the items of
        /// PatientControl.Instance.data_list, so all three must share one order. Only the first
        /// selected interval is saved.
        /// </summary>
        public void SaveDataLogic(List<GetDataController.MnData> listView_datas,List<GetDataController.ListData> main_datas,
                                  List<GetDataController.fpg_data> fpg_datas, IList selectedItems)
        {
            resData = new AllDatas();
            int selectedItemCount = selectedItems.Count; //кол-во выбранных для экспорта данных
            List<int> local_selected_items = new List<int>();   //локальный лист индексов выбранных дат для экспорта из общего списка дат
            int i = 0;
            //выделение выбранных интервалов сбора данных
            while (selectedItemCount > 0)
            {
                (DateTime date1, DateTime date2) = Parser(selectedItems[selectedItemCount - 1].ToString());

                // Each pass scans listDatas from index 0 until both parsed dates match, then
                // resets i and moves to the previous selected item. Example: selecting the entries
                // at indexes 4 then 1 yields [1,4] here, and the Reverse below turns it into
                // [4,1], the selection order.
                if (date1 == PatientControl.listDatas[i].startDate && date2 == PatientControl.listDatas[i].endDate)
                {
                    local_selected_items.Add(i);
                    i = 0;
                    selectedItemCount -= 1;
                }
                else
                {
                    i += 1;
                }
            }
            local_selected_items.Reverse();  //переворачиваем коллекцию выбранных индексов
            i = 0;
            selectedItemCount = selectedItems.Count;

            ///---------------------------------------------------------------------------
            ///если не выбрано ничего для экспорта, то сохраняем все данные 
            
            string name = "";
            string ext = ".TelsatixData";
            string filter = "Telsatix files (*.TELSATIXDATA)|*.TELSATIXDATA";
            // With nothing selected, the data already displayed is saved as it is, labelled with
            // the dates of the last selected interval. The name uses the same
            // serial_Y.M.D_h.m.s_Y.M.D_h.m.s pattern that ParserFromFileName reads back, with no
            // zero padding.
            if (selectedItemCount == 0 && listView_datas.Count != 0)
            {
                if (fpg_datas.Count != 0)
                {
                    resData.fpdata = fpg_datas;
                }
                else
                {
                    resData.fpdata = new List<GetDataController.fpg_data>();
                }
                resData.mndata = listView_datas;
                resData.start_date = PatientControl.last_selected_start_date;
                resData.end_date = PatientControl.last_selected_end_date;
                name = $"{MainWindow.Snum}_{resData.start_date.Year}.{resData.start_date.Month}.{resData.start_date.Day}_{resData.start_date.Hour}.{resData.start_date.Minute}.{resData.start_date.Second}_{resData.end_date.Year}.{resData.end_date.Month}.{resData.end_date.Day}_{resData.end_date.Hour}.{resData.end_date.Minute}.{resData.end_date.Second}";
                Saving(resData, name,ext);
                return;
            }
            if (selectedItemCount == 0) //не выбрано ничего и нет данных: сохранять нечего
            {
                return;
            }

            ///---------------------------------------------------------------------------
            ///если выбрано для сохранения

            (DateTime startDate, DateTime endDate) = Parser(PatientControl.Instance.data_list.Items[local_selected_items[i]].ToString());
            // GetData_DoWork and GetFPG_DoWork send these static addresses to the device, so they
            // must be set before either worker starts.
            GetDataController.sdLoc = main_datas[local_selected_items[i]].sdLocDate;
            GetDataController.sdLocFPG = main_datas[local_selected_items[i]].sdLocFPG;
            name = $"{MainWindow.Snum}_{startDate.Year}.{startDate.Month}.{startDate.Day}_{startDate.Hour}.{startDate.Minute}.{startDate.Second}_{endDate.Year}.{endDate.Month}.{endDate.Day}_{endDate.Hour}.{endDate.Minute}.{endDate.Second}";
            resData.start_date = startDate;
            resData.end_date = endDate;
            // Kept statically because resSave may run later from a worker callback rather than
            // from within this call.
            _name = name;
            _ext = ext;
            _filter = filter;

            ///---------------------------------------------------------------------------
            ///если данные уже загружены, то просто сохраняю их
            if (listView_datas.Count != 0 && DateTime.Compare(listView_datas[0].date, startDate) >= 0 &&
                DateTime.Compare(listView_datas[listView_datas.Count - 1].date, endDate) <= 0)
            {
                // Reached when the displayed measurements lie inside the chosen interval (the
                // first no earlier than its start, the last no later than its end). Only the FPG
                // may still need fetching, and an empty FPG list triggers that download.
                resData.mndata = listView_datas;
                if (fpg_datas.Count != 0)
                {
                    resData.fpdata = fpg_datas;
                    resSave();
                }
                else
                {                   
                    //параллельно запускаем фоновый процесс выгрузки ФПГ
                    BackgroundWorker worker2 = new BackgroundWorker() { WorkerReportsProgress = true };
                    worker2.DoWork += GetDataController.GetFPG_DoWork;
                    worker2.RunWorkerCompleted += GetFPG_RunWorkerCompleted;
                    // GetFPG_RunWorkerCompleted stores the result and calls resSave, so this
                    // method returns before anything is saved.
                    worker2.RunWorkerAsync();
                }

            }
            else//если данных данных ещё нет, то нужно их найти предварительно 
            {
                //параллельно запускаем фоновый процесс выгрузки данных МОНА
                BackgroundWorker worker = new BackgroundWorker() { WorkerReportsProgress = true };
                worker.DoWork += GetDataController.GetData_DoWork;
                worker.RunWorkerCompleted += GetData_RunWorkerCompleted;
                // The measurement download runs first, and its completion handler starts the FPG
                // download, so the two run one after the other with the addresses set above.
                worker.RunWorkerAsync();
            }
            i += 1;

        }
        /// <summary>
        /// Last step of every path that saves. A null list means a download worker caught an
        /// exception and left no result, which is reported as the device not responding. The
        /// message box and the button reset go through Dispatcher.CurrentDispatcher, the dispatcher
        /// of whichever thread runs this method. They therefore reach the UI only when this runs on
        /// the UI thread, as RunWorkerCompleted handlers normally do when their worker was started
        /// from it.
        /// </summary>
        void resSave()
        {
            if (resData.mndata == null || resData.fpdata == null) //прибор не ответил при выгрузке записи
            {
                MainWindow.ShowMessage("Прибор не отвечает");
            }
            else
            {
                Saving(resData, _name, _ext);
            }
            if (checkSave == true)
            {
                // The window stays blurred until the box is closed with OK.
                System.Windows.Threading.Dispatcher.CurrentDispatcher.Invoke(() => { ApplyBlurEffect(MainWindow.Instance.win); if (Xceed.Wpf.Toolkit.MessageBox.Show("Файл сохранен!") == MessageBoxResult.OK) { ClearBlurEffect(MainWindow.Instance.win); } });
            }
            //очищение отображаемого прогресса
            System.Windows.Threading.Dispatcher.CurrentDispatcher.Invoke(() =>
            {
                // Restores the save button and unlocks the list and PatientControl.loadBlock,
                // whether the save succeeded or the dialog was cancelled.
                PatientControl.Instance.save_Button.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(153, 226, 255));
                PatientControl.Instance.save_Button.Content = "Сохранить";
                PatientControl.Instance.data_list.IsHitTestVisible = true;
                PatientControl.Instance.save_Button.IsHitTestVisible = true;
                PatientControl.loadBlock = false;
            });

        }



        /// <summary>
        /// Stores the measurements, then starts the FPG download. resData.mndata is null if the
        /// worker failed, and resSave reports that once the FPG step finishes.
        /// </summary>
        private void GetData_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            resData.mndata = (List<GetDataController.MnData>)e.Result;
            //параллельно запускаем фоновый процесс выгрузки ФПГ
            BackgroundWorker worker2 = new BackgroundWorker() { WorkerReportsProgress = true };
            worker2.DoWork += GetDataController.GetFPG_DoWork;
            worker2.RunWorkerCompleted += GetFPG_RunWorkerCompleted;
            worker2.RunWorkerAsync();
        }
        /// <summary>
        /// Last link of the download chain: stores the FPG list and hands over to resSave.
        /// </summary>
        private void GetFPG_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            resData.fpdata = (List<GetDataController.fpg_data>)e.Result;
            resSave();
        }
    }
}
