/*
 * Response body listing app config versions.
 */
using System;
using System.Collections.Generic;

namespace Talvirio.Api.Responses
{
    public struct AppConfigVersionListResponse : ITalvirioResponse
    {
        public List<String> VersionList { get; set; }
    }
}
