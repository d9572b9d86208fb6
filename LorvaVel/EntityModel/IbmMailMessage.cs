/*
 * Carries the data of one mail message: sender, To, CC and BCC lists, attachments, subject, body,
 * CCSID, content type, and priority, importance and sensitivity enums. The lists are created once
 * and are readonly, so callers add to them rather than replace them. Every constructor chains to
 * the parameterless one, which sets the text properties to "" so they start non-null. Sender stays
 * null unless a sender is passed in.
 */
namespace LorvaVel.EntityModel
{
    public class IbmMailMessage
    {
        readonly IbmMailAttachmentList attachments = new IbmMailAttachmentList();
        readonly IbmMailAddressList toList = new IbmMailAddressList();
        readonly IbmMailAddressList ccList = new IbmMailAddressList();
        readonly IbmMailAddressList bccList = new IbmMailAddressList();

        public IbmMailAddress Sender { get; set; }
        public IbmMailAttachmentList Attachments { get { return attachments; } }
        public IbmMailAddressList ToList { get { return toList; } }
        public IbmMailAddressList CCList { get { return ccList; } }
        public IbmMailAddressList BCCList { get { return bccList; } }

        public string Subject { get; set; }
        public string CCSID { get; set; }
        public string Body { get; set; }

        public IbmMailPriority Priority { get; set; }
        public IbmMailImportance Importance { get; set; }
        public IbmMailSensitivity Sensitivity { get; set; }
        public string ContentType { get; set; }

        public IbmMailMessage()
        {
            // Priority, Importance and Sensitivity are not set here, so they keep the default
            // value of their enum types.
            Subject = "";
            CCSID = "";
            Body = "";
            ContentType = "";
        }

        public IbmMailMessage(string from, string to)
            : this()
        {
            // The cast uses the implicit string conversion, so the sender gets an empty display
            // name; ToList.Add(to) wraps the recipient the same way.
            Sender = (IbmMailAddress)from;
            ToList.Add(to);
        }

        public IbmMailMessage(string from, string to, string subject, string body)
            : this()
        {
            Sender = (IbmMailAddress)from;
            ToList.Add(to);
            Subject = subject;
            Body = body;
        }

        public IbmMailMessage(IbmMailAddress from, IbmMailAddress to)
            : this()
        {
            Sender = from;
            ToList.Add(to);
        }
    }
}
