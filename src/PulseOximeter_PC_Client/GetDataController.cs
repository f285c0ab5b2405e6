/*
 * Talks to the pulse oximeter over a serial port and turns its binary replies into objects.
 * Connect opens the shared static port. Each request method then writes a short command, polls
 * BytesToRead in 10 ms steps, and gives up after about two seconds without enough bytes. Every
 * exchange holds the static locker, so background workers started together take turns on the port.
 * The streaming methods run as BackgroundWorker DoWork handlers: they read fixed-size packets
 * until an end packet or a timeout, and they take their inputs from static fields that must be set
 * before they start.
 */
using System.Collections.Generic;
using Microsoft.Win32;
using System.Management;
using System.Linq;
using System.Text.RegularExpressions;
using System;
using System.Runtime.Serialization;
using System.Threading;
using System.ComponentModel;
using System.IO.Ports;

namespace PulseOximeter_PC_Client
{
    public class GetDataController
    {
        /// <summary>
        /// Taken by every method that exchanges bytes with the device, so one request's reply
        /// cannot be consumed by another. Connect and disconnect do not take it.
        /// </summary>
        static public object locker = new object();
        /// <summary>
        /// Reply to the general data request: a serial number and a battery status byte.
        /// </summary>
        public class GenData
        {
            public int serial { get; set; }
            public byte statBatt { get; set; }

        }
        /// <summary>
        /// One recording interval reported by Main_Data_DoWork, with the two 12-byte addresses that
        /// GetData_DoWork and GetFPG_DoWork send back to fetch its measurements and FPG.
        /// </summary>
        public class ListData
        {
            public DateTime startDate { get; set; }
            public DateTime endDate { get; set; }

            public byte[] sdLocDate { get; set; }
            public byte[] sdLocFPG { get; set; }
        }
        /// <summary>
        /// date is the day GetLogs_DoWork asks for; startTime and endTime bound the interval list
        /// that Main_Data_DoWork requests. Each year must lie between 2000 and 2255, because the
        /// year minus 2000 goes through Convert.ToByte, which throws otherwise. The default
        /// DateTime has year 1 and fails.
        /// </summary>
        static public DateTime date = new DateTime();
        static public DateTime startTime = new DateTime();
        static public DateTime endTime = new DateTime();
        /// <summary>
        /// sdLoc and sdLocFPG are copied byte by byte into the requests of GetData_DoWork and
        /// GetFPG_DoWork. They need at least 12 bytes, and any bytes past the twelfth are not sent.
        /// </summary>
        public static byte[] sdLoc = new byte[12]; //адрес для сбора обычных данных
        public static byte[] sdLocFPG = new byte[12]; //адрес для сбора фпг данных

        /// <summary>
        /// One log entry: the echoed request code and command, the time as HH:mm:ss text, and the
        /// code text produced by LogCodeRedefiner.
        /// </summary>
        public class LogsData
        {
            public byte codeSend { get; set; }
            public byte codeReq { get; set; }
            public string date { get; set; }
            public string codeLog { get; set; }

        }
        /// <summary>
        /// One measurement decoded from a 20-byte GetData_DoWork packet; also serialized inside
        /// DataController.AllDatas.
        /// </summary>
        [Serializable]
        [DataContract(IsReference = true)]
        public class MnData
        {
            [DataMember]
            public DateTime date { get; set; }
            [DataMember]
            public int PR { get; set; }
            [DataMember]
            public int upperPR { get; set; }
            [DataMember]
            public int lowerPR { get; set; }
            [DataMember]
            public double spo2 { get; set; }
            [DataMember]
            public int upperSPO2 { get; set; }
            [DataMember]
            public int lowerSPO2 { get; set; }
            [DataMember]
            public double perfusion { get; set; }
            [DataMember]
            public string signalQuality { get; set; }
        }

