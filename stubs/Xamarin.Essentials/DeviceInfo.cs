// Stand-in for Xamarin.Essentials.DeviceInfo (the served package's netstandard build throws off a
// device). The device is this machine running the Android app: Platform is Android (the platform the
// app is built for; callers take the Android branches), the other values come from this machine.
using System;
using System.Runtime.InteropServices;

namespace Xamarin.Essentials
{
    public static class DeviceInfo
    {
        public static DevicePlatform Platform => DevicePlatform.Android;

        /// <summary>The device's name: this machine's name.</summary>
        public static string Name => Environment.MachineName;

        /// <summary>The operating system's version: this machine's.</summary>
        public static string VersionString => Environment.OSVersion.Version.ToString();

        /// <summary>The maker: this machine's operating system (no hardware maker is told off a device).</summary>
        public static string Manufacturer => RuntimeInformation.OSDescription;

        /// <summary>The model: this machine's processor architecture.</summary>
        public static string Model => RuntimeInformation.OSArchitecture.ToString();
    }
}
