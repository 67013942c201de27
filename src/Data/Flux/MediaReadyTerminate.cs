using System;

using Braroro.Elvovia.TC.Libs.Abstractions.Logging;

namespace Braroro.Elvovia.TC.Omnia.FluxAdapter.Data.Flux
{
    /// <summary>
    /// Maps received bytes to object
    /// </summary>
    public class MediaReadyTerminate
    {
        /// <summary>
        /// Gets the event id
        /// </summary>
        public long? EventId { get; private set; }

        /// <summary>
        /// Gets the event type
        /// </summary>
        public FluxEventType EventType { get; private set; }

        /// <summary>
        /// Gets the zone reference
        /// </summary>
        public byte ZoneReference { get; private set; }

        /// <summary>
        /// Gets the zone Id
        /// </summary>
        public int ZoneId { get; private set; }

        /// <summary>
        /// Gets if the source is active or not
        /// </summary>
        public bool Active { get; private set; }

        /// <summary>
        /// Gets the level
        /// </summary>
        public byte Level { get; private set; }

        /// <summary>
        /// Gets the media reference
        /// </summary>
        public string MediaReference { get; private set; }

        /// <summary>
        /// Gets the Header information
        /// </summary>
        public Header Header { get; set; }

        /// <summary>
        /// Creates a new instance of <see cref="MediaReadyTerminate"/>.
        /// </summary>
        /// <param name="message">bytes of message</param>
        public MediaReadyTerminate(byte[] message)
        {
            // Fields come from fixed offsets: event id at bytes 16-19, type at 20, zone reference
            // at 21, zone id at 22-23, active at 24, level at 25, media name from 26. Bytes 0-15
            // are not read here, and Header is not set by this constructor.
            this.ParseEventId(message);
            this.ParseEventType(message);
            this.ParseZoneReference(message);
            this.ParseZoneId(message);
            this.ParseActive(message);
            this.ParseLevel(message);
            this.ParseMediaReference(message);
        }

        /// <summary>
        /// Copy constructor. This will create a new instance of a <see cref="MediaReadyTerminate"/> with
        /// the members values the same as those in other builder.
        /// </summary>
        /// <param name="other">other instance to copy</param>
        public MediaReadyTerminate(MediaReadyTerminate other)
        {
            if (other == null)
                throw new ArgumentNullException(nameof(other));

            // Every property, Header included, is copied by assignment from the other instance.
            this.EventId = other.EventId;
            this.EventType = other.EventType;
            this.ZoneReference = other.ZoneReference;
            this.ZoneId = other.ZoneId;
            this.Active = other.Active;
            this.Level = other.Level;
            this.MediaReference = other.MediaReference;
            this.Header = other.Header;
        }

        /// <summary>
        /// Parses the event id from the given byte message
        /// </summary>
        /// <param name="message">The message</param>
        private void ParseEventId(byte[] message)
        {
            // The four bytes at 16-19 are combined into the event id.
            this.EventId = Utils.ComposeBytes(message[16], message[17], message[18], message[19]);
        }

        /// <summary>
        /// Parses the event type from the given byte message
        /// </summary>
        /// <param name="message">The message</param>
        private void ParseEventType(byte[] message)
        {
            // The byte is cast to the enum without a range check, so an undefined value is kept as
            // it is.
            this.EventType = (FluxEventType)message[20];
        }

        /// <summary>
        /// Parses the zone reference from the given byte message
        /// </summary>
        /// <param name="message">The message</param>
        private void ParseZoneReference(byte[] message)
        {
            this.ZoneReference = message[21];
        }

        /// <summary>
        /// Parses the zone id from the given byte message
        /// </summary>
        /// <param name="message">The message</param>
        private void ParseZoneId(byte[] message)
        {
            // The two bytes at 22-23 are combined into the zone id.
            this.ZoneId = Utils.ComposeBytes(message[22], message[23]);
        }

        /// <summary>
        /// Parses the active state from the given byte message
        /// </summary>
        /// <param name="message">The message</param>
        private void ParseActive(byte[] message)
        {
            // Only the exact value 0x01 counts as active; every other byte, including 0x02 or
            // 0xFF, gives false.
            this.Active = message[24] == 0x01;
        }

        /// <summary>
        /// Parses the level from the given byte message
        /// </summary>
        /// <param name="message">The message</param>
        private void ParseLevel(byte[] message)
        {
            this.Level = message[25];
        }

        /// <summary>
        /// Parses the media reference from the given byte message
        /// </summary>
        /// <param name="message">The message</param>
        private void ParseMediaReference(byte[] message)
        {
            try
            {
                // The media name is read only when the message holds at least 281 bytes; otherwise
                // MediaReference stays null. The range 26..281 excludes index 281, so it takes 255
                // bytes, indexes 26 to 280.
                if (message.Length >= 281)
                    this.MediaReference = Utils.BytesToString(message[26..281]);
            }
            catch (ArgumentOutOfRangeException e)
            {
                // Any ArgumentOutOfRangeException raised while the name bytes are turned into a
                // string is logged here and then rethrown, so construction fails.
                Logger.Error($"Error parsing MediaReference: {e.Message}", e);

                // rethrow this exception so we get the full error message in the service logs.
                throw;
            }
        }
    }
}
