using System;
using System.Collections.Generic;
using System.Linq;


namespace Vallenex.Business.Mail
{
    /// <summary>
    /// Defines set of MAPI properties, supported by message store, and helper
    /// methods used to map MAPIProperties on store-dependent properties.
    /// </summary>
    public static class MAPIPropertyHelper
    {
        // common MAPI property types

        public const int PT_MV = 0x1000;

        public const int PT_UNSPECIFIED = 0x0000;
        public const int PT_I2 = 0x0002;
        public const int PT_MV_I2 = 0x1002;
        public const int PT_I4 = 0x0003;
        public const int PT_MV_I4 = 0x1003;
        public const int PT_FLOAT = 0x0004;
        public const int PT_MV_FLOAT = 0x1004;
        public const int PT_DOUBLE = 0x0005;
        public const int PT_MV_DOUBLE = 0x1005;
        public const int PT_CURRENCY = 0x0006;
        public const int PT_MV_CURRENCY = 0x1006;
        public const int PT_BOOLEAN = 0x000B;
        public const int PT_MV_BOOLEAN = 0x100B;
        /// <summary>
        /// The low 16 bits of a full property tag carry one of these types, e.g. PR_ENTRYID
        /// 0x0FFF0102 ends in 0x0102 = PT_BINARY.
        /// </summary>
        public const int PT_I8 = 0x0014;
        public const int PT_MV_I8 = 0x1014;
        public const int PT_STRING8 = 0x001E;
        public const int PT_MV_STRING8 = 0x101E;
        public const int PT_TSTRING = 0x001F;
        public const int PT_MV_TSTRING = 0x101F;
        public const int PT_SYSTIME = 0x0040;
        public const int PT_MV_SYSTIME = 0x1040;
        public const int PT_CLSID = 0x0048;
        public const int PT_BINARY = 0x0102;
        public const int PT_MV_BINARY = 0x1102;

        // Alternative names for some property types

        public const int PT_LONG = PT_I4;

        /// <summary>
        /// Convert .NET type to corresponding MAPI property type
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public static int GetMAPIPropertyType(Type type)
        {
            if (type == null)
                return PT_UNSPECIFIED;
            // Strings map to the 8-bit string type, not PT_TSTRING, so specs built from this value
            // use 0x001E.
            if (type == typeof(string))
                return PT_STRING8;
            if (type == typeof(bool))
                return PT_BOOLEAN;
            if (type == typeof(long))
                return PT_I8;
            if (type == typeof(int))
                return PT_I4;
            if (type == typeof(short))
                return PT_I2;
            if (type == typeof(float))
                return PT_FLOAT;
            if (type == typeof(double))
                return PT_DOUBLE;
            if (type == typeof(byte[]))
                return PT_BINARY;
            if (type == typeof(DateTime))
                return PT_SYSTIME;
            if (type == typeof(Guid))
                return PT_CLSID;
            // Enums take the type of their underlying integer, e.g. an int-based enum maps to
            // PT_I4 (0x0003).
            if (type.IsEnum)
                return GetMAPIPropertyType(System.Enum.GetUnderlyingType(type));

            // Any type not listed, arrays other than byte[] included, throws rather than guessing
            // a type.
            throw (new NotImplementedException("Type not implemented"));
        }
    }

    /// <summary>
    /// Defines MAPI property, which could be handled by message store
    /// (read, write, filter, etc)
    /// </summary>
    public class MAPIProperty
    {
        /// <summary>
        /// Created lazily through Specs. It holds at most one spec per concrete spec class.
        /// </summary>
        private Dictionary<Type, MAPIPropertySpec> _specs;
        private string _name;
        private Type _type;

        public MAPIProperty(string name, Type type)
        {
            _name = name;
            _type = type;
        }

        /// <summary>
        /// Property name
        /// </summary>
        public string Name
        {
            get { return _name; }
        }

        /// <summary>
        /// Property value type (also use for MAPI property type)
        /// </summary>
        public Type ValueType
        {
            get { return _type; }
        }

        /// <summary>
        /// Usually maps to ValueType. Guid values are treated
        /// as strings since most stores do not handle
        /// Guid values uniquely.
        /// </summary>
        public Type StoreType
        {
            get
            {
                // With this, a Guid property is declared with the type of a string, so
                // GetMAPIPropertyType yields PT_STRING8 for it instead of PT_CLSID.
                if (_type == typeof(Guid))
                    return typeof(string);
                return _type;
            }
        }

