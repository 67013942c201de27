/*
 * Decodes an info body: byte 16 gives the info type, bytes 17 to 56 a 40-byte text with NULs
 * removed, so at least 57 bytes are needed; Header is left for the caller to set.
 */
namespace Braroro.Elvovia.TC.Omnia.FluxAdapter.Data.Flux
{
    public class Info
    {
        public FluxInfoType InfoType { get; private set; }

        public string InfoMessage { get; private set; }

        public Header Header { get; set; }

        public Info(byte[] message)
        {
            ParseInfoType(message);
            ParseInfoMessage(message);
        }

        private void ParseInfoType(byte[] message)
        {
            InfoType = (FluxInfoType)message[16];
        }
        
        private void ParseInfoMessage(byte[] message)
        {
            InfoMessage = Utils.BytesToString(message[17..57]);
        }
    }
}
