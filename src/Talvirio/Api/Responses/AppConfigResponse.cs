/*
 * Configuration document returned by the server: identity, version and revision, timestamps, and a
 * free-form Config map. That map is read through NestedDictionaryConverter rather than the default
 * dictionary handling.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Talvirio.Api.Responses
{
    public struct AppConfigResponse : ITalvirioResponse
    {
        public String Id { get; set; }
        public String AppCode { get; set; }
        public String Version { get; set; }
        public Int32 Revision { get; set; }

        [JsonConverter( typeof( NestedDictionaryConverter ) )]
        public Dictionary<string, object> Config { get; set; }
        public DateTime CreatedAt { get; set; }
        public DateTime UpdatedAt { get; set; }
    }
}
