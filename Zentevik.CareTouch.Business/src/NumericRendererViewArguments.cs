namespace Zentevik.CareTouch.Business
{
    /// <summary>
    /// The start-up arguments for the numeric renderer view.
    /// </summary>
    public class NumericRendererViewArguments
    {
        /// <summary>
        /// Indicates whether numerics are pressable in the view (to activate the numerics detail screen).
        /// </summary>
        public bool AreNumericsPressable { get; set; } = true;
    }
}
