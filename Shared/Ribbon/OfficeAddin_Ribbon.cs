/*
 * Ribbon callbacks and button handlers for the LabArchives controls. Images, labels, visibility
 * and enabled state are computed on demand from the active document and its tracked entry. The
 * click handlers open, save, relogin and detach through DocumentManager. GetCustomUI chooses the
 * 2007 or 2010 ribbon XML, and RibbonLoad keeps the IRibbonUI used to invalidate controls. On 2007
 * hosts, controls are refreshed explicitly after state changes through the Invalidate helpers.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using LabArchivesAPI.Domain.Enums;
using LabArchivesAPI.Domain.Xml;
using LabArchivesAPI.Helpers;
using LabArchivesControls.Business;
using WelveVio.Properties;
using Microsoft.Office.Core;

namespace Shared.Ribbon
{
    public abstract partial class OfficeAddin
    {
        #region Methods

        #region Handler methods

        /// <summary>
        /// Picks an icon by control id; unknown ids return null.
        /// </summary>
        public Bitmap GetCustomImage(IRibbonControl control)
        {
            Bitmap image = null;

            var tag = control.Id;
            if (Equals(tag, "buttonOpen"))
            {
                image = Resources.open.ToBitmap();
            }
            else if (Equals(tag, "buttonSave"))
            {
                image = Resources.save.ToBitmap();
            }

            if (Equals(tag, "buttonRelogin"))
            {
                image = Resources.login.ToBitmap();
            }

            if (Equals(tag, "buttonDetach"))
            {
                image = Resources.server_delete.ToBitmap();
            }

            return image;
        }

        public string GetReloginLabel(IRibbonControl control)
        {
            // The label follows the current login state in AppContext, and a relogin or backstage
            // show makes the ribbon ask again.
            if (!CheckingHelper.Islogged(AppContext))
            {
                return Resources.LoginText;
            }

            return Resources.LogOutText;
        }

        /// <summary>
        /// Visible only when the active document has a tracked entry with an EId and its path is
        /// outside ConfigHelper.TempDocumentsPath. The method returns the negation of result, so an
        /// error after result was initialised to true also hides the button.
        /// </summary>
        public bool GetDetachLabArchivesVisible(IRibbonControl control)
        {
            bool result = true;

            try
            {
                Entry activeAppEntry = GetActiveAppEntry(ActiveDocument);
                if (!CheckingHelper.IsNotNull(activeAppEntry) || !CheckingHelper.IsNotNullOrEmpty(activeAppEntry.EId))
                {
                    return false;
                }

                // A null FullName is treated as empty so StartsWith does not throw.
                var fullName = ActiveDocument.FullName ?? string.Empty;
                result = fullName.StartsWith(ConfigHelper.TempDocumentsPath);
            }
            catch (Exception exp)
            {
                LogHelper.CurrentLog.WriteError(exp, false);
            }

            return !result;
        }

        /// <summary>
        /// Enabled only while the active document has unsaved changes; Convert.ToBoolean turns the
        /// late-bound Saved value into a bool.
        /// </summary>
        public bool ButtonSaveLaGetEnabled(IRibbonControl control)
        {
            var enabled = false;

            if (CheckingHelper.IsNotNull(ActiveDocument))
            {
                enabled = !Convert.ToBoolean(ActiveDocument.Saved);
            }

            return enabled;
        }

        public bool SaveButtonGetEnabled(IRibbonControl control)
        {
            var activeAppEntry = GetActiveAppEntry(ActiveDocument);
            return DocumentManager.GetSaveAsEnabled(ActiveDocument, activeAppEntry);
        }

        /// <summary>
        /// Returns the 2007 or 2010 ribbon XML resource; a None type gives an empty string.
        /// </summary>
        public string GetCustomUI(string ribbonId)
        {
            var appType = GetDocumentApplicationType();

            var ribbon = string.Empty;
            if (CheckingHelper.Is2007(appType))
            {
                ribbon = Resources._2007BackstageUI;
            }
            else if (CheckingHelper.Is2010(appType))
            {
                ribbon = Resources._2010BackstageUI;
            }

            return ribbon;
        }

        /// <summary>
        /// Runs before any caption handling can restore DefaultCaption, which is copied from the
        /// host name here.
        /// </summary>
        public void RibbonLoad(IRibbonUI ribbonUI)
        {
            RibbonUi = ribbonUI;
            DefaultCaption = string.Copy(Application.Name);
        }

        /// <summary>
        /// Opening the backstage view refreshes the login and detach controls on every version, not
        /// only 2007.
        /// </summary>
        public void BackstageOnShow(object contextObject)
        {
            InvalidateRibbonButtonRelogin();
            InvalidateRibbonButtonDetach();
        }

        #endregion

        #region Events

        public void ButtonOpenLabArchivesClick(IRibbonControl control)
        {
            try
            {
                string tmpPath;
                // The assignment expression yields the assigned value, so activeEntry holds Open's
                // result even though ActiveEntry has no getter. tmpPath is the local file path
                // used below.
                var activeEntry = ActiveEntry = DocumentManager.Open(ApplicationType, AppContext, out tmpPath);

                if ((activeEntry != null) && CheckingHelper.IsNotNullOrEmpty(tmpPath))
                {
                    // If that file is already open, it is activated instead of being downloaded
                    // again.
                    var doc = DocumentManager.ExistingDocument(tmpPath, Documents, ApplicationType);

                    if (doc != null)
                    {
                        DocumentManager.ActivateDocument(doc, ApplicationType);
                    }
                    else
                    {
                        DocumentManager.DownloadAttachment(AppContext.UserInfo, activeEntry, tmpPath);

                        if (CheckingHelper.IsReadOnly(activeEntry))
                        {
                            DialogHelper.ShowInfoMessage(Resources.ReadOnlyInfo, "Info");
                        }

                        dynamic outDoc = null;

                        // IsSilentOpen is raised only around Documents.Open and reset in finally,
                        // so an exception from Open cannot leave it set.
                        try
                        {
                            AppContext.IsSilentOpen = true;
                            outDoc = Documents.Open(DialogHelper.OfficePath(tmpPath, ApplicationType));
                        }
                        finally
                        {
                            AppContext.IsSilentOpen = false;
                        }

                        if (outDoc == null)
                        {
                            return;
                        }

                        if (CheckingHelper.IsNotNull(activeEntry) && CheckingHelper.IsNotNullOrEmpty(activeEntry.EId))
                        {
                            // Writes the entry into the opened document's LabArchives XML and
                            // saves it, so later EId lookups on this document can match.
                            DocumentManager.AddOrUpdateCustomXmlAndSaveDocument(outDoc, activeEntry, AppContext, ApplicationType);
                        }

                        DocumentManager.UpdateWindowCaption(Application, outDoc, DefaultCaption, ApplicationType);
                        DocumentManager.ActivateDocument(outDoc, ApplicationType);
                    }
                }

                InvalidateReloginAndDetach();
            }
            catch (Exception exp)
            {
                LogHelper.CurrentLog.WriteError(exp, true);
            }
        }

        public void ButtonReloginLabArchivesClick(IRibbonControl control)
        {
            try
            {
                // Passes the active document's tracked entry, which may be null when the document
                // is not linked.
                DocumentManager.Relogin(AppContext, GetActiveAppEntry(ActiveDocument));
                InvalidateRelogin();
            }
            catch (Exception exp)
            {
                LogHelper.CurrentLog.WriteError(exp, true);
            }
        }

        public void ButtonSaveAsLabArchivesClick(IRibbonControl control)
        {
            try
            {
                var activeAppEntry = GetActiveAppEntry(ActiveDocument);
                // Whatever SaveAs returns becomes tracked; a null result or one without an EId is
                // ignored by AddOrUpdateAppEntry.
                ActiveEntry = DocumentManager.SaveAs(ActiveDocument, GetDocumentApplicationType(), AppContext, activeAppEntry);
                DocumentManager.UpdateWindowCaption(Application, ActiveDocument, DefaultCaption, ApplicationType);
                InvalidateDetach();
            }
            catch (Exception exp)
            {
                LogHelper.CurrentLog.WriteError(exp, true);
            }
        }

        public void ButtonDetachLabArchivesClick(IRibbonControl control)
        {
            try
            {
                if (MessageBox.Show(Resources.DetachDocument, Resources.DetachDocumentCaption, MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
                {
                    return;
                }

                // The entry is dropped first, using the EId read from the document's LabArchives
                // XML, before DetachFromLabArchives is called.
                CloseAppEntry(ActiveDocument);

                DocumentManager.DetachFromLabArchives(ActiveDocument);
                DocumentManager.UpdateWindowCaption(Application, ActiveDocument, DefaultCaption, ApplicationType);
                InvalidateDetach();
            }
            catch (Exception exp)
            {
                LogHelper.CurrentLog.WriteError(exp, true);
            }
        }

        /// <summary>
        /// cancelDefault always ends false, so the built-in save still runs, and the save is marked
        /// as a file save.
        /// </summary>
        public void ButtonFileSaveClick(IRibbonControl control, ref bool cancelDefault)
        {
            if (cancelDefault)
            {
                cancelDefault = false;
            }
            AppContext.IsFileSave = true;
        }
        #endregion

        #region Ribbon invalidate controls methods

        /// <summary>
        /// Invalidate Login and Detach controls for 2007 only.
        /// For 2010 event rise automatically
        /// </summary>
        protected void InvalidateReloginAndDetach()
        {
            if (!Is2007)
            {
                return;
            }

            InvalidateRibbonButtonRelogin();
            InvalidateRibbonButtonDetach();
        }
               
        /// <summary>
        /// Invalidate Detach control for 2007 only.        
        /// Default event(After doc save, click on detach) should rise manualy 
        /// </summary>
        protected void InvalidateDetach()
        {
            if (!Is2007)
            {
                return;
            }

            InvalidateRibbonButtonDetach();
        }
        
        /// <summary>
        /// Invalidate Relogin control for 2007 only.
        /// Login event should rise manualy 
        /// </summary> 
        protected void InvalidateRelogin()
        {
            if (!Is2007)
            {
                return;
            }

            InvalidateRibbonButtonRelogin();
        }

        #endregion

        #endregion

        #region RibbonInvalidateButtons

        private void InvalidateRibbonButtonRelogin()
        {
            InvalidateRibbonControl("buttonRelogin");
        }

        private void InvalidateRibbonButtonDetach()
        {
            InvalidateRibbonControl("buttonDetach");
        }

        /// <summary>
        /// Does nothing before RibbonLoad has set RibbonUi; errors are logged, not thrown.
        /// </summary>
        private void InvalidateRibbonControl(string controlId)
        {
            try
            {
                if (CheckingHelper.IsNotNull(RibbonUi))
                {
                    RibbonUi.InvalidateControl(controlId);
                }
            }
            catch (Exception exp)
            {
                LogHelper.CurrentLog.WriteError(exp, false);
            }
        }

        #endregion
    }
}
