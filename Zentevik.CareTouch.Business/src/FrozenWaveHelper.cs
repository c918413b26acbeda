/*
 * Writes a set of files into the system temp directory for a local web page that draws frozen
 * waveforms. The files are a charting script and an HTML page copied from embedded resources, a
 * script holding the wave data as JSON, and a script of device-display variables. Wave data comes
 * as one array of MobileWave snapshots per channel. For each position in those arrays, each
 * snapshot is up-sampled with its successor and optionally down-converted to TargetFrequency. The
 * results are then flattened into JavaScript. Callers use WaveRendererHtmlPath to locate the page
 * and DeleteFrozenWaveFiles to remove files afterwards.
 */
#nullable enable

using System;
using System.Collections.Generic;
using System.IO;
using System.Json;
using System.Linq;
using System.Reflection;
using System.Text;
using Zentevik.CareTouch.InfoObjects;
using Zentevik.iX.MobilePhysioData;
using Zentevik.Platform;

// ReSharper disable once CheckNamespace
namespace Zentevik.CareTouch.Business
{
    public sealed class FrozenWaveHelper
    {
        /// <summary>
        /// Frequency passed to FrequencyDownConvert when down-sampling is requested.
        /// </summary>
        private const float TargetFrequency = 16;
        private const string D3MinJsFile = "d3.min.js";
        private const string DeviceInfoJsFile = "deviceinfo.js";
        private const string FrozenWaveFilesLocation = "FrozenWave";
        private const string WaveRendererHtmlFile = "WaveRenderer.html";
        private const string FrozenDataJsFile = "localRetrospectiveData.js";
        /// <summary>
        /// Embedded resource names join the folder and file name with a dot, e.g.
        /// "FrozenWave.WaveRenderer.html".
        /// </summary>
        private static string WaveRendererHtmlResourceFile =>
            StringHelper.Format("{0}.{1}", FrozenWaveFilesLocation, WaveRendererHtmlFile);
        private static string D3JSResourceFile =>
            StringHelper.Format("{0}.{1}", FrozenWaveFilesLocation, D3MinJsFile);
        /// <summary>
        /// Read once at type initialisation, so every generated file lands side by side in the same
        /// directory.
        /// </summary>
        private static readonly string ApplicationDocPath = Path.GetTempPath();
        private static string D3MinJsPath => Path.Combine(ApplicationDocPath, D3MinJsFile);
        private static string DeviceInfoJsPath => Path.Combine(ApplicationDocPath, DeviceInfoJsFile);

        private static string FrozenDataJsPath => Path.Combine(ApplicationDocPath, FrozenDataJsFile);

        /// <summary>
        /// Returns a script line of the form "var waveObjects = [{"Waves":[...]}]", or null when
        /// data is null or no position yields an up-sampled wave.
        /// </summary>
        private static string? GetFrozenWavesJsonForm(List<MobileWave[]>? data, bool needDownSampling)
        {
            if (data != null)
            {
                var wavesArray = new JsonArray();
                var waveObjects = new JsonObject();
                // One conversion result per channel, matched by position to data, so the same
                // result is handed to FrequencyDownConvert at every sample index of that channel.
                var WaveFrequencyConversionResults = new List<WaveFrequencyConversionResult>();
                while (WaveFrequencyConversionResults.Count < data.Count)
                {
                    WaveFrequencyConversionResults.Add(new WaveFrequencyConversionResult());
                }
                int i = 0;

                // Sample indices are walked from 0 until the per-index builder returns null,
                // meaning no channel has a snapshot after that index.
                var waveObject = GetFrozenWavesJsonForm(data, i++, needDownSampling, WaveFrequencyConversionResults);
                while (waveObject != null)
                {
                    wavesArray.Add(waveObject);
                    waveObject = GetFrozenWavesJsonForm(data, i++, needDownSampling, WaveFrequencyConversionResults);
                }

                if (wavesArray.Count > 0)
                {
                    waveObjects.Add("Waves", wavesArray);
                    return StringHelper.Format("{0}{1}{2}", "var waveObjects = [", waveObjects, "]");
                }

                return null;
            }
            return null;
        }