        private Dictionary<Type, MAPIPropertySpec> Specs
        {
            get { return _specs ?? (_specs = new Dictionary<Type, MAPIPropertySpec>()); }
        }

        /// <summary>
        /// Add property specification for property
        /// </summary>
        /// <param name="spec"></param>
        /// <returns>true if spec was added, false otherwise</returns>
        public bool AddPropertySpec(MAPIPropertySpec spec)
        {
            if (spec == null)
                return false;

            // The key is the spec's runtime class, so adding a second spec of the same class
            // replaces the first. The spec is also bound back to this property, which
            // MAPIStringPropertySpec needs to build its address.
            Specs[spec.GetType()] = spec;
            spec.Property = this;

            return true;
        }

        /// <summary>
        /// Retrieve property specification by given type
        /// </summary>
        /// <param name="type"></param>
        /// <returns>property spec of given type or null if cannot be found</returns>
        public MAPIPropertySpec GetPropertySpec(Type type)
        {
            if (type == null)
                return null;

            MAPIPropertySpec spec;
            // Lookup is by exact class; asking for a base class does not find specs of derived
            // classes.
            if (!Specs.TryGetValue(type, out spec))
                return null;

            return spec;
        }

        /// <summary>
        /// Strong-typed version of GetPropertySpec
        /// </summary>
        /// <typeparam name="TSpec"></typeparam>
        /// <returns></returns>
        public TSpec GetPropertySpec<TSpec>()
            where TSpec : MAPIPropertySpec
        {
            // A missing spec comes back as null, which the cast lets through.
            return (TSpec)GetPropertySpec(typeof(TSpec));
        }

        /// <summary>
        /// Enumerate all available property specs
        /// </summary>
        /// <returns></returns>
        public IEnumerable<MAPIPropertySpec> EnumPropertySpec()
        {
            // Order follows the dictionary's enumeration. With a single spec, as every property in
            // MAPIProperties has, that spec is the one returned.
            foreach (var spec in Specs.Values)
                yield return spec;
        }

        /// <summary>
        /// Retrieve first available property spec or null if none available
        /// </summary>
        /// <returns></returns>
        public MAPIPropertySpec GetPrimarySpec()
        {
            return EnumPropertySpec().FirstOrDefault();
        }

        /// <summary>
        /// Retrieve first available property spec or null if none available
        /// </summary>
        /// <returns></returns>
        public MAPIPropertySpec GetOomPropertyAccessorSpec()
        {
            return EnumPropertySpec().FirstOrDefault();
        }
    }

    /// <summary>
    /// Base class for all MAPI property specifications
    /// </summary>
    public abstract class MAPIPropertySpec
    {
        /// <summary>
        /// Reference to defining MAPIProperty, maintained by MAPIProperty.AddPropertySpec()
        /// </summary>
        public MAPIProperty Property { get; internal set; }

        public string PropertySpec
        {
            get { return GetPropertySpec(); }
        }

        public abstract string GetPropertySpec();
    }

    /// <summary>
    /// Omit exact property type (uses default for given property)
    /// </summary>
    public class MAPIProptagPropertySpec : MAPIPropertySpec
    {
        public const string NamespacePrefix = @"http://schemas.microsoft.com/mapi/proptag";

        /// <summary>
        /// Full tags: the high 16 bits hold the property id, the low 16 bits the type, e.g.
        /// PR_MESSAGE_CLASS 0x001A001F is id 0x001A with PT_TSTRING.
        /// </summary>
        public const int PR_ENTRYID = 0x0FFF0102;
        public const int PR_MESSAGE_DELIVERY_TIME = 0x0E060040;
        public const int PR_DELIVER_TIME = 0x00100040;
        public const int PR_ORIGINAL_DELIVERY_TIME = 0x00550040;
        public const int PR_HEADERS = 0x007D001E;
        public const int PR_MESSAGE_CLASS = 0x001A001F;
        public const int PR_MESSAGE_RECIPIENTS = 0x0E12000D;
        public const int PR_RECIPIENT_TYPE = 0x0C150003;
        public const int PR_SMTP_ADDRESS = 0x39FE001F;
        public const int PR_SENDER_EMAIL_ADDRESS = 0x0C1F001F;
        public const int PR_SENT_REPRESENTING_EMAIL_ADDRESS = 0x0065001F;
        public const int PR_DISPLAY_NAME = 0x3001001F;
        public const int PR_INSTANCE_KEY = 0x0FF60102;
        public const int PR_SEARCH_KEY = 0x300B0102;
        public const int PR_CREATION_TIME = 0x30070040;
        public const int PR_LONGTERM_ENTRYID_FROM_TABLE = 0x66670102;

