using Brinora.Telvonex.Component.Chat;

namespace Brinora.Telvonex.Component.MoChat
{
    public class MoChatAccount : ChatAccount
    {
        public MoChatAccount():base(AccountType.MOCHAT, StringResources.INST.Get("Friends"))
        {
        }

        public override string Desc
        {
            get { return StringResources.INST.Get("Friends");}
        }

        public override bool IsCheckable { get { return false;} }
        public override string Key { get { return "_My$Cntc";} }

        public override string LineTextAt(int index)
        {
            if(index == 0)
                return this.Desc;
            else if(index == 1)
                return StringResources.INST.Get("FRIENDS_EX"); 
            else
                return "";
        }
    }
}
