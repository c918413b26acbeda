/*
 * Queries Windows Management Instrumentation for Trusted Platform Module state and for the
 * encryption status of the C: volume. Each method opens its own management class on a fixed
 * namespace, enumerates its instances and disposes both, so no state is kept between calls.
 */
using System;
using System.Management;
using Zentevik.iX.DependencyInjection;

namespace Zentevik.Platform
{
    public class BitLockerHelper : IComponentResolvable
    {
        private const string TpmScope = @"root\cimv2\security\microsoftTpm";
        private const string VolumeEncryptionScope = @"root\cimv2\security\microsoftVolumeEncryption";

        /// <summary>
        /// Values start at zero after Unknown, so FullyDecrypted is 0 and DecryptionPaused is 5;
        /// the returned status number is cast straight onto these.
        /// </summary>
        private enum ConversionStatus
        {
            Unknown = -1,
            FullyDecrypted,
            FullyEncrypted,
            EncryptionInProgress,
            DecryptionInProgress,
            EncryptionPaused,
            DecryptionPaused
        }

        /// <summary>
        /// Slot indexes into the argument array of the status query; only slot 0 is read
        /// afterwards, and slot 5, PrecisionFactor, is set before the call.
        /// </summary>
        private enum ConversionStatusParams
        {
            Unknown = -1,
            ConversionStatusOut,
            EncryptionPercentageOut,
            EncryptionFlagsOut,
            WipingStatusOut,
            WipingPercentageOut,
            PrecisionFactor
        }

        public virtual bool IsTpmEnabled()
        {
            using (var result = new ManagementClass(TpmScope, "Win32_Tpm", null))
            using (var computerCollection = result.GetInstances())
            {
                foreach (ManagementObject instance in computerCollection)
                {
                    var mBaseParameters = new object[1];
                    // The invoked method writes its result back into the array, so slot 0 holds
                    // the enabled flag; the first enabled instance returns true, and no instances
                    // gives false.
                    instance.InvokeMethod("IsEnabled", mBaseParameters);
                    if ((bool)mBaseParameters[0])
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        public virtual bool IsTpmAvailable()
        {
            using (var result = new ManagementClass(TpmScope, "Win32_Tpm", null))
            using (var computerCollection = result.GetInstances())
            {
                // Any Win32_Tpm instance counts as available, whether or not it is enabled.
                if (computerCollection.Count > 0)
                {
                    return true;
                }
            }

            return false;
        }

        public virtual bool IsBitLockerOn()
        {
            using (var result = new ManagementClass(VolumeEncryptionScope,
                "Win32_EncryptableVolume", null))
            using (var computerCollection = result.GetInstances())
                foreach (ManagementObject instance in computerCollection)
                {
                    // Only the volume whose letter is C: is checked; volumes without a letter are
                    // skipped.
                    if (instance["DriveLetter"] == null ||
                        !instance["DriveLetter"].ToString().IsExactlyEqual("C:")) continue;

                    var mBaseParameters = new object[6];
                    mBaseParameters[(int)ConversionStatusParams.PrecisionFactor] = 1;
                    instance.InvokeMethod("GetConversionStatus", mBaseParameters);
                    var conversionStatus = (uint)mBaseParameters[0];
                    var status = (ConversionStatus)conversionStatus;
                    //verify if Bitlocker is On
                    if (!status.Equals(ConversionStatus.FullyDecrypted) &&
                        !status.Equals(ConversionStatus.DecryptionInProgress) &&
                        !status.Equals(ConversionStatus.DecryptionPaused))
                    {
                        // Encrypted, encrypting, encryption paused or any number outside the enum
                        // all count as on; for example status 2, EncryptionInProgress, returns
                        // true.
                        return true;
                    }
                }

            return false;
        }
    }
}
