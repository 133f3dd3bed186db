/*
 * Each call builds its own WebClient, sets a Basic Authorization header from the login and
 * password encoded as UTF-8 then Base64, and resolves the relative path against the user's server
 * address. Calls without a body go out as GET through DownloadData; calls with a body use the
 * given method through UploadData. Entry lists and new entries come back as XML that XmlSerializer
 * turns into Entry objects.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Xml.Serialization;
using LabArchivesAPI.Domain.Office;
using LabArchivesAPI.Domain.Xml;

namespace LabArchivesAPI
{
    /// <summary>
    /// The notebook service's calls over HTTP at the user's server address, with the user's login
    /// and password on each call; failures come back as WebException.
    /// </summary>
    public static class ServiceClient
    {
        public static void Login(UserInfo user)
        {
            Send(user, "GET", "login", null);
        }

        public static List<Entry> GetEntries(UserInfo user)
        {
            // The response root must be ArrayOfEntry, the name XmlSerializer expects for
            // List<Entry>.
            return Read<List<Entry>>(Send(user, "GET", "entries", null));
        }

        public static byte[] Download(UserInfo user, Entry entry)
        {
            return Send(user, "GET", "entries/" + entry.EId, null);
        }

        public static Entry Upload(UserInfo user, string fileName, byte[] content)
        {
            // Escaping keeps the name one path segment: "my notes.docx" goes as
            // entries/my%20notes.docx.
            return Read<Entry>(Send(user, "POST", "entries/" + Uri.EscapeDataString(fileName), content));
        }

        public static void Update(UserInfo user, Entry entry, byte[] content)
        {
            Send(user, "PUT", "entries/" + entry.EId, content);
        }

        private static T Read<T>(byte[] xml)
        {
            return (T)new XmlSerializer(typeof(T)).Deserialize(new MemoryStream(xml));
        }

        private static byte[] Send(UserInfo user, string method, string path, byte[] content)
        {
            using (var client = new WebClient())
            {
                var credentials = Encoding.UTF8.GetBytes(user.Login + ":" + user.Password);
                client.Headers[HttpRequestHeader.Authorization] = "Basic " + Convert.ToBase64String(credentials);
                var uri = new Uri(new Uri(user.ServerAddress.TrimEnd('/') + "/"), path);
                // Because a null body picks DownloadData, the method argument matters only for
                // uploads. Non-success status codes surface as WebException.
                return content == null ? client.DownloadData(uri) : client.UploadData(uri, method, content);
            }
        }
    }
}
