/*
 * A two-value device kind, Zone = 0 and Detector = 1, which clashes with the same-named enum in
 * Data, where Detector is 4 and Zone is 5.
 */
namespace Braroro.Elvovia.TC.Omnia.FluxAdapter.Data.Flux
{
    public enum FluxDeviceType
    {
        Zone = 0,
        Detector = 1
    }
}