        /// <summary>
        /// One FPG sample, a signed 32-bit value taken from a 6-byte packet.
        /// </summary>
        [Serializable]
        [DataContract(IsReference = true)]
        public class fpg_data
        {
            [DataMember]
            public int fpg { get; set; }
        }
        /// <summary>
        /// Shared by all methods; null until the first Connect, and still set after disconnect.
        /// </summary>
        public static SerialPort _serialPort;
        /// <summary>
        /// Lists the COM ports of USB devices whose registry key name starts with VID_{VID}, then
        /// any single character, then PID_{PID}, ignoring case. A port counts only if it appears
        /// both in SerialPort.GetPortNames and as a DeviceID of the WMI Win32_SerialPort class.
        /// Each port is removed from that candidate list when taken, so it is returned at most once
        /// even if several registry instances name it.
        /// </summary>
        public static List<string> GetComPort(string VID, string PID)
        {
            Regex regex = new Regex(string.Format(@"^VID_{0}.PID_{1}", VID, PID), RegexOptions.IgnoreCase);
            List<string> comports = new List<string>();
            RegistryKey rk1 = Registry.LocalMachine;
            RegistryKey rk2 = rk1.OpenSubKey("SYSTEM\\CurrentControlSet\\Enum");
            RegistryKey rk3 = rk2.OpenSubKey("USB");

            List<string> dev = new List<string>();
            using (ManagementObjectSearcher Searcher = new ManagementObjectSearcher(@"SELECT * FROM WIN32_SerialPort"))
            {
                string[] ports = SerialPort.GetPortNames();
                var usbPorts = Searcher.Get().Cast<ManagementBaseObject>().ToList();
                // The inner join on the port name keeps only names that both sources know;
                // Distinct drops repeats.
                dev = ports.Join(usbPorts, n => n, p => p["DeviceID"].ToString(), (n, p) => n).Distinct().ToList();
            }

            foreach (string vidpid in rk3.GetSubKeyNames())
            {
                if (regex.Match(vidpid).Success)
                {
                    RegistryKey rk4 = rk3.OpenSubKey(vidpid);
                    // Each subkey is one device instance; its Device Parameters key holds the
                    // assigned PortName.
                    foreach (string sk in rk4.GetSubKeyNames())
                    {
                        RegistryKey rk5 = rk4.OpenSubKey(sk);
                        string loc = (string)rk5.GetValue("LocationInformation");
                        RegistryKey rk6 = rk5.OpenSubKey("Device Parameters");
                        string comport = (string)rk6.GetValue("PortName");
                        if (!string.IsNullOrEmpty(comport))
                        {
                            if (dev.Contains(comport))
                            {
                                dev.Remove(comport);
                                comports.Add(comport);
                            }

                        }
                    }
                }
            }
            return comports;
        }

        /// <summary>
        /// Clears DTR and RTS, drops buffered bytes in both directions, then closes and disposes
        /// the port. Any exception is only written to the console, and Close is called again in
        /// finally. _serialPort is not set to null, so later calls repeat these steps on the old
        /// object.
        /// </summary>
        static public void disconnect()
        {

            if (_serialPort == null)
            {
                return;
            }


            try
            {
                _serialPort.DtrEnable = false;
                _serialPort.RtsEnable = false;
                _serialPort.DiscardInBuffer();
                _serialPort.DiscardOutBuffer();
                _serialPort.Close();
                _serialPort.Dispose();
            }
            catch (Exception ex)
            {
                Console.WriteLine("ERROR: " + ex.ToString() + "MESSAGE  " + ex.Message);
            }
            finally
            {
                _serialPort.Close();
            }
        }

