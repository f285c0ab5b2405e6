/*
 * Runs GetDataController's device requests against a simulated Device on a pseudo-terminal: each
 * test fills the device's public data, calls a request or a DoWork handler, and checks the parsed
 * result. xUnit builds a new instance for each test, so each test gets its own Device and
 * connection, and Dispose closes both. The tests cover device info, monitoring off, silence and a
 * closed port, a day's log, the recordings of a period, and one recording's measurements and pulse
 * wave.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using PulseOximeterDevice;
using Xunit;

namespace PulseOximeter_PC_Client.Tests
{
    // GetDataController keeps one static port and lock: every test that talks to the device stands in this class.
    public class DeviceTests : IDisposable
    {
        private readonly Device device = new Device();

        public DeviceTests()
        {
            // A test fails here at once if the port can't be opened.
            Assert.True(GetDataController.Connect(device.PortName));
        }

        public void Dispose()
        {
            // Disconnect comes first; closing the master afterwards makes the device's read fail,
            // so its serving thread ends.
            GetDataController.disconnect();
            device.Dispose();
        }

        // The DoWork handler as its BackgroundWorker calls it; a worker that was not started reports its progress at once, in order.
        private static object Run(DoWorkEventHandler work, List<object> progress)
        {
            BackgroundWorker worker = new BackgroundWorker() { WorkerReportsProgress = true };
            worker.ProgressChanged += (s, e) => progress.Add(e.UserState);
            DoWorkEventArgs args = new DoWorkEventArgs(null);
            // Called directly on the test thread, so the result is ready when it returns.
            work(worker, args);
            return args.Result;
        }

        [Fact]
        public void Device_info_and_monitoring_off()
        {
            // bytes that a terminal would take for control characters (CR, LF, XON, XOFF, Ctrl+C) pass unchanged
            device.Serial = 0x0D0A;
            device.Battery = 0x13;
            // Twenty version bytes 1 to 20, with the third one 0x11; the assert below shows them
            // split into parts of 3, 7, 3 and 7 bytes.
            device.Versions = Enumerable.Range(1, 20).Select(i => (byte)(i == 3 ? 0x11 : i)).ToArray();

            GetDataController.GenData gen = GetDataController.GeneralData();
            Assert.Equal(0x0D0A, gen.serial);
            Assert.Equal(0x13, gen.statBatt);
            List<byte[]> soft = GetDataController.GetSoftVersion();
            Assert.Equal(new[] { "1.2.17", "4.5.6.7.8.9.10", "11.12.13", "14.15.16.17.18.19.20" }, soft.Select(part => string.Join(".", part)));

            // An answer of 3 gives true and 0 gives false.
            device.MonitoringAnswer = 3;
            Assert.True(GetDataController.turnOffMonitoring());
            device.MonitoringAnswer = 0;
            Assert.False(GetDataController.turnOffMonitoring());

            device.Silent = true; // a device that doesn't answer: each request gives up after its wait
            Assert.Null(GetDataController.GeneralData());
            Assert.Null(GetDataController.GetSoftVersion());
            Assert.Null(GetDataController.turnOffMonitoring());

            GetDataController.disconnect();
            Assert.Null(GetDataController.turnOffMonitoring()); // no device: "Прибор не отвечает"
            // A path that does not exist makes Connect give false.
            Assert.False(GetDataController.Connect(device.PortName + "-none"));
        }

        [Fact]
        public void A_days_log_holds_that_days_events_in_order()
        {
            // Code 15 maps to the "sensor disconnected" text and 0 to the "switched on" text, as
            // the assert shows.
            device.Events.Add((new DateTime(2026, 3, 5, 13, 10, 3), 15));
            device.Events.Add((new DateTime(2026, 3, 6, 8, 0, 0), 0)); // another day
            device.Events.Add((new DateTime(2026, 3, 5, 23, 59, 17), 0));
            List<object> progress = new List<object>();

            // Only the 5 March events come back, in the device's order, with times as zero-padded
            // hh:mm:ss.
            GetDataController.date = new DateTime(2026, 3, 5);
            var log = (List<GetDataController.LogsData>)Run(GetDataController.GetLogs_DoWork, progress);

            Assert.Equal(new[] { ("13:10:03", "Датчик был отключён от устройства"), ("23:59:17", "Устройство было включено") },
                         log.Select(x => (x.date, x.codeLog)));
            // Each entry is also reported as progress, as the same objects in the same order.
            Assert.Equal(log, progress);

            GetDataController.date = new DateTime(2026, 3, 7);
            // A day without events gives an empty list, not null.
            Assert.Empty((List<GetDataController.LogsData>)Run(GetDataController.GetLogs_DoWork, progress));
        }

        [Fact]
        public void The_recordings_of_a_period_skip_an_empty_slot_and_their_progress_text_parses_back()
        {
            byte[] address = Enumerable.Range(1, 12).Select(i => (byte)i).ToArray();
            byte[] fpgAddress = Enumerable.Range(101, 12).Select(i => (byte)i).ToArray();
            device.Recordings.Add(new Device.Recording { Start = new DateTime(2026, 3, 5, 10, 0, 0), End = new DateTime(2026, 3, 5, 11, 30, 13), DataAddress = address, FpgAddress = fpgAddress });
            // The device sends this slot with zero dates; the result shows it skipped.
            device.Recordings.Add(new Device.Recording { Empty = true });
            device.Recordings.Add(new Device.Recording { Start = new DateTime(2026, 3, 6, 22, 0, 0), End = new DateTime(2026, 3, 6, 23, 0, 0) });
            device.Recordings.Add(new Device.Recording { Start = new DateTime(2026, 3, 8, 9, 0, 0), End = new DateTime(2026, 3, 8, 10, 0, 0) }); // after the period
            List<object> progress = new List<object>();

            GetDataController.startTime = new DateTime(2026, 3, 5);
            // The period ends at the last second of 6 March, like the end set by PatientControl's
            // search.
            GetDataController.endTime = new DateTime(2026, 3, 6, 23, 59, 59);
            var found = (List<GetDataController.ListData>)Run(GetDataController.Main_Data_DoWork, progress);

            Assert.Equal(new[] { (device.Recordings[0].Start, device.Recordings[0].End), (device.Recordings[2].Start, device.Recordings[2].End) },
                         found.Select(x => (x.startDate, x.endDate)));
            Assert.Equal(address, found[0].sdLocDate);
            Assert.Equal(fpgAddress, found[0].sdLocFPG);
            // Each progress text parses back to the recording's start and end, which is what
            // PatientControl's list shows.
            Assert.Equal(found.Select(x => (x.startDate, x.endDate)), progress.Select(text => new DataController().Parser((string)text)));
        }

        [Fact]
        public void A_recordings_measurements_and_pulse_wave()
        {
            var recording = new Device.Recording { DataAddress = Enumerable.Repeat((byte)7, 12).ToArray(), FpgAddress = Enumerable.Repeat((byte)9, 12).ToArray() };
            // PR 300 needs both bytes; Perfusion 1234 comes back as 12.34 and 5 as 0.05, so the
            // value is divided by 100. Quality 0 reads as "Хорошее" and 1 as "Плохое".
            recording.Measurements.Add(new Device.Measurement { Date = new DateTime(2026, 3, 5, 10, 0, 1), PR = 300, UpperPR = 120, LowerPR = 50, Spo2 = 98, UpperSpo2 = 100, LowerSpo2 = 90, Perfusion = 1234, Quality = 0 });
            recording.Measurements.Add(new Device.Measurement { Date = new DateTime(2026, 3, 5, 10, 0, 2), PR = 61, UpperPR = 130, LowerPR = 40, Spo2 = 91, UpperSpo2 = 99, LowerSpo2 = 85, Perfusion = 5, Quality = 1 });
            // Values outside 16 bits and below zero check that each pulse-wave sample is read as a
            // full signed int.
            recording.Fpg.AddRange(new[] { 100000, -2500, 0, 13 });
            // A recording with another address comes first, so the result shows that only the
            // requested address is read.
            device.Recordings.Add(new Device.Recording { DataAddress = Enumerable.Repeat((byte)8, 12).ToArray() });
            device.Recordings.Add(recording);

            GetDataController.sdLoc = recording.DataAddress;
            var data = (List<GetDataController.MnData>)Run(GetDataController.GetData_DoWork, new List<object>());
            Assert.Equal(new[]
            {
                (new DateTime(2026, 3, 5, 10, 0, 1), 300, 120, 50, 98.0, 100, 90, 12.34, "Хорошее"),
                (new DateTime(2026, 3, 5, 10, 0, 2), 61, 130, 40, 91.0, 99, 85, 0.05, "Плохое"),
            }, data.Select(m => (m.date, m.PR, m.upperPR, m.lowerPR, m.spo2, m.upperSPO2, m.lowerSPO2, m.perfusion, m.signalQuality)));

            GetDataController.sdLocFPG = recording.FpgAddress;
            var fpg = (List<GetDataController.fpg_data>)Run(GetDataController.GetFPG_DoWork, new List<object>());
            Assert.Equal(recording.Fpg, fpg.Select(x => x.fpg));
        }
    }
}
