/*
 * Applies a per-call send timeout, given in seconds, to a WCF binding by wrapping it in a
 * CustomBinding and returning the wrapper through the ref parameter.
 */
using System;
using System.ServiceModel.Channels;

namespace Zentevik.Platform
{
    public sealed class SendTimeoutBindingUpdate : IBindingUpdate
    {
        // SendTimeout for per reqeust/reply 
        private readonly int _timeoutInSeconds;

        public SendTimeoutBindingUpdate(int timeoutInSeconds)
        {
            _timeoutInSeconds = timeoutInSeconds;
        }

        public int TimeoutInSeconds => _timeoutInSeconds;

        public void Update(ref Binding binding)
        {
            var customBinding = new CustomBinding(binding);
            customBinding.SendTimeout = TimeSpan.FromSeconds(_timeoutInSeconds);
            // Callers must use the replaced reference; the object passed in keeps its old
            // SendTimeout.
            binding = customBinding;
        }
    }
}
