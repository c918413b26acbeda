using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Zentevik.iX.MobilePhysioData;
using Zentevik.Platform;

namespace Zentevik.CareTouch.InfoObjects
{
    /// <summary>
    /// A bed to subscribe to on the Mobility server, named by institution, unit and bed label with
    /// their aliases, and the data formats wanted for it. Two infos name the same bed when an
    /// institution name and a bed name of one match those of the other, ignoring case.
    /// </summary>
    public class BedSubscriptionInfo
    {
        public string InstitutionName { get; set; } = string.Empty;

        public string UnitLabel { get; set; } = string.Empty;

        public string BedLabel { get; set; } = string.Empty;

        public string MobileBedLabel { get; set; } = string.Empty;

        public List<string> InstitutionAliases { get; set; } = new List<string>();

        public List<string> UnitAliases { get; set; } = new List<string>();

        public List<string> BedAliases { get; set; } = new List<string>();

        public MobileDataFormats DataFormat { get; set; }

        /// <summary>
        /// The institution name first, then its aliases.
        /// </summary>
        [JsonIgnore]
        public IEnumerable<string> AllInstitutionNames => AllNames(InstitutionName, InstitutionAliases);

        /// <summary>
        /// The bed label first, then its aliases.
        /// </summary>
        [JsonIgnore]
        public IEnumerable<string> AllBedNames => AllNames(BedLabel, BedAliases);

        public bool IsSameBed(BedSubscriptionInfo other)
        {
            return other != null &&
                   AllInstitutionNames.Any(x => other.AllInstitutionNames.Any(x.IsEqual)) &&
                   AllBedNames.Any(x => other.AllBedNames.Any(x.IsEqual));
        }

        /// <summary>
        /// Takes over the unit and mobile labels this info lacks and the aliases it does not have
        /// yet. Returns true when anything was added.
        /// </summary>
        public bool MergeSubscriptionInfo(BedSubscriptionInfo other)
        {
            var isChanged = false;

            if (string.IsNullOrEmpty(UnitLabel) && !string.IsNullOrEmpty(other.UnitLabel))
            {
                UnitLabel = other.UnitLabel;
                isChanged = true;
            }

            if (string.IsNullOrEmpty(MobileBedLabel) && !string.IsNullOrEmpty(other.MobileBedLabel))
            {
                MobileBedLabel = other.MobileBedLabel;
                isChanged = true;
            }

            InstitutionAliases = MergeAliases(InstitutionAliases, other.InstitutionAliases, ref isChanged);
            UnitAliases = MergeAliases(UnitAliases, other.UnitAliases, ref isChanged);
            BedAliases = MergeAliases(BedAliases, other.BedAliases, ref isChanged);

            return isChanged;
        }

        public BedSubscriptionInfo CloneJson()
        {
            return JsonConvert.DeserializeObject<BedSubscriptionInfo>(JsonConvert.SerializeObject(this));
        }

        private static IEnumerable<string> AllNames(string name, List<string> aliases)
        {
            yield return name ?? string.Empty;

            if (aliases != null)
            {
                foreach (var alias in aliases.Where(x => !string.IsNullOrEmpty(x)))
                {
                    yield return alias;
                }
            }
        }

        private static List<string> MergeAliases(List<string> aliases, List<string> newAliases, ref bool isChanged)
        {
            var merged = aliases ?? new List<string>();

            if (newAliases != null)
            {
                foreach (var alias in newAliases.Where(x => !string.IsNullOrEmpty(x) && !merged.Any(x.IsEqual)))
                {
                    merged.Add(alias);
                    isChanged = true;
                }
            }

            return merged;
        }
    }
}
