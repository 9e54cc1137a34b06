/*
 * Asynchronous client command registered under code 1. It validates unconditionally and does
 * nothing locally, carrying only the server time in wcServerTime.
 */
using System;
using System.Diagnostics;
using Newtonsoft.Json;
using RentaLia.Client;
using RentaLia.Client.Commands;
using RentaLia.Server.Commands.Shared;
using RentaLia.Server.JsonUtilities;

[RegisterCommand(CommandGetServerTime.CommandCode, "CommandGetServerTime")]
public class CommandGetServerTime : IClientAsyncCommand
{
    public const int CommandCode = 1;

    private static ValidationCode ValidationCodeSuccess = new ValidationCode("ValidationCodeSuccess", true);
    
    /// <summary>
    /// Private but serialized through JsonProperty, and the converter maps it to and from a
    /// millisecond count.
    /// </summary>
    [JsonProperty]
    [JsonConverter(typeof(MillisecondsToDateTimeConverter))]
    private DateTime wcServerTime;
    
    /// <summary>
    /// Construct the CommandGetServerTime
    /// </summary>
    public CommandGetServerTime()
    {
        CommandTime = DateTime.Now;
    }
    
    /// <summary>
    /// Always returns the shared success code, so the command is never rejected on the client.
    /// </summary>
    public ValidationCode Validate(GameContext context)
    {
        return validateShared(context);
    }

    public void Process(GameContext context)
    {
        processShared(context);
    }
    
    public int Code                     { get { return CommandCode; }         }
    public DateTime CommandTime         { get; private set;                 } // Local time (not serialized)
    
    private ValidationCode validateShared(GameContext context)
    {
        return ValidationCodeSuccess;
    }

    private void processShared(GameContext context)
    {
    }
}
