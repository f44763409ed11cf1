using System;

namespace almedor.wamp
{
	/// <summary>
	/// a publication is basically a pre-built message that can be sent multiple
	/// time to multiple clients
	/// </summary>
	public class Publication
	{
		Message m;

		/// <summary>
		/// create a publication for a topic
		/// </summary>
		/// <param name="topic">the topic to publish to</param>
		public Publication(string topic)
		{
			Id id = Id.Random();
			m = Message.Publish(id, topic);
		}

		/// <summary>
		/// add an argument to the publication
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="arg"></param>
		public void addArg<T>(T arg)
		{
			m.addArg(arg);
		}

		/// <summary>
		/// add an option (keywoard argument to the publication)
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="k"></param>
		/// <param name="v"></param>
		public void addOption<T>(string k, T v)
		{
			m.addOption(k, v);
		}

		/// <summary>
		/// the prebuilt wamp message (read only)
		/// </summary>
		public Message Message 
		{ 
			get { return m; }	
		}
	}


	/// <summary>
	/// Publisher is a class that can be used to publish message over a wamp client session
	/// it exposes a simple interface to publish message for various publication to topics
	/// with argument or option (keyword argument)
	/// </summary>
	public class Publisher
	{
		ClientSession session;

		/// <summary>
		/// create a publisher attached to a given client session
		/// </summary>
		/// <param name="s"></param>
		public Publisher(ClientSession s)
		{
			session = s;
			this.session.Peer.registerHandler(MessageType.Published, OnPublished);
			this.session.Peer.registerErrorHandler(MessageType.Publish, OnPublishError);
		}

		void OnPublished(ParsedMessage m)
		{
			throw new Exception("not implmented");
		}

		void OnPublishError(ParsedMessage m)
		{
			throw new Exception("not implemented");
		}


		/// <summary>
		/// publish a message without any argument 
		/// </summary>
		/// <param name="topic"></param>
		public void Publish(string topic)
		{
			// Each call disposes its message once it is sent; sender has to have copied the stream
			// by then.
			using (Message m = Message.Publish(Id.Random(), topic))
			{
				session.SendMessage(m);
			}
		}

		/// <summary>
		/// publish a message with 1 argument
		/// </summary>
		/// <typeparam name="A0"></typeparam>
		/// <param name="topic"></param>
		/// <param name="arg0"></param>
		public void Publish<A0>(string topic, A0 arg0)
		{
			using (Message m = Message.Publish(Id.Random(), topic))
			{
				m.addArg(arg0);
				session.SendMessage(m);
			}
		}

		/// <summary>
		/// publish a message with 2 arguments
		/// </summary>
		/// <typeparam name="A0"></typeparam>
		/// <typeparam name="A1"></typeparam>
		/// <param name="topic"></param>
		/// <param name="arg0"></param>
		/// <param name="arg1"></param>
		public void Publish<A0, A1>(string topic, A0 arg0, A1 arg1)
		{
			using (Message m = Message.Publish(Id.Random(), topic))
			{
				m.addArg(arg0);
				m.addArg(arg1);
				session.SendMessage(m);
			}
		}

		/// <summary>
		/// publish a messge with 3 arguments
		/// </summary>
		/// <typeparam name="A0"></typeparam>
		/// <typeparam name="A1"></typeparam>
		/// <typeparam name="A2"></typeparam>
		/// <param name="topic"></param>
		/// <param name="arg0"></param>
		/// <param name="arg1"></param>
		/// <param name="arg2"></param>
		public void Publish<A0,A1,A2>(string topic, A0 arg0, A1 arg1, A2 arg2)
		{
			using (Message m = Message.Publish(Id.Random(), topic))
			{
				m.addArg(arg0);
				m.addArg(arg1);
				m.addArg(arg2);
				session.SendMessage(m);
			}
		}

		/// <summary>
		/// publish a message with 4 arguments
		/// </summary>
		/// <typeparam name="A0"></typeparam>
		/// <typeparam name="A1"></typeparam>
		/// <typeparam name="A2"></typeparam>
		/// <typeparam name="A3"></typeparam>
		/// <param name="topic"></param>
		/// <param name="arg0"></param>
		/// <param name="arg1"></param>
		/// <param name="arg2"></param>
		/// <param name="arg3"></param>
		public void Publish<A0,A1,A2,A3>(string topic, A0 arg0, A1 arg1, A2 arg2, A3 arg3)
		{
			using (Message m = Message.Publish(Id.Random(), topic))
			{
				m.addArg(arg0);
				m.addArg(arg1);
				m.addArg(arg2);
				m.addArg(arg3);
				session.SendMessage(m);
			}
		}

		/// <summary>
		/// publish a prepared publication object ot the session
		/// </summary>
		/// <param name="p"></param>
		public void Publish(Publication p)
		{
			// Not disposed here, because the publication owns the message and sends it again.
			session.SendMessage(p.Message);
		}
	}
}
