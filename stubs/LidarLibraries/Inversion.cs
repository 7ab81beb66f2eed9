// Stand-ins for the maker's inversion libraries (PMTracer.Data, CalculateInterface, DataLoader,
// AVORS.Common; not available): the result and configuration classes are plain data classes, and
// DataProcesser.C0 gives NaN results of the right lengths.
using System;
using System.Data.Linq;
using System.Linq;
using CalculateInterface;
using LidarWare.Tools;

namespace PMTracer.Data
{
    /// <summary>Null resolutions leave the service's own.</summary>
    public class ComputeStatisticsConfig
    {
        public bool AcquiredAtFormat { get; set; }
        public int? SpatialResolution { get; set; }
        public int? TimeResolution { get; set; }
    }

    /// <summary>One computed record; Data holds a float profile per requested product.</summary>
    public class ComputedResult
    {
        public DateTime AccquiredAt { get; set; }
        public float Heading { get; set; }
        public float Pitch { get; set; }
        public GeoLocation Location { get; set; }
        public float Energy { get; set; }
        public float Temperature { get; set; }
        public int NumberOfPhoton { get; set; }
        public Binary[] Data { get; set; }
    }
}

namespace CalculateInterface
{
    public enum ExtMethod
    {
        RayleighFit,
    }

    public enum PMMethod
    {
        hsrl,
    }

    /// <summary>
    /// Products of one profile: per range bin, except AOD, the two PBL heights and the four cloud
    /// bases.
    /// </summary>
    public class PMTProcessResult
    {
        public float AOD { get; set; }
        public float[] PBL { get; set; }
        public float[] Cloudbase { get; set; }
        public float[] CHASNR { get; set; }
        public float[] CHBSNR { get; set; }
        public float[] CHAPR2 { get; set; }
        public float[] CHBPR2 { get; set; }
        public float[] ExtAerosol { get; set; }
        public float[] ExtDust { get; set; }
        public float[] ExtSpherical { get; set; }
        public float[] ExtIce { get; set; }
        public float[] DPR { get; set; }
        public float[] PM2Dot5 { get; set; }
        public float[] PM10 { get; set; }
        public float[] BackScattering { get; set; }
        public float[] Visibility { get; set; }

        /// <summary>All NaN, for profiles of length bins.</summary>
        public static PMTProcessResult Create(int bins, bool diagnostic)
        {
            Func<int, float[]> nan = n => Enumerable.Repeat(float.NaN, n).ToArray();
            return new PMTProcessResult
            {
                AOD = float.NaN,
                PBL = nan(2),
                Cloudbase = nan(4),
                CHASNR = nan(bins),
                CHBSNR = nan(bins),
                CHAPR2 = nan(bins),
                CHBPR2 = nan(bins),
                ExtAerosol = nan(bins),
                ExtDust = nan(bins),
                ExtSpherical = nan(bins),
                ExtIce = nan(bins),
                DPR = nan(bins),
                PM2Dot5 = nan(bins),
                PM10 = nan(bins),
                BackScattering = nan(bins),
                Visibility = nan(bins),
            };
        }
    }
}

namespace DataLoader
{
    public static class DataProcesser
    {
        /// <summary>
        /// Stand-in for the local inversion: result becomes the NaN products of a profile as long
        /// as a.
        /// </summary>
        public static void C0(ExtMethod extMethod, PMMethod pmMethod, int[] a, int[] b, float resolution, int numberOfPhoton,
            float energy, float altitude, float pitch, float temperature, float atomPressure, float humidity,
            AlgrithmParams algrithmParams, float lidarRatio, float depolarization, ref PMTProcessResult result, bool diagnostic)
        {
            result = PMTProcessResult.Create(a.Length, diagnostic);
        }
    }
}

namespace AVORS.Common
{
    /// <summary>One exported record of the JSON export.</summary>
    public class PMTLidarJsonDataModel
    {
        public string siteid { get; set; }
        public string dataTime { get; set; }
        public float longitude { get; set; }
        public float latitude { get; set; }
        public float heading { get; set; }
        public float pitch { get; set; }
        public int[] height { get; set; }
        public int[] a { get; set; }
        public int[] b { get; set; }
        public float[] xiaoguang { get; set; }
        public float[] tuipian { get; set; }
        public float[] pm25 { get; set; }
        public float[] pm10 { get; set; }
        public float[] snr { get; set; }
        public float[] prrch1 { get; set; }
        public float[] prrch2 { get; set; }
        public float[] houxiangsanshexishu { get; set; }
        public float[] qirongjiaolizixiaoguang { get; set; }
        public float[] shachenlizixiaoguang { get; set; }
        public float[] shuiqilizixiaoguang { get; set; }
        public float[] bingjinglizixiaoguang { get; set; }
        public float AOD { get; set; }
        public float PBL { get; set; }
        public float yundigao { get; set; }
        public float[] visibility { get; set; }
    }
}
