/*
 * Builds, encodes and decodes WAMP messages as MessagePack arrays. Static factories take an
 * instance from a shared pool, set its type and the fields that type uses, and return it. Callers
 * then add details, options, args and kwargs through the generic accessors. Write emits an array
 * header whose length counts the fixed fields plus any trailing args and kwargs, then the type
 * code and each field in wire order, all through Registry. Read and Parse reverse this: the type
 * code picks a branch, and the array length decides whether args and kwargs follow. Dispose
 * disposes the three collections and returns the instance to the pool.
 */
using System;
using System.IO;
using almedor.serialization;
using almedor.serialization.msgpack;

namespace almedor.wamp
{
    public partial class Message : IDisposable
    {
        //pool for objects
        static private ObjectPool<Message> pool = new ObjectPool<Message>(10, null, null);


        /// <summary>
        /// Type code set by the factory. Write and Read branch on it, and WriteHeader writes it as
        /// an int right after the array header.
        /// </summary>
        MessageType type;
        string realm;
        string reason;
        string error;
        string topic;
        string procedure;
        string signature;
        string auth_method;
        /// <summary>
        /// Ids for the session, request, publication, subscription and registration. Each message
        /// type writes only the Ids named in its own branch of Write, so an unused Id is never
        /// encoded.
        /// </summary>
        Id session;
        Id requestId;
        Id publication;
        Id subscription;
        Id registration;
        /// <summary>
        /// Used only by Error: the type code of the request that failed, written as an int before
        /// the request id.
        /// </summary>
        MessageType errorType;

        /// <summary>
        /// Read-only views. The fields change only through the factories, the assignments in Read
        /// and reuse of a pooled instance.
        /// </summary>
        public MessageType Type { get { return type; } }
        public String Realm { get { return realm; } }
        public Id SessionId { get { return session; } }
        public String Reason { get { return reason; } }
        public String ErrorMessage { get { return error; } }
        public String Topic { get { return topic; } }
        public String Procedure { get { return procedure; } }
        public Id RequestId { get { return requestId; } }
        public Id PublicationId { get { return publication; } }
        public Id SubscriptionId { get { return subscription; } }
        public Id RegistrationId { get { return registration; } }
        public MessageType ErrorType { get { return errorType; } }
        public String Signature { get { return signature; } }
        public String AuthenticationMethod { get { return auth_method; } }



        //factory methods
        static Message getMessage(MessageType t)
        {
            // Pooled instances keep whatever fields and collections they held before; factories
            // set only the fields their type needs.
            Message m = pool.getObject();
            // Only the type is set here. Each public factory below sets the remaining fields for
            // its message type before returning the same pooled instance.
            m.type = t;
            return m;
        }



        /// <summary>
        /// Hello carries only the realm. Details such as roles are added afterwards with addDetail
        /// and written as the attributes map.
        /// </summary>
        public static Message Hello(String realm)
        {
            Message m = getMessage(MessageType.Hello);
            m.realm = realm;
            return m;
        }

        public static Message Welcome(Id id)
        {
            Message m = getMessage(MessageType.Welcome);
            m.session = id;
            return m;
        }

        public static Message Challenge(string method)
        {
            Message m = getMessage(MessageType.Challenge);
            m.auth_method = method;
            return m;
        }

        public static Message Authenticate(string signature)
        {
            Message m = getMessage(MessageType.Authenticate);
            m.signature = signature;
            return m;
        }

        public static Message Abort(String reason)
        {
            Message m = getMessage(MessageType.Abort);
            m.reason = reason;
            return m;
        }

        public static Message Goodbye(String reason)
        {
            Message m = getMessage(MessageType.Goodbye);
            m.reason = reason;
            return m;
        }

        /// <summary>
        /// The type parameter is the failed request's type and goes into errorType. The message's
        /// own type is always Error.
        /// </summary>
        public static Message Error(MessageType type, Id requestid, string error)
        {
            Message m = getMessage(MessageType.Error);
            m.errorType = type;
            m.requestId = requestid;
            m.error = error;
            return m;
        }

