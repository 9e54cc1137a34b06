/*
 * Fills CommandQueue's static command and notification tables, mapping each integer code to a JSON
 * deserializer for one type. Register runs from CommandQueue's static constructor, so the tables
 * are filled once, before any queue is built and before any saved queue or notification batch is
 * read. A code registered twice throws, so every code here must be distinct within its table.
 */
using RentaLia.Server.Commands.Shared;
using RentaLia.Server.Commands;


namespace RentaLia.Client.Commands
{
   public static class CommandRegister
   {
      public static void Register()
      {
         _generated_register();
      }

      // {{register_generated_start}}
      private static void _generated_register()
      {
         // The code registered here must equal the command's Code property. SerializeQueue writes
         // Code before each command's JSON, and ReadCommand looks that number up, so a mismatch
         // makes reading a saved or sent queue throw.
         CommandQueue.RegisterCommand<CommandGetServerTime>((int)ServerCommands.GET_SERVER_TIME);
         CommandQueue.RegisterCommand<CommandSavePlayerState>((int)ServerCommands.SAVE_PLAYER_STATE);
         CommandQueue.RegisterCommand<ProcessExternalStateCommand>((int)InternalClientCommands.PROCESS_EXTERNAL_STATE_COMMAND);
         // Notifications use their own table, so one number may name both a command and a
         // notification.
         CommandQueue.RegisterNotification<ExternalStateProcessedNotification>((int)InternalClientNotifications.EXTERNAL_STATE_PROCESSED_NOTIFICATION);
         CommandQueue.RegisterNotification<ExternalStateReceivedNotification>((int)InternalClientNotifications.EXTERNAL_STATE_RECEIVED_NOTIFICATION);
         CommandQueue.RegisterNotification<WCServerTimeNotify>((int)ServerNotifications.SERVER_TIME_NOTIFY);
      }
      // {{register_generated_end}}

      private static void AOT_KEEP_THESE_THINGS_PLZ()
      {
         // {{client_aot_generated_start}}
         int code;
         System.DateTime time;
         var getServerTimeCommand = new CommandGetServerTime();
         code = getServerTimeCommand.Code;
         time = getServerTimeCommand.CommandTime;

         var loadPlayerStateCommand = new CommandLoadPlayerState();
         code = loadPlayerStateCommand.Code;
         time = loadPlayerStateCommand.CommandTime;

         var savePlayerStateCommand = new CommandSavePlayerState();
         code = savePlayerStateCommand.Code;
         time = savePlayerStateCommand.CommandTime;

         var processExternalStateCommand = new ProcessExternalStateCommand();
         code = processExternalStateCommand.Code;
         time = processExternalStateCommand.CommandTime;

         var externalStateProcessedNoitification = new ExternalStateProcessedNotification();
         code = externalStateProcessedNoitification.Code;

         var externalStateReceivedNotification = new ExternalStateReceivedNotification();
         code = externalStateReceivedNotification.Code;

         var serverTimeNotify = new WCServerTimeNotify();
         code = serverTimeNotify.Code;

// {{client_aot_generated_end}}
      }
   }
}
