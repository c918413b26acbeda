/*
 * Renders one numeric or enumeration item with SkiaSharp into a caller-supplied RGBA pixel buffer
 * and raises CanvasUpdated after each frame. Initialize wraps the buffer in a surface and derives
 * every text, padding and image size from the pixel dimensions. A draw runs whenever
 * DrawableObject changes or _redrawSubject emits; Redraw, ReinitializeRenderer and both timer
 * callbacks emit on that subject. One timer toggles a blink flag for ongoing NBP and SpO2 values,
 * and another steps through ST values three seconds apart. Draw does nothing until Initialize has
 * created a surface, and nothing after DisposeSurfaces or Dispose.
 */
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Zentevik.CareTouch.InfoObjects;
using Zentevik.iX.MobilePhysioData;
using Zentevik.Platform;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using SkiaSharp;

namespace Zentevik.CareTouch.Business {

    /// <summary>
    /// Holds the surface, the cached layout sizes and two timers. All of them persist across draws,
    /// so the next frame always uses the last state set by Initialize, ReinitializeRenderer or a
    /// timer callback.
    /// </summary>
    public class NumericRenderer : ReactiveObject, IDisposable {

        /// <summary>
        /// Index of the first cycled ST value. Index 0 is always shown in the top half, so cycling
        /// starts at the second value.
        /// </summary>
        private const int StCycleIndex = 1;
        private const int StCyclingTime = 3000;
        private const float ThirtyPercent = 0.3f;
        private const float TwentyFivePercent = 0.25f;
        private const float TwentyPercent = 0.2f;
        private const float OnePercent = 0.01f;
        private const float NumericLimitsSizePercent = 0.135f;
        private const uint StBasePhysioId = 0x00020300;
        private const uint NbpSysPhysioId = 150020;
        private const uint Spo2TPhysioId = 192668;
        private const string TimeFormat = "HH:mm";
        /// <summary>
        /// U+2008 punctuation space. It pads the two ongoing SpO2 placeholders so that both strings
        /// have three characters.
        /// </summary>
        private const string EmptySpace = "\u2008";
        private readonly string OngoingSpo2TState1 = "-" + EmptySpace + "-";
        private readonly string OngoingSpo2TState2 = "--" + EmptySpace;
        /// <summary>
        /// A BehaviorSubject starts with a value, so CombineLatest fires as soon as DrawableObject
        /// first emits, and every later OnNext redraws the current object.
        /// </summary>
        private readonly BehaviorSubject<Unit> _redrawSubject = new BehaviorSubject<Unit>(Unit.Default);
        private readonly System.Reactive.Disposables.CompositeDisposable _disposables =
            new System.Reactive.Disposables.CompositeDisposable();
        private readonly ManualTimer _ongoingNumericTimer;
        private SKSurface _surface;
        private SKColor _clearColor = SKColors.Transparent;
        private ManualTimer _stTimer;
        /// <summary>
        /// Flipped on each tick of the ongoing timer. While true, the NBP ongoing badge is filled
        /// and the first SpO2 placeholder is shown.
        /// </summary>
        private bool _ongoingStateFlag;
        private int _width;
        private int _height;
        private float _labelTextHeight;
        private float _limitsTextHeight;
        private float _alarmingOffImageSize;
        private float _stDividerHeight;
        private float _roundedRectRadius;
        private int _padding;
        /// <summary>
        /// Index of the ST value in the bottom half. It is advanced by OnCycleStNumeric and wrapped
        /// back to 1 in DrawStValueNumeric.
        /// </summary>
        private int _currentStCyclingIndex = StCycleIndex;
        private bool _isDisposed;
        public event EventHandler<EventArgs> CanvasUpdated;

        /// <summary>
        /// The object to use for drawing.
        /// Gets or sets the object to be drawn on the canvas. 
        /// The _redrawSubject should be used to do manual drawing.
        /// </summary>
        [Reactive]
        public virtual object DrawableObject { get; set; }

