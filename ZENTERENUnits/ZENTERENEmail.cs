using System;
using System.Net;
using System.Net.Mail;
using System.Text;

namespace ZENTERENUnits
{
    /// <summary>
    /// Sends mail through the SMTP server of the EmailPost setting ("server|account|password").
    /// </summary>
    public class ZENTERENEmail
    {
        private string sAccount;
        private string sPassword;
        private string sServer;

        /// <param name="sServer">"host" (port 25) or "host:port"</param>
        public ZENTERENEmail(string sAccount, string sPassword, string sServer)
        {
            this.sAccount = sAccount;
            this.sPassword = sPassword;
            this.sServer = sServer;
        }

        /// <summary>
        /// Sends a UTF-8 text message; signs in with the account and password when an account is given.
        /// </summary>
        public void sendMail(string sFrom, string sTo, string sSubject, string sBody)
        {
            // Example: "mail:587" gives host "mail" and port 587. A non-numeric port throws
            // FormatException, and anything after a second ':' is ignored.
            string[] server = sServer.Split(':');
            using (SmtpClient client = new SmtpClient(server[0], server.Length > 1 ? Convert.ToInt32(server[1]) : 25))
            using (MailMessage message = new MailMessage(sFrom, sTo, sSubject, sBody))
            {
                // UTF-8 keeps non-ASCII subjects and bodies intact.
                message.SubjectEncoding = Encoding.UTF8;
                message.BodyEncoding = Encoding.UTF8;
                // With no account, no credentials are set and the message is sent without signing
                // in. sPassword is then not used.
                if (!string.IsNullOrEmpty(sAccount))
                    client.Credentials = new NetworkCredential(sAccount, sPassword);
                client.Send(message);
            }
        }
    }
}
