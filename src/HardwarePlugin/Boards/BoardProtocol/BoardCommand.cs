/*
 * Parses a JSON message into a command whose command, callId and runId fields are read once at
 * construction, while any other field stays readable through the typed getters on the kept
 * payload. The constructor is private, so TryParse is the only way to build one. It returns false
 * with a message for blank input, for JSON that fails to parse as an object, and for a blank
 * command field.
 */
using System;
using Newtonsoft.Json.Linq;

namespace HardwarePlugin.Boards.BoardProtocol
{
    public sealed class BoardCommand
    {
        private readonly JObject _payload;

        private BoardCommand(JObject payload)
        {
            // A null payload is replaced by an empty object so the getters can always index it.
            _payload = payload ?? new JObject();
            Command = GetString("command", string.Empty);
            CallId = GetString("callId", string.Empty);
            RunId = GetString("runId", string.Empty);
        }

        public string Command { get; }
        public string CallId { get; }
        public string RunId { get; }

        public static bool TryParse(string msgJson, out BoardCommand command, out string errorMessage)
        {
            command = null;
            errorMessage = string.Empty;

            if (string.IsNullOrWhiteSpace(msgJson))
            {
                errorMessage = "message is empty";
                return false;
            }

            try
            {
                // JObject.Parse throws on malformed JSON or a non-object root; the catch below
                // turns that into errorMessage.
                command = new BoardCommand(JObject.Parse(msgJson));
                // The command object stays assigned even when this check returns false.
                if (string.IsNullOrWhiteSpace(command.Command))
                {
                    errorMessage = "command is empty";
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                errorMessage = ex.Message;
                return false;
            }
        }

        public string GetString(string key, string defaultValue)
        {
            // A missing key, or a JSON null that reads back as null, falls back to defaultValue.
            return _payload[key]?.Value<string>() ?? defaultValue;
        }

        public float GetFloat(string key, float defaultValue)
        {
            // The ?. makes the result a nullable float, so only a missing key reaches
            // defaultValue; a present value is converted by Value<float>.
            return _payload[key]?.Value<float>() ?? defaultValue;
        }

        public bool GetBool(string key, bool defaultValue)
        {
            return _payload[key]?.Value<bool>() ?? defaultValue;
        }

        /// <summary>
        /// Whitespace-only call ids count as absent.
        /// </summary>
        public bool HasCallId()
        {
            return !string.IsNullOrWhiteSpace(CallId);
        }
    }
}
