/*
 * Fills an HTML template, parsed as XML, by element id and can render the result to PDF. Add and
 * SetAttribute only record pending content and attribute values in dictionaries. GetAsHTML then
 * writes every recorded value, and after that every recorded attribute, into all elements whose id
 * matches, and returns the serialized markup. GetAsPDF hands that markup to the ExpertPdf
 * converter. Each GetAsHTML call changes the same document in place, so earlier writes stay after
 * Remove.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using ExpertPdf.HtmlToPdf;
using System.Drawing;

namespace Elsabex
{
    public class HtmlTemplateManager
    {
        Dictionary<string, string> dynamicValues = new Dictionary<string, string>();
        Dictionary<string, Dictionary<string, string>> dynamicAttributes = new Dictionary<string, Dictionary<string, string>>();
        XmlDocument htmlTemplate = new XmlDocument();

        public HtmlTemplateManager(String htmlTemplatePath)
        {
            // XmlDocument.Load throws on input that is not well-formed XML, so the template must
            // be written as XHTML.
            htmlTemplate.Load(htmlTemplatePath);
        }

        public HtmlTemplateManager(XmlDocument htmlTemplateDoc)
        {
            // Keeps the caller's document object rather than a copy, so GetAsHTML also changes the
            // document the caller holds.
            htmlTemplate = htmlTemplateDoc;
        }

        public void Add(String id, String value)
        {
            // A repeated id overwrites the earlier value, and the value is later parsed as XML
            // markup.
            dynamicValues[id] = value;
        }


        public void SetAttribute(String id, String attrName, String attrValue)
        {
            Dictionary<string, string> dicAttrs = null;
            dynamicAttributes.TryGetValue(id, out dicAttrs);
            if (dicAttrs == null)
            {
                dicAttrs = new Dictionary<string, string>();
                dynamicAttributes[id] = dicAttrs;
            }
            // Attributes are grouped per id; setting the same name twice keeps the last value.
            dicAttrs[attrName] = attrValue;
        }

        public void Remove(String id)
        {
            // Drops only pending content: attributes recorded for the id, and content already
            // written by an earlier GetAsHTML, remain.
            dynamicValues.Remove(id);
        }


        public String GetAsHTML()
        {
            foreach (String id in dynamicValues.Keys)
            {
                XmlNodeList nodeList = htmlTemplate.SelectNodes("//*[@id='" + id + "']");
                foreach (XmlNode node in nodeList)
                {
                    // InnerXml replaces all child nodes and throws if the value is not a
                    // well-formed fragment; an id that matches no element changes nothing.
                    node.InnerXml = dynamicValues[id];
                }
            }

            // Runs after the content pass, so elements that a value inserted with a matching id
            // also receive these attributes.
            foreach (String id in dynamicAttributes.Keys)
            {
                Dictionary<string, string> dicAttrs = null;
                dynamicAttributes.TryGetValue(id, out dicAttrs);

                foreach (string attrName in dicAttrs.Keys)
                {
                    XmlNodeList nodeList = htmlTemplate.SelectNodes("//*[@id='" + id + "']");
                    foreach (XmlNode node in nodeList)
                    {
                        XmlAttribute atr = htmlTemplate.CreateAttribute(attrName);
                        atr.Value = dicAttrs[attrName];
                        // SetNamedItem replaces an existing attribute of the same name instead of
                        // adding a second one.
                        node.Attributes.SetNamedItem(atr);
                    }
                }
            }
            return htmlTemplate.OuterXml;
        }

        public byte[] GetAsPDF(String baseURL)
        {
            PdfConverter pdfConverter = new PdfConverter();
            pdfConverter.LicenseKey = "YOUR-EXPERTPDF-LICENSE-KEY";
            pdfConverter.PdfDocumentOptions.PdfPageSize = PdfPageSize.A4;
            pdfConverter.PdfDocumentOptions.CustomPdfPageSize = new SizeF(576, 768);
            pdfConverter.PdfDocumentOptions.AutoSizePdfPage = true;
            pdfConverter.PdfDocumentOptions.FitWidth = true;
            pdfConverter.PdfDocumentOptions.GenerateSelectablePdf = true;
            pdfConverter.PageWidth = 768;
            pdfConverter.SamplingModeAuto = true;
            pdfConverter.SamplingEnabled = true;
            // With SinglePage false and no margins, header or footer, long content flows onto
            // further pages.
            pdfConverter.PdfDocumentOptions.SinglePage = false;
            pdfConverter.PdfDocumentOptions.TopMargin = 0;
            pdfConverter.PdfDocumentOptions.BottomMargin = 0;
            pdfConverter.PdfDocumentOptions.ShowFooter = false;
            pdfConverter.PdfDocumentOptions.ShowHeader = false;
            // baseURL is the base used to resolve relative links in the markup, such as images or
            // style sheets.
            return pdfConverter.GetPdfBytesFromHtmlString(GetAsHTML(), baseURL);
        }
    }
}
