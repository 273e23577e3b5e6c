/*
 * Checks the library helpers without a database or server: HtmlTemplateManager filling a template
 * by element id and rendering it to HTML and PDF, PDF.ReplaceHtmlWithData, and the wording
 * Time.GetTimeAgo picks for each span. The PDF test writes a file in the working directory and
 * reads it back with the pdftotext tool, which must be on the path.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Xml;
using Elsabex;
using Elsabex.PDF;
using Elsabex.Utility;
using Xunit;

namespace Tests
{
	public class LibraryTests
	{
		/// <summary>
		/// Two texts and one attribute are set by id, then Remove on "name" is expected to undo its
		/// Add, leaving the template's own text "Name".
		/// </summary>
		static HtmlTemplateManager Filled()
		{
			XmlDocument doc = new XmlDocument();
			doc.LoadXml("<html><body><h1 id='title'>Title</h1><p id='name'>Name</p><a id='link' href='#'>link</a></body></html>");
			HtmlTemplateManager manager = new HtmlTemplateManager(doc);
			manager.Add("title", "Report");
			manager.Add("name", "Ann Lee");
			manager.SetAttribute("link", "href", "http://example.com/r");
			manager.Remove("name");
			return manager;
		}

		[Fact]
		public void HtmlTemplateManagerFillsValuesAndAttributesById()
		{
			string html = Filled().GetAsHTML();
			// Attributes come back double-quoted although the template was loaded with single
			// quotes, because XmlDocument writes them that way.
			Assert.Contains("<h1 id=\"title\">Report</h1>", html);
			Assert.Contains("<p id=\"name\">Name</p>", html);
			Assert.Contains("<a id=\"link\" href=\"http://example.com/r\">", html);
		}

		[Fact]
		public void GetAsPdfCarriesTheFilledText()
		{
			File.WriteAllBytes("filled.pdf", Filled().GetAsPDF(""));
			Process pdftotext = Process.Start(new ProcessStartInfo("pdftotext", "filled.pdf -") { RedirectStandardOutput = true, UseShellExecute = false });
			// Each element's text is expected on its own line, in document order, with the removed
			// value absent.
			Assert.Equal("Report\nName\nlink", pdftotext.StandardOutput.ReadToEnd().Trim());
		}

		[Fact]
		public void ReplaceHtmlWithDataSetsTheDecodedTextOfEachElementWithTheId()
		{
			XmlDocument doc = new XmlDocument();
			doc.LoadXml("<div><span id='n'>a</span><b id='n'>b</b></div>");
			// The value is decoded once before it is set, so "&amp;" becomes "&" in the text and
			// OuterXml escapes it again; both elements sharing id n are filled.
			PDF.ReplaceHtmlWithData(doc, "n", "Tom &amp; Jerry");
			Assert.Equal("<div><span id=\"n\">Tom &amp; Jerry</span><b id=\"n\">Tom &amp; Jerry</b></div>", doc.OuterXml);
		}

		[Fact]
		public void GetTimeAgoNamesEachRange()
		{
			// Worked spans: 3600 seconds gives "an hour ago" but 6000 gives "one hour ago", 30
			// hours gives "yesterday", 100 days "3 months ago" and 800 days "2 years ago".
			Func<double, string> ago = seconds => Time.GetTimeAgo(DateTime.Now.AddSeconds(-seconds));
			Assert.Equal("one second ago", ago(1));
			Assert.Equal("30 seconds ago", ago(30));
			Assert.Equal("a minute ago", ago(90));
			Assert.Equal("10 minutes ago", ago(600));
			Assert.Equal("an hour ago", ago(3600));
			Assert.Equal("one hour ago", ago(6000));
			Assert.Equal("3 hours ago", ago(3 * 3600));
			Assert.Equal("yesterday", ago(30 * 3600));
			Assert.Equal("5 days ago", ago(5 * 86400));
			Assert.Equal("one month ago", ago(40 * 86400));
			Assert.Equal("3 months ago", ago(100 * 86400));
			Assert.Equal("one year ago", ago(400 * 86400));
			Assert.Equal("2 years ago", ago(800 * 86400));
		}
	}
}
