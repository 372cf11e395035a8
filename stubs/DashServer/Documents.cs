// Stand-in for the Dash backend: the files it hands out, made on the fly (invoice PDFs, phrase WAVs, PNG images, iCalendar feeds, HTML pages).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Text;
using Newtonsoft.Json.Linq;

namespace DashServer
{
    public static class Documents
    {
        public static byte[] InvoicePdf(UserAccount user, JObject invoice)
        {
            string currency = (string)invoice["currency"] ?? "USD";
            var lines = new List<string>
            {
                $"Traveler: {user.FullName} ({user.Email})",
                $"Company: {user.Client.Name} ({user.Client.Rollup})",
                $"Record locator: {(string)invoice["pnrLocator"]}",
                $"Route: {((string)invoice["cityList"] ?? string.Empty).Replace("-", " - ")}",
                $"Travel date: {Day((string)invoice["travelDate"])}   Issued: {Day((string)invoice["emailDate"])}",
                string.Empty
            };
            decimal total = 0;
            foreach (JObject line in invoice["lines"] as JArray ?? new JArray())
            {
                decimal amount = (decimal)line["amount"];
                total += amount;
                lines.Add($"{(string)line["description"],-50} {amount.ToString("N2", CultureInfo.InvariantCulture),12} {currency}");
            }

            lines.Add(string.Empty);
            lines.Add($"{"Total",-50} {total.ToString("N2", CultureInfo.InvariantCulture),12} {currency}");
            return Pdf($"Invoice {(string)invoice["pnrLocator"]}", lines);
        }

        private static string Day(string date) =>
            DateTimeOffset.TryParse(date, CultureInfo.InvariantCulture, DateTimeStyles.None, out var d)
                ? d.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture)
                : date;

        /// <summary>A one-page PDF with a title and lines of text in Courier.</summary>
        public static byte[] Pdf(string title, IEnumerable<string> lines)
        {
            var content = new StringBuilder();
            content.Append("BT /F1 18 Tf 56 760 Td (").Append(PdfText(title)).Append(") Tj ET\n");
            int y = 726;
            foreach (var line in lines.Take(50))
            {
                content.Append("BT /F2 10 Tf 56 ").Append(y).Append(" Td (").Append(PdfText(line)).Append(") Tj ET\n");
                y -= 14;
            }

            var latin1 = Encoding.Latin1;
            byte[] stream = latin1.GetBytes(content.ToString());
            var objects = new[]
            {
                "<< /Type /Catalog /Pages 2 0 R >>",
                "<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
                "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 612 792] /Resources << /Font << /F1 4 0 R /F2 5 0 R >> >> /Contents 6 0 R >>",
                "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica-Bold /Encoding /WinAnsiEncoding >>",
                "<< /Type /Font /Subtype /Type1 /BaseFont /Courier /Encoding /WinAnsiEncoding >>",
                null
            };

            using (var pdf = new MemoryStream())
            {
                void Write(string s)
                {
                    var bytes = latin1.GetBytes(s);
                    pdf.Write(bytes, 0, bytes.Length);
                }

                Write("%PDF-1.4\n");
                var offsets = new List<long>();
                for (int i = 0; i < objects.Length; i++)
                {
                    offsets.Add(pdf.Position);
                    if (objects[i] != null)
                    {
                        Write($"{i + 1} 0 obj\n{objects[i]}\nendobj\n");
                    }
                    else
                    {
                        Write($"{i + 1} 0 obj\n<< /Length {stream.Length} >>\nstream\n");
                        pdf.Write(stream, 0, stream.Length);
                        Write("\nendstream\nendobj\n");
                    }
                }

                long xref = pdf.Position;
                Write($"xref\n0 {objects.Length + 1}\n0000000000 65535 f \n");
                foreach (var offset in offsets)
                {
                    Write($"{offset:D10} 00000 n \n");
                }

                Write($"trailer\n<< /Size {objects.Length + 1} /Root 1 0 R >>\nstartxref\n{xref}\n%%EOF\n");
                return pdf.ToArray();
            }
        }

        private static string PdfText(string text)
        {
            var sb = new StringBuilder();
            foreach (char c in text ?? string.Empty)
            {
                if (c == '\\' || c == '(' || c == ')')
                {
                    sb.Append('\\').Append(c);
                }
                else
                {
                    sb.Append(c < 32 || c > 255 ? '?' : c);
                }
            }

            return sb.ToString();
        }

        private static int Hash(string text)
        {
            unchecked
            {
                int h = 17;
                foreach (char c in text ?? string.Empty)
                {
                    h = h * 31 + c;
                }

                return h & 0x7fffffff;
            }
        }

        /// <summary>A short mono 16-bit WAV: two tones whose pitch follows the name, so each phrase sounds different.</summary>
        public static byte[] Wav(string name)
        {
            const int rate = 8000;
            const int samples = rate * 8 / 10;
            int h = Hash(name);
            double first = 300 + h % 400, second = first * (1.2 + (h / 400 % 5) * 0.05);
            using (var ms = new MemoryStream())
            using (var w = new BinaryWriter(ms))
            {
                w.Write(Encoding.ASCII.GetBytes("RIFF"));
                w.Write(36 + samples * 2);
                w.Write(Encoding.ASCII.GetBytes("WAVEfmt "));
                w.Write(16);
                w.Write((short)1);
                w.Write((short)1);
                w.Write(rate);
                w.Write(rate * 2);
                w.Write((short)2);
                w.Write((short)16);
                w.Write(Encoding.ASCII.GetBytes("data"));
                w.Write(samples * 2);
                for (int i = 0; i < samples; i++)
                {
                    double t = (double)i / rate;
                    double f = i < samples / 2 ? first : second;
                    double envelope = Math.Min(1.0, Math.Min(i, samples - i) / (rate * 0.02));
                    w.Write((short)(Math.Sin(2 * Math.PI * f * t) * 9000 * envelope));
                }

                w.Flush();
                return ms.ToArray();
            }
        }

