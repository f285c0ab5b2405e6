/*
 * Round trip for saved recordings: an AllDatas written with SlimSerializer under a file name in
 * the expected pattern comes back from DataController.LoadData with its start date, its end date,
 * its measurements and its pulse wave. The pulse wave is also written to the file name plus
 * ".csv", one value per line. Overwriting the same file with a different object makes LoadData
 * throw.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using NFX.Serialization.Slim;
using Xunit;

namespace PulseOximeter_PC_Client.Tests
{
    public class DataControllerTests
    {
        [Fact]
        public void LoadData_gives_back_the_saved_recording_its_start_date_and_writes_the_fpg_csv()
        {
            // ParserFromFileName splits at '\' and '_', as Windows paths are: the folder's path has no '_'
            string folder = Path.Combine(Path.GetTempPath(), "telsatix" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            // The name holds "1234", then the start and end stamps with unpadded fields, separated
            // by '_'.
            string path = Path.Combine(folder, "1234_2026.3.5_14.7.9_2026.3.5_15.0.0.TelsatixData");
            var saved = new DataController.AllDatas
            {
                start_date = new DateTime(2026, 3, 5, 14, 7, 9),
                end_date = new DateTime(2026, 3, 5, 15, 0, 0),
                mndata = new List<GetDataController.MnData>
                {
                    new GetDataController.MnData { date = new DateTime(2026, 3, 5, 14, 7, 9), PR = 72, spo2 = 98, perfusion = 1.25, signalQuality = "Хорошее" },
                    new GetDataController.MnData { date = new DateTime(2026, 3, 5, 14, 7, 10), PR = 75, spo2 = 97, perfusion = 0.5, signalQuality = "Плохое" },
                },
                fpdata = new List<GetDataController.fpg_data>
                {
                    new GetDataController.fpg_data { fpg = 5 }, new GetDataController.fpg_data { fpg = -3 }, new GetDataController.fpg_data { fpg = 70000 },
                },
            };
            using (FileStream file = new FileStream(path, FileMode.Create))
            {
                // The file is written directly with the serializer, not through the save path.
                new SlimSerializer().Serialize(file, saved);
            }

            (object datas, DateTime start) = new DataController().LoadData(path);

            var loaded = Assert.IsType<DataController.AllDatas>(datas);
            Assert.Equal(new DateTime(2026, 3, 5, 14, 7, 9), start);
            Assert.Equal(saved.end_date, loaded.end_date);
            Assert.Equal(saved.mndata.ConvertAll(m => (m.date, m.PR, m.spo2, m.perfusion, m.signalQuality)),
                         loaded.mndata.ConvertAll(m => (m.date, m.PR, m.spo2, m.perfusion, m.signalQuality)));
            Assert.Equal(new[] { 5, -3, 70000 }, loaded.fpdata.ConvertAll(f => f.fpg));
            // The CSV holds each value as plain decimal text, in order.
            Assert.Equal(new[] { "5", "-3", "70000" }, File.ReadAllLines(path + ".csv"));

            using (FileStream file = new FileStream(path, FileMode.Create)) // a file that holds something else is refused
            {
                // A list of fpg_data is a valid serialized object but not an AllDatas.
                new SlimSerializer().Serialize(file, saved.fpdata);
            }
            Assert.Throws<SerializationException>(() => new DataController().LoadData(path));
            Directory.Delete(folder, true);
        }
    }
}
