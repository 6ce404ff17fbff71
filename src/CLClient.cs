/*
 * Holds the server settings (an API base address read from app config with a fallback, plus a
 * port) and wraps a SimpleTCP client that sends lines and waits for replies. The client connects
 * as soon as it is constructed. Disconnect both closes and disposes it, so that instance cannot be
 * reused afterwards.
 */
using SimpleTCP;
using System;

namespace CLCore
{
    public static class CLServerConfig
    {
        public const string DefaultAPIBaseUri = "https://api.launcher-service.example/api";
        /// <summary>
        /// Resolved once during static initialization, so later config edits are not seen, though
        /// the field can still be reassigned.
        /// </summary>
        public static string APIBaseUri = ResolveApiBaseUri();
        public static uint ServerPort = 8000;

        public static string NormalizeApiBaseUri(string apiBaseUri)
        {
            if (string.IsNullOrWhiteSpace(apiBaseUri))
                return DefaultAPIBaseUri;

            // Trimming lets callers append "/path" without doubling slashes; " base/ " becomes
            // "base".
            return apiBaseUri.Trim().TrimEnd('/');
        }

        static string ResolveApiBaseUri()
        {
            try
            {
                return NormalizeApiBaseUri(
                    System.Configuration.ConfigurationManager.AppSettings["ApiBaseUri"]);
            }
            catch
            {
                return DefaultAPIBaseUri;
            }
        }
    }

    public class ConnectionEvent
    {
        public string IPAddress { set; get; }
        public System.Timers.ElapsedEventHandler Event { set; get; }
    }

    public class CLClient
    {
        public SimpleTcpClient Client;

        public CLClient(string IP, uint Port)
        {
            Client = new SimpleTcpClient();
            Client.Connect(IP, (int)Port);
        }

        public void Send(string content, uint seconds = 3)
        {
            // The reply is discarded, but the call still blocks up to the timeout waiting for it.
            Client.WriteLineAndGetReply(content, TimeSpan.FromSeconds(seconds));
        }

        public Message SendAndGetMessage(string content, uint seconds = 3)
        {
            return Client.WriteLineAndGetReply(content, TimeSpan.FromSeconds(seconds));
        }

        public void Disconnect()
        {
            Client.Disconnect();
            Client.Dispose();
        }
    }
}
