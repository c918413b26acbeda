/*
 * Treats an IPv4 address as one unsigned number, high octet first, to order, count, range-check
 * and increment addresses, and tests subnet membership byte by byte. IpToUInt is the conversion
 * shared by every numeric helper. It also reports adapter settings from WMI and resolves host
 * names while dropping loopback and local-scope IPv6 addresses.
 */
using System;
using System.Management;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace Zentevik.Platform
{
    public static class IpHelper
    {
        private static uint IpToUInt(IPAddress ip)
        {
            var ipbytes = ip.GetAddressBytes();
            Array.Reverse(ipbytes);
            return BitConverter.ToUInt32(ipbytes, 0);
        }

        public static bool IsIpInSubnet(IPAddress ip, IPAddress subnetMask, IPAddress subnet)
        {
            var ipBytes = ip.GetAddressBytes();
            var subnetMaskBytes = subnetMask.GetAddressBytes();
            var subnetBytes = subnet.GetAddressBytes();

            for (var i = 0; i < ipBytes.Length; i++)
            {
                if ((ipBytes[i] & subnetMaskBytes[i]) != subnetBytes[i])
                {
                    return false;
                }
            }
            return true;
        }

        public static bool IsGreater(IPAddress ip1, IPAddress ip2) => IpToUInt(ip1) > IpToUInt(ip2);

        public static bool IsGreaterOrEqual(IPAddress ip1, IPAddress ip2) => IpToUInt(ip1) >= IpToUInt(ip2);

        public static bool IsLess(IPAddress ip1, IPAddress ip2) => IpToUInt(ip1) < IpToUInt(ip2);

        public static bool IsLessOrEqual(IPAddress ip1, IPAddress ip2) => IpToUInt(ip1) <= IpToUInt(ip2);

        public static bool IsValidIp(string ipString) => TryParse(ipString, out var _);

        public static int GetNumberOfIpAddressesInRange(IPAddress start, IPAddress end) => Convert.ToInt32(IpToUInt(end) - IpToUInt(start)) + 1;

        public static bool TryParse(string ipString, out IPAddress ip)
        {
            var result = IPAddress.TryParse(ipString, out ip) && StringHelper.IsEqual(ipString, ip.ToString());
            if (!result)
            {
                ip = null;
            }

            return result;
        }

        /// <summary>
        /// Open-ended range: any address numerically at or above rangeStart counts.
        /// </summary>
        public static bool IsInRange(IPAddress rangeStart, IPAddress address) => IsGreaterOrEqual(address, rangeStart);

        public static bool IsInRange(IPAddress rangeStart, IPAddress rangeEnd, IPAddress address) =>
            IsLessOrEqual(address, rangeEnd) && IsGreaterOrEqual(address, rangeStart);

        public static bool IsBroadcastAddressInRange(IPAddress rangeEnd, IPAddress subnet, IPAddress subnetMask)
        {
            var subnetBytes = subnet.GetAddressBytes();
            var subnetMaskBytes = subnetMask.GetAddressBytes();
            var temp = new byte[subnetMaskBytes.Length];

            for (var i = 0; i < subnetBytes.Length; i++)
            {
                temp[i] = (byte)(subnetBytes[i] | (subnetMaskBytes[i] ^ 255));
            }

            return IsGreater(new IPAddress(temp), rangeEnd);
        }

        /// <summary>
        /// Writes each IP-enabled adapter's caption, service name, MAC and its IP, subnet and
        /// gateway values, which may be absent, into ipInfo, and returns true if any of them has
        /// DHCP disabled.
        /// </summary>
        public static bool HasStaticIP(ref string ipInfo)
        {
            var isStaticIp = false;
            var sb = new StringBuilder();
            using (var networkConfigManagement = new ManagementClass("Win32_NetworkAdapterConfiguration"))
            using (var networkCards = networkConfigManagement.GetInstances())
            {
                foreach (ManagementObject networkCard in networkCards)
                {
                    using (networkCard)
                    {
                        if (!(bool)networkCard["ipEnabled"])
                        {
                            continue;
                        }

                        sb.Append("Caption: ");
                        sb.AppendLine(networkCard["Caption"].ToString());
                        sb.Append("ServiceName: ");
                        sb.AppendLine(networkCard["ServiceName"].ToString());
                        sb.Append("MACAddress: ");
                        sb.AppendLine(networkCard["MACAddress"].ToString());

                        var ipAddress = (string[])networkCard["IPAddress"];
                        var ipSubnet = (string[])networkCard["IPSubnet"];
                        var gateway = (string[])networkCard["DefaultIPGateway"];

                        sb.AppendLine("IP Address Info:");
                        if (ipAddress != null)
                        {
                            foreach (var ip in ipAddress)
                            {
                                sb.AppendLine(ip);
                            }
                        }

                        sb.AppendLine("SubNet Info:");
                        if (ipSubnet != null)
                        {
                            foreach (var ip in ipSubnet)
                            {
                                sb.AppendLine(ip);
                            }
                        }

                        sb.AppendLine("Gateway Info:");
                        if (gateway != null)
                        {
                            foreach (var ip in gateway)
                            {
                                sb.AppendLine(ip);
                            }
                        }

                        var isStatic = !(bool)networkCard["DHCPEnabled"];
                        sb.AppendLine(StringHelper.Format("Static IP: {0}", isStatic ? "Yes" : "No"));
                        if (isStatic)
                        {
                            isStaticIp = true;
                        }

                        sb.AppendLine();
                    }
                }
            }

            ipInfo = sb.ToString();
            return isStaticIp;
        }

        public static IPAddress IncrementIp(IPAddress startIp, uint size)
        {
            var num = IpToUInt(startIp) + size;
            var ip = new IPAddress(num);
            var bytes = ip.GetAddressBytes();
            Array.Reverse(bytes);
            ip = new IPAddress(bytes);
            return ip;
        }

        /// <summary>
        /// A SocketException during resolution yields an empty list; other exceptions are not
        /// caught.
        /// </summary>
        public static IPAddressList IpAddressFromHost(string hostName)
        {
            var addresses = new IPAddressList();

            try
            {
                var hostInfo = Dns.GetHostEntry(hostName);

                foreach (var address in hostInfo.AddressList)
                {
                    if (IPAddress.IsLoopback(address) ||
                        address.IsIPv6LinkLocal ||
                        address.IsIPv6Multicast ||
                        address.IsIPv6SiteLocal)
                    {
                        continue;
                    }
                    addresses.Add(address);
                }
            }
            catch (SocketException)
            {
            }

            return addresses;
        }
    }
}
