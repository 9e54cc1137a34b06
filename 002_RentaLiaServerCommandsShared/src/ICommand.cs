using System;
using RentaLia.Server.JsonUtilities;
using Newtonsoft.Json;

namespace RentaLia.Server.Commands.Shared
{
	/// Commands represent actions performed by clients against the ledger. They are serialized to byte arrays locally,
	/// then sent across the network.
	/// 
	/// Upon receipt of the serialized representation of a command, the Registry service looks at the Code contained
	/// in this interface to select the appropriate command to deserialize it into, using the factory serializer found
	/// in RentaLia.Server.Commands.Shared.JsonCommandHelper
	public interface ICommand : ICodedSerializable
	{
		/// <summary>
		/// Serialized as "command_time" and converted between milliseconds and DateTime, so every
		/// implementation shares this wire name and unit.
		/// </summary>
		[JsonProperty("command_time"), JsonConverter(typeof(MillisecondsToDateTimeConverter))]
		DateTime CommandTime { get; }
	}
}
