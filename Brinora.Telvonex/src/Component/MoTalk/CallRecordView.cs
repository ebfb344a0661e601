/*
 * A call history list sorted newest first. Choosing a record closes the list and opens the talk
 * main view with that record's number and name.
 */
using System.Windows.Forms;
using Brinora.Telvonex.Core;
using Brinora.Telvonex.Data;
using Brinora.Telvonex.Logging;
using Brinora.Telvonex.Smartui;
using Brinora.Telvonex.Util;
using Brinora.Telvonex.Component._Interfaces;

namespace Brinora.Telvonex.Component.MoTalk
{
    public class CallRecordView : BaseSmartListView
    {
        #region private const
        #endregion

        #region private properties
        private Component fComponent;
        #endregion

        #region public properties
        #endregion
        #region constructors
        public CallRecordView(Component component)
        {
            this.fComponent = component;
            Title = StringResources.INST.Get("CALL_RECORDS");
            Order = SmartListSortOrder.DESC;
        }
        #endregion

        #region Implments of the super class

        protected override void OnItemClicked()
        {
            CallRecordEntry refEntry = SelectedEntry as CallRecordEntry;
            if (refEntry != null)
            {
                // Switches back before opening the talk view. The base click handler runs
                // afterwards for every click, even when the selection is not a CallRecordEntry.
                SwitchBack();
                fComponent.OpenMoTalkMainView(refEntry.CalledNumber, refEntry.CalledName);
            }
            base.OnItemClicked();
        }

        protected internal override void OnShown()
        {
            base.OnShown();
            // Marks this component active each time the list is displayed.
            MoApp.INST.ComponentManager.AcitveComponent = fComponent;
        }


        #endregion
    }
}
