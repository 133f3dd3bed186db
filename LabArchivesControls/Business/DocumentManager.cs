using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows.Forms;
using LabArchivesAPI;
using LabArchivesAPI.Domain.Enums;
using LabArchivesAPI.Domain.Office;
using LabArchivesAPI.Domain.Xml;
using LabArchivesAPI.Helpers;
using LabArchivesControls.Forms;
using WelveVio.Properties;

namespace LabArchivesControls.Business
{
    /// <summary>
    /// What the ribbon and the host's events do with documents and the notebook service.
    /// </summary>
    public static class DocumentManager
    {
        private static bool isSaving;

        /// <summary>
        /// The entry of a document that carries the add-in's metadata; null for other documents
        /// and while the add-in opens a file itself (IsSilentOpen).
        /// </summary>
        public static Entry ApplicationDocumentOpen(dynamic doc, dynamic documents, ApplicationTypes type, string defaultCaption, LA_AppContext appContext)
        {
            if (appContext.IsSilentOpen)
            {
                return null;
            }

            LabArchives labArchives = XmlHelper.GetLabArchives(doc);
            if (CheckingHelper.IsNull(labArchives) || !CheckingHelper.IsNotNullOrEmpty(labArchives.EId))
            {
                return null;
            }

            return new Entry { EId = labArchives.EId, FileName = doc.Name };
        }

        /// <summary>
        /// The host caption tells whether the document is kept in the notebook service.
        /// </summary>
        public static void UpdateWindowCaption(dynamic application, dynamic doc, string defaultCaption, ApplicationTypes type)
        {
            LabArchives labArchives = CheckingHelper.IsNotNull(doc) ? XmlHelper.GetLabArchives(doc) : null;
            var tracked = CheckingHelper.IsNotNull(labArchives) && CheckingHelper.IsNotNullOrEmpty(labArchives.EId);
            application.Caption = tracked ? string.Format(Resources.ApplicationCaption, defaultCaption) : defaultCaption;
        }

        /// <summary>
        /// A plain file save of a tracked document is done here and its file is sent to the service
        /// as the entry's new content; a Save As dialog save and a read-only entry are not sent.
        /// The save flags are cleared when the save is done; the host's events for the add-in's
        /// own save are let through.
        /// </summary>
        public static void ApplicationDocumentBeforeSave(dynamic document, ref bool saveAsUi, ref bool cancel, ApplicationTypes type, Entry activeAppEntry, LA_AppContext appContext)
        {
            var isFileSave = appContext.IsFileSave;
            appContext.IsFileSave = false;
            appContext.IsBeforeClose = false;

            try
            {
                if (isSaving || CheckingHelper.IsNull(activeAppEntry) || saveAsUi || !isFileSave)
                {
                    return;
                }

                if (CheckingHelper.IsReadOnly(activeAppEntry))
                {
                    DialogHelper.ShowInfoMessage(Resources.ReadOnlyInfo, Resources.ReadOnlyInfoCaption);
                    return;
                }

                cancel = true;
                isSaving = true;
                try
                {
                    document.Save();
                }
                finally
                {
                    isSaving = false;
                }

                if (Login(appContext))
                {
                    ServiceClient.Update(appContext.UserInfo, activeAppEntry, File.ReadAllBytes(document.FullName));
                }
            }
            catch (Exception exp)
            {
                LogHelper.CurrentLog.WriteError(exp, true);
            }
        }

        public static bool GetSaveAsEnabled(dynamic doc, Entry activeAppEntry)
        {
            return CheckingHelper.IsNotNull(doc);
        }

        /// <summary>
        /// Logs in when needed, lets the user pick an entry whose file fits the host and gives the
        /// path that its file is downloaded to; null when cancelled.
        /// </summary>
        public static Entry Open(ApplicationTypes type, LA_AppContext appContext, out string tmpPath)
        {
            tmpPath = null;
            if (!Login(appContext))
            {
                return null;
            }

            var extensions = FileExtensions(type);
            var entries = ServiceClient.GetEntries(appContext.UserInfo).Where(e => extensions.Contains(Path.GetExtension(e.FileName).ToLowerInvariant())).ToList();
            using (var form = new InputForm(Resources.ApplicationName))
            {
                var list = form.AddList("Entries", entries, "FileName");
                form.Accept = () => list.SelectedItem != null;
                if (!form.Ask())
                {
                    return null;
                }

                var entry = (Entry)list.SelectedItem;
                tmpPath = Path.Combine(ConfigHelper.TempDocumentsPath, entry.EId, entry.FileName);
                return entry;
            }
        }

        public static dynamic ExistingDocument(string tmpPath, dynamic documents, ApplicationTypes type)
        {
            foreach (var doc in documents)
            {
                if (string.Equals(doc.FullName, Path.GetFullPath(tmpPath)))
                {
                    return doc;
                }
            }

            return null;
        }

        public static void ActivateDocument(dynamic doc, ApplicationTypes type)
        {
            doc.Activate();
        }

