// Stand-in for the maker's status map: the assets of the platform, read from a JSON file named in
// configuration (StandIns:StatusMapFile). Not the real library.
using Braroro.Elvovia.TC.Libs.Abstractions.Config;
using Braroro.Elvovia.TC.Libs.Abstractions.Logging;
using Braroro.Elvovia.TC.Libs.DataModels;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Braroro.Elvovia.TC.Libs.StatusMap
{
    /// <summary>
    /// Selects the assets of one type within one system.
    /// </summary>
    public class SystemKey
    {
        public SystemKey(AssetType type, string systemUid) { Type = type; SystemUid = systemUid; }

        public AssetType Type { get; }

        public string SystemUid { get; }
    }

    /// <summary>
    /// Selects the assets of one type and device kind.
    /// </summary>
    public class DeviceKey
    {
        public DeviceKey(AssetType type, string deviceKind) { Type = type; DeviceKind = deviceKind; }

        public AssetType Type { get; }

        public string DeviceKind { get; }
    }

    /// <summary>
    /// Selects one asset by its external id, system and type.
    /// </summary>
    public class AssetExternalKey
    {
        public AssetExternalKey(string externalId, string systemUid, AssetType type) { ExternalId = externalId; SystemUid = systemUid; Type = type; }

        public string ExternalId { get; }

        public string SystemUid { get; }

        public AssetType Type { get; }
    }

    public interface IAssetMap
    {
        Asset Get(AssetExternalKey key);

        IEnumerable<Asset> GetAll(SystemKey key);

        IEnumerable<Asset> GetAll(DeviceKey key);

        IEnumerable<Asset> GetAll(AssetType type);
    }

    public interface IStatusMap
    {
        IAssetMap Asset { get; }
    }

    /// <summary>
    /// Status map over the assets of a JSON file (an array of assets; enums by name).
    /// </summary>
    public class JsonStatusMap : IStatusMap, IAssetMap
    {
        private readonly List<Asset> assets;

        public JsonStatusMap(StandInConfig config)
        {
            var path = Path.Combine(AppContext.BaseDirectory, config.StatusMapFile);
            var options = new JsonSerializerOptions { PropertyNameCaseInsensitive = true };
            options.Converters.Add(new JsonStringEnumConverter());
            options.Converters.Add(new PlainValueConverter());
            assets = JsonSerializer.Deserialize<List<Asset>>(File.ReadAllText(path), options) ?? new List<Asset>();
            Logger.Info($"Status map: {assets.Count} assets read from {path}");
        }

        public IAssetMap Asset => this;

        public Asset Get(AssetExternalKey key) =>
            assets.FirstOrDefault(a => a.Type == key.Type && a.ExternalId == key.ExternalId && SameSystem(a, key.SystemUid));

        public IEnumerable<Asset> GetAll(SystemKey key) => assets.Where(a => a.Type == key.Type && SameSystem(a, key.SystemUid)).ToList();

        public IEnumerable<Asset> GetAll(DeviceKey key) =>
            assets.Where(a => a.Type == key.Type && string.Equals(a.DeviceKind, key.DeviceKind, StringComparison.OrdinalIgnoreCase)).ToList();

        public IEnumerable<Asset> GetAll(AssetType type) => assets.Where(a => a.Type == type).ToList();

        private static bool SameSystem(Asset asset, string systemUid) => string.Equals(asset.SystemUid, systemUid, StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// Reads parameter values as plain .NET values (int, long, double, bool, string), as the
        /// platform hands them out.
        /// </summary>
        private sealed class PlainValueConverter : JsonConverter<object>
        {
            public override object Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options) => reader.TokenType switch
            {
                JsonTokenType.Number when reader.TryGetInt32(out var i) => i,
                JsonTokenType.Number when reader.TryGetInt64(out var l) => l,
                JsonTokenType.Number => reader.GetDouble(),
                JsonTokenType.True => true,
                JsonTokenType.False => false,
                JsonTokenType.Null => null,
                JsonTokenType.String => reader.GetString(),
                _ => JsonDocument.ParseValue(ref reader).RootElement.GetRawText()
            };

            public override void Write(Utf8JsonWriter writer, object value, JsonSerializerOptions options) =>
                JsonSerializer.Serialize(writer, value, value?.GetType() ?? typeof(object), options);
        }
    }
}
