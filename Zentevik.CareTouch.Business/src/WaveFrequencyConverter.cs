using System.Collections.Generic;
using Zentevik.CareTouch.InfoObjects;
using Zentevik.iX.MobilePhysioData;

namespace Zentevik.CareTouch.Business
{
    public sealed class WaveFrequencyConverter
    {
        private static bool FrequencyDownConvert(
            ref ushort baseComparisonSample, 
            MobileWave wave, 
            Queue<ushort> nextChunkComparisonSamples, 
            List<ushort> nextChunkPacePulseSamples, 
            WaveFrequencyConversionResult prevChunkFreqConversionResult, 
            out bool isExpanded, out ushort acceptedSampleFromNextChunk,
            ushort numberOfSamples)
        {
            isExpanded = false;
            acceptedSampleFromNextChunk = 0;

            var currentWaveSamples = wave.WaveSegments[0].WaveSamples.Samples;
            // The chunk must split into whole groups. For example, 12 samples with a group size of
            // 4 give 3 outputs, while 10 samples are rejected. In that case the wave and the
            // carried state are left untouched.
            if ((numberOfSamples == 0) || (currentWaveSamples.Length < numberOfSamples) || (currentWaveSamples.Length % numberOfSamples != 0))
            {
                return false;
            }

            // The last group of the chunk also compares against the first group of the next chunk.
            // Without that many queued samples, the dequeue further down would throw.
            if (nextChunkComparisonSamples.Count < numberOfSamples)
            {
                return false;
            }

            // The output holds exactly one slot per group. For every write, the count of groups
            // consumed must keep pace with convertedSamplesCounter, or the index runs past the
            // end.
            var frequencyConvertedSamples = new ushort[currentWaveSamples.Length / numberOfSamples];
            var convertedSamplesCounter = 0;

            var pacedPulsesInChunk = new List<ushort>();

            int ptsReadFromInput;

            for (ushort currentChunkPts = 0; currentChunkPts < currentWaveSamples.Length; currentChunkPts += (ushort)ptsReadFromInput)
            {
                var selectedSamples = new List<SelectedSample>();
                var comparisonCandidates = GetComparisonCandidates(
                    wave, 
                    currentChunkPts, 
                    nextChunkComparisonSamples, 
                    nextChunkPacePulseSamples, 
                    out var wasNextChunkExpanded, 
                    numberOfSamples);

                FillSampleDeviationDetails(baseComparisonSample, comparisonCandidates);

                // when processing the first sample of the chunk it is possible
                // that the previous chunk was expanded and the earlier conversion
                // produced a pair of samples. In that case, don't do the peakpicking
                // use the previous value
                if (currentChunkPts == 0 && prevChunkFreqConversionResult.IsFirstSampleAnalyzed)
                {
                    // if output has already been sampled, copy the same value as the
                    // first sample of the chunk
                    selectedSamples.Add(prevChunkFreqConversionResult.PreviouslyAcceptedSample);
                    baseComparisonSample = prevChunkFreqConversionResult.PreviouslyAcceptedSample.CandidateWaveSample;
                    ptsReadFromInput = numberOfSamples;
                }
                else
                {
                    // find candidates to output from the comparison list
                    selectedSamples = RunPeakPickAlgorithm(ref baseComparisonSample, comparisonCandidates, out ptsReadFromInput);
                }

                // deposit the candidates to the output
                if (selectedSamples.Count > 0)
                {
                    // The first selected sample always fills the next slot. Its index in the
                    // output is what gets recorded as a pace pulse position.
                    frequencyConvertedSamples[convertedSamplesCounter] = selectedSamples[0].CandidateWaveSample;

                    if (selectedSamples[0].PacedPulse)
                    {
                        pacedPulsesInChunk.Add((ushort)convertedSamplesCounter);
                    }

                    convertedSamplesCounter++;
                }

                // deposit two candidates if found, as happens when
                // the next chunk is expanded
                if (selectedSamples.Count == 2)
                {
                    // if this chunk has been expanded to accommodate the comparison samples
                    // from the next chunk then don't populate the computed converted sample yet
                    // The conversion per input of the last sample of this chunk will go on 
                    // output of the first sample of the next chunk. The intention is to SAMPLE
                    // this first sample of the next chunk
                    // However, we may have already sampled (that is downconverted) the next
                    // chunk if it was expanded as well. If so, prevent the overwrite
                    if (wasNextChunkExpanded)
                    {
                        isExpanded = true;
                        acceptedSampleFromNextChunk = selectedSamples[1].CandidateWaveSample;
                        prevChunkFreqConversionResult.PreviouslyAcceptedSample.PacedPulse = selectedSamples[1].PacedPulse;
                    }
                    else
                    {
                        // Two outputs were produced from two groups of this chunk. The loop
                        // advance of Count must therefore equal two groups' worth of input.
                        frequencyConvertedSamples[convertedSamplesCounter] = selectedSamples[1].CandidateWaveSample;

                        if (selectedSamples[1].PacedPulse)
                        {
                            pacedPulsesInChunk.Add((ushort)convertedSamplesCounter);
                        }

                        convertedSamplesCounter++;
                    }
                }
            }

            // These fields carry the baseline and the pending pick across chunks. The next call
            // then continues from where this chunk stopped.
            prevChunkFreqConversionResult.BaseComparableOutputSample = baseComparisonSample;
            prevChunkFreqConversionResult.PreviouslyAcceptedSample.CandidateWaveSample = acceptedSampleFromNextChunk;
            prevChunkFreqConversionResult.IsFirstSampleAnalyzed = isExpanded;

            // The samples array is replaced with the downconverted array. The pace indices from
            // this chunk replace the entries of the existing list.
            wave.WaveSegments[0].WaveSamples.Samples = frequencyConvertedSamples;
            wave.WaveSegments[0].PacePulseSamples.Clear();
            wave.WaveSegments[0].PacePulseSamples.AddRange(pacedPulsesInChunk);

            return true;
        }

