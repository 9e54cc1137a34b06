using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace RentaLia.Server.Commands.Shared
{
	// A class that's serialized into a JSON string and is returned when processing a "immediate" command.
	public class ImmediateCommandProcessingResponse
	{
        // Whether or not processing the command resulted in an error. Unable to use a blank prefix because
        // of Unity.
        [JsonProperty]
        public bool IsError { get; private set; }

        // The response to the command, which will either be a serialized CommandResponse instance or serialized
        // ErrorResponse.
		[JsonProperty]
        public string Response { get; private set; } = "";

        // The number of server-generated notifications in the response.
		[JsonProperty]
		public int NotificationCount { get; private set; }

		// Server-generated notifications, which are all codable and serialized to JSON, then encoded for safe
		// transmission in json.
		[JsonProperty]
		public string EncodedServerNotifications { get; private set; }
	    
	    public ImmediateCommandProcessingResponse() { }

		/// <summary>
		/// A null notifications list throws on Count before anything is encoded.
		/// </summary>
		public ImmediateCommandProcessingResponse(ICommandResponse response, List<ICodedSerializable> notifications)
		{
            // The error flag comes only from the runtime type, so an ErrorResponse subclass also
            // counts as an error.
            IsError = response is ErrorResponse;
			Response = JsonConvert.SerializeObject(response);
			NotificationCount = notifications.Count;

		    // Same binary layout as AsyncCommandProcessingResponse: int Code, then length-prefixed
		    // JSON string, repeated NotificationCount times.
		    using (var ms = new MemoryStream())
		    {
		        using (var writer = new BinaryWriter(ms))
		        {
		            foreach (var notification in notifications)
		            {
		                writer.Write(notification.Code);
		                writer.Write(JsonConvert.SerializeObject(notification));
		            }
		        }
		        // Read after the writer is disposed so all written bytes are present; no
		        // notifications gives an empty string.
		        EncodedServerNotifications = Convert.ToBase64String(ms.ToArray());
		    }
		}
	}
}
