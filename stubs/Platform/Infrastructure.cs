// Stand-in for the platform's client library configuration (Torvonix.LightBusinessObjects): the
// real library is not available here. The in-memory application server of this folder reads the
// configured user from it.
using System;

namespace Torvonix.LightBusinessObjects.Infrastructure
{
    /// <summary>
    /// Settings the client uses to reach the application server.
    /// </summary>
    public class ClientConfiguration
    {
        public string HostAddress { get; set; }

        public string ClientTenantName { get; set; }

        public bool IsUsingLoadBalancer { get; set; }

        public bool UseSsl { get; set; }

        public string UserName { get; set; }

        public string Password { get; set; }
    }

    /// <summary>
    /// Holds the factory that builds the client configuration on demand.
    /// </summary>
    public static class ClientConfigurationProvider
    {
        public static Func<ClientConfiguration> ConfigurationFactory { get; set; }
    }
}
