// Stand-in for the commercial ExpertPdf HTML-to-PDF renderer, which no registry serves: it holds the
// settings that HtmlTemplateManager makes and writes the text of the HTML, without its tags, on one A4 page.
using System.Drawing;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;

namespace ExpertPdf.HtmlToPdf
{
	public enum PdfPageSize { A4 }

	public class PdfDocumentOptions
	{
		public PdfPageSize PdfPageSize;
		public SizeF CustomPdfPageSize;
		public bool AutoSizePdfPage, FitWidth, GenerateSelectablePdf, SinglePage, ShowFooter, ShowHeader;
		public float TopMargin, BottomMargin;
	}

	public class PdfConverter
	{
		public string LicenseKey;
		public PdfDocumentOptions PdfDocumentOptions = new PdfDocumentOptions();
		public int PageWidth;
		public bool SamplingModeAuto, SamplingEnabled;

		/// <summary>
		/// The baseURL argument and every option set on the converter are ignored here, unlike
		/// ExpertPdf, which resolves relative links against baseURL and lays pages out by these
		/// settings.
		/// </summary>
		public byte[] GetPdfBytesFromHtmlString(string html, string baseURL)
		{
			StringBuilder text = new StringBuilder("BT /F1 12 Tf 14 TL 40 800 Td");
			foreach (string line in HttpUtility.HtmlDecode(Regex.Replace(html, "<[^>]*>", "\n")).Split('\n'))
				if (line.Trim().Length > 0)
					text.Append(" (" + Regex.Replace(line.Trim(), @"[\\()]", @"\$0") + ") '");
			text.Append(" ET");
			string[] objects = {
				"<< /Type /Catalog /Pages 2 0 R >>",
				"<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
				"<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Resources << /Font << /F1 4 0 R >> >> /Contents 5 0 R >>",
				"<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica /Encoding /WinAnsiEncoding >>",
				"<< /Length " + text.Length + " >>\nstream\n" + text + "\nendstream" };
			StringBuilder pdf = new StringBuilder("%PDF-1.4\n");
			StringBuilder xref = new StringBuilder("xref\n0 6\n0000000000 65535 f \n");
			for (int i = 0; i < objects.Length; i++)
			{
				xref.Append(pdf.Length.ToString("D10") + " 00000 n \n");
				pdf.Append((i + 1) + " 0 obj\n" + objects[i] + "\nendobj\n");
			}
			pdf.Append(xref + "trailer\n<< /Size 6 /Root 1 0 R >>\nstartxref\n" + pdf.Length + "\n%%EOF\n");
			return Encoding.GetEncoding(1252).GetBytes(pdf.ToString());
		}
	}
}
