/*
 * Sends one HTML mail from the configured sender through the SMTP host and port in the app
 * settings, and answers true once it is handed over or false on any exception, with no cause
 * given.
 */
using System;
using System.Configuration;
using System.Net.Mail;

namespace Elsabex.MailService
{
	public class EmailService
	{
		public static bool SendMail(string to, string subject, string htmlBody)
		{
			try
			{
				MailMessage mail = new MailMessage(ConfigurationManager.AppSettings["MailFrom"], to, subject, htmlBody);
				mail.IsBodyHtml = true;
				SmtpClient client = new SmtpClient(ConfigurationManager.AppSettings["SmtpHost"], Convert.ToInt32(ConfigurationManager.AppSettings["SmtpPort"]));
				client.Send(mail);
				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}
	}
}
