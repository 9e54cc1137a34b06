using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace RentaLia.BI.Adapters {
/// <summary>
/// Internal to this assembly. Configure must run before the first LogEvent; event data values are
/// limited to string, integer, floating-point or boolean.
/// </summary>
internal interface IMetricsAdapter {
  // Call once during application startup before enabling metrics logging to set up
  // any adapter-specific configuration. The format of this configuration data is
  // entirely dependent on the specific metrics adapter in use and will be processed
  // in whatever way that adapter sees fit.
  void Configure(JObject configuration);

  // Logs a single event with the specified name. The event parameters are
  // contained within the provided data, which should simply be thought of
  // as a dictionary of name-value pairs where name is of type string and
  // value can be a string, integer, floating-point value, or boolean.
  void LogEvent(string eventName, JObject eventData);
}

}
