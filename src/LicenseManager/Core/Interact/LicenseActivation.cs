/*
 * Holds the input checks for three activation routes (a file path, a product key, and a license
 * server address and port), plus the customer record. Each activation class computes its validity
 * once, in its constructor, and exposes it through read-only properties. Customer replaces a
 * missing email with a placeholder, and it only logs an email that fails the syntax check instead
 * of rejecting it.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using BBCPROITool;

namespace LicenseManager.Core
{
    internal class FileActivation
    {
        public string Path { get; }
        public bool IsValid { get; }

        public FileActivation(string p_path)
        {
            Path = p_path;
            // Existence is checked once, here, so a file created or deleted later does not change
            // IsValid.
            IsValid = File.Exists(p_path);
        }
    }

    internal class KeyActivation
    {
        /// <summary>
        /// Seven groups of four uppercase letters or digits joined by six hyphens, e.g.
        /// "AB12-CD34-EF56-GH78-IJ90-KL12-MN34"; lowercase fails because no IgnoreCase option is
        /// used.
        /// </summary>
        private static readonly string m_keyPattern = @"^([A-Z0-9]{4}-){6}([A-Z0-9]{4})$";

        public string Key { get; }
        public bool IsValid { get; }

        public KeyActivation(string p_key)
        {
            Key = p_key.Trim();
            // An empty key is rejected before the regex runs.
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
        public string Address { get { return m_address; } }
        public ushort Port { get { return m_port; } }

        public bool IsValid { get { return AddressIsValid && PortIsValid; } }

        public bool AddressIsValid { get; }
        public bool PortIsValid { get; }

        public ServerActivation(string p_address, string p_port)
        {
            m_address = p_address;
            ushort outPort;
            // Text that does not parse as a number from 0 to 65535, such as "abc" or "70000", is
            // stored as port 0.
            m_port = ushort.TryParse(p_port, out outPort) ? outPort : (ushort)0;
            AddressIsValid = ValidateAddress(p_address);
            PortIsValid = ValidatePort(p_port);

        }

        /// <summary>
        /// Only null or empty is rejected; any other text passes as an address.
        /// </summary>
        private bool ValidateAddress(string p_address)
        {
            if (string.IsNullOrEmpty(p_address))
            {
                return false;
            }
            return true;
        }

        private bool ValidatePort(string p_port)
        {
            // True when the text is non-empty and the pattern finds at least one digit in it.
            return !string.IsNullOrEmpty(p_port) && Regex.IsMatch(p_port, @"\d{1,5}");
        }
    }

    internal class Customer
    {
        private readonly string m_name;
        private readonly string m_company;
        private readonly string m_email;
        private readonly string m_site;
        private readonly string m_phone;

        public string Name { get { return m_name; } }
        public string Company { get { return m_company; } }
        public string Email { get { return m_email; } }
        public string Site { get { return m_site; } }
        public string Phone { get { return m_phone; } }

        public Customer()
        {
            m_name = string.Empty;
            m_email = string.Empty;
            m_company = string.Empty;
            m_site = string.Empty;
            m_phone = string.Empty;
        }

        public Customer(string p_name, string p_email, string p_company)
        {
            m_name = p_name;
            // From here on, Email is never null or empty when this constructor is used.
            if (string.IsNullOrEmpty(p_email))
            {
                LogFile.Write("Warning - [Customer] Constructor - Email is empty !");
                p_email = @"lte@lte.mar";
            }
            m_email = p_email;
            // A bad syntax is only logged; the value is kept as given.
            if (!IsEmailSyntaxValid(p_email))
            {
                LogFile.WriteError("Warning - [Customer] Constructor - Email not valid ! : " + p_email);
            }
            m_company = p_company;
            m_site = string.Empty;
            m_phone = string.Empty;
        }

        /// <summary>
        /// Chains to the three-argument constructor first, so the email checks run before Site and
        /// Phone replace their empty defaults.
        /// </summary>
        public Customer(string p_name, string p_email, string p_company, string p_site, string p_phone) : this(p_name, p_email, p_company)
        {
            m_site = p_site;
            m_phone = p_phone;
        }

        private bool IsEmailSyntaxValid(string p_email)
        {
            try
            {
                return Regex.IsMatch(p_email, "^[^@\\s]+@[^@\\s]+\\.[^@\\s]+$", RegexOptions.IgnoreCase, TimeSpan.FromMilliseconds(250));
            }
            catch (RegexMatchTimeoutException)
            {
                return false;
            }
        }
    }
}
