/*
 * Small static helpers that the add-in's business code calls around host documents. Host kinds are
 * tested by ApplicationTypes value, so each test covers both versions of one host or all three
 * hosts of one version. The add-in's metadata lives in a document's custom XML parts: parts are
 * picked by their root element's local name matching the LabArchives class name, and the first one
 * found is read with XmlSerializer, the same serializer that Write uses to produce it. Errors go
 * to the trace log and, on request, to a message box as well.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using System.Xml.Linq;
using System.Xml.Serialization;
using LabArchivesAPI.Domain.Enums;
using LabArchivesAPI.Domain.Office;
using LabArchivesAPI.Domain.Xml;
using WelveVio.Properties;

namespace LabArchivesAPI.Helpers
{
    public static class CheckingHelper
    {
        /// <summary>
        /// True for the three 2007 members only; None and every 2010 member give false.
        /// </summary>
        public static bool Is2007(ApplicationTypes type)
        {
            return type == ApplicationTypes.Word2007 || type == ApplicationTypes.Exel2007 || type == ApplicationTypes.PowerPoint2007;
        }

        public static bool Is2010(ApplicationTypes type)
        {
            return type == ApplicationTypes.Word2010 || type == ApplicationTypes.Excel2010 || type == ApplicationTypes.PowerPoint2010;
        }

        public static bool IsWord(ApplicationTypes type)
        {
            return type == ApplicationTypes.Word2007 || type == ApplicationTypes.Word2010;
        }

        public static bool IsExcel(ApplicationTypes type)
        {
            // Exel2007 is the enum member's own spelling; both Excel versions count.
            return type == ApplicationTypes.Exel2007 || type == ApplicationTypes.Excel2010;
        }

        public static bool IsPowerPoint(ApplicationTypes type)
        {
            return type == ApplicationTypes.PowerPoint2007 || type == ApplicationTypes.PowerPoint2010;
        }

        public static bool IsNull(object value)
        {
            // ReferenceEquals bypasses any == overload, so a type that overloads equality cannot
            // change the answer.
            return ReferenceEquals(value, null);
        }

        public static bool IsNotNull(object value)
        {
            return !IsNull(value);
        }

        public static bool IsNullDynamic(dynamic value)
        {
            // Unlike IsNull, == here is resolved at run time against the dynamic value's own type,
            // so that type's equality with null decides the result.
            return value == null;
        }

        public static bool IsNotNullOrEmpty(string value)
        {
            return !string.IsNullOrEmpty(value);
        }

        public static bool Islogged(LA_AppContext appContext)
        {
            // Logged in means only that UserInfo is set; nothing here checks it with the server.
            // appContext itself must not be null.
            return IsNotNull(appContext.UserInfo);
        }

        public static bool IsReadOnly(Entry entry)
        {
            return entry.ReadOnly;
        }

        public static bool Equals(Entry entry, string eId)
        {
            // Ordinal comparison; a null entry gives false, and a null EId matches only a null
            // eId.
            return IsNotNull(entry) && string.Equals(entry.EId, eId);
        }
    }

    public class LogHelper
    {
        /// <summary>
        /// One shared instance; WriteError keeps no state, so every caller can use it.
        /// </summary>
        public static readonly LogHelper CurrentLog = new LogHelper();

        /// <summary>
        /// Writes the error to the trace log; showMessage also tells the user.
        /// </summary>
        public void WriteError(Exception exp, bool showMessage)
        {
            Trace.TraceError(exp.ToString());
            if (showMessage)
            {
                // Only the exception's Message is shown; the full text with stack trace went to
                // the trace log just above.
                DialogHelper.ShowInfoMessage(exp.Message, Resources.ApplicationName);
            }
        }
    }

    public static class XmlHelper
    {
        public static LabArchives GetLabArchives(dynamic doc)
        {
            dynamic[] parts = GetLabArchivesParts(doc);
            // With no matching part this returns null instead of throwing; otherwise only the
            // first part is read. The cast picks the string overload of Read for the dynamic XML
            // property.
            return parts.Length == 0 ? null : Read<LabArchives>((string)parts[0].XML);
        }

        /// <summary>
        /// The document's custom XML parts that hold the add-in's metadata.
        /// </summary>
        public static dynamic[] GetLabArchivesParts(dynamic doc)
        {
            var parts = new List<dynamic>();
            foreach (var part in doc.CustomXMLParts)
            {
                // Each part's XML is parsed whole, so a part that is not well-formed throws and
                // ends the search. Only the local name is compared, so a root such as <LabArchives
                // xmlns="x"> still matches.
                if (XElement.Parse(part.XML).Name.LocalName == typeof(LabArchives).Name)
                {
                    parts.Add(part);
                }
            }

            return parts.ToArray();
        }

        public static string Write<T>(T value)
        {
            var writer = new StringWriter();
            // A StringWriter reports UTF-16, so the XML declaration written here says
            // encoding="utf-16".
            new XmlSerializer(typeof(T)).Serialize(writer, value);
            return writer.ToString();
        }

        private static T Read<T>(string xml)
        {
            return (T)new XmlSerializer(typeof(T)).Deserialize(new StringReader(xml));
        }
    }

    public static class ConfigHelper
    {
        /// <summary>
        /// The folder that downloaded and uploaded documents are kept in, with a trailing separator.
        /// </summary>
        public static string TempDocumentsPath
        {
            // Example: with a temp path of C:\Temp\ this gives C:\Temp\NotebookDocuments\; the
            // folder is not created here.
            get { return Path.Combine(Path.GetTempPath(), "NotebookDocuments") + Path.DirectorySeparatorChar; }
        }

        /// <summary>
        /// The server address that the log-in dialog offers, from the NOTEBOOK_SERVER setting.
        /// </summary>
        public static string ServerAddress
        {
            // An unset variable gives an empty string, never null, so the log-in field starts
            // blank.
            get { return Environment.GetEnvironmentVariable("NOTEBOOK_SERVER") ?? string.Empty; }
        }
    }

    public static class DialogHelper
    {
        public static void ShowInfoMessage(string text, string caption)
        {
            MessageBox.Show(text, caption, MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        /// <summary>
        /// The path in the form the host opens it: full and rooted.
        /// </summary>
        public static string OfficePath(string path, ApplicationTypes type)
        {
            // Relative paths resolve against the process's current directory; the type argument
            // does not enter the result.
            return Path.GetFullPath(path);
        }
    }
}