        /// <summary>
        /// The deviation of each candidate is its distance from the running baseline. For example,
        /// a sample of 300 against a base of 100 gives +200. Differences beyond the range of short
        /// wrap when cast.
        /// </summary>
        private static void FillSampleDeviationDetails(
            ushort baseComparisonSample,
            List<OrderedWaveSampleIdentifier> comparisonCandidates)
        {
            foreach (var candidateSample in comparisonCandidates)
            {
                if (candidateSample.CandidateWaveSample >= baseComparisonSample)
                {
                    candidateSample.IsDeviationPositive = true;
                }

                candidateSample.Deviation = (short)(candidateSample.CandidateWaveSample - baseComparisonSample);
            }
        }

        /// <summary>
        /// The candidate list covers two groups, the current one plus the one after it. A pick from
        /// the first half consumes one group, and a full pick consumes both.
        /// </summary>
        private static List<SelectedSample> RunPeakPickAlgorithm(
            ref ushort baseComparisonSample,
            List<OrderedWaveSampleIdentifier> comparisonCandidates,
            out int numPtsProcessed)
        {
            List<SelectedSample> selectedSamples;

            // check if the first part of the comparison has a paced pulse
            // if it does then we are done. Perform the downconvert with each
            // sample being processed in chunks of 2 because of the pace pulse
            if (HandlePacedPulseInHalfSamplesComparison(
                comparisonCandidates, 
                ref baseComparisonSample, 
                out selectedSamples))
            {
                numPtsProcessed = (comparisonCandidates.Count / 2);
                return selectedSamples;
            }

            if (CanPeakPickWithHalfSamples(comparisonCandidates))
            {
                // Since the first PTS does NOT have a paced pulse, we look for one in the second sample
                PeakPickWithHalfSamples(comparisonCandidates, ref baseComparisonSample, out selectedSamples);

                numPtsProcessed = (comparisonCandidates.Count / 2);
            }
            else 
            {
                PeakPickWithFullSamples(comparisonCandidates, ref baseComparisonSample, out selectedSamples);

                numPtsProcessed = comparisonCandidates.Count;
            }

            return selectedSamples;
        }

        /// <summary>
        /// A half-sample pick is allowed only when the whole first group lies on one side of the
        /// baseline. Any crossing needs both extremes, so the pick uses the full window. With a
        /// group size of 1 the loop is empty and this returns true.
        /// </summary>
        private static bool CanPeakPickWithHalfSamples(List<OrderedWaveSampleIdentifier> comparisonCandidates)
        {
            for (int ii = 1; ii < (comparisonCandidates.Count / 2); ii++)
            {
                if (comparisonCandidates[0].IsDeviationPositive != comparisonCandidates[ii].IsDeviationPositive)
                {
                    return false;
                }
            }
            return true;
        }

