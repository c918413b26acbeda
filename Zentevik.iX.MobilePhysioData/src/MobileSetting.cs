/*
 * Holds one immutable setting: a type and its value as a string, both fixed by the only
 * constructor and exposed read-only.
 */
using System;

namespace Zentevik.iX.MobilePhysioData
{
    [Serializable]
    public class MobileSetting
    {
        /// <summary>
        /// These initializers are always replaced, since the sole constructor assigns both fields.
        /// </summary>
        private readonly MobileSettingTypes _settingType = MobileSettingTypes.Unknown;
        private readonly string _settingValue = string.Empty;

        public MobileSetting(MobileSettingTypes settingType, string settingValue)
        {
            _settingType = settingType;
            _settingValue = settingValue;
        }

        /// <summary>
        /// the setting type
        /// </summary>
        public MobileSettingTypes SettingType => _settingType;

        /// <summary>
        /// the settting value
        /// </summary>
        public string SettingValue => _settingValue;
    }
}
