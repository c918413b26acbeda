/*
 * Gives each Mobile data type its own named, non-generic list type. Every class here derives from
 * List<T> for one element type, adds no members, and has only a public parameterless constructor,
 * so it behaves exactly like the List<T> it wraps. All but the clinical notification list carry
 * [Serializable], so a field typed as one of these lists can go through runtime serialization
 * together with the object that owns it. Other types hold these lists as fields, such as
 * MobileSourceDevice keeping its child devices in a MobileSourceDeviceList.
 */
using System;
using System.Collections.Generic;

namespace Zentevik.iX.MobilePhysioData
{
    [Serializable]
    public class MobileNumericLimitList : List<MobileNumericLimit>
    {
        /// <summary>
        /// An explicit empty constructor; the list starts with zero items and default capacity,
        /// just as new List&lt;T&gt;() would.
        /// </summary>
        public MobileNumericLimitList()
        {
        }
    }

    [Serializable]
    public class MobileNumericCompoundList : List<MobileNumericCompound>
    {
        public MobileNumericCompoundList()
        {
        }
    }

    [Serializable]
    public class MobileNumericValueList : List<MobileNumericValue>
    {
        public MobileNumericValueList()
        {
        }
    }



    [Serializable]
    public class MobileEnumerationList : List<MobileEnumeration>
    {
        public MobileEnumerationList()
        {
        }
    }

    [Serializable]
    public class MobileEnumerationAttributeList : List<MobileEnumerationAttribute>
    {
        public MobileEnumerationAttributeList()
        {
        }
    }

    [Serializable]
    public class MobileEnumerationCompoundList : List<MobileEnumerationCompound>
    {
        public MobileEnumerationCompoundList()
        {
        }
    }

    [Serializable]
    public class MobileEnumerationValueList : List<MobileEnumerationValue>
    {
        public MobileEnumerationValueList()
        {
        }
    }

    [Serializable]
    public class MobileWaveList : List<MobileWave>
    {
        public MobileWaveList()
        {
        }
    }

    [Serializable]
    public class MobileWaveAttributeList : List<MobileWaveAttribute>
    {
        public MobileWaveAttributeList()
        {
        }
    }

    [Serializable]
    public class MobileWaveSegmentList : List<MobileWaveSegment>
    {
        public MobileWaveSegmentList()
        {
        }
    }


    [Serializable]
    public class MobileCompositeList : List<MobileComposite>
    {
        public MobileCompositeList()
        {
        }
    }


    /// <summary>
    /// Used by MobileSourceDevice.SubSources, where each element can hold its own
    /// MobileSourceDeviceList, so one list can carry a device tree of any depth.
    /// </summary>
    [Serializable]
    public class MobileSourceDeviceList : List<MobileSourceDevice>
    {
        public MobileSourceDeviceList()
        {
        }
    }

    [Serializable]
    public class MobileBedAssignmentList : List<MobileBedAssignment>
    {
        public MobileBedAssignmentList()
        {
        }
    }

    [Serializable]
    public class MobileResultList : List<MobileResult>
    {
        public MobileResultList()
        {
        }
    }

    [Serializable]
    public class MobileSettingList : List<MobileSetting>
    {
        public MobileSettingList()
        {
        }
    }

    [Serializable]
    public class MobileEquipmentInfoList : List<MobileEquipmentInfo>
    {
        public MobileEquipmentInfoList()
        {
        }
    }

    [Serializable]
    public class MobileUnitList : List<MobileUnit>
    {
        public MobileUnitList()
        {
        }
    }

    [Serializable]
    public class MobilePatientList : List<MobilePatient>
    {
        public MobilePatientList()
        {
        }
    }

    /// <summary>
    /// Holds MobileIndexPair items, each a Start and Stop ushort; the list itself imposes no order
    /// or overlap rule on them.
    /// </summary>
    [Serializable]
    public class MobileIndexPairList : List<MobileIndexPair>
    {
        public MobileIndexPairList()
        {
        }
    }

    public class MobileClinicalNotificationList : List<MobileClinicalNotification>
    {
        public MobileClinicalNotificationList()
        {
        }
    }

    [Serializable]
    public class MobileCaliperMeasurementList : List<MobileCaliperMeasurement>
    {
        public MobileCaliperMeasurementList()
        {
        }
    }


}
