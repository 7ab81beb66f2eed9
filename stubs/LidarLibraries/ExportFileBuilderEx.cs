// Stand-in for the maker's PMTracer.AutoTools.Common.ExportFileBuilderEx (not available): each call
// writes one text file, the record's metadata as a header, then one row per range bin; a
// BackgroundCorrected file has each profile's background subtracted.
using System;
using System.Data.Linq;
using System.IO;
using System.Linq;
using LidarWare.Tools;

namespace PMTracer.AutoTools.Common
{
    public static class ExportFileBuilderEx
    {
        /// <summary>Channels whose Binary holds photon counts rather than floats.</summary>
        private const Algrithm RawChannels = Algrithm.A | Algrithm.B | Algrithm.NDA | Algrithm.NDB |
            Algrithm.A_RAW | Algrithm.B_RAW | Algrithm.AverageA | Algrithm.AverageB;

        public static string GetDataTypeAbbreviationName(Algrithm dataType)
        {
            return dataType.ToString();
        }

        public static void Make(string path, ExportFileType fileType, DateTime captureTime, Guid instrumentCode,
            double headingAngle, double nadirAngle, double latitude, double longitude, double altitude,
            double laserEnergy, double temperature, double humidity, double rainRate, double dewPoint,
            double windSpeed, double windDirection, int cumulativeFrequency, float verticalResolution,
            float innerTemperature, float innerHumidity, float laserTemperature,
            Algrithm[] dataTypes, object[] results, double signalLevel)
        {
            Write(path, fileType, captureTime, instrumentCode, dataTypes, results, signalLevel,
                "Heading", headingAngle, "Pitch", nadirAngle, "Latitude", latitude, "Longitude", longitude,
                "Altitude", altitude, "Energy", laserEnergy, "Temperature", temperature, "Humidity", humidity,
                "Rain Rate", rainRate, "Dew Point", dewPoint, "Wind Speed", windSpeed, "Wind Direction", windDirection,
                "Photon", cumulativeFrequency, "Vertical Resolution", verticalResolution,
                "Inner Temperature", innerTemperature, "Inner Humidity", innerHumidity, "Laser Temperature", laserTemperature);
        }

        public static void MakeTXTForOverlap(string path, ExportFileType fileType, DateTime acquiredAt, Guid acquiredFrom,
            float heading, float pitch, float latitude, float longitude, float altitude, float energy,
            float temperature, float humidity, float laserTemperature, float innerTemperature, float innerHumidity,
            float atomPressure, int photon, float? rainRate, float? windDirection, float? windSpeed, float? dewPoint,
            Algrithm[] dataTypes, object[] datas, float resolution)
        {
            Write(path, fileType, acquiredAt, acquiredFrom, dataTypes, datas, resolution,
                "Heading", heading, "Pitch", pitch, "Latitude", latitude, "Longitude", longitude,
                "Altitude", altitude, "Energy", energy, "Temperature", temperature, "Humidity", humidity,
                "Laser Temperature", laserTemperature, "Inner Temperature", innerTemperature,
                "Inner Humidity", innerHumidity, "Atom Pressure", atomPressure, "Photon", photon,
                "Rain Rate", rainRate, "Wind Direction", windDirection, "Wind Speed", windSpeed, "Dew Point", dewPoint);
        }

        /// <summary>
        /// Names the file "&lt;abbreviations&gt;_&lt;yyyyMMddHHmmss&gt;" in the folder; CSV separates with
        /// commas, the others with spaces. The metadata comes in name, value pairs.
        /// </summary>
        private static void Write(string path, ExportFileType fileType, DateTime acquiredAt, Guid deviceID,
            Algrithm[] dataTypes, object[] results, double binWidth, params object[] metadata)
        {
            bool csv = fileType == ExportFileType.CSV;
            string separator = csv ? "," : " ";
            var names = dataTypes.Select(GetDataTypeAbbreviationName).ToArray();
            var profiles = results.Select((result, i) => ToValues(dataTypes[i], result))
                .Select(p => fileType == ExportFileType.BackgroundCorrected ? LessBackground(p) : p).ToArray();
            string file = Path.Combine(path, string.Format("{0}_{1:yyyyMMddHHmmss}.{2}", string.Join("-", names), acquiredAt, csv ? "csv" : "txt"));
            using (var writer = new StreamWriter(file, false))
            {
                writer.WriteLine("Device ID = {0}", deviceID);
                writer.WriteLine("Acquired at = {0:yyyy-MM-dd HH:mm:ss}", acquiredAt);
                for (int i = 0; i + 1 < metadata.Length; i += 2)
                    writer.WriteLine("{0} = {1}", metadata[i], metadata[i + 1] ?? "-");
                writer.WriteLine();
                writer.WriteLine(string.Join(separator, new[] { "Height(m)" }.Concat(names)));
                int bins = profiles.Max(p => p.Length);
                for (int bin = 0; bin < bins; bin++)
                {
                    var row = profiles.Select(p => bin < p.Length ? p[bin].ToString() : string.Empty);
                    writer.WriteLine(string.Join(separator, new[] { ((bin + 1) * binWidth).ToString() }.Concat(row)));
                }
            }
        }

        /// <summary>
        /// The profile less its background, the mean of its farthest tenth of bins.
        /// </summary>
        private static double[] LessBackground(double[] profile)
        {
            double background = profile.Skip(profile.Length - Math.Max(1, profile.Length / 10)).Average();
            return profile.Select(v => v - background).ToArray();
        }

        /// <summary>
        /// A profile given as int[], float[] or Binary.
        /// </summary>
        private static double[] ToValues(Algrithm dataType, object result)
        {
            var counts = result as int[];
            var floats = result as float[];
            var binary = result as Binary;
            if (binary != null && (dataType & RawChannels) != 0)
                counts = binary.ToInt32Array();
            else if (binary != null)
                floats = binary.ToFloatArray();
            return counts != null ? counts.Select(v => (double)v).ToArray() : floats.Select(v => (double)v).ToArray();
        }
    }
}
