/*
 * Decodes a detector event from a whole Flux message, reading fixed offsets from byte 16 onward,
 * right after the 16 header bytes that Header decodes; the Header property is not set here and
 * stays null until assigned.
 */
using Braroro.Elvovia.TC.Omnia.FluxAdapter.Data;

namespace Braroro.Elvovia.TC.Omnia.FluxAdapter.Data.Flux
{
    public class DetectorEvent
    {
        public int EventId { get; private set; }

        public FluxEventType EventType { get; private set; }

        public byte ZoneReference { get; private set; }

        public int ZoneId { get; private set; }

        public bool Active { get; private set; }

        public byte Level { get; private set; }

        public Header Header { get; set; }

        public DetectorEvent(byte[] message)
        {
            ParseDetectorEvent(message);
        }

        private void ParseDetectorEvent(byte[] message)
        {
            // Bytes 16-19 are read most significant first; the uint result is cast to int.
            EventId = (int)Utils.ComposeBytes(message[16], message[17], message[18], message[19]);
            
            EventType = (FluxEventType)message[20];
            
            ZoneReference = message[21];
            
            ZoneId = Utils.ComposeBytes(message[22], message[23]);
            
            Active = message[24] == 1;
            
            Level = message[25];
        }
    }
}
