/*
 * Fixed values for a demo mode: a ping interval, the patient label for each of six beds and six
 * ICU slots, two mode strings, two special user names and a demo video URL.
 */
namespace Zentevik.CareTouch.Business
{
    /// <summary>
    /// Holds only const members, so the values are compiled into any code that uses them, and
    /// changing one needs that code rebuilt.
    /// </summary>
    public sealed class CareTouchDemoConstants
    {
        public const int DemoPingInterval = 10;

        public const string Bed1Patient = "Avery, Alice";
        public const string Bed2Patient = "Baker, Brian";
        public const string Bed3Patient = "Carter, Chris";
        public const string Bed4Patient = "Dalton, Dana";
        public const string Bed5Patient = "Ellis, Evan";
        public const string Bed6Patient = "Foster, Fiona";

        public const string ICU1Patient = "Doe, John";
        /// <summary>
        /// Slots 2, 3 and 6 hold the text Not Admitted in place of a patient name.
        /// </summary>
        public const string ICU2Patient = "Not Admitted";
        public const string ICU3Patient = "Not Admitted";
        public const string ICU4Patient = "Grant, Gary";
        public const string ICU5Patient = "Hayes, Henry";
        public const string ICU6Patient = "Not Admitted";

        /// <summary>
        /// Both are lower case, so a case-sensitive comparison must match them exactly.
        /// </summary>
        public const string DemoModeString = "demo";
        public const string MCGDemoModeString = "mcgdemo";

        public const string PerformanceTestingUser = "Performance";
        public const string NoNotificationModeUser = "NoNotification";

        public const string NeoLookDemoUrl = "http://www.demo-video.example/video/line-of-sight";
    }
}
