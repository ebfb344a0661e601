/*
 * The conditions of a friend search as the search view fills them (all strings, "" when not
 * given), and the paging figures of the last answer.
 */
namespace Brinora.Telvonex.Component.MoChat
{
    public class SearchFriendsInfo
    {
        private string fGender = "";
        private string fPresense = "";
        private string fAgeStart = "";
        private string fAgeEnd = "";
        private string fEmailAddress = "";
        private string fNickName = "";
        private string fFullName = "";
        private string fCountryCode = "";
        private string fWithPictureOnly = "";
        private int fTotalCount;
        private int fCurrentOffset;
        private int fCurrentCount;

        public string Gender { get { return fGender; } set { fGender = value ?? ""; } }
        public string Presense { get { return fPresense; } set { fPresense = value ?? ""; } }
        public string AgeStart { get { return fAgeStart; } set { fAgeStart = value ?? ""; } }
        public string AgeEnd { get { return fAgeEnd; } set { fAgeEnd = value ?? ""; } }
        public string EmailAddress { get { return fEmailAddress; } set { fEmailAddress = value ?? ""; } }
        public string NickName { get { return fNickName; } set { fNickName = value ?? ""; } }
        public string FullName { get { return fFullName; } set { fFullName = value ?? ""; } }
        public string CountryCode { get { return fCountryCode; } set { fCountryCode = value ?? ""; } }
        public string WithPictureOnly { get { return fWithPictureOnly; } set { fWithPictureOnly = value ?? ""; } }
        public int TotalCount { get { return fTotalCount; } set { fTotalCount = value; } }
        public int CurrentOffset { get { return fCurrentOffset; } set { fCurrentOffset = value; } }
        public int CurrentCount { get { return fCurrentCount; } set { fCurrentCount = value; } }
    }
}