        int _tagno;
        string _fqps;

        /// <summary>
        /// Use complete MAPI property tag (including datatype)
        /// </summary>
        /// <param name="tagno"></param>
        public MAPIProptagPropertySpec(int tagno)
        {
            _tagno = tagno;
        }

        public int TagNumber
        {
            get { return _tagno; }
        }

        public int Tag
        {
            // Yields the id half of the tag, e.g. 0x0037001F gives 0x0037. The mask is needed
            // because tags with the top bit set are negative ints and the shift carries the sign.
            // For example, 0x800F101E would otherwise give a negative result instead of 0x800F.
            get { return (_tagno >> 0x10) & 0xFFFF; }
        }

        public string Spec
        {
            // Built once and cached. For example, tag 0x0037001F gives
            // ".../mapi/proptag/0x0037001F". X8 keeps eight hex digits, so leading zeros are kept.
            get { return _fqps ?? (_fqps = string.Format("{0}/0x{1:X8}", NamespacePrefix, _tagno)); }
        }

        public override string GetPropertySpec()
        {
            return Spec;
        }
    }

    /// <summary>
    /// ID:<guid>/<hexid>
    /// </summary>
    public class MAPIIdPropertySpec : MAPIPropertySpec
    {
        public const string NamespacePrefix = "http://schemas.microsoft.com/mapi/id";
        Guid _guid;
        int _hexid;
        public string _fqps;

        public MAPIIdPropertySpec(Guid guid, int hexid)
        {
            _guid = guid;
            _hexid = hexid;
        }

        public Guid Guid { get { return _guid; } }
        public int HexId { get { return _hexid; } }
        public string Spec
        {
            // Built once and cached. The "B" format puts the GUID in braces, e.g.
            // ".../mapi/id/{guid}/0x00008580" for id 0x8580.
            get { return _fqps ?? (_fqps = string.Format("{0}/{1}/0x{2:X8}", NamespacePrefix, _guid.ToString("B"), _hexid)); }
        }

        public override string GetPropertySpec()
        {
            return Spec;
        }
    }

    /// <summary>
    /// String:<guid>/<propname>/<coercetotype>
    /// </summary>
    public class MAPIStringPropertySpec : MAPIPropertySpec
    {
        public const string NamespacePrefix = "http://schemas.microsoft.com/mapi/string";
        Guid _guid;
        string _name;
        string _fqps;

        public MAPIStringPropertySpec(Guid guid, string name)
        {
            _guid = guid;
            _name = name;
        }

        /// <summary>
        /// Names without a GUID are placed in the PublicStrings property set.
        /// </summary>
        public MAPIStringPropertySpec(string name)
            : this(PublicStrings, name)
        {
        }

        public Guid Guid { get { return _guid; } }
        public string Name { get { return _name; } }
        public string Spec
        {
            get
            {
                // Cached on first use. This needs Property to be set already, since the type
                // suffix comes from the owning property's StoreType; a later change of the owner
                // does not update the cached text.
                if (_fqps == null)
                {
                    // Spaces are written as %20 so the name fits in the address path.
                    var name = _name.Replace(" ", "%20");
                    // For example, a string property named "My Tag" under PublicStrings gives
                    // ".../mapi/string/{00020329-0000-0000-C000-000000000046}/My%20Tag/0x0000001E".
                    var type = string.Format("0x{0:X8}", MAPIPropertyHelper.GetMAPIPropertyType(Property.StoreType));
                    _fqps = string.Format("{0}/{1}/{2}/{3}",
                                          NamespacePrefix,
                                          _guid.ToString("B"),
                                          name,
                                          type);
                }
                return _fqps;
            }
        }

        public override string GetPropertySpec()
        {
            return Spec;
        }

        public static readonly Guid PublicStrings = new Guid("00020329-0000-0000-C000-000000000046");
    }

    /// <summary>
    /// ContextClass:<<schema-urn>>
    /// E.g. urn:schemas:httpmail:datereceived
    /// </summary>
    public class MAPIContextClassPropertySpec : MAPIPropertySpec
    {
        private string _urn;

        public MAPIContextClassPropertySpec(string urn)
        {
            _urn = urn;
        }

