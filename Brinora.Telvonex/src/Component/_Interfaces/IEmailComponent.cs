/*
 * Contract for opening an email compose screen, either addressed to a contact or carrying a remote
 * file as an attachment.
 */
namespace Brinora.Telvonex.Component._Interfaces
{
	public interface IEmailComponent
	{
		bool CanComposeMail {get;}					// whether the client can compose emails
		void ComposeForContact (string toName, string toEmail, string subject, string body);			// pass in receiver and its contents, let the user compose it 
		void ComposeForAttachment (string fileID, string fileName, int fileSize);
	}
}
