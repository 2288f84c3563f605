/*
 * Builds TeamCity service messages, prints each one on standard output, where the build agent
 * reads it, and returns the same text. Every string argument goes through EscapeString before it
 * is put into a message, so quotes, brackets, bars and line breaks cannot end a value early.
 * TeamCityStatus arguments are written by their enum names and are not escaped.
 */
namespace ToolsCommonLibrary
{
    using System;

    public class TeamCityOps
    {
        public static string ChangeBuildStatus(TeamCityStatus status, string text)
        {
            string escapedText = EscapeString(text);
            string message = string.Format("##teamcity[buildStatus status='{0}' text='{1}']", status, escapedText);
            Console.WriteLine(message);
            return message;
        }

        public static string ChangeBuildStatusToError(string text, string errorDetails)
        {
            string escapedText = EscapeString(text);
            string escapedErrorDetails = EscapeString(errorDetails);
            // The status is fixed to ERROR and errorDetails is added. A null text or null details
            // throws in EscapeString before anything is printed.
            string message = string.Format("##teamcity[buildStatus status='ERROR' text='{0}' errorDetails='{1}']", escapedText, escapedErrorDetails);
            Console.WriteLine(message);
            return message;
        }

        public static string FinishTest(string testName, float duration, string flowID)
        {
            string escapedTestName = EscapeString(testName);
            string escapedFlowID = EscapeString(flowID);
            // Arguments are placed by index, so flowId appears first in the message although it is
            // the second argument; duration uses the float's default formatting.
            string message = string.Format("##teamcity[testFinished flowId='{1}' name='{0}' duration='{2}']", escapedTestName, escapedFlowID, duration);
            Console.WriteLine(message);
            return message;
        }

        public static string FinishTestSuite(string suiteName, string flowID)
        {
            string escapedTestName = EscapeString(suiteName);
            string escapedFlowID = EscapeString(flowID);
            string message = string.Format("##teamcity[testSuiteFinished flowId='{1}' name='{0}']", escapedTestName, escapedFlowID);
            Console.WriteLine(message);
            return message;
        }

        public static string IgnoreTest(string testName, string ignoreComment, string flowID)
        {
            string escapedTestName = EscapeString(testName);
            string escapedIgnoreComment = EscapeString(ignoreComment);
            string escapedFlowID = EscapeString(flowID);
            // flowID is the third argument and fills {2}, ahead of name and message.
            string message = string.Format("##teamcity[testIgnored flowId='{2}' name='{0}' message='{1}']",
                escapedTestName, escapedIgnoreComment, escapedFlowID);
            Console.WriteLine(message);
            return message;
        }

        public static string MarkBuildProgress(string progress)
        {
            string escapedProgress = EscapeString(progress);
            // A progress message carries one unnamed value instead of named attributes.
            string message = string.Format("##teamcity[progressMessage '{0}']", escapedProgress);
            Console.WriteLine(message);
            return message;
        }

        public static string StartTest(string testName, string flowID)
        {
            string escapedTestName = EscapeString(testName);
            string escapedFlowID = EscapeString(flowID);
            string message = string.Format("##teamcity[testStarted flowId='{1}' name='{0}']", escapedTestName, escapedFlowID);
            Console.WriteLine(message);
            return message;
        }

        public static string StartTestSuite(string suiteName, string flowID)
        {
            string escapedTestName = EscapeString(suiteName);
            string escapedFlowID = EscapeString(flowID);
            string message = string.Format("##teamcity[testSuiteStarted flowId='{1}' name='{0}']", escapedTestName, escapedFlowID);
            Console.WriteLine(message);
            return message;
        }

        public static string WriteBuildLogMessage(TeamCityStatus status, string text)
        {
            string escapedText = EscapeString(text);
            // Unlike ChangeBuildStatus, this adds a line to the build log and leaves the build's
            // status alone.
            string message = String.Format("##teamcity[message status='{0}' text='{1}']", status, escapedText);
            Console.WriteLine(message);
            return message;
        }

        public static string WriteBuildLogErrorMessage(string text, string errorDetails)
        {
            string escapedText = EscapeString(text);
            string escapedErrorDetails = EscapeString(errorDetails);
            string message = String.Format("##teamcity[message status='ERROR' text='{0}' errorDetails='{1}']", escapedText, escapedErrorDetails);
            Console.WriteLine(message);
            return message;
        }


        public static string EscapeString(string stringToEscape)
        {
            // The bar must be doubled first, or the bars added by the later replacements would be
            // doubled too. Example: "it's [x]" becomes "it|'s |[x|]", and "a|b" becomes "a||b".
            // The last three replacements cover next line, line separator and paragraph separator.
            // A null argument throws NullReferenceException.
            stringToEscape = stringToEscape
                .Replace("|", "||")
                .Replace("'", "|'")
                .Replace("\n", "|n")
                .Replace("\r", "|r")
                .Replace("[", "|[")
                .Replace("]", "|]")
                .Replace("\x0085", "|x")
                .Replace("\x2028", "|l")
                .Replace("\x2029", "|p");
            return stringToEscape;
        }
    }
}
