/*
 * Builds and sends one UTF-8 HTML mail through the configured SMTP server. It attaches the given
 * file only when the path is non-empty and the file exists.
 */
using System ;
using System.Text ;
using System.Web.Mail ;
using System.Configuration ;

namespace Elrolio.SQLExcelMail
{
	public class SpreadSheetMailer
	{
		private string mailRecipient= null ;
		private string mailBody= null ;
		private string mailAttachFile= null ;

		public SpreadSheetMailer(string Recipient,string Body, string AttachFile)
		{
			mailRecipient= Recipient ;
			mailBody= Body ;
			mailAttachFile= AttachFile ;
		}

		public void SendEMail()
		{
			string MailFrom= ConfigurationSettings.AppSettings["MailFrom"] ;
			MailMessage mMail= new MailMessage();
			// The display name is the text before the first @ in MailFrom, and without an @
			// IndexOf returns -1 and Substring throws.
			mMail.From= MailFrom.Substring(0, MailFrom.IndexOf("@")) + "<" + MailFrom + ">" ;
			mMail.To= mailRecipient + "<" + mailRecipient + ">" ;
			mMail.Subject= "SQLExcelMail Query Results" ;
			mMail.Priority=MailPriority.Normal ;
			mMail.BodyFormat= MailFormat.Html;
			mMail.BodyEncoding= System.Text.Encoding.UTF8;
			mMail.Body= mailBody ;

			// An empty path, as passed for error reports, sends the mail without an attachment.
			if (mailAttachFile.Length>0 && System.IO.File.Exists(mailAttachFile))
			{
				mMail.Attachments.Add(new MailAttachment(mailAttachFile)) ;
			}
			SmtpMail.SmtpServer = ConfigurationSettings.AppSettings["SmtpServerName"];

			try
			{
				SmtpMail.Send(mMail);
			}
			catch(Exception e)
			{
				throw e ;
			}
		}

	}
}
