/*
 * Decodes the fixed 16-byte head of a Flux message: the constructor keeps the array and parses
 * fields in a set order, each from fixed byte positions, with multi-byte values read most
 * significant byte first through Utils.ComposeBytes. A response type not defined in
 * FluxResponseType or a length version other than 0 or 1 throws FormatException.
 */
using System;

namespace Braroro.Elvovia.TC.Omnia.FluxAdapter.Data.Flux
{
    public class Header
    {
        public Byte LengthVersion { get; private set; }

        public FluxResponseType ResponseType { get; private set; }

        public Int32 Length { get; private set; }

        public DateTime Timestamp { get; private set; }

        public Int32 DeviceId { get; private set; }

        private byte[] Message { get; set; }

        public Header(byte[] message)
        {
            this.Message = message;

            ParseHeader();
        }

        /// <summary>
        /// LengthVersion must be read before ParseLength, which branches on it.
        /// </summary>
        private void ParseHeader()
        {
            ParseLengthVersion();
            ParseResponseType();
            ParseLength();
            ParseTimestamp();
            ParseDeviceId();
        }

        private void ParseLengthVersion()
        {
            LengthVersion = this.Message[3];
        }

        private void ParseResponseType()
        {
            ResponseType = (FluxResponseType)Utils.ComposeBytes(this.Message[6], this.Message[7]);

            if (!Enum.IsDefined(typeof(FluxResponseType), ResponseType))
            {
                throw new FormatException(String.Format("Invalid response type '{0}'", ResponseType));
            }
        }

        private void ParseLength()
        {
            if (LengthVersion == 0)
            {
                // Two-byte length plus 2: bytes 0x01, 0x2C give 300, so Length is 302.
                Length = 2 + Utils.ComposeBytes(this.Message[0], this.Message[1]);
                return;
            }
                
            if (LengthVersion == 1)
            {
                Length = 2 + Utils.ComposeBytes(this.Message[0], this.Message[1], this.Message[2]);
                return;
            }
            
            throw new FormatException("Invalid length version");            
        }

        private void ParseTimestamp()
        {
            // Byte 8 is day, 9 month, 10 years since 1900; the unspecified-kind result is
            // converted as if it were local time.
            Timestamp = new DateTime(this.Message[10] + 1900, this.Message[9], this.Message[8],
                this.Message[11], this.Message[12], this.Message[13]).ToUniversalTime();
        }

        private void ParseDeviceId()
        {
            DeviceId = Utils.ComposeBytes(this.Message[14], this.Message[15]);
        }
    }
}
