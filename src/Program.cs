/*
 * Entry point: passes the factory's shared instance and command-line arguments to
 * ServiceProgram.Main and awaits it.
 */
using Braroro.Elvovia.TC.Libs.MicroserviceChassis;
using System.Threading.Tasks;

namespace Braroro.Elvovia.TC.Omnia.FluxAdapter
{
    public static class Program
    {
        public static async Task Main(string[] args)
        {
            await ServiceProgram.Main(DependencyFactory.Instance, args);
        }
    }
}
