/*
 * Draws one scrolling waveform into two pixel buffers supplied by the caller, using SkiaSharp: a
 * wave layer that is drawn a little at a time as a sweep, and an overlay layer holding the label,
 * the calibration bar and the ECG text. InitializeCanvas wraps the buffers in surfaces, and
 * SetPhysioDataMgr supplies the data source. A SweepPositionRenderingEngine is built only once
 * both exist, whichever call comes first. Each snippet the engine publishes goes to OnRenderWave,
 * which draws it while holding _lock and then raises CanvasUpdated. Between snippets,
 * _lastDrawnPoint and _lastSweepPosition hold the pen position so that consecutive snippets join
 * up, and both are reset whenever the engine is replaced.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reactive.Disposables;
using Zentevik.iX.DependencyInjection;
using Zentevik.iX.MobilePhysioData;
using Zentevik.Platform;
using ReactiveUI;
using SkiaSharp;

namespace Zentevik.CareTouch.Business
{
    public class SingleWaveRenderer : ReactiveObject, IDisposable
    {
        /// <summary>
        /// Number of horizontal lines in a staircase calibration, which gives NumberOfStairs - 1
        /// equal gaps between the lower and upper calibration levels.
        /// </summary>
        private const int NumberOfStairs = 4;
        /// <summary>
        /// Keys passed to GetMobileEnumerationString to fetch the two texts that DrawEnumerations
        /// draws.
        /// </summary>
        private const int EctopicPhysioId = 0x0002D006;
        private const int RhythmPhysioId = 0x0002D007;
        /// <summary>
        /// Positions in the enumerations array built in DrawEnumerations; they must match the order
        /// in which that array is filled.
        /// </summary>
        private const int RhythmPhysioIndex = 0;
        private const int EctopicPhysioIndex = 1;
        /// <summary>
        /// Sizes in device-independent units; InitializeCanvas multiplies each of them by
        /// _screenScale to get pixels.
        /// </summary>
        private const float CalBarWidth = 10.0f;
        private const float ClearSpaceWidth = 18.0f;
        private const float LineWidth = 1.4f;
        private const float StairsWidth = 0.62f;
        /// <summary>
        /// Fractions of the canvas height or width, turned into pixel limits in InitializeCanvas.
        /// </summary>
        private const float MaxLabelHeightPercent = 0.145f;
        private const float MaxLabelWidthPercent = 0.15f;
        private const float MaxCalBarUnitHeightPercent = 0.125f;
        private const float MaxCalBarUnitWidthPercent = 0.12f;
        /// <summary>
        /// Alpha out of 255 used for the stroke of the wave calibration bar, so the bar is drawn
        /// semi-transparent.
        /// </summary>
        private const byte CalBarAlphaColor = 104;
        private const string EcgLeadPlacementTextEasi = "EASI";
        private const string EcgLeadPlacementTextHexad = "Hexad";

        /// <summary>
        /// Raised after each snippet has been drawn, carrying true when the overlay layer was
        /// redrawn as well; it fires while _lock is held.
        /// </summary>
        public event EventHandler<BoolEventArgs> CanvasUpdated;

        /// <summary>
        /// Resolves the device info helper from the container so the other constructor can compute
        /// the screen scale.
        /// </summary>
        public SingleWaveRenderer() : this(ComponentResolver.ResolveInterface<IDeviceInfoHelper>())
        {
        }

        /// <summary>
        /// Colour used to erase wave columns ahead of the sweep and to wipe the wave layer when the
        /// data source changes.
        /// </summary>
        private readonly SKColor _clearColor = SKColors.Transparent;
        /// <summary>
        /// Both surfaces draw straight into the pixel memory passed to InitializeCanvas, so they
        /// are valid only while that memory is.
        /// </summary>
        private SKSurface _waveSurface;
        private SKSurface _overlaySurface;

        /// <summary>
        /// Where the previous snippet's path ended; Empty means there is nothing to join, so
        /// drawing starts again at x = 0.
        /// </summary>
        private PointF _lastDrawnPoint = PointF.Empty;
        private int _width;
        private int _height;
        /// <summary>
        /// Pixels per device-independent unit; at 320 ppi this is 2.0, so LineWidth 1.4 becomes a
        /// 2.8 px stroke.
        /// </summary>
        private readonly float _screenScale;
        private float _maxWaveLabelHeight;
        private float _maxWaveLabelWidth;
        private float _maxCalBarUnitHeight;
        private float _maxCalBarUnitWidth;
        /// <summary>
        /// _horizontalPadding is 1% of the height and is added to y positions; _verticalPadding is
        /// 1% of the width and is added to x positions.
        /// </summary>
        private float _horizontalPadding;
        private float _verticalPadding;
        private float _lineWidth;
        private float _stairsWidth;
        private float _calBarWidth;
        private float _clearSpaceWidth;
        /// <summary>
        /// Replaced each time SetUpNewWaveRendererEngine runs; null when there is no data manager
        /// or no canvas.
        /// </summary>
        private SweepPositionRenderingEngine _renderingDataEngine;
        private ISingleWavePhysioDataMgr _waveDataMgr;
        /// <summary>
        /// X of the sweep within the canvas after the last snippet; GetSnippetPath measures its
        /// stopping point from it.
        /// </summary>
        private double _lastSweepPosition;

        /// <summary>
        /// Guards all drawing state. Monitor locks are reentrant, so the nested lock calls made
        /// from InitializeCanvas, SetPhysioDataMgr and Dispose on the same thread do not block.
        /// </summary>
        private readonly object _lock = new object();
        /// <summary>
        /// Holds only the subscription to the current engine. It is cleared rather than disposed on
        /// each engine swap, so it stays usable.
        /// </summary>
        private readonly CompositeDisposable _renderSubscriptionDisposables = new CompositeDisposable();
        private readonly CompositeDisposable _disposables = new CompositeDisposable();

        public SingleWaveRenderer(IDeviceInfoHelper deviceInfo)
        {
            // A device with 160 ppi gives a scale of 1.0, and one with 480 ppi gives 3.0.
            _screenScale = deviceInfo.GetPixelsPerInch() / 160.0f;
        }

        /// <summary>
        /// Row stride is width * 4 because Rgba8888 uses four bytes per pixel, so the buffers must
        /// be tightly packed with no row padding. Any earlier surfaces are disposed before being
        /// replaced. Rebuilding the engine resets the sweep, so drawing restarts at the left edge.
        /// </summary>
        public void InitializeCanvas(int width, int height, IntPtr wavePixelsPointer, IntPtr overlayPixelsPointer)
        {
            lock (_lock)
            {
                _width = width;
                _height = height;
                _lineWidth = LineWidth * _screenScale;
                _calBarWidth = CalBarWidth * _screenScale;
                _clearSpaceWidth = ClearSpaceWidth * _screenScale;
                _stairsWidth = StairsWidth * _screenScale;
                // Premultiplied alpha, so transparent clears leave pixels fully zeroed for
                // whatever composites the two layers.
                var info = new SKImageInfo(width, height, SKColorType.Rgba8888, SKAlphaType.Premul);

                _waveSurface?.Dispose();
                _waveSurface = SKSurface.Create(info, wavePixelsPointer, width * 4);

                _overlaySurface?.Dispose();
                _overlaySurface = SKSurface.Create(info, overlayPixelsPointer, width * 4);

                // For a 400 x 200 canvas, the label may take up to 29 px in height and 60 px in
                // width.
                _maxWaveLabelHeight = _height * MaxLabelHeightPercent;
                _maxWaveLabelWidth = _width * MaxLabelWidthPercent;
                _maxCalBarUnitHeight = _height * MaxCalBarUnitHeightPercent;
                _maxCalBarUnitWidth = _width * MaxCalBarUnitWidthPercent;
                _horizontalPadding = _height * 0.01f;
                _verticalPadding = _width * 0.01f;

                // Does nothing until SetPhysioDataMgr has supplied a manager.
                SetUpNewWaveRendererEngine();
            }
        }

        /// <summary>
        /// A null manager removes the engine, so nothing more is drawn. Both layers are cleared
        /// only when a canvas exists; without one, the engine is built later by InitializeCanvas.
        /// </summary>
        public void SetPhysioDataMgr(ISingleWavePhysioDataMgr waveDataMgr)
        {
            lock (_lock)
            {
                _waveDataMgr = waveDataMgr;
                if (_waveSurface != null)
                {
                    _waveSurface.Canvas.Clear(_clearColor);
                    _overlaySurface.Canvas.Clear(SKColors.Transparent);
                    SetUpNewWaveRendererEngine();
                }
            }
        }

        /// <summary>
        /// After this runs, OnRenderWave ignores late snippets because _waveSurface is null, until
        /// InitializeCanvas is called again.
        /// </summary>
        public void DisposeCanvas()
        {
            RemoveRenderingEngine();
            lock (_lock)
            {
                if (_waveSurface != null)
                {
                    _waveSurface.Dispose();
                    _waveSurface = null;
                }

                if (_overlaySurface != null)
                {
                    _overlaySurface.Dispose();
                    _overlaySurface = null;
                }
            }
        }

        /// <summary>
        /// Removing the old engine first also resets the pen, so the new engine's first snippet
        /// starts a fresh path rather than joining the old one. Activate is called after the
        /// subscription exists.
        /// </summary>
        private void SetUpNewWaveRendererEngine()
        {
            lock (_lock)
            {
                RemoveRenderingEngine();

                // nothing to render
                if (_waveDataMgr == null)
                {
                    return;
                }

                _renderingDataEngine = new SweepPositionRenderingEngine(_waveDataMgr);
                _renderingDataEngine.WaveSweepPositionUpdated
                    .Subscribe(OnRenderWave).DisposeWith(_renderSubscriptionDisposables);
            }

            _renderingDataEngine?.Activate();
        }

        /// <summary>
        /// The engine is taken out under the lock and disposed after this method's lock block.
        /// Callers that already hold _lock, such as SetUpNewWaveRendererEngine and Dispose(bool),
        /// still dispose it under their own lock.
        /// </summary>
        private void RemoveRenderingEngine()
        {
            SweepPositionRenderingEngine renderEngine = null;
            lock (_lock)
            {
                _lastDrawnPoint = PointF.Empty;
                _lastSweepPosition = 0;
                // Clear disposes the current subscription but leaves the composite open for the
                // next engine's subscription.
                _renderSubscriptionDisposables.Clear();
                if (_renderingDataEngine != null)
                {
                    renderEngine = _renderingDataEngine;
                    _renderingDataEngine = null;
                }
            }

            renderEngine?.Dispose();
        }

        public void Dispose()
        {
            // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Skips a snippet when the canvas is gone, the engine has been removed, or there is no
        /// LastAttribute, which the drawing needs for colour and scale. The wave is drawn before
        /// the overlay, and the overlay is drawn only when the snippet asks for it.
        /// </summary>
        private void OnRenderWave(WaveSnippetToRender renderData)
        {
            lock (_lock)
            {
                if (_waveSurface != null && _renderingDataEngine != null && renderData.LastAttribute != null)
                {
                    // The whole canvas, with its origin at the top-left corner.
                    var renderingBoundary = new SKRect(0, 0, _width, _height);

                    DrawWave(_waveSurface.Canvas, renderingBoundary, renderData);
                    if (renderData.ShouldRedrawOverlay)
                    {
                        DrawOverlay(renderData, _overlaySurface.Canvas, renderingBoundary);
                    }

                    DelegateHelper.Fire(CanvasUpdated, this, new BoolEventArgs(renderData.ShouldRedrawOverlay));
                }
            }
        }

        private void DrawWave(SKCanvas canvas, SKRect drawArea, WaveSnippetToRender renderingData)
        {
            // Since we are rendering during the overlay redraw, this will result in clipping the floating point value so that the number surpass the pixels per sample. 
            // resulting in skipping a sample. 
            // +1, to make sure any area that might be cleared by the overlay redraw is clear.
            var startDrawingPosition = _lastDrawnPoint.IsEmpty ? 0 : _lastDrawnPoint.X + (float) renderingData.PixelsPerSample + 1;
            // GetSnippetPath must run after startDrawingPosition is taken, because it moves
            // _lastDrawnPoint to the end of the new path.
            using var wavePath = new SKPath();
            using var pacedPath = new SKPath();
            GetSnippetPath(renderingData, drawArea, wavePath, pacedPath);

            // Set only after the path is built, because GetSnippetPath uses the previous sweep
            // position as the base of its stopping point.
            _lastSweepPosition = renderingData.GlobalSweepPosition % drawArea.Width;
            // Moves the pen X forward only; after the sweep wraps to a smaller value, the path end
            // is kept.
            if (_lastSweepPosition > _lastDrawnPoint.X)
            {
                _lastDrawnPoint.X = (float) _lastSweepPosition;
            }

            using var paint = new SKPaint();
            // Example: width 400, start 390, PixelsToDraw 15 and clear space 18 give stop 423,
            // which is clamped to 400 with a wraparound of 23. Columns 390 to 400 are cleared, and
            // then columns 0 to 23.
            var stopDrawingPosition = (float) (startDrawingPosition + renderingData.PixelsToDraw + _clearSpaceWidth);
            var pixelDrawingWraparound = 0.0f;
            if (stopDrawingPosition > drawArea.Width)
            {
                pixelDrawingWraparound = stopDrawingPosition - drawArea.Width;
                stopDrawingPosition = drawArea.Width;
            }

            // The erased band spans the full height; only its left and right edges change.
            var portionToClear = new SKRect {Bottom = drawArea.Bottom, Top = drawArea.Top};

            portionToClear.Left = startDrawingPosition;
            portionToClear.Right = stopDrawingPosition;
            canvas.Save();
            canvas.ClipRect(portionToClear);
            canvas.Clear(_clearColor);
            canvas.Restore();

            if (pixelDrawingWraparound != 0)
            {
                portionToClear.Left = 0;
                portionToClear.Right = pixelDrawingWraparound;
                canvas.Save();
                canvas.ClipRect(portionToClear);
                canvas.Clear(_clearColor);
                canvas.Restore();
            }

            // Pacing marks are drawn first in white and the wave on top in the attribute colour.
            // Both are skipped when the wave path has no points.
            canvas.Save();
            canvas.ClipRect(drawArea);
            if (wavePath.PointCount > 0)
            {
                paint.StrokeWidth = _lineWidth;
                paint.IsStroke = true;
                paint.IsAntialias = true;

                paint.Color = SKColors.White;
                canvas.DrawPath(pacedPath, paint);

                var attributeColor = renderingData.LastAttribute.Color;
                paint.Color = new SKColor(attributeColor.R, attributeColor.G, attributeColor.B, attributeColor.A);
                canvas.DrawPath(wavePath, paint);
            }

            canvas.Restore();
        }

        /// <summary>
        /// Builds the snippet's paths one sample at a time, advancing x by PixelsPerSample for each
        /// sample. Each sample maps linearly from [ScaleLower, ScaleUpper] onto [Bottom, Top]; for
        /// example, with a range of -100 to 100 and a height of 200, a sample of 50 gives y = 200 *
        /// 50 / 200 = 50. Only WaveSegments[0] and the last attribute of each wave are used, and
        /// the waves are dequeued, so the snippet is consumed.
        /// </summary>
        private void GetSnippetPath(WaveSnippetToRender renderingData, SKRect drawArea, SKPath wavePath, SKPath pacedPath)
        {
            var currentPoint = PointF.Empty;
            var newPoint = PointF.Empty;

            // Must come first because it may drop waves and reseed _lastDrawnPoint, which is read
            // next.
            NormalizeRenderingDataToDrawArea(renderingData, drawArea);

            // Starting from the previous end point makes the new path join the old one, and it
            // means the first new sample uses LineTo.
            if (_lastDrawnPoint != PointF.Empty)
            {
                wavePath.MoveTo(_lastDrawnPoint.X, _lastDrawnPoint.Y);
                currentPoint = _lastDrawnPoint;
            }

            var wavePoints = renderingData.Waves;
            var currentPointIndex = renderingData.SegmentIndexToStartDrawing;
            // Drawing stops once x reaches this target or the queued waves run out.
            var totalDistanceToReachRightMargin = _lastSweepPosition + renderingData.PixelsToDraw;
            // An empty queue draws nothing and leaves the pen where it was.
            var currentMobileWave = wavePoints.Count == 0 ? null : wavePoints.Dequeue();
            if (currentMobileWave != null)
            {
                var currentMobileWaveSegment = currentMobileWave.WaveSegments[0];
                var currentMobileWaveAttribute = currentMobileWave.WaveAttributes.Last();

                while (currentPoint.X < totalDistanceToReachRightMargin)
                {
                    var isPacingPulse = currentMobileWaveSegment.PacePulseSamples.Contains(currentPointIndex);
                    newPoint.X = (float) (currentPoint.X + renderingData.PixelsPerSample);
                    newPoint.Y = drawArea.Top + drawArea.Height * (currentMobileWaveAttribute.ScaleUpper - currentMobileWaveSegment.WaveSamples.Samples[currentPointIndex])
                                                                   / (currentMobileWaveAttribute.ScaleUpper - currentMobileWaveAttribute.ScaleLower);

                    // Samples outside the scale range are pinned to the top or bottom edge.
                    if (newPoint.Y < drawArea.Top)
                    {
                        newPoint.Y = drawArea.Top;
                    }
                    else if (newPoint.Y > drawArea.Bottom)
                    {
                        newPoint.Y = drawArea.Bottom;
                    }

                    // Past the right edge, x and the target are both shifted back by one width.
                    // MoveTo then starts a new subpath at the left, so no line is drawn across the
                    // screen.
                    var isBeyondDrawArea = newPoint.X > drawArea.Width;
                    if (isBeyondDrawArea)
                    {
                        newPoint.X -= drawArea.Width;
                        totalDistanceToReachRightMargin -= drawArea.Width;
                    }

                    // A pacing sample is drawn as a vertical white stroke at the new x, from the
                    // previous y to the sample's y. It is skipped when there is no previous point.
                    if (isPacingPulse)
                    {
                        if (!currentPoint.IsEmpty)
                        {
                            pacedPath.MoveTo(newPoint.X, currentPoint.Y);
                            pacedPath.LineTo(newPoint.X, newPoint.Y);
                        }
                    }
                    else
                    {
                        if (isBeyondDrawArea || wavePath.PointCount == 0)
                        {
                            wavePath.MoveTo(newPoint.X, newPoint.Y);
                        }
                        else
                        {
                            wavePath.LineTo(newPoint.X, newPoint.Y);
                        }
                    }

                    currentPoint.X = newPoint.X;
                    // Pen Y is not updated after a pacing sample, so the wave continues from its
                    // level before the pulse.
                    if (!isPacingPulse)
                    {
                        currentPoint.Y = newPoint.Y;
                    }

                    currentPointIndex++;
                    // At the end of a segment, the next wave is taken and sampling starts again at
                    // index 0.
                    if (currentPointIndex >= currentMobileWaveSegment.WaveSamples.Samples.Length)
                    {
                        currentPointIndex = 0;
                        currentMobileWave = wavePoints.Count == 0 ? null : wavePoints.Dequeue();
                        if (currentMobileWave == null)
                        {
                            break;
                        }

                        currentMobileWaveSegment = currentMobileWave.WaveSegments[0];
                        currentMobileWaveAttribute = currentMobileWave.WaveAttributes.Last();
                    }
                }
            }

            _lastDrawnPoint = currentPoint;
        }

        /// <summary>
        /// Runs only when the snippet is wider than the canvas less the clear space. Counting back
        /// from SegmentIndexToStopDrawing, it keeps only the newest samples that fit, then seeds
        /// the pen with the first kept sample and places it just after the erased gap.
        /// </summary>
        private void NormalizeRenderingDataToDrawArea(WaveSnippetToRender renderingData, SKRect drawArea)
        {
            var totalAvailableSpace = drawArea.Width - _clearSpaceWidth;

            if (renderingData.PixelsToDraw > totalAvailableSpace)
            {
                renderingData.PixelsToDraw = totalAvailableSpace;
                var distanceToReachRightMargin = renderingData.PixelsToDraw;
                var wavesOffset = 1;
                var wavePointPixelOffset = renderingData.SegmentIndexToStopDrawing * renderingData.PixelsPerSample;

                distanceToReachRightMargin -= wavePointPixelOffset;
                // Example: available width 382, 2 px per sample, 100 px per segment and stop index
                // 10. This leaves 362, then 262, 162 and 62 after the loop, with wavesOffset 4. A
                // remainder of 31 samples gives a start index of 50 - 31 = 19 in a 50-sample
                // segment, and five waves are kept.
                while (distanceToReachRightMargin > renderingData.PixelsPerSegment)
                {
                    distanceToReachRightMargin -= renderingData.PixelsPerSegment;
                    wavesOffset += 1;
                }

                var closestPointOffset = (ushort) Math.Floor(distanceToReachRightMargin / renderingData.PixelsPerSample);
                if (closestPointOffset > 0)
                {
                    renderingData.SegmentIndexToStartDrawing = (ushort) (renderingData.SamplePerSegment - closestPointOffset);
                    wavesOffset += 1;
                }
                else
                {
                    renderingData.SegmentIndexToStartDrawing = 0;
                }

                var wavesToSkip = renderingData.Waves.Count - wavesOffset;
                for (var i = 0; i < wavesToSkip && renderingData.Waves.Count > 0; i++)
                {
                    renderingData.Waves.Dequeue();
                }

                if (renderingData.Waves.Count > 0)
                {
                    var currentMobileWave = renderingData.Waves.Peek();
                    var currentMobileWaveAttribute = currentMobileWave.WaveAttributes.Last();
                    var currentMobileWaveSegment = currentMobileWave.WaveSegments[0];
                    // The first kept sample only sets the pen's y, so its index is advanced and
                    // one sample's width is taken off PixelsToDraw.
                    _lastDrawnPoint.Y = drawArea.Top + drawArea.Height * (currentMobileWaveAttribute.ScaleUpper - currentMobileWaveSegment.WaveSamples.Samples[renderingData.SegmentIndexToStartDrawing])
                                                                          / (currentMobileWaveAttribute.ScaleUpper - currentMobileWaveAttribute.ScaleLower);
                    renderingData.SegmentIndexToStartDrawing++;

                    renderingData.PixelsToDraw -= renderingData.PixelsPerSample;

                    if (renderingData.SegmentIndexToStartDrawing >= currentMobileWaveSegment.WaveSamples.Samples.Length)
                    {
                        renderingData.SegmentIndexToStartDrawing = 0;
                        renderingData.Waves.Dequeue();
                    }
                }

                // The pen x sits after the clear space, so the shortened path begins just past the
                // erased gap.
                _lastSweepPosition = renderingData.GlobalSweepPosition % drawArea.Width + _clearSpaceWidth;
                _lastDrawnPoint.X = (float) _lastSweepPosition;
            }
        }

        /// <summary>
        /// Wipes the whole overlay, then draws the label at the top left. Because SKRect is a
        /// struct, the local area can then be narrowed past the label width, so the calibration bar
        /// and the ECG text sit to the label's right.
        /// </summary>
        private void DrawOverlay(WaveSnippetToRender renderingData, SKCanvas canvas, SKRect drawArea)
        {
            var waveAttribute = renderingData.LastAttribute;
            var attributeColor = GetAttributeColor(waveAttribute.Color);
            using var paint = new SKPaint();

            canvas.Save();
            canvas.ClipRect(drawArea);
            canvas.Clear(SKColors.Transparent);

            paint.Typeface = SkiaSharpHelper.ZentevikTypeface;
            paint.Color = attributeColor;
            paint.IsAntialias = true;
            paint.IsStroke = false;

            // Draw labels
            SkiaSharpHelper.DrawMaxTextWithFontFallback(canvas, paint, waveAttribute.Label,
                                                        drawArea.Left + _verticalPadding, drawArea.Top + _horizontalPadding, _maxWaveLabelWidth, _maxWaveLabelHeight, SkiaAlignments.Left);
            drawArea.Left += _maxWaveLabelWidth;

            DrawCalBar(waveAttribute, canvas, drawArea);

            // The rhythm, ectopic and lead placement texts are drawn only for the ECG channel when
            // the lead placement is known.
            if (waveAttribute.Channel == (uint)ECGWaveforms.ECG
                && waveAttribute.EcgLeadPlacement != MobileEcgLeadPlacements.MobileEcgLeadPlacements_Unknown)
            {
                var top = drawArea.Top + _horizontalPadding * 3;
                var boundaryToDrawEcgText = new SKRect(drawArea.Left, top, drawArea.Right, top + _maxWaveLabelHeight);
                DrawEnumerations(renderingData, canvas, paint, boundaryToDrawEcgText);

                var ecgLeadPlacementText = GetEcgLeadPlacementText(waveAttribute.EcgLeadPlacement);
                if (!string.IsNullOrEmpty(ecgLeadPlacementText))
                {
                    paint.Color = attributeColor;
                    // The lead placement text sits 14 paddings plus one unit height above the
                    // bottom edge.
                    float yOrigin = drawArea.Bottom - _horizontalPadding * 14 - _maxCalBarUnitHeight;

                    SkiaSharpHelper.DrawMaxTextWithFontFallback(canvas, paint, ecgLeadPlacementText,
                                                                drawArea.Left, yOrigin, drawArea.Width, _maxCalBarUnitHeight, SkiaAlignments.Center);
                }
            }

            canvas.Restore();
        }

        /// <summary>
        /// Does nothing unless the scaled upper calibration is greater than the lower one; a NaN in
        /// either fails the comparison too. The y positions use the same mapping as the wave
        /// samples: with a range of -100 to 100, a height of 200 and calibration levels of 50 and
        /// -50, the upper y is 50 and the lower y is 150.
        /// </summary>
        private void DrawCalBar(MobileWaveAttribute waveAttribute, SKCanvas canvas, SKRect drawArea)
        {
            using var paint = new SKPaint();
            // The three-channel SKColor constructor makes the calibration paint fully opaque,
            // whatever alpha the attribute has.
            paint.Color = new SKColor(waveAttribute.Color.R, waveAttribute.Color.G, waveAttribute.Color.B);
            paint.IsAntialias = true;
            paint.IsStroke = false;
            paint.Typeface = SkiaSharpHelper.ZentevikTypeface;

            var scaleDiff = waveAttribute.ScaleUpper - waveAttribute.ScaleLower;
            var invalidCalibration = !(waveAttribute.CalibrationScaledUpper > waveAttribute.CalibrationScaledLower);

            if (!invalidCalibration)
            {
                // Calculates the normalized calibration upper bound
                var normalizedUpperYPos = (float) Math.Ceiling(((double) waveAttribute.ScaleUpper - waveAttribute.CalibrationScaledUpper) / scaleDiff * drawArea.Height);
                // Calculates the normalized calibration lower bound
                var normalizedLowerYPos = (float) Math.Floor(((double) waveAttribute.ScaleUpper - waveAttribute.CalibrationScaledLower) / scaleDiff * drawArea.Height);
                var drawCalBarRect = new SKRect();
                if (waveAttribute.CalibrationType == MobileCalibrationTypes.MobileCalibrationTypes_WaveCalibration)
                {
                    if (!string.IsNullOrEmpty(waveAttribute.UnitLabel) && !float.IsNaN(waveAttribute.CalibrationAbsUpper) && !float.IsNaN(waveAttribute.CalibrationAbsLower))
                    {
                        var calBarValue = waveAttribute.CalibrationAbsUpper - waveAttribute.CalibrationAbsLower;
                        var formattedLabel = StringHelper.Format("{0} {1}", calBarValue, waveAttribute.UnitLabel);
                        // The value label sits two bar widths to the right of the bar, with its
                        // bottom at the lower calibration level.
                        var calBarX = (drawArea.Left + _calBarWidth * 2);
                        var yOrigin = drawArea.Top + normalizedLowerYPos - _maxCalBarUnitHeight;

                        SkiaSharpHelper.DrawMaxTextWithFontFallback(canvas, paint, formattedLabel,
                                                                    calBarX, yOrigin, _maxCalBarUnitWidth, _maxCalBarUnitHeight, SkiaAlignments.Left);
                    }

                    paint.StrokeWidth = _calBarWidth;
                    paint.IsStroke = true;
                    paint.Color = paint.Color.WithAlpha(CalBarAlphaColor);

                    // Left and Right are equal, so the bar is a vertical line whose stroke width
                    // is _calBarWidth.
                    drawCalBarRect.Left = drawArea.Left + _calBarWidth / 2;
                    drawCalBarRect.Right = drawCalBarRect.Left;
                    drawCalBarRect.Bottom = drawArea.Top + normalizedLowerYPos;
                    drawCalBarRect.Top = drawArea.Top + normalizedUpperYPos;
                    canvas.DrawLine(drawCalBarRect.Left, drawCalBarRect.Bottom, drawCalBarRect.Right, drawCalBarRect.Top, paint);
                }
                else if (waveAttribute.CalibrationType == MobileCalibrationTypes.MobileCalibrationTypes_StaircaseCalibration)
                {
                    // Negative because the upper y is smaller. With levels at 150 and 50, the
                    // steps are -33.3, giving lines at 150, 116.7, 83.3 and 50.
                    var stepHeight = ((normalizedUpperYPos - normalizedLowerYPos) / (NumberOfStairs - 1));
                    if (!float.IsNaN(waveAttribute.CalibrationAbsUpper) && !float.IsNaN(waveAttribute.CalibrationAbsLower))
                    {
                        var maxCalibrationLabelWidth = _maxCalBarUnitWidth - _verticalPadding;
                        var labels = new[]
                        {
                            waveAttribute.CalibrationAbsLower.ToString(),
                            waveAttribute.CalibrationAbsUpper.ToString()
                        };

                        // Both labels get one common text size, so the lower and upper values read
                        // at the same size.
                        paint.TextSize = SkiaSharpHelper.GetMaxCommonFittedTextSize(paint, labels, maxCalibrationLabelWidth, _maxCalBarUnitHeight);

                        // Draw lower cal text
                        SkiaSharpHelper.DrawTextWithFontFallback(canvas, paint, labels[0],
                                                                 drawArea.Left - _verticalPadding, drawArea.Top + normalizedLowerYPos - _maxCalBarUnitHeight,
                                                                 maxCalibrationLabelWidth, _maxCalBarUnitHeight, SkiaAlignments.Right);
                        // Draw upper cal text
                        SkiaSharpHelper.DrawTextWithFontFallback(canvas, paint, labels[1],
                                                                 drawArea.Left - _verticalPadding, drawArea.Top + normalizedUpperYPos,
                                                                 maxCalibrationLabelWidth, _maxCalBarUnitHeight, SkiaAlignments.Right);
                    }

                    paint.StrokeWidth = _stairsWidth;
                    paint.IsStroke = true;
                    var calBarX = drawArea.Left + _maxCalBarUnitWidth;
                    for (int count = 0; count < NumberOfStairs; count++)
                    {
                        var yOrigin = count * stepHeight + normalizedLowerYPos;
                        canvas.DrawLine(calBarX, drawArea.Top + yOrigin, drawArea.Right, drawArea.Top + yOrigin, paint);
                    }
                }
            }
        }

        /// <summary>
        /// The area is split into two halves: rhythm text on the left half and ectopic text
        /// starting at the horizontal middle. An empty string leaves its half blank.
        /// </summary>
        private void DrawEnumerations(WaveSnippetToRender renderingData, SKCanvas canvas, SKPaint paint, SKRect drawArea)
        {
            paint.Color = SKColors.White;

            var rectageWidth = drawArea.Width / 2;
            var enumerations = new []
            {
                GetMobileEnumerationString(renderingData.Enumerations, RhythmPhysioId),
                GetMobileEnumerationString(renderingData.Enumerations, EctopicPhysioId)
            };

            SkiaSharpHelper.GetMaxCommonFittedTextSize(paint, enumerations, rectageWidth, drawArea.Height);

            if (!string.IsNullOrEmpty(enumerations[RhythmPhysioIndex]))
            {
                SkiaSharpHelper.DrawTextWithFontFallback(canvas, paint, enumerations[RhythmPhysioIndex], drawArea.Left, drawArea.Top, rectageWidth, drawArea.Height, SkiaAlignments.Left);
            }

            if (!string.IsNullOrEmpty(enumerations[EctopicPhysioIndex]))
            {
                SkiaSharpHelper.DrawTextWithFontFallback(canvas, paint, enumerations[EctopicPhysioIndex], drawArea.MidX, drawArea.Top, rectageWidth, drawArea.Height, SkiaAlignments.Left);
            }
        }

        /// <summary>
        /// Returns the last value of the last compound stored for the id. Returns an empty string
        /// when the id is missing or when either list is empty.
        /// </summary>
        public static string GetMobileEnumerationString(Dictionary<uint, MobileEnumeration> mobileEnumerations, uint physioId)
        {
            if (mobileEnumerations.TryGetValue(physioId, out var rhythm) && rhythm.EnumerationCompounds.Count > 0)
            {
                var lastCompound = rhythm.EnumerationCompounds.Last();
                if (lastCompound.EnumerationValues.Count > 0)
                {
                    return lastCompound.EnumerationValues.Last().Value;
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Placements other than the two listed map to an empty string, which DrawOverlay treats as
        /// nothing to draw.
        /// </summary>
        private static string GetEcgLeadPlacementText(MobileEcgLeadPlacements value)
        {
            switch (value)
            {
                case MobileEcgLeadPlacements.MobileEcgLeadPlacements_Easi:
                {
                    return EcgLeadPlacementTextEasi;
                }
                case MobileEcgLeadPlacements.MobileEcgLeadPlacements_Inverse:
                {
                    return EcgLeadPlacementTextHexad;
                }
                default:
                {
                    return string.Empty;
                }
            }
        }

        /// <summary>
        /// Color.IsEmpty is true only for the default Color value, which then falls back to light
        /// gray; other colours keep their alpha.
        /// </summary>
        private SKColor GetAttributeColor(Color attributeColor)
        {
            if (attributeColor.IsEmpty)
            {
                return SKColors.LightGray;
            }

            return new SKColor(attributeColor.R, attributeColor.G, attributeColor.B, attributeColor.A);
        }
        
        /// <summary>
        /// Everything runs under _lock. The engine is removed before the composites are disposed,
        /// and DisposeCanvas repeats the removal, which then finds no engine. Once a
        /// CompositeDisposable is disposed, Rx disposes anything added to it immediately. When
        /// isCalledByUser is false, nothing is done.
        /// </summary>
        protected virtual void Dispose(bool isCalledByUser)
        {
            lock (_lock)
            {
                if (isCalledByUser)
                {
                    RemoveRenderingEngine();
                    _renderSubscriptionDisposables.Dispose();
                    _disposables.Dispose();
                    DisposeCanvas();
                }
            }
        }

        /// <summary>
        /// Returns the list that the current manager exposes, or a new empty list when there is no
        /// manager. The list is read outside the lock.
        /// </summary>
        public List<MobileWave> FrozenWavesInfo
        {
            get
            {
                lock (_lock)
                {
                    if (_waveDataMgr != null)
                    {
                        return _waveDataMgr.AllManagedWaves;
                    }
                }

                return new List<MobileWave>();
            }
        }
    }
}
