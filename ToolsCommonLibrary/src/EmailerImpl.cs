using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Net.Mail;


namespace ToolsCommonLibrary
{
    public class EmailerImpl : IEmailer
    {
        public static readonly EmailerImpl Instance = new EmailerImpl();

        private static char[] separators = new char[] { ';', ',' };

        private const string REAL_EMAIL_SERVER = "smtp.mailhost.example";

        private string m_EmailServer;
        /// <summary>
        /// constructor for Emailer impl using default email server.  Use this as your noraml case to send from
        /// the default server, or the one the TOOLS_MAIL_SERVER environment variable names.
        /// </summary>
        public EmailerImpl()
            : this(Environment.GetEnvironmentVariable("TOOLS_MAIL_SERVER") ?? REAL_EMAIL_SERVER)
        {
        }

        /// <summary>
        /// Constructor for Emailer Impl
        /// </summary>
        /// <param name="emailServer">The url of the email server to use to send emails</param>
        public EmailerImpl(string emailServer)
        {
            m_EmailServer = emailServer;
            MostRecentTo = new List<string>();
            MostRecentCC = new List<string>();
            MostRecentBCC = new List<string>();
            MostRecentAttachments = new List<string>();
        }

        #region IEmailer Implementations

        private List<string> _mostRecentTo;
        public List<string> MostRecentTo
        {
            get { return _mostRecentTo; }
            private set { _mostRecentTo = value; }
        }

        private string _mostRecentFrom;
        public string MostRecentFrom
        {
            get { return _mostRecentFrom; }
            private set { _mostRecentFrom = value; }
        }

        private List<string> _mostRecentCC;
        public List<string> MostRecentCC
        {
            get { return _mostRecentCC; }
            private set { _mostRecentCC = value; }
        }

        private List<string> _mostRecentBCC;
        public List<string> MostRecentBCC
        {
            get { return _mostRecentBCC; }
            private set { _mostRecentBCC = value; }
        }

        private string _mostRecentSubject;
        public string MostRecentSubject
        {
            get { return _mostRecentSubject; }
            private set { _mostRecentSubject = value; }
        }

        private string _mostRecentBody;
        public string MostRecentBody
        {
            get { return _mostRecentBody; }
            private set { _mostRecentBody = value; }
        }

        private List<string> _mostRecentAttachments;
        public List<string> MostRecentAttachments
        {
            get { return _mostRecentAttachments; }
            private set { _mostRecentAttachments = value; }
        }

        private string _mostRecentErrorMessage;
        public string MostRecentErrorMessage
        {
            get { return _mostRecentErrorMessage; }
            private set { _mostRecentErrorMessage = value; }
        }

        private static String CheckEmail(string m_name)
        {
            UserFinder uf = new UserFinder();
            return uf.GetEmailAddress(m_name);

        }

        /// <summary>
        /// Sends an email.  Uses single String for To, CC and BCC parameters.
        /// </summary>
        /// <param name="To">A single string containing all recipients of this email to  (use ';' and ',' to delimit multiple)</param>
        /// <param name="From">The email address sending the email.  This cannot be null.</param>
        /// <param name="CC">A single string containing all recipients of this email cc  (use ';' and ',' to delimit multiple)</param>
        /// <param name="BCC">A single string containing all recipients of this email bcc (use ';' and ',' to delimit multiple)</param>
        /// <param name="Subject">The subject of the email</param>
        /// <param name="Body">The contents of the email</param>
        /// <returns>A String that shows the results of trying to send the email.  If 
        /// the email was sent successfully, null is returned.</returns>
        public string SendHTMLMail(String To, string From, string CC, string BCC, string Subject, string Body)
        {
            if (String.IsNullOrEmpty(To))
                throw new ArgumentNullException("To", "Argument To was null or empty.  Impossible to send email with no one to send it to.");

            string sCC = CC == null ? string.Empty : CC;
            string sBCC = BCC == null ? string.Empty : BCC;

            List<string> _tos = new List<string>(To.Trim().Split(separators, StringSplitOptions.RemoveEmptyEntries));
            List<string> ccs = new List<string>(sCC.Trim().Split(separators, StringSplitOptions.RemoveEmptyEntries));
            List<string> bccs = new List<string>(sBCC.Trim().Split(separators, StringSplitOptions.RemoveEmptyEntries));
            return SendHTMLMail(_tos, From, ccs, bccs, Subject, Body, new List<string>());
        }


