/*
 * Wraps an SslStream in an SslStreamWrapper via an overridable virtual method.
 */
using System.Net.Security;
using Zentevik.Platform;

namespace Zentevik.Platform {
    public class SslStreamWrapperFactory {
        public virtual SslStreamWrapper Create(SslStream sslStream) {
            return new SslStreamWrapper(sslStream);
        }
    }
}
