/*
 * Carries an integer index for an item event, set once at construction and read-only afterwards.
 */
using System;

namespace InTheHand.WindowsMobile.PocketOutlook
{
    internal class ItemEventArgs : EventArgs
    {
        private int index;

        public ItemEventArgs(int i)
        {
            this.index = i;
        }

        public int Index { get { return this.index; } }
    }
}
