/*
 * Gives indexed access to one msgpack-encoded WAMP message array without copying it. setData
 * parses the top-level array, takes the type from element 0, and then uses the static position
 * tables to point the argument, keyword-argument and details/options views at sub-ranges of the
 * same buffer. Other accessors read fixed indices on demand, so setData must run first. Peer
 * reuses one instance for every received message, so values read from it belong only to the
 * current message.
 */
using System;
using System.Collections.Generic;
using almedor.serialization.msgpack;

namespace almedor.wamp
{
	public class ParsedMessage
	{
		/// <summary>
		/// Top-level array view over the whole buffer; the three views below are re-pointed into it
		/// by setData.
		/// </summary>
		private ParsedArray elements = new ParsedArray();
		private ParsedArray arguments = new ParsedArray();
		private ParsedMap kwArguments = new ParsedMap();
		private ParsedMap attributes = new ParsedMap();
		private byte[] data;
		private MessageType type;

		public ParsedMessage()
		{
		}

		public void setData(byte[] data)
		{
			// The outer array starts at byte 0 of the buffer.
			elements.setData(data, 0);
			int t = 0;
			elements.Read<int>(0, ref t);
			type = (MessageType)t;

			if (HasArgs)
			{
				// Offset converts an element index into a byte position. For a Call [48, reqId,
				// options, procedure, args, kwargs], args is at index 4 and kwargs at 5.
				uint arg_pos = elements.Offset(arg_position[type]);
				arguments.setData(data, arg_pos);
			}
			if (HasKwArgs)
			{
				uint kwarg_pos = elements.Offset(arg_position[type] + 1);
				kwArguments.setData(data, kwarg_pos);
			}

			if (attributes_position.ContainsKey(type))
			{
				uint attr_pos = elements.Offset(attributes_position[type]);
				attributes.setData(data, attr_pos);
			}
		}

		/// <summary>
		/// Index of the details/options dictionary for each type. For example, Error [8, reqType,
		/// reqId, details, error, ...] has it at 3.
		/// </summary>
		static Dictionary<MessageType, int> attributes_position = new Dictionary<MessageType, int>
		{
			{ MessageType.Hello, 2 },
			{ MessageType.Welcome, 2 },
			{ MessageType.Authenticate, 2 },
			{ MessageType.Challenge, 2 },
			{ MessageType.Abort, 1 },
			{ MessageType.Goodbye, 1 },
			{ MessageType.Error, 3 },
			{ MessageType.Publish, 2 },
			{ MessageType.Subscribe, 2 },
			{ MessageType.Event, 3 },
			{ MessageType.Call, 2 },
			{ MessageType.Result, 2 },
			{ MessageType.Register, 2 },
			{ MessageType.Invocation, 3 },
			{ MessageType.Yield, 2 },
		};

		/// <summary>
		/// Error keeps its request id at index 2 because index 1 holds the type of the failed
		/// request.
		/// </summary>
		static Dictionary<MessageType, int> reqId_position = new Dictionary<MessageType, int>
		{
			{ MessageType.Error, 2 },
			{ MessageType.Publish, 1 },
			{ MessageType.Published, 1 },
			{ MessageType.Subscribe, 1 },
			{ MessageType.Subscribed, 1 },
			{ MessageType.Unsubscribe, 1 },
			{ MessageType.Unsubscribed, 1 },
			{ MessageType.Call, 1 },
			{ MessageType.Result, 1 },
			{ MessageType.Register, 1 },
			{ MessageType.Registered, 1 },
			{ MessageType.Unregister, 1 },
			{ MessageType.Unregistered, 1 },
			{ MessageType.Invocation, 1 },
			{ MessageType.Yield, 1 },
		};

		/// <summary>
		/// Index of the positional-args list; the keyword-args map is taken to be the next element.
		/// </summary>
		static Dictionary<MessageType, int> arg_position = new Dictionary<MessageType, int>
		{
			{ MessageType.Error,     5},
			{ MessageType.Publish,   4},
			{ MessageType.Event,     4},
			{ MessageType.Call,      4},
			{ MessageType.Result,    3},
			{ MessageType.Invocation,4},
			{ MessageType.Yield,     3},
		};

