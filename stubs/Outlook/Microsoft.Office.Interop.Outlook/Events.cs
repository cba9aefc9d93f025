// Stand-in for Outlook's object model (Microsoft.Office.Interop.Outlook), not the real interop
// assembly: the event delegates and the *Events_*_Event interfaces that carry the host events the
// add-in handles, named and shaped as in the real interop assembly.
namespace Microsoft.Office.Interop.Outlook
{
    public delegate void ApplicationEvents_11_ItemSendEventHandler(object Item, ref bool Cancel);
    public delegate void ItemsEvents_ItemAddEventHandler(object Item);
    public delegate void InspectorsEvents_NewInspectorEventHandler(Inspector Inspector);
    public delegate void InspectorEvents_10_ActivateEventHandler();
    public delegate void ItemEvents_10_CloseEventHandler(ref bool Cancel);
    public delegate void ItemEvents_10_BeforeAttachmentReadEventHandler(Attachment Attachment, ref bool Cancel);
    public delegate void ItemEvents_10_BeforeAttachmentAddEventHandler(Attachment Attachment, ref bool Cancel);
    public delegate void ItemEvents_10_AttachmentAddEventHandler(Attachment Attachment);
    public delegate void ExplorerEvents_10_CloseEventHandler();
    public delegate void ExplorerEvents_10_InlineResponseEventHandler(object Item);
    public delegate void ExplorerEvents_10_InlineResponseCloseEventHandler();

    /// <summary>
    /// Outlook's ApplicationEvents_11_Event also raises Startup, Quit, NewMail and other events;
    /// this stub declares only ItemSend.
    /// </summary>
    public interface ApplicationEvents_11_Event
    {
        event ApplicationEvents_11_ItemSendEventHandler ItemSend;
    }

    public interface ItemsEvents_Event
    {
        event ItemsEvents_ItemAddEventHandler ItemAdd;
    }

    public interface InspectorsEvents_Event
    {
        event InspectorsEvents_NewInspectorEventHandler NewInspector;
    }

    public interface InspectorEvents_10_Event
    {
        event InspectorEvents_10_ActivateEventHandler Activate;
    }

    /// <summary>
    /// Outlook's ItemEvents_10_Event also has Open, Send, Write, Reply, Forward and more; only
    /// these four are declared here.
    /// </summary>
    public interface ItemEvents_10_Event
    {
        event ItemEvents_10_CloseEventHandler Close;
        event ItemEvents_10_BeforeAttachmentReadEventHandler BeforeAttachmentRead;
        event ItemEvents_10_BeforeAttachmentAddEventHandler BeforeAttachmentAdd;
        event ItemEvents_10_AttachmentAddEventHandler AttachmentAdd;
    }

    public interface ExplorerEvents_10_Event
    {
        event ExplorerEvents_10_CloseEventHandler Close;
        event ExplorerEvents_10_InlineResponseEventHandler InlineResponse;
        event ExplorerEvents_10_InlineResponseCloseEventHandler InlineResponseClose;
    }
}
