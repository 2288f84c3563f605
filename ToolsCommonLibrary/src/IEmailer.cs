/*
 * Declares mail sending as HTML or plain text, with recipients given either as single strings or
 * as lists, and optionally with a list of attachments. Read-only properties expose the parts of
 * the most recent mail and its error message. Every send method returns a string.
 */
namespace ToolsCommonLibrary
{
    using System.Collections.Generic;

    /// <summary>
    /// Sends mail and keeps what the last mail held (EmailerImpl).
    /// </summary>
    public interface IEmailer
    {
        List<string> MostRecentTo { get; }

        string MostRecentFrom { get; }

        List<string> MostRecentCC { get; }

        List<string> MostRecentBCC { get; }

        string MostRecentSubject { get; }

        string MostRecentBody { get; }

        List<string> MostRecentAttachments { get; }

        string MostRecentErrorMessage { get; }

        string SendHTMLMail(string To, string From, string CC, string BCC, string Subject, string Body);

        string SendHTMLMail(List<string> To, string From, List<string> CC, List<string> BCC, string Subject, string Body);

        string SendHTMLMail(List<string> To, string From, List<string> CC, List<string> BCC, string Subject, string Body, List<string> Attachments);

        string SendStandardMail(string To, string From, string CC, string BCC, string Subject, string Body);

        string SendStandardMail(List<string> To, string From, List<string> CC, List<string> BCC, string Subject, string Body, List<string> Attachments);
    }
}