        public static Message Publish(Id requestid, String topic)
        {
            Message m = getMessage(MessageType.Publish);
            m.requestId = requestid;
            m.topic = topic;
            return m;
        }

        public static Message Published(Id requestid, Id publication)
        {
            Message m = getMessage(MessageType.Published);
            m.requestId = requestid;
            m.publication = publication;
            return m;
        }

        public static Message Subscribe(Id requestid, String topic)
        {
            Message m = getMessage(MessageType.Subscribe);
            m.requestId = requestid;
            m.topic = topic;
            return m;
        }

        public static Message Subscribed(Id requestid, Id subscription)
        {
            Message m = getMessage(MessageType.Subscribed);
            m.requestId = requestid;
            m.subscription = subscription;
            return m;
        }

        public static Message Unsubscribe(Id requestid, Id subscription)
        {
            Message m = getMessage(MessageType.Unsubscribe);
            m.requestId = requestid;
            m.subscription = subscription;
            return m;
        }

        public static Message Unsubscribed(Id requestid)
        {
            Message m = getMessage(MessageType.Unsubscribed);
            m.requestId = requestid;
            return m;
        }

        /// <summary>
        /// Event has no request id. It is identified only by the subscription and publication Ids.
        /// </summary>
        public static Message Event(Id subscription, Id publication)
        {
            Message m = getMessage(MessageType.Event);
            m.subscription = subscription;
            m.publication = publication;
            return m;
        }

        public static Message Call(Id request, String procedure)
        {
            Message m = getMessage(MessageType.Call);
            m.requestId = request;
            m.procedure = procedure;
            return m;
        }

        /// <summary>
        /// Result carries only the request id. Its payload is added afterwards with addArg and
        /// addKwArg, and written only when non-empty.
        /// </summary>
        public static Message Result(Id request)
        {
            Message m = getMessage(MessageType.Result);
            m.requestId = request;
            return m;
        }

        public static Message Register(Id request, String procedure)
        {
            Message m = getMessage(MessageType.Register);
            m.requestId = request;
            m.procedure = procedure;
            return m;
        }

        public static Message Registered(Id request, Id registration)
        {
            Message m = getMessage(MessageType.Registered);
            m.requestId = request;
            m.registration = registration;
            return m;
        }

        public static Message UnRegister(Id request, Id registration)
        {
            Message m = getMessage(MessageType.Unregister);
            m.requestId = request;
            m.registration = registration;
            return m;
        }

        public static Message UnRegistered(Id request)
        {
            Message m = getMessage(MessageType.Unregistered);
            m.requestId = request;
            return m;
        }

        public static Message Invocation(Id request, Id registration)
        {
            Message m = getMessage(MessageType.Invocation);
            m.requestId = request;
            m.registration = registration;
            return m;
        }

        /// <summary>
        /// Like Result: only the request id is stored here, and any payload follows in args and
        /// kwargs.
        /// </summary>
        public static Message Yield(Id request)
        {
            Message m = getMessage(MessageType.Yield);
            m.requestId = request;
            return m;
        }

        /// <summary>
        /// Instance field initializers, so each collection is created once per constructed Message
        /// and kept across pool reuse. Dispose calls Dispose on each collection before the instance
        /// goes back to the pool.
        /// </summary>
        HeterogeneousArray args = new HeterogeneousArray();
        HeterogeneousMap kwArgs = new HeterogeneousMap();
        HeterogeneousMap attributes = new HeterogeneousMap();

        /// <summary>
        /// Details and options share one attributes map, so a detail and an option with the same
        /// key overwrite each other.
        /// </summary>
        public void addDetail<T>(string key, T value)
        {
            attributes.SetItem<T>(key, value);
        }

        public T getDetail<T>(string key)
        {
            return attributes.GetItem<T>(key);
        }

        public void addOption<T>(string key, T value)
        {
            attributes.SetItem<T>(key, value);
        }

        public T getOption<T>(string key)
        {
            return attributes.GetItem<T>(key);
        }

