/*
 * Immediate command registered under code 3 whose response carries the player's saved state.
 * Process receives the response object and copies its playerSaveState into the static
 * LastSuccessRawPlayerState, where other code can read it. Validation always succeeds.
 */
using System;
using System.Diagnostics;
using Newtonsoft.Json;
using RentaLia.Client;
using RentaLia.Client.Commands;
using RentaLia.Server.Commands.Shared;
using RentaLia.Server.JsonUtilities;

[RegisterCommand(CommandLoadPlayerState.CommandCode, "CommandLoadPlayerState")]
public class CommandLoadPlayerState : IClientImmediateCommand<CommandLoadPlayerState>, ICommandResponse
{
    /// <summary>
    /// Shared by all instances. Each processed response overwrites it, with null if the response
    /// held no state.
    /// </summary>
    public static string LastSuccessRawPlayerState = null;
    public static bool LastSuccessRawPlayerStateError = false;
    public const int CommandCode = 3;

    private static ValidationCode ValidationCodeSuccess = new ValidationCode("ValidationCodeSuccess", true);
    
    public string playerSaveState;
    public bool Error;

    /// <summary>
    /// Construct the CommandLoadPlayerState
    /// </summary>
    public CommandLoadPlayerState()
    {
        CommandTime = DateTime.Now;
    }

    /// <summary>
    /// The state is taken from response, not from this instance's own playerSaveState field.
    /// </summary>
    public void Process(CommandLoadPlayerState response, GameContext context)
    {
        LastSuccessRawPlayerState = response.playerSaveState;
    }

    public ValidationCode Validate(GameContext context)
    {
        return ValidationCodeSuccess;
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
