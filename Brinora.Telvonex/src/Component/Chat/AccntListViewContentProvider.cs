/*
 * Builds the entry array for an account list: the built-in account, when one was given, comes
 * first, followed by every entry of the input collection in the collection's own order.
 */
using System;
using System.Collections;
using Brinora.Telvonex.Component.MoChat;
using Brinora.Telvonex.Smartui;

namespace Brinora.Telvonex.Component.Chat {
    public class AccntListViewContentProvider : ISmartListContentProvider {

        private MoChatAccount fBuildinAccnt;

        public AccntListViewContentProvider(MoChatAccount buildinAccnt) {
            fBuildinAccnt = buildinAccnt;
        }

        public ISmartListEntry[] GetEntries(Object obj) {
            ArrayList items = new ArrayList();
            try {
                if (fBuildinAccnt != null) {
                    items.Add(fBuildinAccnt);
                }

                if (obj is ICollection) {
                    // If any element is not an ISmartListEntry, the cast throws and the whole
                    // result falls back to an empty array, built-in account included.
                    foreach (ISmartListEntry entry in (ICollection)obj) {
                        items.Add(entry);
                    }
                }
                return (ISmartListEntry[])items.ToArray(typeof(ISmartListEntry));
            }
            catch (InvalidCastException) { /* do nothing if exception is caught, do not bring down system */ }
            return new ISmartListEntry[0];
        }
    }
}
