// Stand-in for the maker's LidarWare.Tools library (not available): the lidar data types and the
// Binary and XML helpers the program calls.
using System;
using System.Data.Linq;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace LidarWare.Tools
{
    /// <summary>
    /// Data products, one bit each; NDA and NDB are the raw A/B channels.
    /// </summary>
    [Flags]
    public enum Algrithm : long
    {
        None = 0,
        A = 1L << 0,
        B = 1L << 1,
        ATM = 1L << 2,
        CIRRUS = 1L << 3,
        CLD1 = 1L << 4,
        CLD2 = 1L << 5,
        MCUB = 1L << 6,
        MMIXI = 1L << 7,
        OCCULT = 1L << 8,
        OD = 1L << 9,
        PBL = 1L << 10,
        A_RAW = 1L << 11,
        B_RAW = 1L << 12,
        AverageA = 1L << 13,
        NDA = 1L << 14,
        NDB = 1L << 15,
        AverageB = 1L << 16,
        RCS532 = 1L << 17,
        RCS1064 = 1L << 18,
        PHO = 1L << 19,
        PHOBG = 1L << 20,
        CD532 = 1L << 21,
        CD1064 = 1L << 22,
        T532 = 1L << 23,
        T1064 = 1L << 24,
        LDR532 = 1L << 25,
        LDR1064 = 1L << 26,
        IWC532 = 1L << 27,
        IWC1064 = 1L << 28,
        IOR532 = 1L << 29,
        WA532 = 1L << 30,
        NP532 = 1L << 31,
        NP1064 = 1L << 32,
        Cld = 1L << 33,
        AOD = 1L << 34,
        RCEstimator = 1L << 35,
        MergeLidar = 1L << 36,
        BackScattering = 1L << 37,
        HSRLDepolar = 1L << 38,
        ExtinctionAOD = 1L << 39,
        Cloud = 1L << 40,
        FogBase = 1L << 41,
        Visibility = 1L << 42,
        AerosolExpression = 1L << 43,
        AerosolIndex = 1L << 44,
    }

    /// <summary>
    /// Inversion parameters. Whatever elements a parameter file holds are kept as they are.
    /// </summary>
    public class AlgrithmParams
    {
        public static AlgrithmParams Default
        {
            get { return new AlgrithmParams(); }
        }

        [XmlAnyElement]
        public XmlElement[] Parameters { get; set; }
    }

    public class GeoLocation
    {
        public GeoLocation(float latitude, float longitude, float altitude)
        {
            Latitude = latitude;
            Longitude = longitude;
            Altitude = altitude;
        }

        public float Latitude { get; set; }
        public float Longitude { get; set; }
        public float Altitude { get; set; }
    }

    /// <summary>
    /// One raw profile. A and B are the channel counts; ABin and BBin the same counts as Binary.
    /// </summary>
    public class LidarRawData
    {
        public DateTime AcquiredAt { get; set; }
        public int[] A { get; set; }
        public int[] B { get; set; }
        public Binary ABin { get; set; }
        public Binary BBin { get; set; }
        public float Heading { get; set; }
        public float Pitch { get; set; }
        public GeoLocation Location { get; set; }
        public float Energy { get; set; }
        public float Temperature { get; set; }
        public float Humidity { get; set; }
        public float LaserTemperature { get; set; }
        public float InnerTemperature { get; set; }
        public float InnerHumidity { get; set; }
        public float AtomPressure { get; set; }
        public int NumberOfPhoton { get; set; }
        public float? RainRate { get; set; }
        public float? WindDirection { get; set; }
        public float? WindSpeed { get; set; }
        public float? DewPoint { get; set; }
        public float Resolution { get; set; }
    }

    /// <summary>
    /// A scan run: the time it started and ended, and where.
    /// </summary>
    public class Scan
    {
        public DateTime StartAt { get; set; }
        public DateTime EndAt { get; set; }
        public GeoLocation Location { get; set; }
    }

    /// <summary>
    /// A sailing (mobile) run: the time it started and ended, and where.
    /// </summary>
    public class Sailing
    {
        public DateTime StartAt { get; set; }
        public DateTime EndAt { get; set; }
        public GeoLocation Location { get; set; }
    }

    public enum XError
    {
        Success = 0,
        ConnectFailed = 1,
    }

    /// <summary>
    /// Binary holds 4-byte values, ints or floats, in the machine's byte order.
    /// </summary>
    public static class Helper
    {
        public static Binary ToBinary(this int[] values)
        {
            var bytes = new byte[values.Length * 4];
            Buffer.BlockCopy(values, 0, bytes, 0, bytes.Length);
            return new Binary(bytes);
        }

        public static Binary ToBinary(this float[] values)
        {
            var bytes = new byte[values.Length * 4];
            Buffer.BlockCopy(values, 0, bytes, 0, bytes.Length);
            return new Binary(bytes);
        }

        public static int[] ToInt32Array(this Binary binary)
        {
            var bytes = binary.ToArray();
            var values = new int[bytes.Length / 4];
            Buffer.BlockCopy(bytes, 0, values, 0, values.Length * 4);
            return values;
        }

        public static float[] ToFloatArray(this Binary binary)
        {
            var bytes = binary.ToArray();
            var values = new float[bytes.Length / 4];
            Buffer.BlockCopy(bytes, 0, values, 0, values.Length * 4);
            return values;
        }
    }

    public static class Serializer
    {
        public static string ToXmlString(object value)
        {
            using (var writer = new StringWriter())
            {
                new XmlSerializer(value.GetType()).Serialize(writer, value);
                return writer.ToString();
            }
        }

        public static T FromXmlString<T>(string xml)
        {
            using (var reader = new StringReader(xml))
            {
                return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
            }
        }

        public static T FromXMLFile<T>(string fileName)
        {
            return FromXmlString<T>(File.ReadAllText(fileName));
        }
    }
}