        /// <summary>
        /// Always closes any previous port first, then opens portName at 115200 baud with 8 data
        /// bits, no parity and one stop bit. Only writes get a timeout (1000 ms); reads in this
        /// class are issued only after BytesToRead shows enough bytes. When the port cannot be
        /// opened, it cleans up and returns false.
        /// </summary>
        public static bool Connect(string portName)
        {

            disconnect();
            _serialPort = new SerialPort()
            {
                PortName = portName,
                BaudRate = 115200,
                StopBits = StopBits.One,
                Parity = Parity.None,
                DataBits = 8,
                WriteTimeout = 1000,
            };
            try
            {
                _serialPort.Open();
                // Drops stale bytes so that the first reply read belongs to the first request.
                _serialPort.DiscardInBuffer();
                _serialPort.DiscardOutBuffer();
            }

            catch (Exception)
            {
                disconnect();
                return false;
            }
            return true;

        }
        /// <summary>
        /// Returns a copy of srcArray from start to end, both inclusive. When start &gt; end it
        /// walks backwards and returns the bytes reversed: delimiter(a, 2, 3) gives {a[2], a[3]}
        /// and delimiter(a, 3, 2) gives {a[3], a[2]}. Indexes outside srcArray throw.
        /// </summary>
        public static byte[] delimiter(byte[] srcArray, int start, int end) //копирование нужной подстроки массива
        {
            if (start > end) //если данные записаны от конца к началу (например время в данные в байтовом формате)
            {
                byte[] destArray = new byte[start - end + 1];
                int j = 0;
                for (int i = start; i >= end; i--)
                {
                    destArray[j] = srcArray[i];
                    j++;
                }
                return destArray;
            }
            else
            {
                byte[] destArray = new byte[end - start + 1];
                int j = 0;
                for (int i = start; i <= end; i++)
                {
                    destArray[j] = srcArray[i];
                    j++;
                }
                return destArray;
            }

        }
        /// <summary>
        /// Formats 3 bytes as h:m:s and 6 bytes as year.month.day h:m:s, adding 2000 to the year
        /// byte. Numbers are not zero-padded, and any other length gives an empty string.
        /// </summary>
        static string byteToString(byte[] date) //парсер из байтового формата даты в строковый
        {
            switch (date.Length)
            {
                case 3:
                    return $"{date[0]}:{date[1]}:{date[2]}";
                case 6:
                    return $"{date[0] + 2000}.{date[1]}.{date[2]} {date[3]}:{date[4]}:{date[5]}";
                default:
                    return "";
            }
        }
        /// <summary>
        /// Sends command 0x01 0x01, waits until at least 6 bytes arrive, then reads everything
        /// buffered. The serial number is bytes 2 and 3 as an unsigned 16-bit value in the
        /// machine's byte order (on little-endian Windows, byte 2 is the low byte), and byte 4 is
        /// the battery status. Returns null on timeout or when neither of the first two bytes is
        /// 0x01.
        /// </summary>
        public static GenData GeneralData()
        {
            lock (locker)
            {
                byte[] gendataReq = new byte[] { 0x01, 0x01 };
                _serialPort.Write(gendataReq, 0, gendataReq.Length);
                int cnt = 0;
                do
                {
                    // cnt is checked before each 10 ms sleep, so the wait ends after 201 sleeps,
                    // about two seconds. The other methods wait the same way.
                    if (cnt > 200) //если слишком долго нет ответа
                    {
                        return null;
                    }
                    cnt += 1;
                    Thread.Sleep(10);
                } while (_serialPort.BytesToRead < 6);
                byte[] genRead = new byte[_serialPort.BytesToRead];
                _serialPort.Read(genRead, 0, genRead.Length);
                if (genRead[0] == 0x01 || genRead[1] == 0x01)
                {
                    GenData genData = new GenData();
                    genData.serial = BitConverter.ToUInt16(delimiter(genRead, 2, 3), 0);
                    genData.statBatt = genRead[4];
                    return genData;
                }
                else
                {
                    return null;
                }
            }
        }
        /// <summary>
        /// Sends 0x02 0x04, reads exactly 22 bytes and cuts them into four arrays: bytes 2 to 4, 5
        /// to 11, 12 to 14 and 15 to 21 (3, 7, 3 and 7 bytes). The first two bytes are not checked.
        /// Returns null when fewer than 22 bytes arrive within the two-second wait.
        /// </summary>
        public static List<byte[]> GetSoftVersion()
        {
            lock (locker)
            {
                byte[] softReq = new byte[] { 0x02, 0x04 };
                _serialPort.Write(softReq, 0, softReq.Length);
                List<byte[]> softversions = new List<byte[]>();
                byte[] versionRead = new byte[22];
                int cnt = 0;
                do
                {
                    if (cnt > 200) //если слишком долго нет ответа
                    {
                        return null;
                    }
                    cnt += 1;
                    Thread.Sleep(10);
                } while (_serialPort.BytesToRead < 22);
                _serialPort.Read(versionRead, 0, 22);
                softversions.Add(delimiter(versionRead, 2, 4));
                softversions.Add(delimiter(versionRead, 5, 11));
                softversions.Add(delimiter(versionRead, 12, 14));
                softversions.Add(delimiter(versionRead, 15, 21));
                return softversions;
            }
        }
        /// <summary>
        /// Sends 0x01 0x06 and reads the reply once at least 3 bytes arrive. Byte 2 gives the
        /// result: 0 returns false and any other value returns true. null means no reply in time, a
        /// header with neither 0x01 in byte 0 nor 0x06 in byte 1, or an exception while writing or
        /// reading.
        /// </summary>
        static public bool? turnOffMonitoring()
        {
            lock (locker)
            {
                byte[] turnOffMonitoringREQ = new byte[] { 0x01, 0x06 };
                try
                {
                    _serialPort.Write(turnOffMonitoringREQ, 0, turnOffMonitoringREQ.Length);
                    int cnt = 0;
                    do
                    {
                        if (cnt > 200) //если слишком долго нет ответа
                        {
                            return null;
                        }
                        cnt += 1;
                        Thread.Sleep(10);
                    } while (_serialPort.BytesToRead < 3);
                    byte[] turnOffMonitoringANS = new byte[_serialPort.BytesToRead];
                    _serialPort.Read(turnOffMonitoringANS, 0, turnOffMonitoringANS.Length);
                    if (turnOffMonitoringANS[0] == 0x01 || turnOffMonitoringANS[1] == 0x06)
                    {
                        if (turnOffMonitoringANS[2] == 0x00)
                        {
                            return false;
                        }
                        else if (turnOffMonitoringANS[2] >= 0x01)
                        {
                            return true;
                        }
                        else
                        {
                            return null;
                        }

                    }
                    else
                    {
                        return null;
                    }
                }
                catch (Exception)
                {
                    return null;
                }
            }
        }




