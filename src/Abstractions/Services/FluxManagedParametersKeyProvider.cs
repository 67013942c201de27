using Braroro.Elvovia.Libs.Encryption;

namespace Braroro.Elvovia.TC.Omnia.FluxAdapter.Abstractions.Services
{
    /// <summary>
    /// The adapter's provider of the key of its managed parameters. The adapter has no encrypted
    /// parameter, so it provides nothing beyond its registration.
    /// </summary>
    public class FluxManagedParametersKeyProvider : IManagedParametersKeyProvider
    {
    }
}
