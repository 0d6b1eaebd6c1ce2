/*
 * Collects crash details into a CrashInformation, posts a short form of them to a web endpoint,
 * optionally shows them to the user, and then emails a full report. Both public entry points go
 * through Build, which captures the product log, the formatted exception and a reporting cutoff
 * twelve months after the release date. SilentCrashReport then tags the log and turns off the
 * dialog. The private HandleCrash runs posting, display and mailing in that order. Each of those
 * steps swallows its own exceptions, so a failure in one does not stop the next. The three public
 * delegates can be reassigned to change how messages are shown and how system details are
 * gathered.
 */
using System;
using System.Linq;
using System.IO;
using System.Net.Mail;
using System.Net;
using System.Diagnostics;
using IXRARIX.Core.Licensing;
using System.Collections.Specialized;

namespace IXRARIX.Core.Utility
{
    public static class CrashHandler
    {
        /// <summary>
        /// Receives the full Diagnostics text whenever a message is to be shown. The default only
        /// calls CheckCondition, whose body in Debugging is empty, so nothing is displayed until
        /// this is reassigned.
        /// </summary>
        public static Action<string> ShowErrorMessage = (diagnostics) => Debugging.CheckCondition(false);

        /// <summary>
        /// Set during type initialisation of CrashHandler, so the running time in Diagnostics is
        /// measured from then, which may be later than process start.
        /// </summary>
        static readonly DateTime StartTime = DateTime.Now;
        /// <summary>
        /// These supply the text under SYSTEM INFO and the opening text of Diagnostics. The
        /// defaults return the fixed strings shown.
        /// </summary>
        public static Func<string> GetSystemInfo = () => { Debugging.CheckCondition(false); return "A Computer"; };
        public static Func<string> GetOSFriendlyName = () => { Debugging.CheckCondition(false); return "Windows"; };

        /// <summary>
        /// This function needs to be called, rather than the normal c# try/catch.
        /// Typically this is used within the UI, to catch bugs at the appropriate time.
        /// </summary>
        public static void HandleCrash(Exception e, string projectFilePath)
        {
            // Builds the report with DisplayMessage true, so the user sees the diagnostics before
            // the mail is sent.
            HandleCrash(Build(e, projectFilePath));
        }

        /// <summary>
        /// Call when an exception has been caught but you don't want IXRARIX to crash.
        /// This will cause the Crash Reporter to pop up and report the crash, but the
        /// program will not close or display a message to the user.
        /// </summary>
        public static void SilentCrashReport(string location, Exception e)
        {
            // A null project path means SendReport adds no attachment.
            var info = Build(e, null);
            // The inner call adds the location line first and the outer call adds the marker.
            // SendReport looks for "Silent Crash" in the log to put "Silent " before the subject.
            // A null location is reported with the fixed fallback text.
            info.ProductLog = StringHelpers.PrependLine(StringHelpers.PrependLine(info.ProductLog, "Location: " + (location ?? "Location was not specified.")), "Silent Crash Report");
            // This suppresses only the dialog; posting and mailing still run.
            info.DisplayMessage = false;
            HandleCrash(info);
        }

        public static bool HandleCrashes()
        {
            // Returns true only when no debugger is attached to the process.
            return !Debugger.IsAttached;
        }

        [System.Security.SecurityCritical]  // satisfy rules on use of CrashHandler
        static void HandleCrash(CrashInformation crashInfo)
        {
            // put this up here in addition to (potentially) in the SendReport, in case the 
            // user happens to abort the program while the send is processing
            PostCrashToIXRARIXCustomer(crashInfo);

            // Display runs before SendReport, so the mail goes out only after ShowErrorMessage
            // returns.
            if (crashInfo.DisplayMessage)
            {
                DisplayMessage(crashInfo);
            }

            SendReport(crashInfo);
        }

        static void DisplayMessage(CrashInformation crashInfo)
        {
            try
            {
                // Any exception from building or showing the text is dropped, so the report can
                // still be mailed.
                ShowErrorMessage(Diagnostics(crashInfo));
            }
            catch // There are cases where displaying the message causes another exception
            {
            }
        }

        /// <summary>
        /// Does a case-sensitive substring search of the stack text for known graphics failure
        /// markers; a null stack yields false.
        /// </summary>
        static bool IsGraphics(string stack)
        {
            if(stack == null)
            {
                return false;
            }

            var graphicTraces = MoreLinq.Enumerate(new[]
            {
                    "DXEngineException",
                    "UCEERR_RENDERTHREADFAILURE",
                    "DXGI_ERROR_DEVICE_REMOVED"
                });
            return graphicTraces.Any(graphics => stack.Contains(graphics));
        }