        /// <summary>
        /// Builds the entry for one sample index across all channels. For channel lengths 3 and 2,
        /// index 0 includes both channels, index 1 only the first, and index 2 returns null.
        /// </summary>
        private static JsonObject? GetFrozenWavesJsonForm(List<MobileWave[]>? data, int sampleIndex, bool needDownSampling, List<WaveFrequencyConversionResult> WaveFrequencyConversionResults)
        {
            bool isAnyWaveUpSampled = false;
            var waveArray = new JsonArray();
            int j = 0;
            foreach (var waves in data)
            {
                // The j-th conversion result belongs to the j-th channel in data.
                var WaveFrequencyConversionResult = WaveFrequencyConversionResults.ToArray()[j++];
                MobileWave? currentWave = null;
                MobileWave? nextWave = null;
                MobileWave? newWave = null;

                // A channel whose array ends at or before sampleIndex leaves currentWave null and
                // contributes nothing.
                if (waves.Length > sampleIndex)
                {
                    currentWave = waves[sampleIndex];
                    // The last snapshot of a channel is only ever used as nextWave, never emitted
                    // as currentWave.
                    if (sampleIndex + 1 < waves.Length)
                    {
                        nextWave = waves[sampleIndex + 1];
                    }
                }
                if (nextWave != null)
                {
                    newWave = WaveFrequencyConverter.UpSample(currentWave, nextWave);
                    // The next snapshot's first-segment samples are queued for
                    // FrequencyDownConvert.
                    var q = new Queue<ushort>();
                    foreach (var s in nextWave.WaveSegments[0].WaveSamples.Samples)
                    {
                        q.Enqueue(s);
                    }
                    if (needDownSampling)
                    {
                        WaveFrequencyConverter.FrequencyDownConvert(newWave, q, nextWave.WaveSegments[0].PacePulseSamples, WaveFrequencyConversionResult, TargetFrequency);
                    }
                    isAnyWaveUpSampled = true;
                }

                // Returns null when this channel had no successor at this index, so that channel
                // is skipped.
                var waveObject = GetFrozenWaveJsonForm(currentWave, newWave);
                if (waveObject != null)
                {
                    waveArray.Add(waveObject);
                }
            }

            // Null here tells the caller that every channel is exhausted and ends its loop.
            if (isAnyWaveUpSampled)
            {
                var frozenWaveObject = new JsonObject();
                frozenWaveObject.Add("Wave", waveArray);
                return frozenWaveObject;
            }

            return null;
        }

        /// <summary>
        /// Combines the up-sampled samples and pace pulses of newWave with display attributes from
        /// currentWave. Returns null unless both are present.
        /// </summary>
        private static JsonObject? GetFrozenWaveJsonForm(MobileWave? currentWave, MobileWave? newWave)
        {
            // "samples" is added before the null check, so the object is discarded on the null
            // path.
            var waveObject = new JsonObject();
            var points = new JsonArray();
            waveObject.Add("samples", points);

            if ((currentWave != null) && (newWave != null))
            {
                // extract samples
                var samples = newWave.WaveSegments[0].WaveSamples.Samples;

                // extract pace wave values
                var pacedPulseSamples = newWave.WaveSegments[0].PacePulseSamples.ToArray();

                // extract attributes
                var attributes = currentWave.WaveAttributes[currentWave.WaveAttributes.Count - 1];

                // create json object
                waveObject.Add("waveID", currentWave.Id.ToString());
                // The last entry of WaveAttributes is the one used for label, colour, scale and
                // calibration.
                waveObject.Add("waveLabel", attributes.Label);
                // Colour becomes six hex digits RRGGBB, e.g. R=255, G=0, B=128 gives "FF0080".
                var color = StringHelper.Format("{0}{1}{2}",
                    attributes.Color.R.ToString("X2"),
                    attributes.Color.G.ToString("X2"),
                    attributes.Color.B.ToString("X2"));
                waveObject.Add("color", color);
                waveObject.Add("upperScale", (float)attributes.ScaleUpper);
                waveObject.Add("lowerScale", (float)attributes.ScaleLower);
                var calAbsLowerDispVal = attributes.CalibrationAbsLower;
                var calAbsUpperDispVal = attributes.CalibrationAbsUpper;
                // A NaN calibration bound is written as an empty string rather than a number.
                waveObject.Add("calAbsLowerDispVal", float.IsNaN(calAbsLowerDispVal) ? string.Empty : calAbsLowerDispVal.ToString());
                waveObject.Add("calAbsUpperDispVal", float.IsNaN(calAbsUpperDispVal) ? string.Empty : calAbsUpperDispVal.ToString());
                waveObject.Add("calScaledLower", attributes.CalibrationScaledLower);
                waveObject.Add("calScaledUpper", attributes.CalibrationScaledUpper);
                waveObject.Add("calUnit", attributes.UnitLabel);
                waveObject.Add("calType", (int)attributes.CalibrationType);
                // Computed from the raw floats, so a NaN bound makes the range NaN too.
                waveObject.Add("calRange", calAbsUpperDispVal - calAbsLowerDispVal);

                // convert all samples to json form
                foreach (var sample in samples)
                {
                    points.Add(sample);
                }

                var pacedPulses = new JsonArray();
                foreach (var pacedpulse in pacedPulseSamples)
                {
                    pacedPulses.Add(pacedpulse);
                }
                waveObject.Add("pacedPulseSamples", pacedPulses);
                return waveObject;
            }

            return null;
        }