        /// <summary>
        /// Asks for the log of the static date: command 0x01 0x02 followed by the year minus 2000,
        /// the month and the day. It reads 6-byte packets until the port closes, two seconds pass
        /// without a full packet, polling throws, or the 0x01 0xFF end packet arrives. Only packets
        /// starting with 0x01 0x02 become entries; all others are skipped. Each entry is reported
        /// through ReportProgress, so the worker must have WorkerReportsProgress set, and the full
        /// list becomes e.Result.
        /// </summary>
        public static void GetLogs_DoWork(object sender, DoWorkEventArgs e)
        {
            lock (locker)
            {
                byte[] logReq = new byte[]
                {
                    0x01, //Код запроса
                   0x02, // номер команды
                   Convert.ToByte(date.Year-2000), //Гггг
                   Convert.ToByte(date.Month), //Мм
                   Convert.ToByte(date.Day)  //Дд
                };
                int i = 0;
                _serialPort.Write(logReq, 0, logReq.Length);
                List<LogsData> logsData_list = new List<LogsData>();
                while (true)//чтение данных с прибора посылками и запись их в logsData_list
                {
                    LogsData logsData = new LogsData();
                    byte[] temp_dat = new byte[6];
                    bool isReceived = true;
                    if (!_serialPort.IsOpen)
                    {
                        break;
                    }
                    int cnt = 0;
                    try
                    {
                        while (_serialPort.BytesToRead < 6)
                        {
                            if (cnt > 200)
                            {
                                isReceived = false;
                                break;
                            }
                            cnt += 1;
                            Thread.Sleep(10);
                        }
                    }
                    catch (Exception)
                    {
                        isReceived = false;
                        break;
                    }

                    if (isReceived == false)
                    {
                        break; //если слишком долго нет ответа, то закончить чтение...
                    }

                    _serialPort.Read(temp_dat, 0, 6); //Чтение данных с прибора
                    if (temp_dat[0] == 0x01 && temp_dat[1] == 0xFF)
                    {
                        break; //если идёт ответ об окончании передачи данных, то закончить чтение
                    }

                    if (temp_dat[0] == 0x01)
                    {
                        if (temp_dat[1] == 0x02)
                        {
                            logsData.codeSend = temp_dat[0];
                            logsData.codeReq = temp_dat[1];
                            byte[] fullDate = delimiter(temp_dat, 2, 4);
                            // Bytes 2 to 4 are hour, minute and second; a year 1 date only lets
                            // them be formatted. Out-of-range values throw, which ends the worker
                            // with an error.
                            var time = new DateTime(1, 1, 1, fullDate[0], fullDate[1], fullDate[2]);
                            logsData.date = time.ToString("HH:mm:ss");
                            logsData.codeLog = LogCodeRedefiner.redefine(temp_dat[5]);
                            logsData_list.Add(logsData);
                            i += 1;
                            (sender as BackgroundWorker).ReportProgress(i, logsData);
                        }
                    }
                }
                e.Result = logsData_list;
            }
        }
        /// <summary>
        /// Progress handler for the log worker. Each reported LogsData is appended to the grid of
        /// LogsControl.Instance as it arrives, so the grid fills while reading continues. Reports
        /// without a state object are ignored.
        /// </summary>
        public static void worker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            if (e.UserState != null)
            {
                LogsControl.Instance.lgsgrid.Items.Add(e.UserState);
            }

        }




