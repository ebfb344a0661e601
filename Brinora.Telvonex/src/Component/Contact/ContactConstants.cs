/*
 * Declares contact category codes, a contact-change delegate, and IContactReqProcessor, the
 * operations contact views call to remove, edit, create or reload contacts and start a chat.
 */
namespace Brinora.Telvonex.Component.Contact
{
    public enum ContactCategoryType : byte {
        LOCAL = 0,
        MOCONTACT = 1,
        SEARCH_FRIEND = 2,
        PERSONAL_INFO = 3
    }

    public delegate void ContactChangedHandler(ContactItem contact);

    public interface IContactReqProcessor
    {
        void RemoveContacts(ContactItem[] items);

        void OpenContactEditorView(ContactItem item);

        void OpenNewContactView();

        void ReloadContacts();

        void RequestChat(ContactItem item);
    }
}
