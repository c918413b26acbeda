/*
 * Lets an interface carry an open timeout in seconds, applied to a WCF binding by wrapping it in a
 * CustomBinding with that OpenTimeout and replacing the caller's reference with the wrapper.
 */
using System;
using System.ServiceModel.Channels;

namespace Zentevik.Platform
{
    [AttributeUsage(AttributeTargets.Interface)]
    public sealed class OpenTimeoutAttribute : Attribute, IBindingUpdate
    {
        // OpenTimeout for openning the service, 
        // it's used before the first request is sent to service 
        private readonly int _timeoutInSeconds;

        public OpenTimeoutAttribute(int timeoutInSeconds)
        {
            _timeoutInSeconds = timeoutInSeconds;
        }

        public int TimeoutInSeconds => _timeoutInSeconds;

        public void Update(ref Binding binding)
        {
            // The binding object passed in is not modified; only the wrapper gets the new timeout.
            var customBinding = new CustomBinding(binding);
            // https://msdn.microsoft.com/en-us/library/system.servicemodel.channels.binding.opentimeout(v=vs.110).aspx
            customBinding.OpenTimeout = TimeSpan.FromSeconds(_timeoutInSeconds);
            binding = customBinding;
        }
    }
}
