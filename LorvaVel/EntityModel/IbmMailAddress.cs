/*
 * Mail address and attachment types, each pairing a value with a display name that defaults to "".
 * The list types add Add overloads that build those objects from strings. The implicit string
 * conversion lets a plain string stand wherever an IbmMailAddress is expected, as the
 * IbmMailMessage constructors do.
 */
namespace LorvaVel.EntityModel
{
    public class IbmMailAddress
    {
        public string Address { get; private set; }
        public string DisplayName { get; private set; }

        public IbmMailAddress(string address, string displayName)
        {
            Address = address;
            DisplayName = displayName;
        }

        public IbmMailAddress(string address)
            : this(address, "")
        { }

        /// <summary>
        /// The conversion always gives an empty display name; a null string produces an
        /// IbmMailAddress whose Address is null, not a null reference.
        /// </summary>
        public static implicit operator IbmMailAddress(string address)
        {
            return new IbmMailAddress(address);
        }
    }



    public class IbmMailAttachment
    {
        public string Path { get; private set; }
        public string DisplayName { get; private set; }

        public IbmMailAttachment(string path, string displayName)
        {
            Path = path;
            DisplayName = displayName;
        }

        public IbmMailAttachment(string path)
            : this(path, "")
        { }
    }



    /// <summary>
    /// These overloads sit beside List.Add(IbmMailAddress), so a string argument resolves to
    /// Add(string) and is wrapped with an empty display name.
    /// </summary>
    public class IbmMailAddressList : System.Collections.Generic.List<IbmMailAddress>
    {
        public void Add(string address)
        {
            base.Add(new IbmMailAddress(address));
        }
        public void Add(string address, string displayName)
        {
            base.Add(new IbmMailAddress(address, displayName));
        }
    }

    public class IbmMailAttachmentList : System.Collections.Generic.List<IbmMailAttachment>
    {
        public void Add(string path)
        {
            base.Add(new IbmMailAttachment(path));
        }
        public void Add(string path, string displayName)
        {
            base.Add(new IbmMailAttachment(path, displayName));
        }
    }
}
