/*
 * Result of registering a device: its Id and PushToken.
 */
using System;

namespace Talvirio.Api.Responses
{
    public class DeviceRegisterResponse : ITalvirioResponse
    {
        public String Id { get; set; }

        public String PushToken { get; set; }
    }
}