        /// <summary>
        /// send html mail
        /// This version allows for multiple TOs, CCs and BCCs
        /// </summary>
        /// <param name="To">The email address list for recipients want it sent to. </param>
        /// <param name="From">The email address sending the email.  This cannot be null.</param>
        /// <param name="CC">A single string containing all recipients of this email cc.  If no recipients should be used, pass in null.</param>
        /// <param name="BCC">A single string containing all recipients of this email bcc.  If no recipients should be used, pass in null. </param>
        /// <param name="Subject">The subject of the email</param>
        /// <param name="Body">The contents of the email</param>
        /// <returns>A String that shows the results of trying to send the email.  If 
        /// the email was sent successfully, null is returned.</returns>
        public String SendHTMLMail(List<string> To, string From, List<string> CC, List<string> BCC, string Subject, string Body)
        {
            return SendHTMLMail(To, From, CC, BCC, Subject, Body, new List<string>());
        }

        public string SendHTMLMail(List<string> To, string From, List<string> CC, List<string> BCC, string Subject, string Body, List<string> Attachments)
        {
            return SendEmail(To, From, CC, BCC, Subject, Body, Attachments, true);
        }

        public string SendStandardMail(String To, string From, string CC, string BCC, string Subject, string Body)
        {
            if (String.IsNullOrEmpty(To))
                throw new ArgumentNullException("To", "Argument To was null or empty.  Impossible to send email with no one to send it to.");

            string sCC = CC == null ? string.Empty : CC;
            string sBCC = BCC == null ? string.Empty : BCC;

            List<string> _tos = new List<string>(To.Trim().Split(separators, StringSplitOptions.RemoveEmptyEntries));
            List<string> ccs = new List<string>(sCC.Trim().Split(separators, StringSplitOptions.RemoveEmptyEntries));
            List<string> bccs = new List<string>(sBCC.Trim().Split(separators, StringSplitOptions.RemoveEmptyEntries));
            return SendStandardMail(_tos, From, ccs, bccs, Subject, Body, new List<string>());
        }

        public string SendStandardMail(List<string> To, string From, List<string> CC, List<string> BCC, string Subject, string Body, List<string> Attachments)
        {
            return SendEmail(To, From, CC, BCC, Subject, Body, Attachments, false);
        }

        private string SendEmail(List<string> To, string From, List<string> CC, List<string> BCC, 
            string Subject, string Body, List<string> Attachments, bool isBodyHTML)
        {
            if (To == null || To.Count < 1)
                throw new ArgumentNullException("To", "Argument To did not contain any data.  Impossible to send email with no one to send it to.");

            ClearMostRecentData();

            using (MailMessage _email = new MailMessage())
            {
                _email.IsBodyHtml = isBodyHTML;

                SmtpClient emailClient = new SmtpClient(m_EmailServer);
                try
                {
                    string sToEmail;
                    foreach (string _to in To)
                    {
                        sToEmail = CheckEmail(_to);
                        _email.To.Add(new MailAddress(sToEmail));
                        MostRecentTo.Add(sToEmail);
                    }
                    string sFromEmail = CheckEmail(From);
                    _email.From = new MailAddress(sFromEmail);
                    MostRecentFrom = sFromEmail;


                    string sCcEmail;
                    if (CC != null)
                    {
                        foreach (string cc in CC)
                        {
                            sCcEmail = CheckEmail(cc);
                            _email.CC.Add(new MailAddress(sCcEmail));
                            MostRecentCC.Add(sCcEmail);
                        }
                    }
                    string sBccEmail;
                    if (BCC != null)
                    {
                        foreach (string bcc in BCC)
                        {
                            sBccEmail = CheckEmail(bcc);
                            _email.Bcc.Add(new MailAddress(sBccEmail));
                            MostRecentBCC.Add(sBccEmail);
                        }
                    }

                    _email.Subject = Subject;
                    MostRecentSubject = Subject;

                    _email.Body = Body;
                    MostRecentBody = Body;

                    System.Net.Mail.Attachment attachment;
                    System.Net.Mime.ContentDisposition disposition;
                    if (Attachments != null)
                    {
                        foreach (string path in Attachments)
                        {
                            attachment = new System.Net.Mail.Attachment(path, System.Net.Mime.MediaTypeNames.Application.Octet);
                            disposition = attachment.ContentDisposition;
                            disposition.CreationDate = System.IO.File.GetCreationTime(path);
                            disposition.ModificationDate = System.IO.File.GetLastWriteTime(path);
                            disposition.ReadDate = System.IO.File.GetLastAccessTime(path);
                            _email.Attachments.Add(attachment);
                            this.MostRecentAttachments.Add(path);
                        }
                    }
                    emailClient.Send(_email);
                    MostRecentErrorMessage = string.Empty;
                    return null;
                }
                catch (Exception e)
                {
                    System.Console.Out.WriteLine("error sending email " + e.Message);
                    MostRecentErrorMessage = e.Message;
                    return e.Message;
                }
            }
        }

        private void ClearMostRecentData()
        {
            MostRecentTo.Clear();
            MostRecentFrom = string.Empty;
            MostRecentCC.Clear();
            MostRecentBCC.Clear();
            MostRecentSubject = string.Empty;
            MostRecentBody = string.Empty;
            MostRecentAttachments.Clear();
        }
        #endregion
    }
}
