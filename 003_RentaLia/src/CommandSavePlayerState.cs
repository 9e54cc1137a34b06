/*
 * Asynchronous command registered under code 2 that carries the player's saved state in
 * playerSaveState. On the client it always validates and its Process does nothing.
 */
using System;
using System.Diagnostics;
using RentaLia.Server.Commands.Shared;
using Newtonsoft.Json;
using RentaLia.Client;
using RentaLia.Client.Commands;


[RegisterCommand(CommandSavePlayerState.CommandCode, "CommandSavePlayerState")]
public class CommandSavePlayerState : IClientAsyncCommand
{
    public const int CommandCode = 2;
    
    private static ValidationCode ValidationCodeSuccess = new ValidationCode("ValidationCodeSuccess", true);
    
    /// <summary>
    /// Not checked anywhere here, so a null or empty payload passes validation.
    /// </summary>
    public string playerSaveState;

    /// <summary>
    /// Construct the CommandSavePlayerState
    /// </summary>
    public CommandSavePlayerState()
    {
        CommandTime = DateTime.Now;
    }
    
    /// <summary>
    /// Returns the same shared success code for every context.
    /// </summary>
    public ValidationCode Validate(GameContext context)
    {
        return validateShared(context);
    }

    public void Process(GameContext context)
    {
        processShared(context);
    }
    
    /// <summary>
    /// Unique ID for this command, used for optimized transport across network
    /// </summary>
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
