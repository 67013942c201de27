// Stand-ins for the maker's REST client settings and encryption library, written for local runs
// of the adapter. Not the real libraries.
using Braroro.Elvovia.Libs.DependencyInjection;

namespace Braroro.Elvovia.TC.Libs.Abstractions.Rest
{
    public interface IRestClientConfiguration
    {
        /// <summary>
        /// Base address of the REST server, such as http://127.0.0.1.
        /// </summary>
        string BaseAddress { get; }
    }
}

namespace Braroro.Elvovia.Libs.Encryption
{
    /// <summary>
    /// Provider of the key of the service's managed (encrypted) parameters.
    /// </summary>
    public interface IManagedParametersKeyProvider
    {
    }

    public static class EncryptionExtensions
    {
        /// <summary>
        /// The stand-in encrypts nothing: the adapter reads no encrypted setting. It hands the
        /// registrar on.
        /// </summary>
        public static IDependencyRegistrar UseEncryption(this IDependencyRegistrar registrar) => registrar;
    }
}
