/*
 * Maps connection error codes to the messages shown to the user. Each code packs three fields into
 * bits: bit 16 marks a network error, bits 8 to 15 give the side (1 host, 2 client) and bits 0 to
 * 7 the specific failure. GetErrorMessage looks a code up and falls back to "Unknown error." for
 * codes without text, which includes NETWORK_UNKNOWN, HOST_UNKNOWN and CLIENT_UNKNOWN.
 */
using System.Collections.Generic;

namespace XRTwin
{
    public static class Error
    {
        public enum Code
        {
            // == GENERIC ==
            UNKNOWN = 0 << 0,

            // == NETWORK SPECIFICT == 0x10000
            NETWORK_UNKNOWN = 1 << 16,

            // == HOST SPECIFIC == 0x10100
            HOST_UNKNOWN = (1 << 16) | (1 << 8),
            HOST_CONNEXION_FAILED = (1 << 16) | (1 << 8) | (1 << 0),

            // == CLIENT SPECIFIC == 0x10200
            CLIENT_UNKNOWN = (1 << 16) | (2 << 8),
            CLIENT_CONNEXION_FAILED = (1 << 16) | (2 << 8) | (1 << 0),
            CLIENT_INVALID_SESSIONID = (1 << 16) | (2 << 8) | (2 << 0),
            /// <summary>
            /// Example: 0x10000 | 0x200 | 3 = 0x10203, or 66051.
            /// </summary>
            CLIENT_WRONG_PASSWORD = (1 << 16) | (2 << 8) | (3 << 0),
            CLIENT_SCENE_MISMATCH = (1 << 16) | (2 << 8) | (4 << 0)
        }


        /// <summary>
        /// Code 0 is used as "no error", so UNKNOWN maps to "No error." rather than to a failure
        /// message.
        /// </summary>
        private static Dictionary<Code, string> s_errorMessage =
            new Dictionary<Code, string>()
            {
                { Code.UNKNOWN, "No error." },
                { Code.HOST_CONNEXION_FAILED, "You cannot create a session, check your\nconnection and try again?" },
                { Code.CLIENT_CONNEXION_FAILED, "You cannot join a session, check your\nconnection and try again." },
                { Code.CLIENT_INVALID_SESSIONID, "Invalid session ID." },
                { Code.CLIENT_WRONG_PASSWORD, "The password you entered is incorrect. Please double-check" +
                                            "\nyour password and try logging in again." },
                { Code.CLIENT_SCENE_MISMATCH, "You cannot join this session because you do not" +
                                            "\nhave the proper version of the scene file" +
			                                "\nUpload the file and try again." }

            };

        public static string GetErrorMessage(Code p_code)
        {
            // Any code missing from the table, including a cast of an undefined integer, yields
            // the generic text.
            if (s_errorMessage.TryGetValue(p_code, out var msg)) { return msg; }
            else { return "Unknown error."; }
        }
    }
}
