/*
 * Info message kinds with the sparse codes 1, 8 and 9; any other value has no name.
 */
namespace Braroro.Elvovia.TC.Omnia.FluxAdapter.Data
{
    public enum FluxInfoType
    {
        PollDone = 1,
        ConnectInfo = 8,
        KeepAlive = 9
    }
}