        public void addArg<T>(T arg)
        {
            // Appends through the collection's AddItem. getArg later reads the stored values by
            // index.
            args.AddItem<T>(arg);
        }

        public void addKwArg<T>(string name, T value)
        {
            kwArgs.SetItem<T>(name, value);
        }

        public T getArg<T>(int idx)
        {
            return args.GetItem<T>(idx);
        }

        public T getKwArg<T>(string key)
        {
            return kwArgs.GetItem<T>(key);
        }

        /// <summary>
        /// Args are written whenever kwargs are present, even if empty, because protocol positions
        /// require the list before the dict.
        /// </summary>
        void WriteArgs(System.IO.Stream dest)
        {
            // With no args and no kwargs nothing is written here, which matches WriteHeader adding
            // 0 to the array length.
            if (args.Count > 0 || kwArgs.Count > 0)
            {
                Registry.Write(dest, args);
            }
            // The kwargs map is written only when it has entries, so an empty map costs neither a
            // byte nor an array slot.
            if (kwArgs.Count > 0)
            {
                Registry.Write(dest, kwArgs);
            }
        }

        static void WriteId(Id id, System.IO.Stream dest)
        {
            // Ids are written as signed 64-bit; valid ids stay below 2^53, so the sign bit is
            // never set.
            Registry.Write(dest, (Int64)(id.Value));
        }

        /// <summary>
        /// The array length must match what WriteArgs emits: base + 2 with kwargs, base + 1 with
        /// args only.
        /// </summary>
        void WriteHeader(int base_length, System.IO.Stream dest)
        {
            // Example: a Call with two args and no kwargs has base 4, giving a length of 5: type,
            // request id, options, procedure and the args list.
            int length = base_length;
            if (kwArgs.Count > 0)
            {
                length += 2;
            }
            else if (args.Count > 0)
            {
                length += 1;
            }
            // The type code is counted in base_length. Base 3 for Hello means three elements:
            // type, realm and details.
            xsm_headers.WriteArrayHeader(length, dest);
            Registry.Write(dest, (int)(type));

        }

        static void WriteString(string value, System.IO.Stream dest)
        {
            Registry.Write(dest, value);
        }

        void WriteAttributes(System.IO.Stream dest)
        {
            Registry.Write(dest, attributes);
        }