        public NumericRenderer() {
            // OnCycleOngoingState stops this timer on each tick, so the blink goes on only while
            // the next draw still finds an ongoing value and rearms it.
            _ongoingNumericTimer = new ManualTimer(OnCycleOngoingState, 1000);

            // WhenAnyValue emits the current value at once, even when it is null. The selector
            // skips null, so nothing is drawn until an item is set.
            this.WhenAnyValue(x => x.DrawableObject)
                .CombineLatest(_redrawSubject, (drawableObject, redraw) => {
                    if (drawableObject != null) {
                        // Draw runs inside the selector, on the thread that raised the property
                        // change or the OnNext. ObserveOn affects only the empty subscriber that
                        // follows.
                        Draw(drawableObject);
                    }
                    return Unit.Default;
                })
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe()
                .DisposeWith(_disposables);
        }

        private void Draw(object numericItem) {
            // The surface is null before Initialize and after DisposeSurfaces, and _isDisposed is
            // set by Dispose. In these states redraw requests do nothing and CanvasUpdated is not
            // raised.
            if (_surface == null || _isDisposed == true)
                return;

            // The canvas is cleared to _clearColor first, so an object of any other type leaves a
            // blank frame and still raises CanvasUpdated.
            _surface.Canvas.Clear(_clearColor);

            if (numericItem is MobileNumeric numeric) {
                DrawNumeric(_surface.Canvas, numeric);
            }
            else if (numericItem is MobileEnumeration mobileEnum) {
                DrawEwsOrSpsEnumeration(_surface.Canvas, mobileEnum);
            }

            DelegateHelper.Fire(CanvasUpdated);
        }

