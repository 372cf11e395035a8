using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Xamarin.Forms;

namespace Dash.Forms.CustomRenderers
{
	/// <summary>
	/// Label whose Text may hold HTML. GetFormattedHtml builds the string a renderer displays,
	/// applying the options below.
	/// </summary>
	public class HtmlLabel : Xamarin.Forms.Label
	{
		private static readonly RegexOptions _htmlRegexOptions = RegexOptions.IgnoreCase | RegexOptions.Singleline;
		private static readonly Regex _styleRegex = new Regex(@"\sstyle\s*=\s*""([^""]*?)""", _htmlRegexOptions);
		private static readonly Regex _classRegex = new Regex(@"\sclass\s*=\s*""([^""]*?)""", _htmlRegexOptions);
		private static readonly Regex _multipleBreaksRegex = new Regex(@"(?:<\s*br\s*?\/?>\s*){2,}", _htmlRegexOptions);
		private static readonly Regex _emptyLineRegex = new Regex(@"(?:<p[^>]*?>)(?:<\s*span[^>]*?>)*?(?:&nbsp;)*?(?:</\s*span\s*>)*?(?:</p>)", _htmlRegexOptions);
		/// <summary>
		/// Text counts as HTML if it has a same-name open/close pair, a self-closed tag, or a void
		/// element such as br or img.
		/// </summary>
		private static readonly Regex _isHtmlRegex = new Regex(@"<\s*([A-z]+)[^>]*>.*?<\/\s*\1\s*>|<\s*[^\/>]+\s*\/>|<\s*(?:area|base|br|col|command|embed|hr|img|input|keygen|link|meta|param|source|track|wbr)\s*>", _htmlRegexOptions);

		/// <summary>
		/// Approximately maximum number of characters to display.
		/// </summary>
		public uint? ApproximateMaxLength { get; set; }

		/// <summary>
		/// Set true to override all dafult styling in favor of attributes
		/// with in the Html source.
		/// </summary>
		public bool OverrideStyling { get; set; }

		/// <summary>
		/// List of HTML tags to removed from the rendered output if any are present.
		/// </summary>
		public IEnumerable<string> HtmlTagsToRemove { get; set; }

		/// <summary>
		/// Set true to remove all whitespace entities present in the HTML.
		/// </summary>
		public bool RemoveWhitespace { get; set; }

		/// <summary>
		/// Set true to remove empty lines inside the HTML, those with other then <p></p>
		/// </summary>
		public bool RemoveEmptyLines { get; set; }

		/// <summary>
		/// Determines whether the label is selectable when targeting iOS.
		/// </summary>
		public bool Selectable { get; set; }

		/// <summary>
		/// Step order matters. Tags and entities are removed before the length check so it measures
		/// cleaned text. The styling div is wrapped last so it is never trimmed or counted.
		/// Non-HTML text takes the plain-text path.
		/// </summary>
		public string GetFormattedHtml(string defaultFontName = "")
		{
			// Only Environment.NewLine sequences are dropped; null Text becomes empty.
			string text = Text?.Replace(Environment.NewLine, string.Empty)?.Trim() ?? string.Empty;
			if (!_isHtmlRegex.IsMatch(text))
			{
				return GetFormattedText(text, defaultFontName);
			}

			if (HtmlTagsToRemove?.Any() == true)
			{
				foreach (string tagToRemove in HtmlTagsToRemove)
				{
					// Do not touch a "b" tag, we would remove in a "</b>" as well (and "href"?..)
					string pattern = @"</?" + tagToRemove + "[^>]*?>";
					text = new Regex(pattern, RegexOptions.IgnoreCase).Replace(text, string.Empty);
				}
			}

			if (RemoveWhitespace)
			{
				text = RemoveWhitespaceEntities(text);
			}

			if (RemoveEmptyLines)
			{
				text = _multipleBreaksRegex.Replace(text, string.Empty);
				text = _emptyLineRegex.Replace(text, string.Empty);
			}

			if (ApproximateMaxLength != null)
			{
				// This length includes tag markup, while TrimHtml counts only text between tags.
				if (text.Length > ApproximateMaxLength)
				{
					text = TrimHtml(text, ApproximateMaxLength.Value);
				}
			}

			if (OverrideStyling)
			{
				text = OverrideStyles(defaultFontName, text);
			}

			return text;
		}

