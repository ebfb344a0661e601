/*
 * Launches the device mail program, tmail.exe, with command-line switches that change account,
 * synchronize, open a compose form or show a stored message. Each text value has its double quotes
 * stripped and is then wrapped in quotes, so a value with spaces stays one argument and cannot
 * close its quoted field early. Attachments add one -attach switch each. DisplayMessage alone may
 * bypass the program and call cemapi.dll directly.
 */
using System;
using System.Runtime.InteropServices;
using InTheHand.Diagnostics;

namespace InTheHand.WindowsMobile.PocketOutlook
{
    /// <summary>
    /// Summary description for MessagingApplication.
    /// </summary>
    public class MessagingApplication
    {
        private const string appName = "tmail.exe";

        /// <summary>
        /// Private constructor: the class is used only through its static methods.
        /// </summary>
        private MessagingApplication() { }

        /// <summary>
        /// Null passes through unchanged; otherwise every double quote is removed, so a"b becomes
        /// ab.
        /// </summary>
        private static string RemoveQuotes(string value)
        {
            return value == null ? value : value.Replace("\"", "");
        }

        /// <summary>
        /// Builds the trailing attachment switches, each path quoted after quote removal. For paths
        /// a.txt and b "x".doc the result is -attach "a.txt" -attach "b x.doc", each switch
        /// preceded by a space; an empty array gives an empty string.
        /// </summary>
        private static string AttachArguments(string[] attachments)
        {
            string result = "";
            foreach (string attachment in attachments)
            {
                result += " -attach \"" + RemoveQuotes(attachment) + "\"";
            }
            return result;
        }

        public static void SwitchToAccount(Account account)
        {
            SwitchToAccount(account.Name);
        }

        public static void SwitchToAccount(string accountName)
        {
            Process.Start(appName, "-service \"" + RemoveQuotes(accountName) + "\"");
        }

        public static void Synchronize()
        {
            Process.Start(appName, "-sync");
        }

        /// <summary>
        /// Same as Synchronize() but with a -service switch naming the account placed before -sync.
        /// </summary>
        public static void Synchronize(string accountName)
        {
            Process.Start(appName, "-service \"" + RemoveQuotes(accountName) + "\" -sync");
        }
        public static void Synchronize(EmailAccount account)
        {
            Synchronize(account.Name);
        }

        public static void DisplayComposeForm(Account account)
        {
            DisplayComposeForm(account.Name);
        }

        public static void DisplayComposeForm(string accountName)
        {
            DisplayComposeForm(accountName, "");
        }
        /// <summary>
        /// The -body switch is always sent with an empty value, both in this overload and in the
        /// three-argument one.
        /// </summary>
        public static void DisplayComposeForm(string accountName, string toAddresses)
        {
            Process.Start(appName, "-service \"" + RemoveQuotes(accountName) + "\" -to \"" + RemoveQuotes(toAddresses) + "\" -body \"\"");
        }

        public static void DisplayComposeForm(string accountName, string toAddresses, string subject)
        {
            Process.Start(appName, "-service \"" + RemoveQuotes(accountName) + "\" -to \"" + RemoveQuotes(toAddresses) + "\" -body \"\" -subject \"" + RemoveQuotes(subject) + "\"");
        }
        public static void DisplayComposeForm(string accountName, string toAddresses, string subject, string body)
        {
            Process.Start(appName, "-service \"" + RemoveQuotes(accountName) + "\" -to \"" + RemoveQuotes(toAddresses) + "\" -subject \"" + RemoveQuotes(subject) + "\" -body \"" + RemoveQuotes(body) + "\"");
        }

        public static void DisplayComposeForm(string accountName, string toAddresses, string subject, string body, string[] attachments)
        {
            Process.Start(appName, "-service \"" + RemoveQuotes(accountName) + "\" -to \"" + RemoveQuotes(toAddresses) + "\" -subject \"" + RemoveQuotes(subject) + "\" -body \"" + RemoveQuotes(body) + "\"" + AttachArguments(attachments));
        }

        public static void DisplayComposeForm(string accountName, string toAddresses, string ccAddresses, string bccAddresses, string subject, string body, string[] attachments)
        {
            Process.Start(appName, "-service \"" + RemoveQuotes(accountName) + "\" -to \"" + RemoveQuotes(toAddresses) + "\" -cc \"" + RemoveQuotes(ccAddresses) + "\" -bcc \"" + RemoveQuotes(bccAddresses) + "\" -subject \"" + RemoveQuotes(subject) + "\" -body \"" + RemoveQuotes(body) + "\"" + AttachArguments(attachments));
        }

        [DllImport("cemapi.dll", SetLastError = true)]
        static extern int MailDisplayMessage(byte[] lpEntryID, int cbEntryID);

        /// <summary>
        /// POOM item ids are rejected with ArgumentException. Under Utilities.IsMagneto the entry
        /// id bytes go straight to MailDisplayMessage with a length of 16. Otherwise tmail.exe
        /// receives ENTRYID followed by the id's string form.
        /// </summary>
        public static void DisplayMessage(ItemId messageId)
        {
            if (messageId.idType == ItemId.IDType.PoomID)
                throw new ArgumentException("Item is not a Message");

            if (Utilities.IsMagneto)
            {
                
                MailDisplayMessage(messageId.mapiId, 16);

                
            }
            else
            {
                Process.Start(appName, "ENTRYID " + messageId.ToString());
            }

        }

    }
}
