/*
 * Opens a SignalR connection to the Fusion service hub and forwards pushed "EventTriggered"
 * broadcasts to the scripting interface. SubscribeToPushEvents records the session id in
 * SharedHelpers, registers the handler, starts the connection synchronously and returns the
 * connection id. Connection errors are only shown in a message box.
 */
using Microsoft.AspNet.SignalR.Client;
using BrateVia.Models.Interop;
using System;
using System.Threading.Tasks;

namespace BrateVia.Interop
{
    public class PushHandlerClient
    {
        private HubConnection Connection;
        private IHubProxy SignalRProxy;
        private ScriptingInterface scriptingInterface;
        private string sessionId;

        public PushHandlerClient(ScriptingInterface CurrentInterface, string SessionId)
        {
            scriptingInterface = CurrentInterface;
            sessionId = SessionId;
        }

        public string SubscribeToPushEvents()
        {

            try
            {
                Connection = new HubConnection(Helpers.SharedHelpers.FusionServiceAddress + "signalr/hubs");
                SignalRProxy = Connection.CreateHubProxy("MAHub");
                Helpers.SharedHelpers.FusionSessionId = this.sessionId;

                // Registered before Start, since the SignalR client subscribes to a hub at start
                // only for proxies that already have handlers. Each message is handled on a
                // thread-pool task, and names other than EventTriggered are ignored.
                SignalRProxy.On<string, InputDataModel, string>("broadcastMessage", (name, inputData, message) =>
                {
                    Task.Run(() =>
                    {
                        if (name == "EventTriggered")
                        {
                            this.scriptingInterface.HandleEventTriggered(inputData);
                        }
                    });
                });
                Connection.Error += Connection_Error;

                // Blocks until the connection is up; a failed start shows a message box and is
                // rethrown.
                Connection.Start().Wait();

                return Connection.ConnectionId;
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show("Subscribe error - " + ex.Message);
                throw ex;
            }
        }

        private void Connection_Error(Exception obj)
        {
            // Only reports the error; the connection is not restarted here.
            System.Windows.Forms.MessageBox.Show("Connection_Error - " + obj.Message);
        }

    }

}