        public static void DownloadAttachment(UserInfo userInfo, Entry entry, string tmpPath)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(tmpPath));
            File.WriteAllBytes(tmpPath, ServiceClient.Download(userInfo, entry));
        }

        /// <summary>
        /// Replaces the add-in's metadata in the document with the entry's and saves it.
        /// </summary>
        public static void AddOrUpdateCustomXmlAndSaveDocument(dynamic doc, Entry entry, LA_AppContext appContext, ApplicationTypes type)
        {
            DetachFromLabArchives(doc);
            doc.CustomXMLParts.Add(XmlHelper.Write(new LabArchives { EId = entry.EId }));
            doc.Save();
        }

        /// <summary>
        /// Logged in, logs out; else asks the user to log in.
        /// </summary>
        public static void Relogin(LA_AppContext appContext, Entry activeAppEntry)
        {
            if (CheckingHelper.Islogged(appContext))
            {
                appContext.UserInfo = null;
                return;
            }

            Login(appContext);
        }

        /// <summary>
        /// Logs in when needed, uploads the document as a new
        /// entry or, on consent, as the new content of the user's entry with the same file name,
        /// and writes the entry's metadata into it; null when cancelled.
        /// </summary>
        public static Entry SaveAs(dynamic doc, ApplicationTypes type, LA_AppContext appContext, Entry activeAppEntry)
        {
            if (CheckingHelper.IsNull(doc) || !Login(appContext))
            {
                return null;
            }

            var extension = FileExtensions(type)[0];
            var entries = ServiceClient.GetEntries(appContext.UserInfo).Where(e => !CheckingHelper.IsReadOnly(e)).ToList();
            Entry existing = null;
            string fileName = null;
            using (var form = new InputForm(Resources.SaveDocumentCaption))
            {
                var box = form.AddField(Resources.SaveDocument, Path.GetFileNameWithoutExtension((string)doc.Name));
                form.Accept = () =>
                {
                    fileName = box.Text.Trim();
                    if (fileName.Length == 0 || fileName.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
                    {
                        MessageBox.Show(Resources.SaveInvalidFileName, Resources.SaveInvalidFileNameCaption);
                        return false;
                    }

                    if (!fileName.EndsWith(extension, StringComparison.OrdinalIgnoreCase))
                    {
                        fileName += extension;
                    }

                    existing = entries.FirstOrDefault(e => string.Equals(e.FileName, fileName, StringComparison.OrdinalIgnoreCase));
                    return CheckingHelper.IsNull(existing) || MessageBox.Show(Resources.SaveOverwriteExistingFile, Resources.SaveOverwriteExistingFileCaption, MessageBoxButtons.YesNo) == DialogResult.Yes;
                };
                if (!form.Ask())
                {
                    return null;
                }
            }

            var path = Path.Combine(ConfigHelper.TempDocumentsPath, fileName);
            doc.SaveAs(path);
            var content = File.ReadAllBytes(path);
            var entry = existing ?? ServiceClient.Upload(appContext.UserInfo, fileName, content);
            if (CheckingHelper.IsNotNull(existing))
            {
                ServiceClient.Update(appContext.UserInfo, existing, content);
            }

            AddOrUpdateCustomXmlAndSaveDocument(doc, entry, appContext, type);
            DialogHelper.ShowInfoMessage(Resources.SavedInfo, Resources.SavedInfoCaption);
            return entry;
        }

        public static void DetachFromLabArchives(dynamic doc)
        {
            foreach (var part in XmlHelper.GetLabArchivesParts(doc))
            {
                part.Delete();
            }
        }

        /// <summary>
        /// Shows the log-in dialog unless logged in. True when logged in.
        /// </summary>
        private static bool Login(LA_AppContext appContext)
        {
            if (CheckingHelper.Islogged(appContext))
            {
                return true;
            }

            using (var form = new InputForm(Resources.ApplicationName))
            {
                var user = new UserInfo();
                var server = form.AddField("Server", ConfigHelper.ServerAddress);
                var login = form.AddField(Resources.AuthenticationLoginOrEmail, string.Empty);
                var password = form.AddField("Password", string.Empty, true);
                form.Accept = () =>
                {
                    user.ServerAddress = server.Text;
                    user.Login = login.Text;
                    user.Password = password.Text;
                    var error = CheckLogin(user);
                    if (CheckingHelper.IsNotNull(error))
                    {
                        MessageBox.Show(error, Resources.ApplicationName);
                    }

                    return CheckingHelper.IsNull(error);
                };
                if (form.Ask())
                {
                    appContext.UserInfo = user;
                }
            }

            return CheckingHelper.Islogged(appContext);
        }

        /// <summary>
        /// Null when the service takes the user, else the message that tells why not.
        /// </summary>
        private static string CheckLogin(UserInfo user)
        {
            try
            {
                ServiceClient.Login(user);
                return null;
            }
            catch (UriFormatException)
            {
                return Resources.AuthenticationIncorrectAddressOfServer;
            }
            catch (WebException exp)
            {
                var response = exp.Response as HttpWebResponse;
                return CheckingHelper.IsNotNull(response) && response.StatusCode == HttpStatusCode.Unauthorized ? Resources.AuthenticationIncorrectUserInfo : Resources.ConnectionError;
            }
        }

        private static string[] FileExtensions(ApplicationTypes type)
        {
            if (CheckingHelper.IsWord(type))
            {
                return new[] { ".docx", ".doc" };
            }

            return CheckingHelper.IsExcel(type) ? new[] { ".xlsx", ".xls" } : new[] { ".pptx", ".ppt" };
        }
    }
}
