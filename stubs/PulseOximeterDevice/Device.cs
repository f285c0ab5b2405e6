// Stand-in for the Telsatix pulse oximeter (there is no device here), for Linux: it opens a pseudo-terminal,
// gives the slave's path as its port name for GetDataController.Connect, and on a thread answers each command
// that GetDataController sends, from the data that its public members hold, in the formats that
// GetDataController writes and reads (numbers little-endian, years less 2000).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;

namespace PulseOximeterDevice
{
    public class Device : IDisposable
    {
        public class Measurement
        {
            public DateTime Date;
            public ushort PR, UpperPR, LowerPR;
            public byte Spo2, UpperSpo2, LowerSpo2;
            public ushort Perfusion; // перфузия × 100
            public byte Quality; // 0 - хорошее качество сигнала
        }
        public class Recording
        {
            public DateTime Start, End;
            public bool Empty; // пустая ячейка: её даты передаются нулями
            public byte[] DataAddress = new byte[12], FpgAddress = new byte[12];
            public List<Measurement> Measurements = new List<Measurement>();
            public List<int> Fpg = new List<int>();
        }

        public ushort Serial;
        public byte Battery;
        public byte[] Versions = new byte[20];
        public byte MonitoringAnswer;
        public bool Silent; // не отвечать на команды
        public List<(DateTime Time, byte Code)> Events = new List<(DateTime, byte)>();
        public List<Recording> Recordings = new List<Recording>();
        public string PortName { get; }

        private readonly int master;

        public Device()
        {
            master = posix_openpt(O_RDWR | O_NOCTTY);
            if (master < 0 || grantpt(master) != 0 || unlockpt(master) != 0)
            {
                throw new InvalidOperationException("no pseudo-terminal");
            }
            PortName = Marshal.PtrToStringAnsi(ptsname(master));
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            close(master);
        }

        private void Serve()
        {
            byte[] command;
            while ((command = Read(2)) != null)
            {
                List<byte> answer = new List<byte>(command);
                switch ((command[0], command[1]))
                {
                    case (0x01, 0x01):
                        answer.AddRange(BitConverter.GetBytes(Serial));
                        answer.Add(Battery);
                        answer.Add(0);
                        break;
                    case (0x02, 0x04):
                        answer.AddRange(Versions);
                        break;
                    case (0x01, 0x06):
                        answer.Add(MonitoringAnswer);
                        break;
                    case (0x01, 0x02):
                        byte[] day = Read(3);
                        answer.Clear();
                        foreach (var ev in Events.Where(x => Date(x.Time).Take(3).SequenceEqual(day)))
                        {
                            answer.AddRange(new byte[] { 0x01, 0x02, (byte)ev.Time.Hour, (byte)ev.Time.Minute, (byte)ev.Time.Second, ev.Code });
                        }
                        End(answer, 6);
                        break;
                    case (0x01, 0x03):
                        byte[] period = Read(12);
                        DateTime from = FromDate(period, 0), to = FromDate(period, 6);
                        answer.Clear();
                        foreach (var rec in Recordings.Where(x => x.Empty || (x.Start >= from && x.End <= to)))
                        {
                            answer.AddRange(new byte[] { 0x01, 0x03 });
                            answer.AddRange(rec.Empty ? new byte[12] : Date(rec.Start).Concat(Date(rec.End)));
                            answer.AddRange(rec.DataAddress);
                            answer.AddRange(rec.FpgAddress);
                        }
                        End(answer, 38);
                        break;
                    case (0x01, 0x04):
                        byte[] address = Read(12);
                        answer.Clear();
                        foreach (var m in Recordings.Where(x => x.DataAddress.SequenceEqual(address)).SelectMany(x => x.Measurements))
                        {
                            answer.AddRange(new byte[] { 0x01, 0x04 });
                            answer.AddRange(Date(m.Date));
                            answer.AddRange(BitConverter.GetBytes(m.PR));
                            answer.AddRange(BitConverter.GetBytes(m.UpperPR));
                            answer.AddRange(BitConverter.GetBytes(m.LowerPR));
                            answer.AddRange(new byte[] { m.Spo2, m.UpperSpo2, m.LowerSpo2 });
                            answer.AddRange(BitConverter.GetBytes(m.Perfusion));
                            answer.Add(m.Quality);
                        }
                        End(answer, 20);
                        break;
                    case (0x01, 0x05):
                        byte[] fpgAddress = Read(12);
                        answer.Clear();
                        foreach (int point in Recordings.Where(x => x.FpgAddress.SequenceEqual(fpgAddress)).SelectMany(x => x.Fpg))
                        {
                            answer.AddRange(new byte[] { 0x01, 0x05 });
                            answer.AddRange(BitConverter.GetBytes(point));
                        }
                        End(answer, 6);
                        break;
                }
                byte[] bytes = Silent ? new byte[0] : answer.ToArray();
                write(master, bytes, (IntPtr)bytes.Length);
            }
        }

        private static void End(List<byte> answer, int packetLength) // конец списка: 01 FF и нули до длины посылки
        {
            answer.AddRange(new byte[] { 0x01, 0xFF });
            answer.AddRange(new byte[packetLength - 2]);
        }

        private static byte[] Date(DateTime date)
        {
            return new byte[] { (byte)(date.Year - 2000), (byte)date.Month, (byte)date.Day, (byte)date.Hour, (byte)date.Minute, (byte)date.Second };
        }

        private static DateTime FromDate(byte[] bytes, int start)
        {
            return new DateTime(bytes[start] + 2000, bytes[start + 1], bytes[start + 2], bytes[start + 3], bytes[start + 4], bytes[start + 5]);
        }

        private byte[] Read(int count) // null, когда порт закрыт
        {
            byte[] buffer = new byte[count];
            byte[] one = new byte[1];
            for (int i = 0; i < count; i++)
            {
                if ((long)read(master, one, (IntPtr)1) != 1)
                {
                    return null;
                }
                buffer[i] = one[0];
            }
            return buffer;
        }

        private const int O_RDWR = 2, O_NOCTTY = 0x100;
        [DllImport("libc")] private static extern int posix_openpt(int flags);
        [DllImport("libc")] private static extern int grantpt(int fd);
        [DllImport("libc")] private static extern int unlockpt(int fd);
        [DllImport("libc")] private static extern IntPtr ptsname(int fd);
        [DllImport("libc")] private static extern IntPtr read(int fd, byte[] buffer, IntPtr count);
        [DllImport("libc")] private static extern IntPtr write(int fd, byte[] buffer, IntPtr count);
        [DllImport("libc")] private static extern int close(int fd);
    }
}
