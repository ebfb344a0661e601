/*
 * Supplies the text that a list control shows when it is empty, looked up under NO_ITEM_IN_LIST
 * each time the property is read.
 */
using System;

namespace Brinora.Telvonex.Smartui
{
    public class DefaultEmptyListPromptProvider : ISmartListControlEmptyPromptProvider
    {
        public String EmptyListPrompt
        {
            get { return StringResources.INST.Get("NO_ITEM_IN_LIST"); }
        }

        public DefaultEmptyListPromptProvider()
        {
        }
    }
}