		public bool HasArgs
		{
			// The args field is optional. A Result with Size 3 gives 3 < 3, which is false, so
			// there are no args.
			get { return arg_position.ContainsKey(type) && arg_position[type] < elements.Size; }
		}

		public bool HasKwArgs
		{
			// Needs one more element than args: a Result with Size 4 has args but no kwargs.
			get { return arg_position.ContainsKey(type) && (arg_position[type] + 1) < elements.Size; }
		}

		/// <summary>
		/// Details and options share the same attributes map, so HasDetail and HasOption behave
		/// identically.
		/// </summary>
		public bool HasDetail(string key)
		{
			return attributes.ContainsKey(key);
		}

		public bool HasOption(string key)
		{
			return attributes.ContainsKey(key);
		}

		public T GetDetail<T>(string key)
		{
			return attributes.Read<T>(key);
		}

		public T GetOption<T>(string key)
		{
			return attributes.Read<T>(key);
		}

		public MsgPackObject GetArguments()
		{
			return arguments.GetMsgPackObject();
		}

		public T GetArg<T>(int idx)
		{
			return arguments.Read<T>(idx);
		}

		public void GetArg<T>(int idx, ref T value)
		{
			arguments.Read<T>(idx, ref value);
		}

		public T GetKwArg<T>(string key)
		{
			return kwArguments.Read<T>(key);
		}

		public MessageType Type
		{
			get { return type; }
		}
		public string Realm 
		{
			// Realm, SessionId, AuthMethod and Signature all read index 1, each valid only for its
			// own message type.
			get { return ReadString(1); }
		}

		Id ReadId(int pos)
		{
			// Ids are read as signed 64-bit and reinterpreted as ulong.
			return new Id((ulong)elements.Read<long>(pos));
		}

		/// <summary>
		/// Writes into an existing Id instead of returning a new one; used with Subscriber's
		/// reusable field.
		/// </summary>
		void ReadId(int pos, ref Id value)
		{
			long tmp = 0;
			elements.Read(pos, ref tmp);
			value.Value = (ulong)tmp;
		}

		string ReadString(int pos)
		{
			return elements.Read<string>(pos);
		}

		public Id SessionId 
		{ 
			get { return ReadId(1); }
		}

		public string Reason
		{
			get { return ReadString(2); }
		}

		public string AuthMethod
		{
			get { return ReadString(1); }
		}

		public string Signature
		{
			get { return ReadString(1); }
		}

		public MessageType ErrorType
		{
			get
			{
				// Index 1 of an Error holds the failed request's type; Peer dispatches error
				// handlers on it.
				return (MessageType)elements.Read<int>(1);
			}
		}

		public Id RequestId
		{
			get 
			{
				// Throws KeyNotFoundException for types without a request id, such as Event or
				// Hello.
				return ReadId(reqId_position[type]);
			}
		}

		public string ErrorMessage
		{
			get { return ReadString(4); }
		}

		public string Topic
		{
			get { return ReadString(3); }
		}

		public Id PublicationId
		{
			get { return ReadId(2); }
		}

		public Id SubscriptionId 
		{
			// Event [36, subId, ...] carries the subscription at 1; Subscribed [33, reqId, subId]
			// carries it at 2.
			get { return (type == MessageType.Event) ? ReadId(1) : ReadId(2); }
		}

		public void GetSubscriptionId(ref Id id)
		{
			int pos = (type == MessageType.Event) ? 1 : 2;
			ReadId(pos, ref id);
		}

		public string Procedure 
		{
			get { return ReadString(3); }
		}

		public Id RegistrationId 
		{
			get { return ReadId(2); }
		}

		public string DumpBytes()
		{
			return elements.DumpBytes();
		}
	}
}