        public string Urn
        {
            get { return _urn; }
        }

        public override string GetPropertySpec()
        {
            // The URN is used as the address as it stands, with no prefix or type.
            return Urn;
        }
    }

    /// <summary>
    /// Defines list of MAPI properties tracked by the message store
    /// </summary>
    public static class MAPIProperties
    {
        public const string MailItemMessageClassPrefix = "IPM.Note";
        public const string ContactItemMessageClassPrefix = "IPM.Contact";

        private static MAPIProperty _messageclass;

        /// <summary>
        /// Created on first access together with its single spec; later reads return the same
        /// instance. The remaining properties below follow this same pattern.
        /// </summary>
        public static MAPIProperty MessageClass
        {
            get
            {
                if (_messageclass == null)
                {
                    _messageclass = new MAPIProperty("MessageClass", typeof(string));
                    _messageclass.AddPropertySpec(new MAPIProptagPropertySpec(MAPIProptagPropertySpec.PR_MESSAGE_CLASS));
                }
                return _messageclass;
            }
        }


        /// <summary>
        /// (public) Folder is hidden or hidden item
        /// </summary>
        private static MAPIProperty _attr_hidden;

        public static MAPIProperty PR_ATTR_HIDDEN
        {
            get
            {
                if (_attr_hidden == null)
                {
                    _attr_hidden = new MAPIProperty("PR_ATTR_HIDDEN", typeof(bool));
                    // 0x10F4000B: id 0x10F4 with type 0x000B (PT_BOOLEAN), matching the bool value
                    // type.
                    _attr_hidden.AddPropertySpec(new MAPIProptagPropertySpec(0x10F4000B));
                }
                return _attr_hidden;
            }
        }

        private static MAPIProperty _last_modification_time;

        public static MAPIProperty PR_LAST_MODIFICATION_TIME
        {
            get
            {
                if (_last_modification_time == null)
                {
                    _last_modification_time = new MAPIProperty("PR_LAST_MODIFICATION_TIME", typeof(DateTime));
                    _last_modification_time.AddPropertySpec(new MAPIProptagPropertySpec(0x30080040));
                }
                return _last_modification_time;
            }
        }

        private static MAPIProperty _creation_time;

        public static MAPIProperty PR_CREATION_TIME
        {
            get
            {
                if (_creation_time == null)
                {
                    _creation_time = new MAPIProperty("PR_CREATION_TIME", typeof(DateTime));
                    _creation_time.AddPropertySpec(new MAPIProptagPropertySpec(MAPIProptagPropertySpec.PR_CREATION_TIME));
                }
                return _creation_time;
            }
        }

        private static MAPIProperty _entryid;

        public static MAPIProperty PR_ENTRYID
        {
            get
            {
                if (_entryid == null)
                {
                    _entryid = new MAPIProperty("PR_ENTRYID", typeof(byte[]));
                    _entryid.AddPropertySpec(new MAPIProptagPropertySpec(MAPIProptagPropertySpec.PR_ENTRYID));
                }
                return _entryid;
            }
        }

        private static MAPIProperty _parent_entryid;

        /// <summary>
        /// Login : RO : entry id of the parent object of an entryid object.
        /// </summary>
        public static MAPIProperty PR_PARENT_ENTRYID
        {
            get
            {
                if (_parent_entryid == null)
                {
                    _parent_entryid = new MAPIProperty("PR_PARENT_ENTRYID", typeof(byte[]));
                    // Written without a leading zero; the value is still 0x0E090102, id 0x0E09
                    // with type PT_BINARY.
                    _parent_entryid.AddPropertySpec(new MAPIProptagPropertySpec(0xE090102));
                }
                return _parent_entryid;
            }
        }

        private static MAPIProperty _emaildatetimereceived;

        /// <summary>
        /// (custom, same as DeliverTime) date mail item was received
        /// </summary>
        public static MAPIProperty EMailDateTimeReceived
        {
            get
            {
                if (_emaildatetimereceived == null)
                {
                    _emaildatetimereceived = new MAPIProperty("EMailDateTimeReceived", typeof(DateTime));
                    _emaildatetimereceived.AddPropertySpec(new MAPIContextClassPropertySpec("urn:schemas:httpmail:datereceived"));
                }
                return _emaildatetimereceived;
            }
        }

        private static MAPIProperty _sent_representing_email_address;

