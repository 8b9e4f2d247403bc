// Stand-in for the mail to support (no mail server here): the message is appended to the outbox file soporte-outbox.txt.
using System;
using System.IO;

namespace MileLio.Common.Utils
{
    public static class MailUtils
    {
        public static void SendMailToSupport(string mensaje)
        {
            File.AppendAllText("soporte-outbox.txt", DateTime.Now.ToString("s") + " " + mensaje + Environment.NewLine);
        }
    }
}
