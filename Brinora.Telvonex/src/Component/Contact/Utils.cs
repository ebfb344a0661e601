/*
 * Splits a full name into first and last name, taking either the "Last, First" form or the "First
 * Middle Last" form.
 */
using System;
using Brinora.Telvonex.Core;
using Brinora.Telvonex.Resources;
using Brinora.Telvonex.Smartui;

namespace Brinora.Telvonex.Component.Contact
{
    public class Utils
    {
        public static void SplitName(string name, out string firstName, out string lastName)
        {
            // Both outputs start empty so every path assigns them, and a name of only spaces
            // leaves both empty.
            firstName="";
            lastName="";

            // A comma means "Last, First": "Smith, John" gives last "Smith" and first "John", and
            // text after a second comma is dropped.
            if (name.IndexOf(',')!=-1) 
            {
                string[] parts = name.Split(',');

                if (parts.Length>1) 
                {
                    lastName = parts[0].Trim();
                    firstName = parts[1].Trim();
                } 
                else if (parts.Length==1) 
                {
                    firstName = parts[0];
                }
                
            } 
            else if (name.IndexOf(' ')!=-1) 
            {
                // Repeated spaces are dropped, so "Mary  Ann Lee" gives last "Lee" and first "Mary
                // Ann".
                string[] parts = name.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

                if (parts.Length>1) 
                {
                    lastName = parts[parts.Length-1].Trim();
                    firstName = String.Join(" ", parts, 0, parts.Length-1).Trim();
                } 
                else if (parts.Length==1) 
                {
                    firstName = parts[0];
                }
            } 
            else 
            {
                // A single word with no comma or space becomes the first name.
                firstName = name;
            }
        }
    }                   
}
