using System;
using System.Collections.Generic;
using System.Net.Mail;

namespace ToolsCommonLibrary
{
    /// <summary>
    /// class for managing emails 
    /// </summary>
    [Obsolete("Please use ToolsCommonLibrary.Emailer.Instance instead.")]
    public class Email
    {

        private static char[] separators = new char[] { ';', ',' };

        // The TOOLS_MAIL_SERVER environment variable names another mail server.
        private static string EMAIL_SERVER = Environment.GetEnvironmentVariable("TOOLS_MAIL_SERVER") ?? "smtp.mailhost.example";

        private static string CheckEmail(string m_name)
        {
            if (IsValidEmail(m_name))
            {
                return m_name;
            }
            else
            {
                UserFinder uf = new UserFinder();
                return uf.GetEmailAddress(m_name);
            }

        }

        public static bool IsValidEmail(string emailaddress)
        {
            try
            {
                MailAddress m = new MailAddress(emailaddress);

                return true;
            }
            catch (FormatException)
            {
                return false;
            }
            catch (ArgumentException)
            {
                return false;
            }
        }

        public static String SendHTMLMail(String To, string From, string CC, string BCC, string Subject, string Body)
        {

            MailMessage _email = new MailMessage();
            _email.IsBodyHtml = true;
            SmtpClient emailClient = new SmtpClient(EMAIL_SERVER);

            try
            {
                String[] _tos = To.Trim().Split(separators, StringSplitOptions.RemoveEmptyEntries);
                foreach (String _to in _tos)
                    _email.To.Add(new MailAddress(CheckEmail(_to)));

                _email.From = new MailAddress(CheckEmail(From));

                if (!String.IsNullOrEmpty(CC))
                {
                    String[] ccs = CC.Trim().Split(separators, StringSplitOptions.RemoveEmptyEntries);
                    foreach (String cc in ccs)
                        _email.CC.Add(new MailAddress(CheckEmail(cc)));
                }

                if (!String.IsNullOrEmpty(BCC))
                {
                    String[] bccs = BCC.Trim().Split(separators, StringSplitOptions.RemoveEmptyEntries);
                    foreach (String bcc in bccs)
                        _email.Bcc.Add(new MailAddress(CheckEmail(bcc)));
                }

                _email.Subject = Subject;
                _email.Body = Body;
                emailClient.Send(_email);
                return null;
            }
            catch (Exception e)
            {
                System.Console.Out.WriteLine("error sending email " + e.Message);
                return e.Message;
            }
        }



        /// <summary>
        /// send html mail
        /// This version allows for multiple TOs, CCs and BCCs
        /// </summary>
        /// <param name="To">The email address list for recipients want it sent to. </param>
        /// <param name="From">The email address sending the email.  This cannot be null.</param>
        /// <param name="CC">CC list</param>
        /// <param name="BCC">BCC list</param>
        /// <param name="Subject">The subject of the email</param>
        /// <param name="Body">The contents of the email</param>
        /// <returns>A String that shows the results of trying to send the email.  If 
        /// the email was sent successfully, null is returned.</returns>
        public static String SendHTMLMail(List<string> To, string From, List<string> CC, List<string> BCC, string Subject, string Body)
        {
            MailMessage _email = new MailMessage();
            _email.IsBodyHtml = true;

            SmtpClient emailClient = new SmtpClient(EMAIL_SERVER);
            try
            {
                foreach (string _to in To)
                {
                    if (String.IsNullOrEmpty(_to)) continue;
                    _email.To.Add(new MailAddress(CheckEmail((_to))));
                }
                _email.From = new MailAddress(CheckEmail((From)));


                if (CC != null)
                {
                    foreach (string cc in CC)
                    {
                        _email.CC.Add(new MailAddress(CheckEmail((cc))));
                    }
                }
                if (BCC != null)
                {
                    foreach (string bcc in BCC)
                    {
                        _email.Bcc.Add(new MailAddress(CheckEmail((bcc))));
                    }
                }

                _email.Subject = Subject;
                _email.Body = Body;
                emailClient.Send(_email);
                return null;
            }
            catch (Exception e)
            {
                System.Console.Out.WriteLine("error sending email " + e.Message);
                return e.Message;
            }
        }

        /// <summary>
        /// send html mail
        /// This version allows for multiple TOs, CCs and BCCs and Attachments
        /// </summary>
        /// <param name="To">The email address list for recipients want it sent to. </param>
        /// <param name="From">The email address sending the email.  This cannot be null.</param>
        /// <param name="CC">CC list</param>
        /// <param name="BCC">BCC list</param>
        /// <param name="Subject">The subject of the email</param>
        /// <param name="Body">The contents of the email</param>
        /// <param name="Attachments">The files attached</param>
        /// <returns>A String that shows the results of trying to send the email.  If 
        /// the email was sent successfully, null is returned.</returns>
        public static String SendHTMLMail(List<string> To, string From, List<string> CC, List<string> BCC, string Subject, string Body, List<string> Attachments)
        {
            MailMessage _email = new MailMessage();
            _email.IsBodyHtml = true;

            SmtpClient emailClient = new SmtpClient(EMAIL_SERVER);
            try
            {

                foreach (string _to in To)
                {
                    _email.To.Add(new MailAddress(CheckEmail((_to))));
                }
                _email.From = new MailAddress(CheckEmail((From)));



                if (CC != null)
                {
                    foreach (string cc in CC)
                    {
                        _email.CC.Add(new MailAddress(CheckEmail((cc))));
                    }
                }
                if (BCC != null)
                {
                    foreach (string bcc in BCC)
                    {
                        _email.Bcc.Add(new MailAddress(CheckEmail((bcc))));
                    }
                }

                foreach (string path in Attachments)
                {
                    System.Net.Mail.Attachment attach = new System.Net.Mail.Attachment(path, System.Net.Mime.MediaTypeNames.Application.Octet);
                    System.Net.Mime.ContentDisposition disposition = attach.ContentDisposition;
                    disposition.CreationDate = System.IO.File.GetCreationTime(path);
                    disposition.ModificationDate = System.IO.File.GetLastWriteTime(path);
                    disposition.ReadDate = System.IO.File.GetLastAccessTime(path);
                    _email.Attachments.Add(attach);
                }


                _email.Subject = Subject;
                _email.Body = Body;
                emailClient.Send(_email);
                return null;
            }
            catch (Exception e)
            {
                System.Console.Out.WriteLine("error sending email " + e.Message);
                return e.Message;
            }
            finally
            {
                _email.Dispose();
            }
        }

    }
}
