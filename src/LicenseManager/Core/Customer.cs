/*
 * Customer holds read-only contact details for a license holder. The default constructor sets
 * every field to an empty string. The three-argument constructor stores name, email and company.
 * It logs a warning when the email is empty and an error when its syntax fails, but keeps the
 * value either way. The five-argument constructor runs that one first and then sets site and
 * phone.
 */
using System;
using System.Text.RegularExpressions;

namespace LicenseManager.Core
{
    internal class Customer
    {
        private readonly string m_name;
        private readonly string m_company;
        private readonly string m_email;
        private readonly string m_site;
        private readonly string m_phone;

        public string Name => m_name;

        public string Company => m_company;

        public string Email => m_email;

        public string Site => m_site;

        public string Phone => m_phone;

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
            string l_msg = string.Empty;
            m_name = p_name;
            if (string.IsNullOrEmpty(p_email))
            {
                l_msg = "Warning - [Customer] Constructor - Email is empty !";
                LogFile.Write(l_msg);
                // A null email is turned into an empty string here, so neither the stored field
                // nor the syntax check below receives null.
                p_email = "";
            }
            m_email = p_email;
            // An empty email also fails this check, so it is logged twice: once as empty and once
            // as invalid.
            if (!IsEmailSyntaxValid(p_email))
            {
                l_msg = "Warning - [Customer] Constructor - Email not valid ! : " + p_email;
                LogFile.WriteError(l_msg);
            }

            m_company = p_company;
            m_site = string.Empty;
            m_phone = string.Empty;
        }

        public Customer(string p_name, string p_email, string p_company, string p_site, string p_phone)
            : this(p_name, p_email, p_company)
        {
            m_site = p_site;
            m_phone = p_phone;
        }

        private bool IsEmailSyntaxValid(string p_email)
        {
            try
            {
                return Regex.IsMatch(p_email,
                    @"^[^@\s]+@[^@\s]+\.[^@\s]+$",
                    RegexOptions.IgnoreCase,
                    TimeSpan.FromMilliseconds(250));
            }
            catch (RegexMatchTimeoutException)
            {
                return false;
            }
        }
    }
}