        private static void PeakPickWithFullSamples(
            List<OrderedWaveSampleIdentifier> comparisonCandidates,
            ref ushort baseComparisonSample,
            out List<SelectedSample> selectedSamples)
        {
            // first check if a paced pulse is contained in the second half of the comparison
            // in that case output the paced pulse and put the non-paced-pulse peakpicked
            // in time order (that is before if the paced pulse was first, after if paced pulse is last)
            if (HandlePacedPulseInFullSamplesComparison(comparisonCandidates, ref baseComparisonSample, out selectedSamples))
            {
                // we are done
                return;
            }

            // Both the lowest and the highest deviation across the two groups are emitted. This
            // keeps a swing that crosses the baseline visible.
            PeakPickWithExpandedSamples(comparisonCandidates, ref baseComparisonSample, out selectedSamples);
        }

        private static void PeakPickWithExpandedSamples(
            List<OrderedWaveSampleIdentifier> comparisonCandidates,
            ref ushort baseComparisonSample,
            out List<SelectedSample> selectedSamples)
        {
            var selectedUnorderedSamples = new List<OrderedWaveSampleIdentifier>();

            // do the first half first so that the order is preserved
            selectedUnorderedSamples.Add(
                PeakPickInNegativeDirection(comparisonCandidates));
            selectedUnorderedSamples.Add(
                PeakPickInPositiveDirection(comparisonCandidates));

            // sort the samples according to time order
            selectedSamples = TimeOrderSelectedSamples(selectedUnorderedSamples);

            // The later of the two samples in time becomes the baseline for the next comparison.
            baseComparisonSample = selectedSamples[1].CandidateWaveSample;
        }

        private static List<SelectedSample> TimeOrderSelectedSamples(List<OrderedWaveSampleIdentifier> selectedUnorderedSamples)
        {
            var selectedSamples = new List<SelectedSample>();
            // OrderIdentifier starts at 1 for the first candidate. A higher value means a later
            // sample, so the pair is swapped when it arrives reversed.
            if (selectedUnorderedSamples[0].OrderIdentifier > selectedUnorderedSamples[1].OrderIdentifier)
            {
                var firstSample = new SelectedSample();
                firstSample.CandidateWaveSample = selectedUnorderedSamples[1].CandidateWaveSample;
                firstSample.PacedPulse = selectedUnorderedSamples[1].PacedPulse;
                selectedSamples.Add(firstSample);

                var secondSample = new SelectedSample();
                secondSample.CandidateWaveSample = selectedUnorderedSamples[0].CandidateWaveSample;
                secondSample.PacedPulse = selectedUnorderedSamples[0].PacedPulse;
                selectedSamples.Add(secondSample);
            }
            else
            {
                foreach (var unorderedSample in selectedUnorderedSamples)
                {
                    var selectedSample = new SelectedSample();
                    selectedSample.CandidateWaveSample = unorderedSample.CandidateWaveSample;
                    selectedSample.PacedPulse = unorderedSample.PacedPulse;
                    selectedSamples.Add(selectedSample);
                }
            }

            return selectedSamples;
        }

        private static bool HandlePacedPulseInFullSamplesComparison(
            List<OrderedWaveSampleIdentifier> comparisonCandidates,
            ref ushort baseComparisonSample,
            out List<SelectedSample> selectedSamples)
        {
            selectedSamples = new List<SelectedSample>();

            // check if the second part of the comparison has a paced pulse
            var pacedPulses = new List<OrderedWaveSampleIdentifier>();
            var pacedPulseIsPositive = false;
            // Only the second group is searched, because a pulse in the first group was already
            // handled by the half-sample path. Only the first pulse found is kept.
            for (var ii = (comparisonCandidates.Count / 2); ii < comparisonCandidates.Count; ii++)
            {
                if (comparisonCandidates[ii].PacedPulse)
                {
                    pacedPulses.Add(comparisonCandidates[ii]);

                    // keep track of the sign of the paced pulse
                    // whether it is greater or smaller than the base comparison sample
                    if (comparisonCandidates[ii].IsDeviationPositive)
                    {
                        pacedPulseIsPositive = true;
                    }

                    break;
                }
            }

            if (pacedPulses.Count == 0)
            {
                return false;
            }
            
            // we need to output a non zero dev sample if it exists
            if (pacedPulseIsPositive)
            {
                pacedPulses.Add(PeakPickInNegativeDirection(comparisonCandidates));
            }
            else
            {
                pacedPulses.Add(PeakPickInPositiveDirection(comparisonCandidates));
            }

            // now sort the paced pulses and the non pacedpulse in time order
            selectedSamples = TimeOrderSelectedSamples(pacedPulses);
            baseComparisonSample = selectedSamples[1].CandidateWaveSample;
            return true;
        }

