namespace Zentevik.CareTouch.Business
{
    /// <summary>
    /// 	The class that contains hard-coded constants.
    /// </summary>
    public sealed class SharedConstants
    {
        /// <summary>
        ///  URL to the privacy page.
        /// </summary>
        public const string ZentevikPrivacyLink = "http://www.vendor-privacy.example/privacypolicy";

        /// <summary>
        ///  The title of the legal labelling.
        /// </summary>
        /// <value>
        /// The japan label title
        /// </value>
        public const string JapanLabelTitle = "法定表示ラベル";

        /// <summary>
        /// This is the three-letter ISO 3166-1 alpha-3 form, not the two-letter code.
        /// </summary>
        public const string JapanISOCode = "JPN";

        //Application settings constants
        public const int PatientPhysioSettingsRetentionInDays = 7;
    }
}
