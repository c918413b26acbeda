/*
 * Turns enum values into localized display strings through one table keyed by Enum that spans
 * several enum types. GetLocalizedValue is an extension on any enum: it looks the value up, falls
 * back to the generic unknown text only for members named "Unknown", and throws for anything else.
 * GetAllLocalizedEnumTypes reports which enum types the table covers, so callers can check a type
 * before relying on the lookup. The strings are read from AppResx once, when the table is built on
 * first use of the class, and are not re-read afterwards.
 */
using System;
using Zentevik.CareTouch.Business.Resources.Resx;
using Zentevik.CareTouch.InfoObjects;
using System.Collections.Generic;
using Zentevik.iX.MobilePhysioData;
using Zentevik.Platform;

namespace Zentevik.CareTouch.Business
{
    public static class EnumLocalizationHelper
    {
        /// <summary>
        /// Keys are boxed enum values, and Enum equality compares type as well as value, so members
        /// of different enums with the same underlying number stay distinct keys. A repeated key
        /// would make Add throw during type initialization, surfacing as a
        /// TypeInitializationException on first use of the class.
        /// </summary>
        private static readonly Dictionary<Enum, string> _enumToLocalizedValue = new Dictionary<Enum, string>
        {
            {  AgeUnits.Day,                                                           AppResx.Days                                  },
            {  AgeUnits.Hour,                                                          AppResx.Hours                                 },
            {  AgeUnits.Month,                                                         AppResx.Months                                },
            {  AgeUnits.Week,                                                          AppResx.Weeks                                 },
            {  AgeUnits.Year,                                                          AppResx.Years                                 },
            {  PatientDetailsKeys.DateOfBirth,                                         AppResx.Dob                                   },
            {  PatientDetailsKeys.Institution,                                         AppResx.Institution                           },
            {  PatientDetailsKeys.Unit,                                                AppResx.Unit                                  },
            {  PatientDetailsKeys.PatientAlternateId,                                  AppResx.AlternateId                           },
            {  PatientDetailsKeys.PatientEncounterId,                                  AppResx.EncounterId                           },
            {  PatientDetailsKeys.PatientLifetimeId,                                   AppResx.LifetimeId                            },
            {  PatientDetailsKeys.ResuscitationCode,                                   AppResx.Resuscitation                         },
            {  PatientDetailsKeys.PacedMode,                                           AppResx.PacedMode                             },
            {  PatientDetailsKeys.Gender,                                              AppResx.Gender                                },
            {  PatientDetailsKeys.Height,                                              AppResx.Height                                },
            {  PatientDetailsKeys.Weight,                                              AppResx.Weight                                },
            {  PatientDetailsKeys.Category,                                            AppResx.Category                              },
            {  PatientDetailsKeys.TransportLocation,                                   AppResx.TransportLocation                     },
            {  PatientDetailsKeys.ScreeningNotes,                                      AppResx.ScreenNotes                           },

            {  MobilePatientGenders.Male,                                              AppResx.Gender_Male                           },
            {  MobilePatientGenders.Female,                                            AppResx.Gender_Female                         },
            {  MobilePatientGenders.Unspecified,                                       AppResx.Geneder_Unspecified                   },

            {  MobilePacedState.Unconfirmed,                                           AppResx.PacedMode_Unconfirmed                 },
            {  MobilePacedState.On,                                                    AppResx.PacedMode_On                          },
            {  MobilePacedState.Off,                                                   AppResx.PacedMode_Off                         },

            {  MobileResuscitationStatusValues.Full,                                   AppResx.ResuscitationState_Full               },
            {  MobileResuscitationStatusValues.Dnr,                                    AppResx.ResuscitationState_Dnr                },
            {  MobileResuscitationStatusValues.Modified,                               AppResx.ResuscitationState_Modified           },

            {  MobilePatientCategories.Adult,                                          AppResx.PatientType_Adult                     },
            {  MobilePatientCategories.Neonatal,                                       AppResx.PatientType_Neonatal                  },
            {  MobilePatientCategories.Pediatric,                                      AppResx.PatientType_Pediatric                 },

            {  MobileWeightUnits.Grams,                                                AppResx.WeightUnits_Grams                     },
            {  MobileWeightUnits.Kilograms,                                            AppResx.WeightUnits_Kilograms                 },
            {  MobileWeightUnits.Pounds,                                               AppResx.WeightUnits_Pounds                    },

            {  MobileHeightUnits.Centimeters,                                          AppResx.HeightUnits_Centimeters               },
            {  MobileHeightUnits.Inches,                                               AppResx.HeightUnits_Inches                    },

            {  EventSortType.TimeDescending,                                           AppResx.SortByTimeDesc                        },
            {  EventSortType.TimeAscending,                                            AppResx.SortByTimeAsc                         },
            {  EventSortType.Severity,                                                 AppResx.SortBySeverity                        },
            {  EventSortType.Unread,                                                   AppResx.SortByUnread                          },
            {  EventSortType.Priority,                                                 AppResx.SortByPriority                        },
            {  EventSortType.UnreadPriority,                                           AppResx.SortByUnreadPriority                  }
        };

        /// <summary>
        /// Compared against a member's name, not used as a key, so any enum with a member named
        /// Unknown resolves without a table entry.
        /// </summary>
        public const string UnknownEnum = "Unknown";

        public static string GetLocalizedValue<T>(this T value)
            where T : Enum
        {
            // The generic value is boxed to Enum here, which is why one table can serve every enum
            // type.
            if (!_enumToLocalizedValue.TryGetValue(value, out string localizedValue))
            {
                // ToString gives the member name for a defined value, so SomeEnum.Unknown returns
                // AppResx.Unknown. An undefined number or a combination of flags turns into digits
                // or a comma list, which never matches and so throws.
                if (StringHelper.IsEqual(value.ToString(), UnknownEnum))
                {
                    return AppResx.Unknown;
                }
                else
                {
                  // The message names the static type and the value; when T is System.Enum itself,
                  // as for a value held in an Enum variable, the type part reads "Enum".
                  throw new ExceptionEx($"{typeof(T).Name} ({value}) does not have a corresponding localized value mapping.");
                }
            }
            return localizedValue;
        }

        /// <summary>
        /// Builds a new set on each call, so callers may change it without touching the table. The
        /// HashSet keeps one entry per type, giving nine: AgeUnits, PatientDetailsKeys,
        /// MobilePatientGenders, MobilePacedState, MobileResuscitationStatusValues,
        /// MobilePatientCategories, MobileWeightUnits, MobileHeightUnits and EventSortType. Enums
        /// that rely only on the Unknown fallback are not included.
        /// </summary>
        public static HashSet<Type> GetAllLocalizedEnumTypes()
        {
           HashSet<Type> setOfTypes = new HashSet<Type>();
           foreach (Enum value in _enumToLocalizedValue.Keys)
           {
              setOfTypes.Add(value.GetType());
           }

           return setOfTypes;
        }
    }
}