        /// <summary>A small solid PNG whose colour follows the name.</summary>
        public static byte[] Png(string name, int width = 96, int height = 48)
        {
            int h = Hash(name);
            byte r = (byte)(40 + h % 180), g = (byte)(40 + h / 180 % 180), b = (byte)(40 + h / 32400 % 180);
            var raw = new byte[height * (1 + width * 3)];
            for (int y = 0; y < height; y++)
            {
                int row = y * (1 + width * 3);
                for (int x = 0; x < width; x++)
                {
                    raw[row + 1 + x * 3] = r;
                    raw[row + 2 + x * 3] = g;
                    raw[row + 3 + x * 3] = b;
                }
            }

            byte[] compressed;
            using (var ms = new MemoryStream())
            {
                using (var z = new ZLibStream(ms, CompressionLevel.Optimal, true))
                {
                    z.Write(raw, 0, raw.Length);
                }

                compressed = ms.ToArray();
            }

            using (var png = new MemoryStream())
            {
                png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
                var header = new byte[13];
                BigEndian(header, 0, width);
                BigEndian(header, 4, height);
                header[8] = 8;
                header[9] = 2;
                Chunk(png, "IHDR", header);
                Chunk(png, "IDAT", compressed);
                Chunk(png, "IEND", new byte[0]);
                return png.ToArray();
            }
        }

        private static void BigEndian(byte[] buffer, int at, int value)
        {
            buffer[at] = (byte)(value >> 24);
            buffer[at + 1] = (byte)(value >> 16);
            buffer[at + 2] = (byte)(value >> 8);
            buffer[at + 3] = (byte)value;
        }

        private static void Chunk(Stream png, string type, byte[] data)
        {
            var length = new byte[4];
            BigEndian(length, 0, data.Length);
            png.Write(length, 0, 4);
            var typed = Encoding.ASCII.GetBytes(type).Concat(data).ToArray();
            png.Write(typed, 0, typed.Length);
            var crc = new byte[4];
            BigEndian(crc, 0, (int)Crc32(typed));
            png.Write(crc, 0, 4);
        }

        private static uint Crc32(byte[] data)
        {
            uint crc = 0xffffffff;
            foreach (byte d in data)
            {
                crc ^= d;
                for (int k = 0; k < 8; k++)
                {
                    crc = (crc & 1) != 0 ? 0xedb88320 ^ (crc >> 1) : crc >> 1;
                }
            }

            return crc ^ 0xffffffff;
        }

        /// <summary>The iCalendar feed of a calendar subscription: one event per segment of the user's trips.</summary>
        public static string Calendar(UserAccount user)
        {
            var sb = new StringBuilder();
            sb.Append("BEGIN:VCALENDAR\r\nVERSION:2.0\r\nPRODID:-//Dash stand-in//Trips//EN\r\n");
            sb.Append("X-WR-CALNAME:").Append(Ics(user.FullName + " trips")).Append("\r\n");
            foreach (var trip in user.Trips)
            {
                foreach (JObject segment in trip["segments"] as JArray ?? new JArray())
                {
                    if (!DateTimeOffset.TryParse((string)segment["start"]?["date"], CultureInfo.InvariantCulture, DateTimeStyles.None, out var start) ||
                        !DateTimeOffset.TryParse((string)segment["end"]?["date"], CultureInfo.InvariantCulture, DateTimeStyles.None, out var end))
                    {
                        continue;
                    }

                    sb.Append("BEGIN:VEVENT\r\n");
                    sb.Append("UID:").Append(Ics($"{TripRules.Id(trip)}-{(string)segment["segmentId"]}@dash")).Append("\r\n");
                    sb.Append("DTSTAMP:").Append(DateTimeOffset.UtcNow.ToString("yyyyMMdd'T'HHmmss'Z'", CultureInfo.InvariantCulture)).Append("\r\n");
                    sb.Append("DTSTART:").Append(start.UtcDateTime.ToString("yyyyMMdd'T'HHmmss'Z'", CultureInfo.InvariantCulture)).Append("\r\n");
                    sb.Append("DTEND:").Append(end.UtcDateTime.ToString("yyyyMMdd'T'HHmmss'Z'", CultureInfo.InvariantCulture)).Append("\r\n");
                    sb.Append("SUMMARY:").Append(Ics((string)segment["title"])).Append("\r\n");
                    sb.Append("DESCRIPTION:").Append(Ics((string)segment["description"])).Append("\r\n");
                    sb.Append("END:VEVENT\r\n");
                }
            }

            sb.Append("END:VCALENDAR\r\n");
            return sb.ToString();
        }

        private static string Ics(string text) =>
            (text ?? string.Empty).Replace("\\", "\\\\").Replace(";", "\\;").Replace(",", "\\,").Replace("\n", "\\n");

        public static string Html(string title, params string[] paragraphs) =>
            "<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>" + WebUtility.HtmlEncode(title) + "</title></head><body><h1>" +
            WebUtility.HtmlEncode(title) + "</h1>" + string.Concat(paragraphs.Select(p => "<p>" + WebUtility.HtmlEncode(p) + "</p>")) +
            "</body></html>";
    }
}