		/// <summary>
		/// Walks the tags, counting text outside them and stacking tags still open. Once the count
		/// passes approximateLength it cuts there, appends "..." and closes the open tags innermost
		/// first.
		/// </summary>
		public static string TrimHtml(string content, uint approximateLength)
		{
			int start = 0;
			int length = 0;

			// A sentinel self-closed tag, so text after the last real tag is still followed by a
			// '<' and gets counted.
			content += "<end />";

			string lastTag;

			Stack<string> tagStack = new Stack<string>();

			while (true)
			{
				int index = content.IndexOf('<', start);

				if (index > start)
				{
					// start sits on the previous '>', so the text between is index - start - 1;
					// e.g. '>' at 1 and '<' at 5 counts 3.
					length += index - start - 1;
					start = index;
				}

				if (length > approximateLength || index == -1)
				{
					break;
				}

				index = content.IndexOf('>', index);
				lastTag = content.Substring(start + 1, index - start - 1);

				if (lastTag.StartsWith("/"))
				{
					lastTag = lastTag.Substring(1).Trim();
					
					// Pops until an entry starts with the closing name, discarding unclosed inner
					// tags too. Entries keep their attributes, hence StartsWith.
					for (var openTag = string.Empty; tagStack.Count > 0 && !openTag.StartsWith(lastTag, StringComparison.OrdinalIgnoreCase); openTag = tagStack.Pop())
					{
						// NOP
					}
				}
				else if (!lastTag.EndsWith("/"))  // Ignore self-closed tags
				{
					tagStack.Push(lastTag.Trim());
				}

				start = index;
			}

			// Trim text smartly
			if (length >= approximateLength)
			{
				// Moves the cut forward to the next space, punctuation or tag start, to avoid
				// splitting a word where possible.
				int contentStart = content.IndexOfAny(new char[] { ' ', '.', '!', '<', ';', ',', '\n' }, start + 1);
				contentStart = contentStart > start ? contentStart : start;

				// E.g. length 105, limit 100, break 3 chars ahead: 5 - 3 = 2, so start becomes
				// contentStart - 2.
				int extraChars = length - (int) approximateLength; // number of extra chars from the desired length
				int charsToRemove = (contentStart - start); // length to the next whitespace or puctuation
				int lengthToRemove = extraChars - charsToRemove;

				start = contentStart - lengthToRemove;
			}

			if (tagStack.Count == 0) 
			{
				// The adjustment above can make start negative.
				int index = start + 1;
				if (index < 0)
				{
					index = 0;
				}

				return content.Substring(0, index).TrimEnd() + "...";
			}
			else
			{
				var trimmedContent = new StringBuilder(content.Substring(0, start + 1));
				trimmedContent.Append("...");

				// Close extra tags
				for (int i = 0, cnt = tagStack.Count; i < cnt; i++)
				{
					lastTag = tagStack.Pop();

					// br can be pushed when written without a slash but never takes a closing tag.
					if (!string.Equals("br", lastTag, StringComparison.OrdinalIgnoreCase))
					{
						trimmedContent.Append("</" + lastTag + ">");
					}
				}

				return trimmedContent.ToString();
			}
		}

		/// <summary>
		/// Cuts at the first break character at or after the limit, so the result may run past it.
		/// E.g. limit 10 on "Hello wonderful world" gives "Hello wonderful...". With no break it
		/// cuts exactly at the limit.
		/// </summary>
		private string GetFormattedText(string text, string defaultFontName = "")
		{
			if (RemoveWhitespace)
			{
				text = RemoveWhitespaceEntities(text);
			}

			// Uses >=, so text exactly at the limit still gets "..." appended.
			if (ApproximateMaxLength != null && text.Length >= ApproximateMaxLength)
			{
				var idx = text.IndexOfAny(new char[] { ' ', '.', '!', '<', ';', ',', '\n' }, (int)ApproximateMaxLength);
				if (idx < 0)
				{
					idx = (int)ApproximateMaxLength;
				}

				text = text.Substring(0, idx) + "...";
			}

			if (OverrideStyling)
			{
				text = OverrideStyles(defaultFontName, text);
			}

			return text;
		}

		/// <summary>
		/// Only these four entities are removed; literal non-breaking space characters stay.
		/// </summary>
		private static string RemoveWhitespaceEntities(string text)
		{
			text = text.Replace("&nbsp;", string.Empty)
						.Replace("&#160;", string.Empty)
						.Replace("&emsp;", string.Empty)
						.Replace("&ensp;", string.Empty);
			return text;
		}

		private string OverrideStyles(string defaultFontName, string text)
		{
			// FontFamily takes precedence over the passed default.
			string tabControlFontName = !string.IsNullOrWhiteSpace(FontFamily) ? FontFamily : defaultFontName;

			// Create hex color string
			var r = (int)(TextColor.R * 255);
			var g = (int)(TextColor.G * 255);
			var b = (int)(TextColor.B * 255);
			var htmlColor = string.Format("#{0:X2}{1:X2}{2:X2}", r, g, b);

			// Override any style/class settings
			text = _styleRegex.Replace(text, string.Empty);
			text = _classRegex.Replace(text, string.Empty);
			text = "<div style=\"font-family: '" + tabControlFontName + "'; color: " + htmlColor + "; font-size: " + FontSize.ToString() + "\">" + text + "</div>";
			return text;
		}
	}
}