        /// <summary>
        /// (public, from Outlook only) SMTP e-mail address of sender.
        /// </summary>
        public static MAPIProperty PR_SENT_REPRESENTING_EMAIL_ADDRESS
        {
            get
            {
                if (_sent_representing_email_address == null)
                {
                    _sent_representing_email_address = new MAPIProperty("PR_SENT_REPRESENTING_EMAIL_ADDRESS", typeof(string));
                    // Tag 0x0065001E uses PT_STRING8, which differs from the PT_TSTRING constant
                    // PR_SENT_REPRESENTING_EMAIL_ADDRESS (0x0065001F) for the same id.
                    _sent_representing_email_address.AddPropertySpec(new MAPIProptagPropertySpec(0x65001E));
                }
                return _sent_representing_email_address;
            }
        }

        private static MAPIProperty _sent_representing_name;

        /// <summary>
        /// (public, from Outlook only) short sender display name
        /// </summary>
        public static MAPIProperty PR_SENT_REPRESENTING_NAME
        {
            get
            {
                if (_sent_representing_name == null)
                {
                    _sent_representing_name = new MAPIProperty("PR_SENT_REPRESENTING_NAME", typeof(string));
                    _sent_representing_name.AddPropertySpec(new MAPIProptagPropertySpec(0x42001E));
                }
                return _sent_representing_name;
            }
        }

        private static MAPIProperty _rcvd_representing_entryid;

        /// <summary>
        /// (public) entry id containing entry ID of the person the sender received the message on behalf of.
        /// </summary>
        public static MAPIProperty PR_RCVD_REPRESENTING_ENTRYID
        {
            get
            {
                if (_rcvd_representing_entryid == null)
                {
                    _rcvd_representing_entryid = new MAPIProperty("PR_RCVD_REPRESENTING_ENTRYID", typeof(byte[]));
                    _rcvd_representing_entryid.AddPropertySpec(new MAPIProptagPropertySpec(0x430102));
                }
                return _rcvd_representing_entryid;
            }
        }

        private static MAPIProperty _sent_representing_entryid;

        /// <summary>
        /// (public) entry id containing entry ID of the person who sent the message
        /// </summary>
        public static MAPIProperty PR_SENT_REPRESENTING_ENTRYID
        {
            get
            {
                if (_sent_representing_entryid == null)
                {
                    _sent_representing_entryid = new MAPIProperty("PR_SENT_REPRESENTING_ENTRYID", typeof(byte[]));
                    _sent_representing_entryid.AddPropertySpec(new MAPIProptagPropertySpec(0x410102));
                }
                return _sent_representing_entryid;
            }
        }

        private static MAPIProperty _sender_entryid;

        /// <summary>
        /// (public) entry id containing entry ID of the message sender.
        /// </summary>
        public static MAPIProperty PR_SENDER_ENTRYID
        {
            get
            {
                if (_sender_entryid == null)
                {
                    _sender_entryid = new MAPIProperty("PR_SENDER_ENTRYID", typeof(byte[]));
                    _sender_entryid.AddPropertySpec(new MAPIProptagPropertySpec(0xC190102));
                }
                return _sender_entryid;
            }
        }

        private static MAPIProperty _pr_flag_status;

        /// <summary>
        /// (public) Integr=32:
        ///     1 = Complete
        ///     2 = Marked for action
        /// Integer=0 (10903, res. 115) NoFlag
        /// </summary>
        public static MAPIProperty PR_FLAG_STATUS
        {
            get
            {
                if (_pr_flag_status == null)
                {
                    _pr_flag_status = new MAPIProperty("PR_FLAG_STATUS", typeof(int));
                    // Type 0x0003 (PT_I4) matches the int value type.
                    _pr_flag_status.AddPropertySpec(new MAPIProptagPropertySpec(0x10900003));
                }
                return _pr_flag_status;
            }
        }

        private static MAPIProperty _change_key;

        /// <summary>
        /// (public) A binary value, up to 22 bytes (on Exchange the value is always 22 bytes), 
        /// that indicates a given version of a set properties on a single message or folder. 
        /// The change key allows a client application to detect conflicting changes.
        /// </summary>
        public static MAPIProperty PR_CHANGE_KEY
        {
            get
            {
                if (_change_key == null)
                {
                    _change_key = new MAPIProperty("PR_CHANGE_KEY", typeof(byte[]));
                    _change_key.AddPropertySpec(new MAPIProptagPropertySpec(0x65E20102));
                }
                return _change_key;
            }
        }

