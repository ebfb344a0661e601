/*
 * Converts between email contacts or attachments and comma-separated text. StringToContacts parses
 * and checks typed addresses. The other three methods each build a list ending in DELIM and then
 * cut off the last DELIM.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

using Brinora.Telvonex.Resources;
using Brinora.Telvonex.Data;
using Brinora.Telvonex.Util;

namespace Brinora.Telvonex.Component.Email {
  public class Utils {
    /// <summary>
    /// DELIM is a const, so it is already set here even though it is declared below.
    /// </summary>
    public static readonly char[] DELIM_ARR = DELIM.ToCharArray();

    private static readonly Regex REGEX_EMAIL_ADDR = new Regex(@"^\w+([-+.']\w+)*@\w+([-.]\w+)*\.\w+([-.]\w+)*$");

    public const string DELIM = ", ";

    public static string AttachmentsToString(ICollection attachments) {
      StringBuilder buf = new StringBuilder();
      foreach ( EmailAttachment attachment in attachments ) {
        buf.Append(attachment.FileName).Append(DELIM);
      }
      // Drops the trailing DELIM left by the last item; an empty collection gives "".
      if ( buf.Length > 0 )
        return buf.Remove(buf.Length - DELIM.Length, DELIM.Length).ToString();
      else
        return "";
    }

    public static EmailContact[] StringToContacts(string str) {
      ArrayList list = new ArrayList();
      string[] contacts = str.Split(DELIM_ARR);
      if ( contacts.Length == 0 )
        throw new ArgumentNullException("null contact");
      foreach ( string rawContact in contacts ) {
        string contact = rawContact.Trim();
        if ( !AbstractStringResources.IsEmptyString(contact) ) {
          // One address that fails the pattern rejects the whole string; no partial list is
          // returned.
          if ( !REGEX_EMAIL_ADDR.IsMatch(contact, 0) )
            throw new EmailException("The given email address is invalid");
          // With no separate name in the text, the address serves as both name and address.
          list.Add(new EmailContact(contact, contact));
        }
      }
      return (EmailContact[]) list.ToArray(typeof(EmailContact));
    }

    public static string ContactsToShortString(ICollection contacts) {
      StringBuilder buf = new StringBuilder();
      foreach ( EmailContact contact in contacts ) {
        // Contacts with an empty address are left out, not written as blanks.
        if ( !AbstractStringResources.IsEmptyString(contact.Address) ) {
          buf.Append(contact.Address).Append(DELIM);
        }
      }
      if ( buf.Length > 0 )
        return buf.Remove(buf.Length - DELIM.Length, DELIM.Length).ToString();
      else
        return "";
    }

    public static string ContactsToLongString(ICollection contacts) {
      StringBuilder buf = new StringBuilder();
      foreach ( EmailContact contact in contacts ) {
        if ( !AbstractStringResources.IsEmptyString(contact.Address) ) {
          // With no name, the entry is written as " <address>".
          if ( !AbstractStringResources.IsEmptyString(contact.Name) )
            buf.Append(contact.Name);
          buf.Append(" <").Append(contact.Address).Append(">").Append(DELIM);
        }
      }
      if ( buf.Length > 0 )
        return buf.Remove(buf.Length - DELIM.Length, DELIM.Length).ToString();
      else
        return "";
    }
  }
}