        /// <summary>
        /// Pace pulses are skipped as replacements, but candidate 0 is the starting value and is
        /// never checked for this.
        /// </summary>
        private static OrderedWaveSampleIdentifier PeakPickInNegativeDirection(
            List<OrderedWaveSampleIdentifier> comparisonCandidates)
        {
            var devSample = comparisonCandidates[0];
            for (int ii = 1; ii < comparisonCandidates.Count; ii++)
            {
                if (!comparisonCandidates[ii].PacedPulse && comparisonCandidates[ii].Deviation < devSample.Deviation)
                {
                    devSample = comparisonCandidates[ii];
                }
            }
            return devSample;
        }

        private static OrderedWaveSampleIdentifier PeakPickInPositiveDirection(
            List<OrderedWaveSampleIdentifier> comparisonCandidates)
        {
            var devSample = comparisonCandidates[0];
            for (int ii = 1; ii < comparisonCandidates.Count; ii++)
            {
                if (!comparisonCandidates[ii].PacedPulse && comparisonCandidates[ii].Deviation > devSample.Deviation)
                {
                    devSample = comparisonCandidates[ii];
                }
            }
            return devSample;
        }

        private static void PeakPickWithHalfSamples(
            List<OrderedWaveSampleIdentifier> comparisonCandidates,
            ref ushort baseComparisonSample,
            out List<SelectedSample> selectedSamples)
        {
            selectedSamples = new List<SelectedSample>();

            // operating on the first half of the comparison
            // find the greatest (as expected in the larger direction)
            int devSampleSelected = 0;
            // The whole first group shares one sign here, so the extreme value in that direction
            // is the peak.
            if (comparisonCandidates[0].IsDeviationPositive)
            {
                for (int ii = 1; ii < (comparisonCandidates.Count / 2); ii++)
                {
                    if (comparisonCandidates[ii].CandidateWaveSample > comparisonCandidates[devSampleSelected].CandidateWaveSample)
                    {
                        devSampleSelected = ii;
                    }
                }
            }
            else
            {
                for (int ii = 1; ii < (comparisonCandidates.Count / 2); ii++)
                {
                    if (comparisonCandidates[ii].CandidateWaveSample < comparisonCandidates[devSampleSelected].CandidateWaveSample)
                    {
                        devSampleSelected = ii;
                    }
                }
            }
            var committedSample = new SelectedSample();
            committedSample.CandidateWaveSample = comparisonCandidates[devSampleSelected].CandidateWaveSample;
            committedSample.PacedPulse = comparisonCandidates[devSampleSelected].PacedPulse;
            selectedSamples.Add(committedSample);

            baseComparisonSample = comparisonCandidates[devSampleSelected].CandidateWaveSample;
        }