        /// <summary>
        /// Asks for the recording intervals between startTime and endTime: command 0x01 0x03
        /// followed by six bytes for each bound (year minus 2000, month, day, hour, minute,
        /// second). Replies are 38-byte packets, read under the same end conditions as the log
        /// reader. The list of ListData becomes e.Result, and each interval is also reported as
        /// "start - end" text, the shape that DataController.Parser splits.
        /// </summary>
        public static void Main_Data_DoWork(object sender, DoWorkEventArgs e)
        {
            lock (locker) //блокировка кода между потоками, чтобы не мешали друг другу
            {
                byte[] listReq = new byte[]
                {
                    0x01, //Код запроса
                    0x03, // номер команды
                    Convert.ToByte(startTime.Year-2000), //Гггг
                    Convert.ToByte(startTime.Month), //Мм
                    Convert.ToByte(startTime.Day), // Дд
                    Convert.ToByte(startTime.Hour), //чч
                    Convert.ToByte(startTime.Minute), //мм
                    Convert.ToByte(startTime.Second), //сс

                    Convert.ToByte(endTime.Year - 2000), //Гггг
                    Convert.ToByte(endTime.Month), //Мм
                    Convert.ToByte(endTime.Day), // Дд
                    Convert.ToByte(endTime.Hour), //чч
                    Convert.ToByte(endTime.Minute), //мм
                    Convert.ToByte(endTime.Second), //сс
                };
                int i = 0; //для отсчета прочитанных посылок
                _serialPort.Write(listReq, 0, listReq.Length);
                List<ListData> resData_list = new List<ListData>();
                while (true)
                {
                    ListData resData = new ListData();

                    byte[] temp_dat = new byte[38];
                    bool isReceived = true;
                    if (!_serialPort.IsOpen)
                    {
                        break;
                    }
                    int cnt = 0;
                    try
                    {
                        while (_serialPort.BytesToRead < 38)
                        {
                            if (cnt > 200)
                            {
                                isReceived = false;
                                break;
                            }
                            cnt += 1;
                            Thread.Sleep(10);
                        }
                    }
                    catch (Exception)
                    {
                        isReceived = false;
                        break;
                    }

                    if (isReceived == false)
                    {
                        break;
                    }

                    _serialPort.Read(temp_dat, 0, 38);
                    if (temp_dat[0] == 0x01 && temp_dat[1] == 0xFF)
                    {
                        break;
                    }

                    //если ответ прибора подтвержает запрос
                    if (temp_dat[0] == 0x01)
                    {
                        //если ответ прибора подтверждает данные на определённый день
                        if (temp_dat[1] == 0x03)
                        {
                            // A packet whose month and day bytes are both 0 is skipped without an
                            // entry; building a DateTime with month 0 would throw.
                            if (temp_dat[3] == 0 && temp_dat[4] == 0)
                            {
                                continue;
                            }
                            // Layout: bytes 2 to 7 hold the start time and 8 to 13 the end time
                            // (each year byte plus 2000), 14 to 25 the measurement address, and 26
                            // to 37 the FPG address.
                            resData.startDate = new DateTime(temp_dat[2] + 2000, temp_dat[3], temp_dat[4], temp_dat[5], temp_dat[6], temp_dat[7]);
                            resData.endDate = new DateTime(temp_dat[8] + 2000, temp_dat[9], temp_dat[10], temp_dat[11], temp_dat[12], temp_dat[13]);
                            resData.sdLocDate = delimiter(temp_dat, 14, 25);
                            resData.sdLocFPG = delimiter(temp_dat, 26, 37);
                            i += 1;
                            (sender as BackgroundWorker).ReportProgress(i, $"{resData.startDate} - {resData.endDate}");
                            resData_list.Add(resData);
                        }
                    }
                }
                e.Result = resData_list;
            }
        }
        /// <summary>
        /// Requests the measurements stored at sdLoc: command 0x01 0x04 plus the 12 address bytes.
        /// It reads 20-byte packets until the port closes, two seconds of silence pass, or a packet
        /// arrives whose second byte is 0xFF. Every decoded MnData is reported through
        /// ReportProgress. Any exception is only printed and leaves e.Result null, which
        /// DataController.resSave treats as no answer from the device.
        /// </summary>
        public static void GetData_DoWork(object sender, DoWorkEventArgs e)
        {
            lock (locker) //блокировка кода между тредами
            {
                try
                {
                    byte[] dataReq = new byte[]
                    {
                    0x01, //Код запроса
                    0x04, // номер команды
                    sdLoc[0], // адрес, след 12 байт
                    sdLoc[1],
                    sdLoc[2],
                    sdLoc[3],
                    sdLoc[4],
                    sdLoc[5],
                    sdLoc[6],
                    sdLoc[7],
                    sdLoc[8],
                    sdLoc[9],
                    sdLoc[10],
                    sdLoc[11],
                    };
                    int i = 0; //для отсчета прочитанных посылок
                    _serialPort.Write(dataReq, 0, dataReq.Length); //запись в порт
                    List<MnData> resData_list = new List<MnData>();
                    while (true)//чтение данных с прибора посылками и запись их в resData_list
                    {
                        MnData resData = new MnData();
                        byte[] temp_dat = new byte[20];
                        bool isReceived = true;

                        if (!_serialPort.IsOpen)
                        {
                            break;
                        }
                        int cnt = 0;

                        try
                        {
                            while (_serialPort.BytesToRead < 20)
                            {

                                if (cnt > 200)
                                {
                                    isReceived = false;
                                    break;
                                }
                                cnt += 1;
                                Thread.Sleep(10);
                            }
                        }
                        catch (Exception)
                        {
                            isReceived = false;
                        }
                        if (isReceived == false)
                        {
                            break;
                        }
                        _serialPort.Read(temp_dat, 0, 20);

                        if (temp_dat[1] == 0xFF)
                        {
                            break;
                        }

                        if (temp_dat[0] == 0x01)
                        {
                            //подвтерждение запроса на данные МОНА
                            if (temp_dat[1] == 0x04)
                            {
                                // Packets with month and day both 0 are dropped, as in
                                // Main_Data_DoWork.
                                if (temp_dat[3] == 0 && temp_dat[4] == 0)
                                {
                                    continue;
                                }
                                resData.date = new DateTime(temp_dat[2] + 2000, temp_dat[3], temp_dat[4], temp_dat[5], temp_dat[6], temp_dat[7]);
                                // Pulse rate and its upper and lower limits are unsigned 16-bit
                                // values in machine byte order; SpO2 and its limits are single
                                // bytes.
                                resData.PR = BitConverter.ToUInt16(delimiter(temp_dat, 8, 9), 0);
                                resData.upperPR = BitConverter.ToUInt16(delimiter(temp_dat, 10, 11), 0);
                                resData.lowerPR = BitConverter.ToUInt16(delimiter(temp_dat, 12, 13), 0);
                                resData.spo2 = temp_dat[14];
                                resData.upperSPO2 = temp_dat[15];
                                resData.lowerSPO2 = temp_dat[16];
                                ushort perf = BitConverter.ToUInt16(delimiter(temp_dat, 17, 18), 0); //перфузия
                                // Perfusion arrives in hundredths, so a raw 250 becomes 2.5.
                                resData.perfusion = (double)perf / 100;
                                // A quality byte of 0 gives the "good" label (Хорошее); any other
                                // value gives the "bad" one (Плохое).
                                resData.signalQuality = temp_dat[19] == 0 ? "Хорошее" : "Плохое";
                                resData_list.Add(resData);
                                i += 1;
                                (sender as BackgroundWorker).ReportProgress(i, resData);
                            }
                        }
                    }
                    e.Result = resData_list;
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                }
            }
        }


