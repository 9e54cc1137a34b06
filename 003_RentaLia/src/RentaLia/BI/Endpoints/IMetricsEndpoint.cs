using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;

namespace RentaLia.BI.Endpoints {

/// <summary>
/// The limit counts bytes while send takes a string, so check encoded length, since non-ASCII
/// characters take several bytes.
/// </summary>
public interface IMetricsEndpoint {

  // Returns true if a request is in-flight and has yet to be completed,
  // or false if no request is in-flight.
  bool RequestPending { get; }

  // Returns the maximum number of bytes that may be sent to the endpoint in a
  // single POST.
  int MaximumDataSize { get; }

  // Sends the provided content to the endpoint; any error is passed to the
  // provided callback.
  void send(string data, Action<Exception> callback);
}

}
