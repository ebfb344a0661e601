using System.Collections;

namespace Brinora.Telvonex.Component
{
    public class ComponentPreviewEntryList
    {
        private ArrayList fEntries;
        private int fMaxSize;

        public ComponentPreviewEntryList(int maxSize)
        {
            fMaxSize = maxSize;
            fEntries = new ArrayList(maxSize);
        }

        public int MaxSize
        {
            get { return fMaxSize; }
        }

        public int Count
        {
            get { return fEntries.Count; }
        }

        public IComponentPreviewEntry this[int index]
        {
            get { return (IComponentPreviewEntry)fEntries[index]; }
        }

        // entries beyond MaxSize are dropped: the home view has MaxSize slots only
        public void Add(IComponentPreviewEntry entry)
        {
            if (fEntries.Count < fMaxSize)
                fEntries.Add(entry);
        }

        public void Clear()
        {
            fEntries.Clear();
        }
    }
}
