// Stand-in for the C# client library of the game's telemetry plugin, which no package registry
// serves. The real library, with the game's plugin writing the shared memory, replaces it.
//
// Block format of this stand-in: the block holds the SCSTelemetry as UTF-8 JSON, as written by
// System.Runtime.Serialization.Json.DataContractJsonSerializer, up to the first zero byte.
// A block that starts with a zero byte gives null (nothing written yet); malformed JSON throws.
#nullable disable
using System;
using System.IO;
using System.Runtime.Serialization.Json;
using SCSSdkClient.Object;

namespace SCSSdkClient
{
    public class SCSSdkConvert
    {
        private readonly DataContractJsonSerializer _json = new DataContractJsonSerializer(typeof(SCSTelemetry));

        /// <summary>Reads one telemetry snapshot from a shared-memory block, or null if none was written.</summary>
        public SCSTelemetry Convert(byte[] block)
        {
            int end = Array.IndexOf(block, (byte)0);
            if (end == 0) return null;
            using (var text = new MemoryStream(block, 0, end < 0 ? block.Length : end))
                return (SCSTelemetry)_json.ReadObject(text);
        }
    }
}