        /// <summary>
        /// Set the fields and collections before calling this. A type with no branch below writes
        /// nothing, not even the array header.
        /// </summary>
        public void Write(System.IO.Stream dest)
        {
            if (type == MessageType.Hello)
            {
                WriteHeader(3, dest);
                WriteString(realm, dest);
                WriteAttributes(dest);
            }
            else if (type == MessageType.Welcome)
            {
                WriteHeader(3, dest);
                WriteId(session, dest);
                WriteAttributes(dest);
            }
            else if (type == MessageType.Challenge)
            {
                WriteHeader(3, dest);
                WriteString(auth_method, dest);
                WriteAttributes(dest);
            }
            else if (type == MessageType.Authenticate)
            {
                WriteHeader(3, dest);
                WriteString(signature, dest);
                WriteAttributes(dest);
            }
            else if (type == MessageType.Abort || type == MessageType.Goodbye)
            {
                // On the wire Abort and Goodbye put the details before the reason string.
                WriteHeader(3, dest);
                WriteAttributes(dest);
                WriteString(reason, dest);

            }
            else if (type == MessageType.Error)
            {
                // Error layout: type, request type, request id, details, error uri, then optional
                // args and kwargs.
                WriteHeader(5, dest);

                // The failed request's type code, written as a plain int like the message's own
                // type.
                Registry.Write(dest, (int)(errorType));
                WriteId(requestId, dest);
                WriteAttributes(dest);
                WriteString(error, dest);
                WriteArgs(dest);
            }
            else if (type == MessageType.Publish)
            {
                WriteHeader(4, dest);
                WriteId(requestId, dest);
                WriteAttributes(dest);
                WriteString(topic, dest);
                WriteArgs(dest);
            }
            else if (type == MessageType.Published)
            {
                // Published, Subscribed, Unsubscribe, Registered and Unregister carry no details
                // map.
                WriteHeader(3, dest);
                // Two Ids follow the type code, matching base 3: type, request id, publication.
                WriteId(requestId, dest);
                WriteId(publication, dest);
            }
            else if (type == MessageType.Subscribe)
            {
                WriteHeader(4, dest);
                WriteId(requestId, dest);
                WriteAttributes(dest);
                WriteString(topic, dest);
            }
            else if(type == MessageType.Subscribed || type == MessageType.Unsubscribe)
            {
                WriteHeader(3, dest);
                WriteId(requestId, dest);
                WriteId(subscription, dest);
            }
            else if (type == MessageType.Unsubscribed)
            {
                // Base 2: only the type code and the request id.
                WriteHeader(2, dest);
                WriteId(requestId, dest);
            }
            else if (type == MessageType.Event)
            {
                // Base 4 is type, subscription, publication and details. Args and kwargs follow
                // only when present.
                WriteHeader(4, dest);
                WriteId(subscription, dest);
                WriteId(publication, dest);
                WriteAttributes(dest);
                WriteArgs(dest);
            }
            else if (type == MessageType.Call)
            {
                WriteHeader(4, dest);
                WriteId(requestId, dest);
                WriteAttributes(dest);
                WriteString(procedure, dest);
                WriteArgs(dest);
            }
            else if (type == MessageType.Result)
            {
                // Base 3 is type, request id and details. The result payload travels entirely in
                // args and kwargs.
                WriteHeader(3, dest);
                WriteId(requestId, dest);
                WriteAttributes(dest);
                WriteArgs(dest);
            }
            else if (type == MessageType.Register)
            {
                WriteHeader(4, dest);
                WriteId(requestId, dest);
                WriteAttributes(dest);
                WriteString(procedure, dest);
            }
            else if (type == MessageType.Registered || type == MessageType.Unregister)
            {
                WriteHeader(3, dest);
                WriteId(requestId, dest);
                WriteId(registration, dest);
            }
            else if (type == MessageType.Unregistered)
            {
                WriteHeader(2, dest);
                WriteId(requestId, dest);
            }
            else if (type == MessageType.Invocation)
            {
                WriteHeader(4, dest);
                WriteId(requestId, dest);
                WriteId(registration, dest);
                WriteAttributes(dest);
                WriteArgs(dest);
            }
            else if (type == MessageType.Yield)
            {
                WriteHeader(3, dest);
                WriteId(requestId, dest);
                WriteAttributes(dest);
                WriteArgs(dest);
            }
        }

        /// <summary>
        /// Passed by ref, so Registry.Read can fill the existing map or assign a new one in its
        /// place.
        /// </summary>
        void ReadAttributes(System.IO.Stream src)
        {
           Registry.Read(src, ref attributes);
        }

        void ReadArgs(System.IO.Stream src)
        {
            Registry.Read(src,ref  args);
        }

        void ReadKwArgs(System.IO.Stream src)
        {
            Registry.Read(src, ref kwArgs);
        }

        /// <summary>
        /// Each Read helper starts from a default that Registry.Read overwrites.
        /// </summary>
        static string ReadString(System.IO.Stream src)
        {
            string result = "";
            Registry.Read(src, ref result);
            return result;
        }

        static int ReadInt(System.IO.Stream src)
        {
            int value = 0;
            Registry.Read(src, ref value);
            return value;
        }

        static Id ReadId(System.IO.Stream src)
        {
            // Read as signed 64-bit to match WriteId, then cast to unsigned for the Id
            // constructor. In C#'s default unchecked context a negative value on the wire becomes
            // a large ulong.
            Int64 value=0;
            Registry.Read(src, ref value);
            return new Id((ulong)value);
        }

        public static Message Parse(byte[] data)
        {
            // Wraps the whole array. Read consumes one message, so any bytes after it are ignored.
            MemoryStream src = new MemoryStream(data);
            return Read(src);
            
        }

