/*
 * Serializable description of an outgoing email: recipient lists, subject, a body with an HTML
 * flag, and file attachments given by name, path and MIME type.
 */
using System;

namespace Dash.Data.Models
{
    [Serializable]
    public class Email
    {
        public string[] To { get; set; }
        public string[] Cc { get; set; }
        public string[] Bcc { get; set; }
        public string Subject { get; set; }
        public string Message { get; set; }
        public bool IsHtml { get; set; }
        /// <summary>
        /// Starts as an empty array, so loops over attachments need no null check unless a caller
        /// assigns null.
        /// </summary>
        public Attachment[] Attachments { get; set; } = new Attachment[0];

        [Serializable]
        public class Attachment
        {
            public string FileName { get; }
            public string FilePath { get; }

            public string MimeType { get; }

            public Attachment(string fileName, string filePath, string mimeType)
            {
                FileName = fileName;
                FilePath = filePath;
                MimeType = mimeType;
            }
        }
    }
}
