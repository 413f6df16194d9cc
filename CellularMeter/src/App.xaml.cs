/*
 * Registers a process-wide handler for unhandled exceptions when the application object is built,
 * and that handler emails a crash report. The report body holds the exception message and stack
 * trace, followed by each static property of Environment as name and value. The subject carries
 * the local time and the user domain name.
 */
using System;
using System.Net.Mail;
using System.Net.Mime;
using System.Reflection;
using System.Text;
using System.Windows;

namespace CellularMeter
{
    public partial class App : Application
    {
        public App(): base()
        {
            ExceptionHandler();            
        }

        private static void ExceptionHandler()
        {
            AppDomain currentDomain = AppDomain.CurrentDomain;
            currentDomain.UnhandledException += new UnhandledExceptionEventHandler(current_UnhandledException);
        }

        private static void current_UnhandledException(object sender, UnhandledExceptionEventArgs args)
        {
                Exception e = (Exception)args.ExceptionObject;

                MailMessage mail = new MailMessage(new MailAddress("crash@cell.example", "Cell Meter", Encoding.UTF8), new MailAddress("reports@mail.example"));

                mail.Body = e.Message + "\r\n" + e.StackTrace;
                mail.Body += "\r\n\r\n";
                
                var ps = typeof(System.Environment).GetProperties();

                foreach (var p in ps)
                {
                    // StackTrace and NewLine are skipped; the exception's own stack trace is
                    // already at the top of the body.
                    if (p.Name != "StackTrace" && p.Name != "NewLine")
                        mail.Body += p.Name + ": " + p.GetValue(null, null) + "\r\n";
                }

                mail.Subject = "CrashDump at " + DateTime.Now.ToString() + " from " + Environment.UserDomainName;

                SmtpClient smtp = new SmtpClient("mail.example");

                // The report is sent synchronously, inside the exception handler.
                smtp.Send(mail);
        }
        
    }
}
