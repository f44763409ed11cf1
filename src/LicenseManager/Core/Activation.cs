/*
 * Three small value holders describe the ways an activation can be supplied: a file path, a
 * product key, or a license server address and port. Each one works out its validity once, in its
 * constructor, and exposes it through IsValid, so later changes such as a file being deleted are
 * not reflected.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;

namespace LicenseManager.Core
{
    internal class FileActivation
    {
        public string Path { get; }

        public bool IsValid { get; }

        public FileActivation(string p_path)
        {
            Path = p_path;
            // The file's existence is tested only at construction time.
            IsValid = File.Exists(p_path);
        }
    }

    internal class KeyActivation
    {
        /// <summary>
        /// Seven groups of four uppercase letters or digits joined by hyphens, 34 characters in
        /// all, for example "ABCD-1234-EFGH-5678-IJKL-9012-MNOP".
        /// </summary>
        private static string m_keyPattern = @"^([A-Z0-9]{4}-){6}([A-Z0-9]{4})$";

        public string Key { get; }

        public bool IsValid { get; }

        public KeyActivation(string p_key)
        {
            Key = p_key.Trim();
            // Validity is tested on the argument as passed, not on the trimmed Key, so leading or
            // trailing spaces make IsValid false.
            IsValid = !string.IsNullOrEmpty(p_key) && Regex.IsMatch(p_key, m_keyPattern);
        }

        public static bool IsKeyFormatValid(string p_key)
        {
            return Regex.IsMatch(p_key, m_keyPattern);
        }
    }

    internal class ServerActivation
    {
        private readonly string m_address;
        private readonly ushort m_port;

        public string Address => m_address;

        public ushort Port => m_port;

        public bool IsValid => AddressIsValid && PortIsValid;
        public bool AddressIsValid { get; }
        public bool PortIsValid { get; }

        public ServerActivation(string p_address, string p_port)
        {
            m_address = p_address;
            // Text that does not parse, or a value above 65535, becomes 0; PortIsValid judges the
            // original text separately.
            m_port = ushort.TryParse(p_port, out ushort port) ? port : (ushort)0;

            AddressIsValid = ValidateAddress(p_address);
            PortIsValid = ValidatePort(p_port);
        }

        private bool ValidateAddress(string p_address)
        {
            return !string.IsNullOrEmpty(p_address);
        }

        private bool ValidatePort(string p_port)
        {
            // Accepts one to five digits, so signs, spaces and empty text fail.
            return !string.IsNullOrEmpty(p_port) && Regex.IsMatch(p_port, @"^\d{1,5}$");
        }
    }
}