        private static bool HandlePacedPulseInHalfSamplesComparison(
            List<OrderedWaveSampleIdentifier> comparisonCandidates,
            ref ushort baseComparisonSample,
            out List<SelectedSample> selectedSamples)
        {
            selectedSamples = new List<SelectedSample>();

            // check if the first part of the comparison has a paced pulse
            for (int ii = 0; ii < (comparisonCandidates.Count / 2); ii++)
            {
                if (comparisonCandidates[ii].PacedPulse)
                {
                    var committedSample = new SelectedSample();
                    committedSample.CandidateWaveSample = comparisonCandidates[ii].CandidateWaveSample;
                    committedSample.PacedPulse = comparisonCandidates[ii].PacedPulse;
                    selectedSamples.Add(committedSample);

                    baseComparisonSample = comparisonCandidates[ii].CandidateWaveSample;

                    // exit and return true
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// This method builds a window of up to two groups of samples. On the last group of the
        /// chunk, the second half is dequeued from the next chunk and the expanded flag is set.
        /// </summary>
        private static List<OrderedWaveSampleIdentifier> GetComparisonCandidates(
            MobileWave wave,
            int waveSampleCounter,
            Queue<ushort> nextChunkComparisonSamples,
            List<ushort> nextChunkPacePulseSamples,
            out bool wasNextChunkExpanded,
            int numberOfSamples)
        {
            var currentWaveSamples = wave.WaveSegments[0].WaveSamples.Samples;
            var comparisonCandidates = new List<OrderedWaveSampleIdentifier>();
            wasNextChunkExpanded = false;

            // add samples from the current chunk
            ushort orderIdentifier = 1;
            for (int ii = waveSampleCounter; ii < (waveSampleCounter + numberOfSamples); ii++)
            {
                var tmpSample = new OrderedWaveSampleIdentifier();

                // check for pace pulses
                var isPacedPulse = wave.WaveSegments[0].PacePulseSamples.Contains((ushort)ii);

                tmpSample.CandidateWaveSample = currentWaveSamples[ii];
                tmpSample.PacedPulse = isPacedPulse;
                tmpSample.OrderIdentifier = orderIdentifier;
                comparisonCandidates.Add(tmpSample);
                orderIdentifier++;
            }

            // add samples from the next chunk
            // dequeue instead of peeking since the samples processed from the previous chunk
            // will be output as well, the next time the algorithm is run getting to this section
            if ((waveSampleCounter + numberOfSamples) >= currentWaveSamples.Length)
            {
                for (int ii = 0; ii < numberOfSamples; ii++)
                {
                    var tmpSample = new OrderedWaveSampleIdentifier();
                    // The dequeue consumes the queue, so this path must run at most once per
                    // chunk, which the length check enforces.
                    tmpSample.CandidateWaveSample = nextChunkComparisonSamples.Dequeue();
                    tmpSample.OrderIdentifier = orderIdentifier;
                    // The pace lookup uses ii, which is a position inside the next chunk's group,
                    // against the next chunk's pace list.
                    var isPacedPulse = nextChunkPacePulseSamples.Contains((ushort)ii);
                    tmpSample.PacedPulse = isPacedPulse;
                    comparisonCandidates.Add(tmpSample);

                    wasNextChunkExpanded = true;
                    orderIdentifier++;
                }
            }
            else
            {
                for (int ii = (waveSampleCounter + numberOfSamples); ii < (waveSampleCounter + (numberOfSamples * 2)); ii++)
                {
                    var tmpSample = new OrderedWaveSampleIdentifier();
                    tmpSample.CandidateWaveSample = currentWaveSamples[ii];

                    // check for pace pulses
                    var isPacedPulse = wave.WaveSegments[0].PacePulseSamples.Contains((ushort)ii);

                    tmpSample.PacedPulse = isPacedPulse;
                    tmpSample.OrderIdentifier = orderIdentifier;
                    comparisonCandidates.Add(tmpSample);
                    orderIdentifier++;
                }
            }

            return comparisonCandidates;
        }

        /// <summary>
        /// This path upsamples like UpSampleWaves, except that any interval touching a pace pulse
        /// copies a neighbouring value instead of averaging. This keeps the pulse edge sharp.
        /// </summary>
        [System.Security.SecuritySafeCritical]
        private static MobileWave UpSampleWithPacePulse(MobileWave currentWave, MobileWave nextWave)
        {
            var upsampledWave = new MobileWave();
            upsampledWave.WaveSegments.Add(new MobileWaveSegment());

            var currentWaveSegment = currentWave.WaveSegments[0];
            var currentWaveSamples = currentWaveSegment.WaveSamples.Samples;
            var upsampledWaveSamples = currentWaveSamples;

            // copy the pace pulse location to a new array since it will be appended as well
            var upsampledPacePulseSamples = currentWave.WaveSegments[0].PacePulseSamples.ToArray();

            if (nextWave != null)
            {
                // get the interpolation ratio for the current sampling period
                int n = GetInterpolationRatio(currentWave.WaveSegments[0].SamplePeriod);

                int freqDnConvNumOfSamples = upsampledWaveSamples.Length;

                var pacePulseLookup = new List<ushort>(upsampledPacePulseSamples);

                for (ushort ii = 0; ii < n; ii++)
                {
                    int pacePulseSampleIdentifier = 0;

                    // after each iteration, the size goes up by a factor of 2
                    int expectedLength = freqDnConvNumOfSamples * 2;

                    upsampledWaveSamples = new ushort[expectedLength];

                    ushort jj;
                    // Each pass doubles the length. For example, 4 samples become 8, with each
                    // original sample at an even index and a midpoint at the following odd index.
                    for (jj = 0; jj < freqDnConvNumOfSamples - 1; jj++)
                    {
                        upsampledWaveSamples[2 * jj] = currentWaveSamples[jj];

                        var isPacedPulse = pacePulseLookup.Contains(jj);
                        if (isPacedPulse)
                        {
                            // the new location to add the paced pulse is one behind the corresponding sample
                            upsampledPacePulseSamples[pacePulseSampleIdentifier++] = (ushort)(2 * jj);
                        }

                        var nextSampleIsPacedPulse = pacePulseLookup.Contains((ushort)(jj + 1));
                        // pp are sampled at 8 by interpolation one will never sample a pp at a new location
                        // replicate the same value in that case
                        // if a constant slope has started at a pace pulse then running
                        // interpola will cause the two samples to not be replicated
                        // always replicate the pacepulse value by copying the first sample
                        if (nextSampleIsPacedPulse)
                        {
                            upsampledWaveSamples[(2 * jj) + 1] = currentWaveSamples[jj];
                        }
                        else if (isPacedPulse)
                        {
                            // always replicate the pacepulse value by copying the second sample instead of interpolating
                            upsampledWaveSamples[(2 * jj) + 1] = currentWaveSamples[jj + 1];
                        }
                        else
                        {
                            upsampledWaveSamples[(2 * jj) + 1] = (ushort)((currentWaveSamples[jj] + currentWaveSamples[jj + 1]) / 2);
                        }
                    }

                    // The final midpoint needs the first sample of the next wave. This is why
                    // upsampling is skipped when nextWave is null.
                    upsampledWaveSamples[2 * jj] = currentWaveSamples[freqDnConvNumOfSamples - 1];

                    // before going into the last sample of the nextwave, we need to know if this is a pace pulse as well
                    // if this is, then only one interpolated result will be present instead of 2
                    // since the next wave's paced flag will be as well set

                    // check if the current sample has been a paced pulse
                    bool currentSampleIsPacedPulse = pacePulseLookup.Contains(jj);
                    if (currentSampleIsPacedPulse)
                    {
                        upsampledPacePulseSamples[pacePulseSampleIdentifier++] = (ushort)(2 * jj);
                    }

                    // the next wave takes care of the pace pulse sample
                    var nextWaveSampleIsPacedPulse = nextWave.WaveSegments[0].PacePulseSamples.Contains(0);
                    if (nextWaveSampleIsPacedPulse)
                    {
                        // always replicate the pacepulse value by copying the first sample instead of interpolating
                        upsampledWaveSamples[(2 * jj) + 1] = currentWaveSamples[jj];
                    }
                    else if (currentSampleIsPacedPulse)
                    {
                        // always replicate the pacepulse value by copying the second sample instead of interpolating
                        upsampledWaveSamples[(2 * jj) + 1] = nextWave.WaveSegments[0].WaveSamples.Samples[0];
                    }
                    else
                    {
                        upsampledWaveSamples[(2 * jj) + 1] = (ushort)((currentWaveSamples[jj] + nextWave.WaveSegments[0].WaveSamples.Samples[0]) / 2);
                    }

                    freqDnConvNumOfSamples = expectedLength;

                    pacePulseLookup = new List<ushort>(upsampledPacePulseSamples);

                    currentWaveSamples = upsampledWaveSamples;
                }
            }

            upsampledWave.WaveSegments[0].PacePulseSamples.AddRange(upsampledPacePulseSamples);

            // The output is always labelled with a period of 4. For example, a period of 16 gives
            // 2 doublings, which is 4 times the samples. Unlisted periods keep their original
            // samples but are still labelled 4.
            upsampledWave.WaveSegments[0].SamplePeriod = 4;
            upsampledWave.WaveSegments[0].WaveSamples.Samples = upsampledWaveSamples;

            return upsampledWave;
        }

        [System.Security.SecuritySafeCritical]
        private static MobileWave UpSampleWaves(MobileWave currentWave, MobileWave nextWave)
        {
            var upsampledWave = new MobileWave();
            upsampledWave.WaveSegments.Add(new MobileWaveSegment());
            var currentWaveSamples = currentWave.WaveSegments[0].WaveSamples.Samples;

            var upsampledWaveSamples = currentWaveSamples;

            if (nextWave != null)
            {
                // get the interpolation ratio for the current sampling period
                int n = GetInterpolationRatio(currentWave.WaveSegments[0].SamplePeriod);

                int freqDnConvNumOfSamples = upsampledWaveSamples.Length;

                for (ushort ii = 0; ii < n; ii++)
                {
                    // after each iteration, the size goes up by a factor of 2
                    int expectedLength = freqDnConvNumOfSamples * 2;
                    upsampledWaveSamples = new ushort[expectedLength];

                    ushort jj;
                    for (jj = 0; jj < freqDnConvNumOfSamples - 1; jj++)
                    {
                        upsampledWaveSamples[2 * jj] = currentWaveSamples[jj];
                        // The integer average rounds down. For example, 3 and 6 give 4.
                        upsampledWaveSamples[(2 * jj) + 1] = (ushort)((currentWaveSamples[jj] + currentWaveSamples[jj + 1]) / 2);
                    }

                    upsampledWaveSamples[2 * jj] = currentWaveSamples[freqDnConvNumOfSamples - 1];
                    upsampledWaveSamples[(2 * jj) + 1] = (ushort)((currentWaveSamples[freqDnConvNumOfSamples - 1] + nextWave.WaveSegments[0].WaveSamples.Samples[0]) / 2);

                    freqDnConvNumOfSamples = expectedLength;

                    currentWaveSamples = upsampledWaveSamples;
                }
            }

            // The pace indices are copied unscaled. This branch is only reached when the list is
            // null or empty.
            if (currentWave.WaveSegments[0].PacePulseSamples != null)
            {
                upsampledWave.WaveSegments[0].PacePulseSamples.AddRange(currentWave.WaveSegments[0].PacePulseSamples);
            }
            upsampledWave.WaveSegments[0].SamplePeriod = 4;
            upsampledWave.WaveSegments[0].WaveSamples.Samples = upsampledWaveSamples;

            return upsampledWave;
        }

        /// <summary>
        /// The ratio is the number of doublings needed to reach a period of 4. For example, 32
        /// needs 3 doublings, since 32/8 = 4.
        /// </summary>
        private static int GetInterpolationRatio(ushort samplingPeriod)
        {
            switch (samplingPeriod)
            {
                case 8:
                    return 1;
                case 16:
                    return 2;
                case 32:
                    return 3;

                // under default case 0 number of interpolations will be performed
                default:
                    return 0;
            }
        }

        public static MobileWave UpSample(MobileWave currentWave, MobileWave nextWave)
        {
            // temporary variables to enhance readability.
            var curWaveSegment = currentWave.WaveSegments[0];

            MobileWave result;
            if (curWaveSegment.PacePulseSamples != null && curWaveSegment.PacePulseSamples.Count > 0)
            {
                result = WaveFrequencyConverter.UpSampleWithPacePulse(currentWave, nextWave);
            }
            else
            {
                result = WaveFrequencyConverter.UpSampleWaves(currentWave, nextWave);
            }

            return result;
        }

        public static void FrequencyDownConvert(MobileWave wave, Queue<ushort> nextChunkComparisonSamples, List<ushort> nextChunkPacePulseSamples, WaveFrequencyConversionResult prevChunkFreqConversionResult, float targetFrequency)
        {
            // The group size is the target period divided by this wave's period. For example, a
            // target of 4 over a period of 2 gives 2 input samples per output sample. The cast
            // truncates, so a target below the period gives 0.
            ushort numberOfSamples = (ushort)(targetFrequency / wave.WaveSegments[0].SamplePeriod);

            ushort prevChunkBaseComparisonSample = prevChunkFreqConversionResult.BaseComparableOutputSample;
            var conversionSucceeded = FrequencyDownConvert(
                ref prevChunkBaseComparisonSample, 
                wave, 
                nextChunkComparisonSamples, 
                nextChunkPacePulseSamples, 
                prevChunkFreqConversionResult, 
                out var isExpanded,
                out var acceptedSampleFromNextChunk,
                numberOfSamples);

            // update the previous chunk conversion results with new values
            // if the downconvert failed, the previous values will remain
            if (conversionSucceeded)
            {
                prevChunkFreqConversionResult.BaseComparableOutputSample = prevChunkBaseComparisonSample;
                prevChunkFreqConversionResult.PreviouslyAcceptedSample.CandidateWaveSample = acceptedSampleFromNextChunk;
                prevChunkFreqConversionResult.IsFirstSampleAnalyzed = isExpanded;
            }
        }
    }
}
