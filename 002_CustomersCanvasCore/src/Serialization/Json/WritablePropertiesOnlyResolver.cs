/*
 * Limits contracts to properties Json.NET can set, so read-only properties are left out of both
 * serialization and deserialization.
 */
using System.Collections.Generic;
using System.Linq;
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System;

namespace CustomersCanvas.Core.Serialization.Json
{
    public class WritablePropertiesOnlyResolver : DefaultContractResolver
    {
        protected override IList<JsonProperty> CreateProperties(Type type, MemberSerialization memberSerialization)
        {
            // Writable filtering is applied per type each time base CreateProperties builds the
            // list.
            return base.CreateProperties(type, memberSerialization).Where(p => p.Writable).ToList();
        }
    }
}
