using System;
using System.Collections.Generic;
using System.IO;

namespace almedor.wamp
{
	/// <summary>
	/// Peer is a wamp peer, it can send and receive message, but it doesn't
	/// define any message handling (the ClientSession class does)
	/// </summary>
	public class Peer
	{
		string name;
		ILogger logger;

		/// <summary>
		/// Action to send a memory stream that contain a binary message, the 
		/// implementation of the action is supposed to keep the memory stream
		/// (by copying or otherwise)
		/// </summary>
		public System.Action<MemoryStream> sender;

		/// <summary>
		/// dictionnary containing message type to message action mapping
		/// </summary>
		Dictionary<MessageType, System.Action<ParsedMessage>> messageHandler = new Dictionary<MessageType, System.Action<ParsedMessage>>();
		/// <summary>
		/// dictionnary containing error type to error action mapping
		/// </summary>
		Dictionary<MessageType, System.Action<ParsedMessage>> errorHandler = new Dictionary<MessageType, System.Action<ParsedMessage>>();


		/// <summary>
		/// Shared across calls, so OnRecv cannot be reentered safely and handlers must not keep the
		/// message.
		/// </summary>
		ParsedMessage m = new ParsedMessage();
		MemoryStream send_stream = new MemoryStream();

		public Peer(string name)
		{
			this.name = name;
		}

		public ILogger Logger
		{
			set
			{
				this.logger = value;
			}
		}

		public string Name
		{
			get { return name; }
		}

		public void registerHandler(MessageType type, System.Action<ParsedMessage> f)
		{
			messageHandler[type] = f;
		}

		public void registerErrorHandler(MessageType type, System.Action<ParsedMessage> f)
		{
			errorHandler[type] = f;
		}

		/// <summary>
		/// call when a msgpack buffer is available in data after reception of one wamp message
		/// </summary>
		/// <param name="data">the serialized message data</param>
		/// <param name="count">size of data array</param>
		public void OnRecv(byte[] data, int count)
		{
			m.setData(data);
			if (m.Type == MessageType.Error)
			{
				MessageType type = (MessageType)m.ErrorType;

				if (errorHandler.ContainsKey(type))
					errorHandler[type](m);
				else
					throw new Exception("No error handler registered for type " + type.ToString());
			}
			else if (messageHandler.ContainsKey(m.Type))
			{
				messageHandler[m.Type](m);
			}
			else
			{
				throw new Exception("No message handler registered for type " + m.Type.ToString());
			}

		}

		/// <summary>
		/// The stream is cleared and reused for every send. This is why sender has to copy the
		/// bytes before the next SendMessage.
		/// </summary>
		public void SendMessage(Message m)
		{
			send_stream.SetLength(0);
			send_stream.Position = 0;
			m.Write(send_stream);
			sender(send_stream);
		}
	}
}
