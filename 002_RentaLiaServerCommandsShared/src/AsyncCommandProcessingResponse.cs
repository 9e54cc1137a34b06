using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace RentaLia.Server.Commands.Shared
{
	// A class that's serialized into a JSON string and is returned when processing a set of commands
	// asynchronously.
	public class AsyncCommandProcessingResponse
	{
		// The number of commands that were fully processed. This indicates where a client should resume sending
		// commands.
		[JsonProperty]
		public ulong ProcessedCommandsCount { get; private set; }

		// The number of server-generated notifications included in this response.
		[JsonProperty]
		public int NotificationCount { get; private set; }

		// Server-generated notifications, which are all codable and serialized to JSON, then encoded for safe
		// transmission via json.
		[JsonProperty]
		public string EncodedServerNotifications { get; private set; }
	    
	    /// <summary>
	    /// Parameterless constructor left for JSON deserialization, which fills the private setters
	    /// through the JsonProperty attributes.
	    /// </summary>
	    public AsyncCommandProcessingResponse() { }

		public AsyncCommandProcessingResponse(ulong commandsProcessed, List<ICodedSerializable> notifications)
		{
			ProcessedCommandsCount = commandsProcessed;
		    NotificationCount = notifications.Count;

		    // Layout per notification is its int Code then its JSON as a length-prefixed string; a
		    // reader must use the same order and NotificationCount to split them.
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
		        // ToArray is read after the writer is disposed so every buffered byte is flushed;
		        // an empty list yields an empty string.
		        EncodedServerNotifications = Convert.ToBase64String(ms.ToArray());
		    }
		}
	}
}
