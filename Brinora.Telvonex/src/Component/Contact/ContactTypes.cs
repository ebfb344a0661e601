/*
 * Holds contact HTTP routing keys as parallel single-entry arrays, plus byte-backed codes for
 * contact detail fields (0 to 10), local contact fields (0 to 5) and online status, where BOTH (3)
 * equals DESKTOP (1) plus MOBILE (2).
 */
namespace Brinora.Telvonex.Component.Contact
{
    public sealed class ContactTypes
    {
        public static readonly int[] HTTP_MSGTYPES = {105};

        public static readonly string[] HTTP_ACTIONS = {"CON"};
    }

    public enum ContactEntryType : byte
    {
        APPROVE_AS_FRIEND = 0,
        NAME = 1,
        EMAIL = 2,
        MOBILE = 3,
        OFFICE = 4,
        HOME = 5,
        CHAT = 6,
        HOMEPAGE = 7,
        GENDER = 8,
        BIRTHDAY = 9,
        PORTRAIT = 10
    }

    public enum LocalContactEntryType : byte
    {
        FIRST_NAME = 0,
        LAST_NAME = 1,
        EMAIL = 2,
        MOBILE = 3,
        OFFICE = 4,
        HOME = 5
    }

    public enum ContactOnlineStatus : byte {
        DESKTOP = 1,
        MOBILE = 2,
        BOTH = 3,
    }
}
