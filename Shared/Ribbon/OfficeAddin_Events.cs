/*
 * Protected document-event handlers shared by the Word, Excel and PowerPoint subclasses. They keep
 * the tracked entry list, the window caption, the save flags in AppContext and the 2007 ribbon
 * state in step as documents are opened, saved, activated and closed.
 */
using System;
using System.Windows.Forms;
using LabArchivesAPI.Domain.Enums;
using LabArchivesAPI.Domain.Xml;
using LabArchivesAPI.Helpers;
using LabArchivesControls.Business;

namespace Shared.Ribbon
{
    public abstract partial class OfficeAddin
    {
        #region Document Events

        protected void AppDocumentOpen(dynamic doc)
        {
            // Either check reporting null returns, because a COM null proxy may pass one check and
            // fail the other.
            if (CheckingHelper.IsNull(doc) || CheckingHelper.IsNullDynamic(doc))
            {
                return;
            }

            // When DocumentManager returns no entry, tracking and the caption are left as they
            // were.
            Entry result = DocumentManager.ApplicationDocumentOpen(doc, Documents, ApplicationType, DefaultCaption, AppContext);
            if (result != null)
            {
                ActiveEntry = result;
                DocumentManager.UpdateWindowCaption(Application, doc, DefaultCaption, ApplicationType);
            }

            InvalidateReloginAndDetach();
        }

        protected void AppDocumentBeforeSave(dynamic document, bool saveAsUi, ref bool cancel)
        {
            // Only Excel marks the context as a file save here, and a save-as dialog save does not
            // set the flag.
            if (CheckingHelper.IsExcel(ApplicationType))
            {
                SetIsFileSave(AppContext, saveAsUi);
            }

            var activeAppEntry = GetActiveAppEntry(document);
            DocumentManager.ApplicationDocumentBeforeSave(document, ref saveAsUi, ref cancel, ApplicationType, activeAppEntry, AppContext);
        }

        protected void AppDocumentAfterSave(dynamic doc)
        {
            DocumentManager.UpdateWindowCaption(Application, doc, DefaultCaption, ApplicationType);
            InvalidateDetach();
        }

        protected void AppWindowActivate(dynamic doc)
        {
            DocumentManager.UpdateWindowCaption(Application, doc, DefaultCaption, ApplicationType);
        }

        protected void AppDocumentClose(dynamic doc)
        {
            CloseAppEntry(doc);

            // Once no tracked entries remain, the caption reverts to the host name captured in
            // RibbonLoad.
            if (AllOpenedDocuments.Count == 0)
            {
                Application.Caption = DefaultCaption;
            }
        }

        protected void AppDocumentBeforeClose(dynamic doc, ref bool cancel)
        {
            // A save while closing counts as a file save. IsBeforeClose is set here and not
            // cleared by this handler.
            SetIsFileSave(AppContext);
            AppContext.IsBeforeClose = true;
        }

        #endregion
    }
}