        /// <summary>
        /// Draws the first attribute's label and, for aperiodic values, the measurement time on the
        /// top row. Below that, a filled circle uses the colour of the visual grid range holding
        /// the value's category index. For EWS ids the value is also written inside the circle.
        /// </summary>
        private void DrawEwsOrSpsEnumeration(SKCanvas canvas, MobileEnumeration mobileEnum) {
            MobileEnumerationAttribute attribute = mobileEnum.EnumerationAttributes[0];
            SKColor attributeColor = GetAttributeColor(attribute.Color);
            using var paint = new SKPaint() {
                IsAntialias = true,
                Color = attributeColor,
                IsStroke = false,
                Typeface = SkiaSharpHelper.ZentevikTypeface
            };

            if (mobileEnum.EnumerationCompounds.Count > 0) {
                // Only the newest compound, the last in the list, is rendered.
                MobileEnumerationCompound compound = mobileEnum.EnumerationCompounds[mobileEnum.EnumerationCompounds.Count - 1];
                // The horizontal inset is twice the base padding, while the area keeps the full
                // height.
                int padding = _padding * 2;
                var drawArea = new SKRect(padding, 0, _width - padding, _height);

                MobileEnumerationValue enumerationValue = compound.EnumerationValues.FirstOrDefault();
                bool hasEnumValue = enumerationValue != null;

                SkiaSharpHelper.DrawMaxTextWithFontFallback(canvas, paint, attribute.Label, drawArea.Left, drawArea.Top, drawArea.Width * 0.55f, _labelTextHeight, SkiaAlignments.Left);

                // The time is shown only when the compound is aperiodic, its time is set, a value
                // exists and that value is not flagged NotAvailable.
                if (compound.IsAperiodic && compound.Time.DateTime != DateTime.MinValue && hasEnumValue && !enumerationValue.Validity.HasFlag(MobileValidityTypes.NotAvailable)) {
                    float labelWidth = drawArea.Width * 0.38f;
                    SkiaSharpHelper.DrawMaxTextWithFontFallback(canvas, paint, compound.Time.ToString(TimeFormat), drawArea.Right - labelWidth, drawArea.Top, labelWidth, _labelTextHeight, SkiaAlignments.Right);
                }

                // Moves below the label row. The circle is centred in what is left.
                drawArea.Top += _labelTextHeight + _padding;

                enumerationValue = compound.EnumerationValues.FirstOrDefault();
                if (enumerationValue != null && !String.IsNullOrEmpty(enumerationValue.Value)) {
                    // draw a circle or number according to value in numeric color
                    // the first value appears on top of the list, the last value at the bottom
                    var orderedVisGridValue = attribute.VisualGridList.OrderBy(x => x.CategoryIndexLow);
                    // Entries are visited in ascending CategoryIndexLow order. A circle is drawn
                    // for every range containing the category index, so overlapping ranges paint
                    // over each other.
                    for (var i = 0; i < attribute.VisualGridList.Count; i++) {
                        MobileVisualGridEntry gridEntry = orderedVisGridValue.ElementAt(i);
                        if (enumerationValue.CategoryIndex >= gridEntry.CategoryIndexLow && enumerationValue.CategoryIndex <= gridEntry.CategoryIndexHigh) {
                            paint.Color = new SKColor(gridEntry.color.R, gridEntry.color.G, gridEntry.color.B, gridEntry.color.A);

                            float points_x = drawArea.Left + drawArea.Width / 2;
                            float points_y = drawArea.Top + drawArea.Height / 2;
                            SKPoint points = new SKPoint(points_x, points_y);
                            // Despite the name, this is the radius passed to DrawCircle: 44% of
                            // the remaining height, so the circle spans 88% of it.
                            float pointsMaxDiameter = drawArea.Height * 0.5f * 0.88f;
                            canvas.DrawCircle(points, pointsMaxDiameter, paint);

                            if (mobileEnum.EnumerationAttributes.Last().PhysioId.IsEwsId()) {
                                // The number is white when the matching entry is the last range in
                                // sorted order and black for all others.
                                paint.Color = (i == attribute.VisualGridList.Count - 1) ? SKColors.White : SKColors.Black;
                                // draw the number inside the circle
                                var rectSize = (float)Math.Sqrt(pointsMaxDiameter * pointsMaxDiameter + pointsMaxDiameter * pointsMaxDiameter); // we know it's a 45°->0,5 ratio
                                var semiRectSize = rectSize / 2f;
                                SkiaSharpHelper.DrawMaxTextWithFontFallback(canvas, paint, enumerationValue.Value, points.X - semiRectSize, points.Y - semiRectSize, rectSize, rectSize, SkiaAlignments.Center);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Chooses a layout from the newest compound. ST numerics and two-value compounds with
        /// MaxValues 2 are handed off completely. Everything else gets a label row, limits, NBP
        /// info, an optional alarm-off icon and a single or stacked value.
        /// </summary>
        private void DrawNumeric(SKCanvas canvas, MobileNumeric numeric) {
            MobileNumericAttribute attribute = numeric.NumericAttributes[0];
            SKColor attributeColor = GetAttributeColor(attribute.Color);
            using var paint = new SKPaint() {
                IsAntialias = true,
                Color = attributeColor,
                IsStroke = false,
                Typeface = SkiaSharpHelper.ZentevikTypeface
            };

            if (numeric.NumericCompounds.Count > 0) {
                MobileNumericCompound compound = numeric.NumericCompounds[numeric.NumericCompounds.Count - 1];
                // A compound counts as ST when it has exactly 12 values or its base id equals
                // StBasePhysioId.
                bool isStValueNumeric = compound.NumericValues.Count == 12 || numeric.BasePhysioId == StBasePhysioId; // New ST numerics have 'only' 12 values
                int padding = _padding * 2;
                var drawArea = new SKRect(padding, 0, _width - padding, _height);

                if (isStValueNumeric) {
                    DrawStValueNumeric(canvas, compound, paint, drawArea);
                    // The ST cycling timer is created once, on the first ST draw, and then rearms
                    // itself from its callback.
                    if (_stTimer == null) {
                        _stTimer = new ManualTimer(OnCycleStNumeric, StCyclingTime);
                        _stTimer.Start();
                    }
                    return;
                }
                else {
                    if (compound.NumericValues.Count == 2 && attribute.MaxValues == 2) { // Two independent values are in one numeric compound
                        DrawDoubleNumeric(canvas, compound, paint, drawArea);
                        return;
                    }
                    else {
                        // A standard numeric stops and drops any ST cycling timer left from an
                        // earlier ST item.
                        if (_stTimer != null) {
                            _stTimer.Dispose();
                            _stTimer = null;
                        }
                    }
                }

                MobileNumericValue numericValue = compound.NumericValues.FirstOrDefault();

                // Draw label
                SkiaSharpHelper.DrawMaxTextWithFontFallback(canvas, paint, attribute.Label, drawArea.Left, drawArea.Top, drawArea.Width * 0.55f, _labelTextHeight, SkiaAlignments.Left);

                bool hasNumericValue = numericValue != null;

                // Draw ongoing
                if(hasNumericValue && numericValue.IsOngoing && attribute.PhysioId == NbpSysPhysioId) {
                    var ongoingRectWidth = drawArea.Width * 0.4f;
                    var ongoingIndicatorRect = new SKRect(drawArea.Right - ongoingRectWidth, drawArea.Top,
                        drawArea.Right, drawArea.Top + _labelTextHeight);
                    // When the flag is set, the badge is a filled rounded rectangle with white
                    // text. Otherwise only the text is drawn, in the attribute colour.
                    if(_ongoingStateFlag == true) {
                        canvas.DrawRoundRect(ongoingIndicatorRect, _roundedRectRadius, _roundedRectRadius, paint);
                        paint.Color = SKColors.White;
                    }
                    // Shrinks the badge by two paddings on each side, so the text sits inside the
                    // rounded box.
                    ongoingIndicatorRect.Inflate(-_padding * 2, -_padding * 2);
                    SkiaSharpHelper.DrawMaxTextWithFontFallback(canvas, paint, Resources.Resx.AppResx.NbpOngoingNumericText, ongoingIndicatorRect.Left, ongoingIndicatorRect.Top, ongoingIndicatorRect.Width, ongoingIndicatorRect.Height, SkiaAlignments.Center);
                    // Restores the attribute colour that the filled badge swapped to white,
                    // because the same paint draws the rest.
                    paint.Color = attributeColor;

                    // Cycle state after the given timer timeout in OnCycleOngoingState() func
                    if(_ongoingNumericTimer.IsRunning == false) {
                        _ongoingNumericTimer.Rearm();
                    }
                }
                // Aperiodic check
                else if (compound.IsAperiodic && compound.Time.DateTime != DateTime.MinValue && hasNumericValue && !numericValue.Validity.HasFlag(MobileValidityTypes.NotAvailable)) {
                    float labelWidth = drawArea.Width * 0.38f;
                    SkiaSharpHelper.DrawMaxTextWithFontFallback(canvas, paint, compound.Time.ToString(TimeFormat), drawArea.Right - labelWidth, drawArea.Top, labelWidth, _labelTextHeight, SkiaAlignments.Right);
                }

                // Worked layout for a height of 200: the label is 40 and padding is 2, so the
                // limits row starts at 42.
                drawArea.Top += _labelTextHeight + _padding;

                // Draw alarming off indicator
                bool alarmingOff = hasNumericValue && numericValue.IsAlarmingOff;

                // Draw limits
                SKRect upperLimitsTextRect = new SKRect();
                // Limits are hidden while alarming is off, because the alarm-off icon takes their
                // place. NaN marks a missing upper or lower limit.
                if (attribute.NumericLimits.Count > 0 && !alarmingOff) {
                    MobileNumericLimit limits = attribute.NumericLimits[0];
                    if (!float.IsNaN(limits.UpperLimit)) {
                        upperLimitsTextRect = SkiaSharpHelper.DrawMaxTextWithFontFallback(canvas, paint, limits.UpperLimit.ToString(), drawArea.Left, drawArea.Top, drawArea.Width, _limitsTextHeight, SkiaAlignments.Left);
                    }

                    if (!float.IsNaN(limits.LowerLimit)) {
                        SkiaSharpHelper.DrawMaxTextWithFontFallback(canvas, paint, limits.LowerLimit.ToString(), drawArea.Left, drawArea.Bottom - _limitsTextHeight, drawArea.Width, _limitsTextHeight, SkiaAlignments.Left);
                    }
                }

                // Draw NBP info
                if (numericValue != null && !String.IsNullOrWhiteSpace(numericValue.NbpInfo)) {
                    string info = string.Empty;
                    // While a measurement is ongoing the NBP info text is dropped, but a repeat
                    // time is still appended after a leading space.
                    if (!numericValue.IsOngoing) {
                        info = numericValue.NbpInfo;
                    }
                    if (!string.IsNullOrWhiteSpace(numericValue.NbpRepTime)) {
                        info = $"{info} {numericValue.NbpRepTime}";
                    }
                    // The info is right-aligned past the upper limit's drawn width plus three
                    // paddings. Without an upper limit the rect stays empty, so the offset is just
                    // 3·padding.
                    var offset = upperLimitsTextRect.Width + (3 * _padding);
                    SkiaSharpHelper.DrawMaxTextWithFontFallback(canvas, paint, info, drawArea.Left + offset, drawArea.Top, drawArea.Width - offset, _limitsTextHeight, SkiaAlignments.Right);
                }

                //center rest of text within drawArea
                drawArea.Top += _limitsTextHeight + _padding;
                drawArea.Bottom -= _limitsTextHeight + _padding;

                // The icon is a square of a quarter of the width, placed at the left and centred
                // vertically. The value area then starts to the right of it.
                if (alarmingOff) {
                    float top = drawArea.MidY - _alarmingOffImageSize / 2;
                    var alarmingOffDest = new SKRect(drawArea.Left, top, drawArea.Left + _alarmingOffImageSize, top + _alarmingOffImageSize);
                    canvas.DrawBitmap(SkiaSharpHelper.NumericAlarmOffBitmap, alarmingOffDest, paint);

                    // Shift x by image width to avoid overlapping
                    drawArea.Left += _alarmingOffImageSize;
                }

                // Single values are centred; two or three values are stacked. Four or more non-ST
                // values draw no value text, and zero values reach DrawMultiValueNumeric with two
                // empty strings.
                if (compound.NumericValues.Count == 1) { // Draw single value normally
                    // An ongoing SpO2 value shows an alternating dash placeholder, left-aligned,
                    // instead of a number, and rearms the blink timer.
                    if (numericValue.IsOngoing && attribute.PhysioId == Spo2TPhysioId) {
                        var text = _ongoingStateFlag ? OngoingSpo2TState1 : OngoingSpo2TState2;
                        SkiaSharpHelper.DrawMaxTextWithFontFallback(canvas, paint, text, drawArea.Location.X, drawArea.Location.Y, drawArea.Width, drawArea.Height, SkiaAlignments.Left);

                        if(_ongoingNumericTimer.IsRunning == false) {
                            _ongoingNumericTimer.Rearm();
                        }
                    } else {
                        // A display value on the compound takes precedence over the value's own
                        // display value.
                        var text = String.IsNullOrEmpty(compound.DisplayValue) ? numericValue.DisplayValue : compound.DisplayValue;
                        SkiaSharpHelper.DrawMaxTextWithFontFallback(canvas, paint, text, drawArea.Location.X, drawArea.Location.Y, drawArea.Width, drawArea.Height, SkiaAlignments.Center);
                    }
                } else if (compound.NumericValues.Count < 4) { // Draw multivalue
                    DrawMultiValueNumeric(canvas, compound, paint, drawArea);
                }
            }
        }

        /// <summary>
        /// Splits the area into two equal halves, one per value. Each half has a label one sixth of
        /// the full height tall, with the value right-aligned in the next two sixths. For a height
        /// of 120 that gives a label of 20, a value of 40, and the second block starting at 60.
        /// </summary>
        private void DrawDoubleNumeric(SKCanvas canvas, MobileNumericCompound compound, SKPaint paint, SKRect drawArea) {
            var firstNumValue = compound.NumericValues[0];
            string firstNumLabel = firstNumValue.Label;
            string firstNumDisplayValue = firstNumValue.DisplayValue;

            float labelHeight = drawArea.Height / 6;
            SkiaSharpHelper.DrawMaxTextWithFontFallback(canvas, paint, firstNumLabel, drawArea.Location.X, drawArea.Location.Y, drawArea.Width, labelHeight, SkiaAlignments.Left);
            SkiaSharpHelper.DrawMaxTextWithFontFallback(canvas, paint, firstNumDisplayValue, drawArea.Location.X, drawArea.Location.Y + labelHeight, drawArea.Width, labelHeight * 2, SkiaAlignments.Right);

            if (compound.NumericValues.Count > 1) {
                var secNumValue = compound.NumericValues[1];
                string secNumLabel = secNumValue.Label;
                string secNumDisplayValue = secNumValue.DisplayValue;
                drawArea.Top += drawArea.Height / 2;
                SkiaSharpHelper.DrawMaxTextWithFontFallback(canvas, paint, secNumLabel, drawArea.Location.X, drawArea.Location.Y, drawArea.Width, labelHeight, SkiaAlignments.Left);
                SkiaSharpHelper.DrawMaxTextWithFontFallback(canvas, paint, secNumDisplayValue, drawArea.Location.X, drawArea.Location.Y + labelHeight, drawArea.Width, labelHeight * 2, SkiaAlignments.Right);
            }
        }

        /// <summary>
        /// Builds at most two lines and draws each centred in half of the area. With three values
        /// "130", "80" and "8", the lines are "130/80" and "(8)".
        /// </summary>
        private void DrawMultiValueNumeric(SKCanvas canvas, MobileNumericCompound compound, SKPaint paint, SKRect drawArea) {
            string val1 = string.Empty;
            string val2 = string.Empty;
            if (compound.NumericValues.Count == 2) { // Multivalue nbps (eg 130/80 8)
                val1 = compound.NumericValues[0].DisplayValue;
                val2 = compound.NumericValues[1].DisplayValue;
            } else if (compound.NumericValues.Count == 3) { // Mulivalue pcoxs (eg 130/80 (8) - Focus v2 format)
                var symbol = compound.NumericValues[0].DisplayValue;
                var symbol2 = compound.NumericValues[1].DisplayValue;
                var value = compound.NumericValues[2].DisplayValue;
                // The slash line is built when either part is non-empty, so one missing part still
                // yields a form such as "130/".
                if (!string.IsNullOrEmpty(symbol) || !string.IsNullOrEmpty(symbol2)) {
                    val1 = symbol + '/' + symbol2;
                }
                if (!string.IsNullOrEmpty(value)) {
                    val2 = '(' + value + ')';
                }
            }
            string[] values = new string[] { val1, val2 };

            // Adjust text size to keep lines of equal size
            paint.TextSize = SkiaSharpHelper.GetMaxCommonFittedTextSize(paint, values, drawArea.Width, (drawArea.Height / 2) - _padding);

            if (!string.IsNullOrEmpty(val1)) {
                SkiaSharpHelper.DrawTextWithFontFallback(canvas, paint, val1, drawArea.Location.X, drawArea.Location.Y, drawArea.Width, drawArea.Height / 2, SkiaAlignments.Center);
            }

            if (!string.IsNullOrEmpty(val2)) {
                SkiaSharpHelper.DrawTextWithFontFallback(canvas, paint, val2, drawArea.Location.X, drawArea.MidY, drawArea.Width, drawArea.Height / 2, SkiaAlignments.Center);
            }
        }

        /// <summary>
        /// Shows the first ST value in the top half and the value at the cycling index in the
        /// bottom half, separated by a white horizontal line.
        /// </summary>
        private void DrawStValueNumeric(SKCanvas canvas, MobileNumericCompound compound, SKPaint paint, SKRect drawArea) {
            if (compound.NumericValues.Count == 0) // Number check
                return;

            MobileNumericValue firstValue = compound.NumericValues[0];
            MobileNumericValue secondValue = null;

            if (compound.NumericValues.Count > 1) {
                // Wraps back to 1 when the index passes the end. With 12 values the bottom half
                // steps through indices 1 to 11 and then repeats.
                if (_currentStCyclingIndex >= compound.NumericValues.Count) {
                    _currentStCyclingIndex = 1;
                }

                secondValue = compound.NumericValues[_currentStCyclingIndex];
            }

            // Each half keeps a gap of the divider height plus padding from the centre line,
            // leaving room for the line of twice that height.
            DrawStValue(canvas, paint, firstValue, new SKRect(drawArea.Left, drawArea.Top, drawArea.Right, drawArea.MidY - _stDividerHeight - _padding));
            if (secondValue != null) {
                DrawStValue(canvas, paint, secondValue, new SKRect(drawArea.Left, drawArea.MidY + _stDividerHeight + _padding, drawArea.Right, drawArea.Bottom));
                paint.Color = SKColors.White;
                paint.StrokeWidth = _stDividerHeight * 2f;
                canvas.DrawLine(drawArea.Location.X, drawArea.MidY, drawArea.Right, drawArea.MidY, paint);
            }
        }

        /// <summary>
        /// Uses 30% of the area for the left-aligned label and the other 70% for the right-aligned
        /// value.
        /// </summary>
        private static void DrawStValue(SKCanvas canvas, SKPaint paint, MobileNumericValue stValue, SKRect drawArea) {
            float labelHeight = drawArea.Height * ThirtyPercent;
            SkiaSharpHelper.DrawMaxTextWithFontFallback(canvas, paint, stValue.Label, drawArea.Location.X, drawArea.Location.Y, drawArea.Width, labelHeight, SkiaAlignments.Left);
            SkiaSharpHelper.DrawMaxTextWithFontFallback(canvas, paint, stValue.DisplayValue, drawArea.Location.X, drawArea.Location.Y + labelHeight, drawArea.Width, drawArea.Height - labelHeight, SkiaAlignments.Right);
        }

        private SKColor GetAttributeColor(System.Drawing.Color attributeColor) {
            // System.Drawing.Color.IsEmpty is true only for an unset default colour, not for black
            // or transparent. Unset attribute colours therefore render light gray.
            if (attributeColor.IsEmpty) {
                return SKColors.LightGray;
            }

            return new SKColor(attributeColor.R, attributeColor.G, attributeColor.B, attributeColor.A);
        }

        protected virtual void Dispose(bool isCalledByUser) {
            // Work happens only on the first explicit Dispose. The flag also makes later draw
            // requests return early.
            if (isCalledByUser && !_isDisposed) {
                _ongoingNumericTimer.Dispose();
                if (_stTimer != null) {
                    _stTimer.Stop();
                    _stTimer.Dispose();
                    _stTimer = null;
                }

                DisposeSurfaces();
                _isDisposed = true;
            }
        }

        /// <summary>
        /// Sets a numeric or enumeration for continuous drawing.
        /// </summary>        
        /// <param name="numeric">The <see cref="MobileNumeric"/> or <see cref="MobileEnumeration"/> object.</param>
        public void SetDrawableNumeric(object numeric) {
            // Stops blinking from the previous item. The new item's first draw rearms the timer if
            // it is ongoing, but the flag keeps its last state.
            _ongoingNumericTimer.Stop();
            DrawableObject = numeric;
        }

        /// <summary>
        /// Sets the clear color of the canvas. Should be called before Initialize().
        /// </summary>        
        /// <param name="red">The canvas clear color red.</param>
        /// <param name="green">The canvas clear color green.</param>
        /// <param name="blue">The canvas clear color blue.</param>
        /// <param name="alpha">The canvas clear color alpha.</param>
        public void SetClearColor(byte red, byte green, byte blue, byte alpha) {
            // The colour is read on every Draw, so a change applies from the next redraw onward.
            _clearColor = new SKColor(red, green, blue, alpha);
        }

        /// <summary>
        /// Initialize the canvas with the given parameters and the image pointer.
        /// </summary>        
        /// <param name="width">The width of the image.</param>
        /// <param name="height">The height of the image.</param>
        /// <param name="imagePixelPointer">The pointer of the image.</param>
        public void Initialize(int width, int height, IntPtr imagePixelPointer) {
            _width = width;
            _height = height;

            // Re-initializing replaces the old surface, so Initialize can be called again after a
            // resize or a buffer change.
            if (_surface != null) {
                _surface.Dispose();
            }

            var info = new SKImageInfo(width, height, SKColorType.Rgba8888, SKAlphaType.Premul);
            // Row bytes are width times 4 for RGBA8888. For example, a width of 300 gives 1200
            // bytes per row, so the buffer must hold at least width·height·4 bytes and outlive the
            // surface.
            _surface = SKSurface.Create(info, imagePixelPointer, width * 4);

            ReinitializeRenderer();
        }

        public void ReinitializeRenderer() {
            // Worked sizes for 300×200: label 40, limits 27, alarm-off icon 75, divider 1.8,
            // corner radius 8, padding 2. Math.Ceiling keeps padding at least 1 for any positive
            // height; a height of 150 gives 2.
            _labelTextHeight = _height * TwentyPercent;
            _limitsTextHeight = _height * NumericLimitsSizePercent;
            _alarmingOffImageSize = _width * TwentyFivePercent; // 25% of the numeric width
            _stDividerHeight = _height * 0.009f;
            _roundedRectRadius = _height * 0.04f;
            _padding = (int)Math.Ceiling(_height * OnePercent); // 1% of the numeric height

            // Restarts the ST cycle from its second value, so the new layout starts a full
            // interval on the first pairing.
            if (_stTimer != null) {
                _stTimer.Rearm();
            }

            _currentStCyclingIndex = StCycleIndex;

            // Redraws the current object with the new sizes. Nothing is drawn while DrawableObject
            // is null or no surface exists.
            _redrawSubject.OnNext(Unit.Default);
        }

        /// <summary>
        /// Redraws the last drawed numeric.
        /// </summary>
        public void Redraw() {
            // Re-emits on the subject, so the current DrawableObject is drawn again with the
            // current timer state.
            _redrawSubject.OnNext(Unit.Default);
        }

        /// <summary>
        /// Disposes the native surface objects. Should be called when the chart cannot draw anymore.
        /// </summary>
        public void DisposeSurfaces() {
            // After this, draws do nothing until Initialize creates a new surface.
            if (_surface != null) {
                _surface.Dispose();
                _surface = null;
            }
        }

        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void OnCycleStNumeric(object sender, EventArgs args) {
            // The timer may already have been dropped by a non-ST draw or by Dispose; in that case
            // the tick does nothing.
            if (_stTimer != null) {
                // The redraw uses the current index and the increment comes after it, so the newly
                // selected value appears on the next redraw.
                _redrawSubject.OnNext(Unit.Default);

                _stTimer?.Rearm();
                _currentStCyclingIndex++;
            }
        }

        private void OnCycleOngoingState(object sender, EventArgs args) {
            // Stops the timer before toggling. The redraw that follows rearms it only if the item
            // is still ongoing.
            _ongoingNumericTimer.Stop();
            _ongoingStateFlag = !_ongoingStateFlag;
            _redrawSubject.OnNext(Unit.Default);
        }
    }
}