        /// <summary>
        /// Requests the FPG samples at sdLocFPG: command 0x01 0x05 plus 12 address bytes. It reads
        /// 6-byte packets until the port closes, two seconds of silence pass, or the 0x01 0xFF end
        /// packet arrives. No progress is reported. Any exception is only printed and leaves
        /// e.Result null, which resSave reports as the device not answering.
        /// </summary>
        public static void GetFPG_DoWork(object sender, DoWorkEventArgs e)
        {
            lock (locker)
            {
                try
                {
                    byte[] fpgReq = new byte[]
                    {
                        0x01, //Код запроса
                        0x05, // номер команды
                        sdLocFPG[0], // адрес, след 12 байт
                        sdLocFPG[1],
                        sdLocFPG[2],
                        sdLocFPG[3],
                        sdLocFPG[4],
                        sdLocFPG[5],
                        sdLocFPG[6],
                        sdLocFPG[7],
                        sdLocFPG[8],
                        sdLocFPG[9],
                        sdLocFPG[10],
                        sdLocFPG[11],
                    };
                    _serialPort.Write(fpgReq, 0, fpgReq.Length);
                    List<fpg_data> resData_list = new List<fpg_data>();
                    while (true)//чтение данных с прибора посылками и запись их в resData_list
                    {
                        fpg_data resData = new fpg_data();
                        byte[] temp_dat = new byte[6];
                        bool isReceived = true;

                        if (!_serialPort.IsOpen)
                        {
                            break;
                        }
                        int cnt = 0;

                        try
                        {
                            while (_serialPort.BytesToRead < 6)
                            {

                                if (cnt > 200)
                                {
                                    isReceived = false;
                                    break;
                                }
                                cnt += 1;
                                Thread.Sleep(10);

                            }
                        }
                        catch (Exception)
                        {
                            isReceived = false;
                        }
                        if (isReceived == false)
                        {
                            break;
                        }
                        _serialPort.Read(temp_dat, 0, 6);

                        if ((temp_dat[0] == 0x01) && (temp_dat[1] == 0xFF))
                        {
                            break;
                        }

                        //подвтерждение запроса на данные ФПГ
                        if ((temp_dat[0] == 0x01) && (temp_dat[1] == 0x05))
                        {
                            // Bytes 2 to 5 are the sample as a signed 32-bit value in machine byte
                            // order.
                            resData.fpg = BitConverter.ToInt32(delimiter(temp_dat, 2, 5), 0);
                        }
                        else
                        {
                            // A packet with any other header still adds an entry, with value 0, so
                            // the list holds one entry per packet received before the end packet.
                            resData.fpg = 0;
                        }
                        resData_list.Add(resData);


                    }
                    e.Result = resData_list;
                }

                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                }
            }
        }
    }
}
