/*
 * Reformats an HTML fragment as indented XHTML text and returns the input unchanged if that fails.
 * Format hands a fragment reader to WriteFormatted, which copies every node into an in-memory
 * writer after a doctype and reads the buffer back as a string.
 */
using System;
using System.Windows.Forms;
using System.IO;
using System.Xml;
using System.DirectoryServices;
using System.Text;

public class XmlFormatter
{

    public static string Format(string html)
    {
        try
        {
            HtmlFragmentReader reader = new HtmlFragmentReader(html);
            string result = WriteFormatted(reader);
            reader.Close();
            reader = null;
            // A null result means WriteFormatted caught and logged an error, so the original
            // markup is returned instead.
            if (result == null)
            {
                result = html;
            }
            return result;
        }
        catch
        {
            return html;
        }
    }

    private static string WriteFormatted(HtmlFragmentReader reader)
    {
        try
        {
            MemoryStream stream = new MemoryStream();
            RawXmlTextWriter writer = new RawXmlTextWriter(stream, Encoding.Default);
            writer.Indentation = 2;
            writer.Namespaces = true;
            writer.Formatting = Formatting.Indented;
            writer.WriteDocType("html", "-//W3C//DTD XHTML 1.0 Transitional//EN", "http://www.w3.org/TR/xhtml1/DTD/xhtml1-transitional.dtd", null);
            // The first Read moves onto the first node, and WriteNode moves the reader past each
            // node it copies, so the loop ends at EOF.
            reader.Read();
            while (!reader.EOF)
            {
                writer.WriteNode(reader, true);
            }
            writer.Flush();
            // Writing left the position at the end of the stream, so without rewinding, ReadToEnd
            // would return an empty string.
            stream.Seek(0L, SeekOrigin.Begin);
            StreamReader streamReader = new StreamReader(stream, Encoding.Default);
            string text = streamReader.ReadToEnd();
            writer.Close();
            streamReader.Close();
            return text;
        }
        catch (Exception ex)
        {
            BuildContext.WriteLog(ex.ToString());
            return null;
        }
    }

}