        static void SendReport(CrashInformation crashInfo)
        {
            try
            {
                // Reports stop once today is past the cutoff set in Build, and on the cutoff day
                // itself a report is still sent. For a release on day D, the last report goes out
                // on day D twelve months later.
                if (DateTime.Today > crashInfo.StopReportingDate)
                {
                    return;
                }

                // Any failure from here on, such as an invalid address or an unreachable server,
                // ends the method silently through the empty catch.
                var client = new SmtpClient("mail.vendor.example")
                {
                    Credentials = new NetworkCredential("<smtp-user>", "<smtp-password>"),
                    EnableSsl = true
                };

                var from = new MailAddress("crash-report2@vendor.example");

                MailAddress to;
                if (!string.IsNullOrEmpty(LicenseeInformation.Email))
                {
                    to = new MailAddress(LicenseeInformation.Email);
                }
                else
                {
                    to = new MailAddress("crash-report2@vendor.example");
                }

                MailMessage message = new MailMessage(to, from);
                // ProductLog must be non-null here. Otherwise Contains throws, the catch swallows
                // the exception, and no mail is sent.
                var silent = crashInfo.ProductLog.Contains("Silent Crash") ? "Silent " : "";
                message.Subject = silent + "Crash: " + Product.Information.ProductBuild + ", " + LicenseeInformation.Company + ", " + LicenseeInformation.Engineer;

                // The project file is attached only when a path was given and the file still
                // exists at send time.
                if ((crashInfo.ProjectFilePath != null) && File.Exists(crashInfo.ProjectFilePath))
                {
                    Attachment data = new Attachment(crashInfo.ProjectFilePath);
                    message.Attachments.Add(data);
                }

                message.Body = Diagnostics(crashInfo);
                client.Send(message);

                message.Dispose();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Builds the plain-text report used both for the dialog and for the mail body. It
        /// contains, in order, the OS name, optional graphics advice, running time, licence
        /// details, the stack, the product log and system info.
        /// </summary>
        static string Diagnostics(CrashInformation crashInfo)
        {
            string abstract_ = GetOSFriendlyName();
            // Graphics advice is added only when the stack text contains one of the markers
            // checked in IsGraphics.
            if (IsGraphics(crashInfo?.CallStack))
            {
                abstract_ += "The crash appears to be related to graphics. ";
                abstract_ += "Please make sure your graphic card's driver is up-to-date. ";
                abstract_ += "You might also try changing graphic preference settings (Preferences | Graphics). ";
                abstract_ += "Graphic Card Settings and reducing Print Resolution are good places to start.";
                abstract_ += Environment.NewLine;
            }

            var runTime = DateTime.Now - StartTime;
            // The g format prints a TimeSpan compactly; for example, 90 minutes appears as
            // 1:30:00.
            abstract_ += string.Format("\nRunning Time: {0:g}", runTime);

            abstract_ += "\n\nLicensee Company: " + LicenseeInformation.Company;
            // The licence ID is shown only when it is positive.
            if (LicenseeInformation.LicenseID > 0)
                abstract_ += string.Format(", License ID #{0}", LicenseeInformation.LicenseID);
            abstract_ += "\nLicense Type: " + LicenseeInformation.License.GetNiceName() + "\n";

            if (!string.IsNullOrEmpty(crashInfo.CallStack))
            {
                abstract_ += "\n\nSTACK TRACE:\n";
                var callstack_end_index = crashInfo.CallStack.Length;
                // Caps the stack text at 10,000 characters, so a 25,000-character trace keeps only
                // its first 10,000.
                if(callstack_end_index > 10000)
                {
                    callstack_end_index = 10000;
                }
                abstract_ += crashInfo.CallStack.Substring(0, callstack_end_index);
            }

            if (!string.IsNullOrEmpty(crashInfo.ProductLog))
            {
                abstract_ += "\n\nPRODUCT LOG:\n";
                abstract_ += crashInfo.ProductLog;
            }

            abstract_ += "\n\nSYSTEM INFO:\n";
            abstract_ += GetSystemInfo();
            return abstract_;
        }

        /// <summary>
        /// Sends a form-encoded POST with the product ID, build, customer and the stack shortened
        /// by Truncate(1023). It runs only when there is stack text and ignores any failure.
        /// </summary>
        static void PostCrashToIXRARIXCustomer(CrashInformation crashInfo)
        {
            try
            {
                if (!string.IsNullOrEmpty(crashInfo.CallStack))
                {
                    var productID = Product.Information.IXRARIXCustomerProductID;
                    var callstack = crashInfo.CallStack.Truncate(1023);
                    var postUrl = @"https://www.vendorportal.example/marketing/postcrashinfo";
                    var postParameters = new NameValueCollection();
                    postParameters.Add("product", string.Format("{0}", productID));
                    postParameters.Add("build", Product.Information.BuildNumber ?? "");
                    postParameters.Add("customer", LicenseeInformation.Company + " " + LicenseeInformation.Engineer);
                    postParameters.Add("stack", callstack ?? "");

                    using (var client = new WebClient())
                    {
                        client.UploadValues(postUrl, "POST", postParameters);
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Gathers everything a report needs at the moment of the crash. The formatted exception
        /// text becomes CallStack, and DisplayMessage starts as true.
        /// </summary>
        static CrashInformation Build(Exception e, string projectFilePath)
        {
            var productLog = Log.GetLog();
            var exception = PrintException(e);
            var displayMessage = true;
            var stopReporting = Product.Information.ReleaseDate.AddMonths(12); // 12 just happens to be our current release cadence, if that changes, so should this

            return new CrashInformation(
                productLog,
                projectFilePath,
                exception,
                displayMessage,
                stopReporting);
        }

        /// <summary>
        /// Formats the exception as CRLF-separated lines: type, message, the first inner
        /// exception's message and the stack trace, dropping any that are null. An exception that
        /// was never thrown has a null StackTrace, and if it has no inner exception it yields just
        /// the Type and Message lines.
        /// </summary>
        static string PrintException(Exception e)
        {
            return (e == null) ? "Null Exception"
                : MoreLinq.Enumerate(new[] {
                    "Type: "          + e.GetType().ToString(),
                    "Message: "       + e.Message,
                    e.InnerException?.Message,
                    e.StackTrace
                })
                .Where(msg => msg != null)
                .Map(blocks => string.Join("\r\n", blocks))
                ;
        }
    }
}
