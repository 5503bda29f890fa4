/*
 * Serializable shapes for an API exchange: requests carry an action name and arbitrary data,
 * optionally plus system_info, and responses carry an integer result with a keyed data dictionary.
 */
using System;
using System.Collections.Generic;

namespace EvvoNex.Api
{
    [Serializable]
    public class ApiRequestPayload
    {
        public string action;
        public object data;

        public ApiRequestPayload(string action, object data)
        {
            this.action = action;
            this.data = data;
        }
    }

    [Serializable]
    public class ApiRequestPayloadWithSystemInfo : ApiRequestPayload
    {
        public object system_info;

        public ApiRequestPayloadWithSystemInfo(string action, object data, object systemInfo) : base(action, data)
        {
            this.system_info = systemInfo;
        }
    }

    [Serializable]
    public class ApiResponsePayload
    {
        public int result;
        /// <summary>
        /// Values are typed as object, so readers must cast each entry themselves.
        /// </summary>
        public Dictionary<string, object> data;
    }
}
