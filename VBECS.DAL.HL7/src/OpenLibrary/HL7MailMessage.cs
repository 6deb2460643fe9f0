using System.Configuration;
using System.Net.Configuration;
using System.Net.Mail;

namespace renrelio.vbecs.DAL.HL7.OpenLibrary
{
	/// <summary>
	/// Sends alert e-mails through the SMTP settings of the program's configuration (system.net/mailSettings/smtp)
	/// </summary>
	public class HL7MailMessage
	{
		public void SendMessage(string toAddress, string fromAddress, string subject, string body)
		{
			var settings = (SmtpSection)ConfigurationManager.GetSection("system.net/mailSettings/smtp");
			using (var client = new SmtpClient())
			{
				// Mono's SmtpClient reads the host from the configuration, not the delivery method
				client.DeliveryMethod = settings.DeliveryMethod;
				client.PickupDirectoryLocation = settings.SpecifiedPickupDirectory.PickupDirectoryLocation;
				client.Send(fromAddress, toAddress, subject, body);
			}
		}
	}
}