        public static Message Read(System.IO.Stream src)
        {
            Message m = null;
            // The array size says whether the optional trailing args and kwargs are present; it is
            // compared against each type's fixed field count.
            int arraysize = xsm_headers.ReadArrayHeader(src);
            // The type code is read as an int right after the array header, the same way
            // WriteHeader writes it.
            int type_int = 0;
            Registry.Read(src, ref type_int);

            // Cast without a range check. A code with no matching branch falls through to the
            // final return.
            MessageType type = (MessageType)(type_int);
            if (type == MessageType.Hello)
            {
                // The factory argument is read first because it is the first field after the type
                // code.
                m = Hello(ReadString(src));
                m.ReadAttributes(src);

            }
            else if (type == MessageType.Welcome)
            {
                m = Welcome(ReadId(src));
                m.ReadAttributes(src);
            }
            else if (type == MessageType.Challenge)
            {
                m = Challenge(ReadString(src));
                m.ReadAttributes(src);
            }
            else if (type == MessageType.Authenticate)
            {
                m = Authenticate(ReadString(src));
                m.ReadAttributes(src);
            }
            else if (type == MessageType.Abort)
            {
                // Factories are called with placeholders and the fields are filled in wire order,
                // because the reason follows the details.
                m = Abort("");
                m.ReadAttributes(src);
                m.reason = ReadString(src);
            }
            else if (type == MessageType.Goodbye)
            {
                m = Goodbye("");
                m.ReadAttributes(src);
                m.reason = ReadString(src);
            
            }
            else if (type == MessageType.Error)
            {
                // Both values are read before the factory call because it takes them as arguments.
                // Their order here matches the wire.
                int errt = ReadInt(src);
                Id requestid = ReadId(src);
                m = Error((MessageType)(errt), requestid, "");
                m.ReadAttributes(src);
                m.error = ReadString(src);
                // Error has 5 fixed fields, so 6 means args are present and 7 means kwargs too.
                if(arraysize>5)
                {
                    m.ReadArgs(src);
                }
                if ( arraysize > 6)
                {
                    m.ReadKwArgs(src);
                }
            }
            else if (type == MessageType.Publish)
            {
                m = Publish(ReadId(src), "");
                m.ReadAttributes(src);
                m.topic = ReadString(src);
                // Publish has 4 fixed elements: type, request id, options and topic. A length of 5
                // adds args, and 6 adds kwargs.
                if (arraysize > 4)
                {
                    m.ReadArgs(src);
                }
                if (arraysize > 5)
                {
                    m.ReadKwArgs(src);
                }
            }
            else if (type == MessageType.Published)
            {
                // The placeholder Ids are overwritten at once from the stream, in wire order.
                m = Published(Id.Null,Id.Null);
                m.requestId = ReadId(src);
                m.publication = ReadId(src);
            }
            else if (type == MessageType.Subscribe)
            {
                // The null topic is a placeholder, replaced by the string read after the options
                // map.
                m = Subscribe(Id.Null, null);
                m.requestId = ReadId(src);
                m.ReadAttributes(src);
                m.topic = ReadString(src);
            }
            else if (type == MessageType.Subscribed)
            {
                m = Subscribed(Id.Null, Id.Null);
                m.requestId = ReadId(src);
                m.subscription = ReadId(src);

            }
            else if(type == MessageType.Unsubscribe)
            {
                m = Unsubscribe(Id.Null, Id.Null);
                m.requestId = ReadId(src);
                m.subscription = ReadId(src);
            }
            else if (type == MessageType.Unsubscribed)
            {
                m = Unsubscribed(Id.Null);
                m.requestId = ReadId(src);

            }
            else if (type == MessageType.Event)
            {
                m = Event(Id.Null,Id.Null);
                m.subscription = ReadId(src);
                m.publication = ReadId(src);
                m.ReadAttributes(src);
                // Event has 4 fixed elements: type, subscription, publication and details. The
                // extra elements are read in order, args before kwargs.
                if (arraysize > 4)
                {
                    m.ReadArgs(src);
                }
                if (arraysize > 5)
                {
                    m.ReadKwArgs(src);
                }

            }
            else if (type == MessageType.Call)
            {
                m = Call(Id.Null,"");
                m.requestId = ReadId(src);
                m.ReadAttributes(src);
                m.procedure = ReadString(src);
                if (arraysize > 4)
                {
                    m.ReadArgs(src);
                }
                if (arraysize > 5)
                {
                    m.ReadKwArgs(src);
                }
            }

            else if (type == MessageType.Result)
            {
                m = Result(Id.Null);
                m.requestId = ReadId(src);
                m.ReadAttributes(src);
                // Result has 3 fixed elements: type, request id and details. A length of 4 adds
                // args, and 5 adds kwargs.
                if (arraysize > 3)
                {
                    m.ReadArgs(src);
                }
                if (arraysize > 4)
                {
                    m.ReadKwArgs(src);
                }
            }

            else if (type == MessageType.Register)

            {
                m = Register(Id.Null, "");
                m.requestId = ReadId(src);
                m.ReadAttributes(src);
                m.procedure = ReadString(src);

            }
            else if (type == MessageType.Registered)
            {
                m = Registered(Id.Null, Id.Null);
                m.requestId = ReadId(src);
                m.registration = ReadId(src);

            }
            else if (type == MessageType.Unregister)
            {
                m = UnRegister(Id.Null, Id.Null);
                m.requestId = ReadId(src);
                m.registration = ReadId(src);
            }
            else if (type == MessageType.Unregistered)
            {
                m = UnRegistered(Id.Null);
                m.requestId = ReadId(src);
            }
            else if (type == MessageType.Invocation)
            {
                m = Invocation(Id.Null,Id.Null);
                m.requestId = ReadId(src);
                m.registration = ReadId(src);
                m.ReadAttributes(src);

                // Same thresholds as Event, since Invocation also has 4 fixed elements: type,
                // request id, registration and details.
                if (arraysize > 4)
                {
                    m.ReadArgs(src);
                }
                if (arraysize > 5)
                {
                    m.ReadKwArgs(src);
                }

            }
            else if (type == MessageType.Yield)
            {

                m = Yield(Id.Null);
                m.requestId = ReadId(src);
                m.ReadAttributes(src);

                // Same thresholds as Result: 3 fixed elements, then optional args and kwargs.
                if (arraysize > 3)
                {
                    m.ReadArgs(src);
                }
                if (arraysize > 4)
                {
                    m.ReadKwArgs(src);
                }
            }
            // Returns null for an unknown type; the rest of the stream is left unread.
            return m;
        }

        /// <summary>
        /// Serializes again to show the bytes as space-separated hex, for example "93 01 ..." style
        /// output.
        /// </summary>
        public string DumpBytes()
        {
            // Encodes the current state into a fresh stream, so the dump reflects exactly what
            // Write would send.
            MemoryStream s = new MemoryStream();
            Write(s);
            System.Text.StringBuilder sb = new System.Text.StringBuilder((int)s.Length * 2);
            // Rewinds after Write, which leaves the position at the end, where ReadByte would
            // return -1.
            s.Position = 0;
            for ( int i=0; i<s.Length; ++i)
            {
                int b = s.ReadByte();
                // Each byte becomes two lowercase hex digits plus a space, so 0x1 and 0xab give
                // "01 ab " with a trailing space.
                sb.AppendFormat("{0:x2} ", b);
            }
            return sb.ToString();
        }



        // IDispose

        public void Dispose()
        {
            // The collections are disposed before releasing, so the next getObject receives this
            // instance with its collections already disposed.
            args.Dispose();
            kwArgs.Dispose();
            attributes.Dispose();

            // The instance goes back to the pool, so it must not be used after Dispose; in the
            // shown code the scalar fields are not reset.
            pool.releaseObject(this);
        }

    }
}