        private static MAPIProperty _message_flags;

        /// <summary>
        /// (public) Integer=3:
        ///     1 = Read
        ///     2 = Unsent
        ///     4 = Unmodified
        ///     8 = Submit
        ///     16 = Unsel
        ///     32 = Resend
        /// </summary>
        public static MAPIProperty PR_MESSAGE_FLAGS
        {
            get
            {
                if (_message_flags == null)
                {
                    _message_flags = new MAPIProperty("PR_MESSAGE_FLAGS", typeof(int));
                    _message_flags.AddPropertySpec(new MAPIProptagPropertySpec(0xE070003));
                }
                return _message_flags;
            }
        }

        private static MAPIProperty _internet_article_number;

        /// <summary>
        /// NNTP news item record number.
        /// </summary>
        public static MAPIProperty PR_INTERNET_ARTICLE_NUMBER
        {
            get
            {
                if (_internet_article_number == null)
                {
                    _internet_article_number = new MAPIProperty("PR_INTERNET_ARTICLE_NUMBER", typeof(int));
                    _internet_article_number.AddPropertySpec(new MAPIProptagPropertySpec(0xE230003));
                }
                return _internet_article_number;
            }
        }

        private static MAPIProperty _long_term_entryid_from_table;

        /// <summary>
        /// (public) Determines the long-term entry ID of the message.
        /// </summary>
        public static MAPIProperty PR_LONG_TERM_ENTRYID_FROM_TABLE
        {
            get
            {
                if (_long_term_entryid_from_table == null)
                {
                    _long_term_entryid_from_table = new MAPIProperty("PR_LONG_TERM_ENTRYID_FROM_TABLE", typeof(byte[]));
                    _long_term_entryid_from_table.AddPropertySpec(new MAPIProptagPropertySpec(MAPIProptagPropertySpec.PR_LONGTERM_ENTRYID_FROM_TABLE));
                }
                return _long_term_entryid_from_table;
            }
        }

        private static MAPIProperty _pr_subject;

        /// <summary>
        /// (public) The subject line of a Subject object, usually copied from the PR_CONVERSATION_TOPIC property.
        /// </summary>
        public static MAPIProperty PR_SUBJECT
        {
            get
            {
                if (_pr_subject == null)
                {
                    _pr_subject = new MAPIProperty("PR_SUBJECT", typeof(string));
                    _pr_subject.AddPropertySpec(new MAPIProptagPropertySpec(0x0037001F));
                }
                return _pr_subject;
            }
        }

        private static MAPIProperty _pr_body;

        /// <summary>
        /// (public) Text representation of actual mail message.
        /// </summary>
        public static MAPIProperty PR_BODY
        {
            get
            {
                if (_pr_body == null)
                {
                    _pr_body = new MAPIProperty("PR_BODY", typeof(string));
                    _pr_body.AddPropertySpec(new MAPIProptagPropertySpec(0x1000001F));
                }
                return _pr_body;
            }
        }

        private static MAPIProperty _pr_html;
        /// <summary>
        /// HTML representation of msg, coded as bytes
        /// </summary>
        public static MAPIProperty PR_HTML
        {
            get
            {
                if (_pr_html == null)
                {
                    _pr_html = new MAPIProperty("PR_HTML", typeof(byte[]));
                    _pr_html.AddPropertySpec(new MAPIProptagPropertySpec(0x10130102));
                }
                return _pr_html;
            }
        }

        private static MAPIProperty _PR_EMS_AB_PROXY_ADDRESSES;
        /// <summary>
        /// All E-Mail addressess for current user
        /// </summary>
        public static MAPIProperty PR_EMS_AB_PROXY_ADDRESSES
        {
            get
            {
                if (_PR_EMS_AB_PROXY_ADDRESSES == null)
                {
                    _PR_EMS_AB_PROXY_ADDRESSES = new MAPIProperty("PR_EMS_AB_PROXY_ADDRESSES", typeof(string[]));
                    // The tag is above int.MaxValue, so it is stored as a negative int through an
                    // unchecked cast. Its low half 0x101E is PT_MV_STRING8, a multi-valued string,
                    // matching string[].
                    _PR_EMS_AB_PROXY_ADDRESSES.AddPropertySpec(new MAPIProptagPropertySpec(unchecked((int)0x800f101e)));
                }
                return _PR_EMS_AB_PROXY_ADDRESSES;
            }
        }
    }
}