        /// <summary>
        /// Public so callers can open the generated page after GenerateFrozenWaveFiles has run.
        /// </summary>
        public static string WaveRendererHtmlPath => Path.Combine(ApplicationDocPath, WaveRendererHtmlFile);

        /// <summary>
        /// Copies the charting script and the HTML page out of this assembly's resources into the
        /// temp directory, then writes the wave-data script. CreateDeviceInfo is a separate call
        /// that writes the remaining script.
        /// </summary>
        public static void GenerateFrozenWaveFiles(List<MobileWave[]> frozenWaveData, bool needDownSamlpling)
        {
            Assembly executingAssembly = Assembly.GetAssembly(typeof(FrozenWaveHelper));
            // Streams are disposed right after copying, one resource at a time.
            using (var d3jSStream = EmbeddedResourceHelper.GetEmbeddedResourceStream(executingAssembly, D3JSResourceFile))
            {
                EmbeddedResourceHelper.CopyStreamContent(D3MinJsPath, d3jSStream, true);
            }
            using (var htmlStream = EmbeddedResourceHelper.GetEmbeddedResourceStream(executingAssembly, WaveRendererHtmlResourceFile))
            {
                EmbeddedResourceHelper.CopyStreamContent(WaveRendererHtmlPath, htmlStream, true);
            }
            // The JSON builder may return null when there is nothing to show; that value is passed
            // through unchanged.
            EmbeddedResourceHelper.CopyStringContent(FrozenDataJsPath, GetFrozenWavesJsonForm(frozenWaveData, needDownSamlpling), true);
        }

        /// <summary>
        /// Removes the charting, wave-data and device-info scripts. File.Delete does not raise an
        /// error for a file that does not exist.
        /// </summary>
        public static void DeleteFrozenWaveFiles()
        {
            File.Delete(D3MinJsPath);
            File.Delete(FrozenDataJsPath);
            File.Delete(DeviceInfoJsPath);
        }

        /// <summary>
        /// Writes JavaScript globals for the renderer, one per parameter. singleWaveHeight becomes
        /// heightInPixels and visibleWaveWidth becomes widthInPixels.
        /// </summary>
        public static void CreateDeviceInfo(bool isTablet, int visibleWaveWidth, int singleWaveHeight, float screenDensity, float numberOfWaveSegments, float samplingFrequency, float strokeWidth, float fontSize)
        {
            var contents = new StringBuilder();
            // isTablet is emitted as 1 or 0 rather than true or false.
            contents.Append(StringHelper.Format("var heightInPixels = {0}; var widthInPixels = {1}; var numberOfWaveSegments = {2}; var fontSize = {3}; var isTablet = {4}; var screenDensity = {5}; var samplingFrequency = {6}; var strokeWidth = {7};", singleWaveHeight, visibleWaveWidth, numberOfWaveSegments, fontSize, isTablet ? 1 : 0, screenDensity, samplingFrequency, strokeWidth));
            EmbeddedResourceHelper.CopyStringContent(DeviceInfoJsPath, contents.ToString(), true);
        }
    }
}
