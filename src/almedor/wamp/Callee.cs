/*
 * Exposes local functions as remotely callable procedures over a ClientSession. Registering and
 * unregistering are request and reply: each request gets a random Id, and its pending
 * TaskCompletionSource is stored under that Id before the message is sent. The matching
 * Registered, Unregistered or error reply then completes the task and removes the entry. A
 * confirmed registration moves its handler into invocationHandler under the registration Id that
 * came back. Each Invocation message is dispatched through that table, and the handler's Yield or
 * an Error is sent in reply.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using almedor.serialization.msgpack;

namespace almedor.wamp
{
	public class Callee
	{
		/// <summary>
		/// Active handlers keyed by the registration Id from a Registered reply. OnRegistered fills
		/// it, OnUnregistered empties it and OnInvocation reads it.
		/// </summary>
		private Dictionary<Id, Func<ParsedMessage, Message>> invocationHandler
			= new Dictionary<Id, Func<ParsedMessage, Message>>();

		/// <summary>
		/// Registrations awaiting a reply, keyed by request Id. Each entry holds the task to
		/// complete and the handler to install once the registration is confirmed.
		/// </summary>
		private Dictionary<Id, Tuple<TaskCompletionSource<Id>, Func<ParsedMessage, Message>>> 
			ongoing_registration = new Dictionary<Id, Tuple<TaskCompletionSource<Id>, Func<ParsedMessage, Message>>>();
		/// <summary>
		/// Unregistrations awaiting a reply, keyed by request Id. Each entry holds the task to
		/// complete and the registration Id to drop from invocationHandler on success.
		/// </summary>
		private Dictionary<Id, Tuple<TaskCompletionSource<Object>, Id>> 
			ongoing_unregistration = new Dictionary<Id, Tuple<TaskCompletionSource<Object>, Id>>();

		private ClientSession session;
        /// <summary>
        /// Hooks the five message kinds this class answers into the session's peer. Replies to
        /// Register and UnRegister arrive through these callbacks, not as return values.
        /// </summary>
        public Callee(ClientSession s)
		{
			session = s;
			session.Peer.registerHandler(MessageType.Registered, OnRegistered);
			session.Peer.registerHandler(MessageType.Unregistered, OnUnregistered);
			session.Peer.registerHandler(MessageType.Invocation, OnInvocation);
			session.Peer.registerErrorHandler(MessageType.Register, OnRegisterError);
			session.Peer.registerErrorHandler(MessageType.Unregister, OnUnRegisterError);
		}

		private void OnRegistered(ParsedMessage m)
		{
			Id req = m.RequestId;
			Id registration = m.RegistrationId;
			// The handler is installed before the task completes, so by the time the awaiting
			// Register resumes, invocations for the new registration already find it. A request Id
			// that is not in the table throws KeyNotFoundException from the indexer.
			invocationHandler[registration] = ongoing_registration[req].Item2;
			ongoing_registration[req].Item1.SetResult(registration);
			ongoing_registration.Remove(req);
		}
		private void OnRegisterError(ParsedMessage m)
		{
			Id req = m.RequestId;
			String error = m.ErrorMessage;
			// The error text from the reply becomes the message of the exception that the awaiting
			// Register rethrows.
			ongoing_registration[req].Item1.SetException(new Exception(error));
			ongoing_registration.Remove(req);
		}

        // Handler for unregistered message
		private void OnUnregistered(ParsedMessage m)
		{
			Id req = m.RequestId;
			// The registration to drop is taken from the pending entry, not from the reply.
			Id unregistration = ongoing_unregistration[req].Item2;
			ongoing_unregistration[req].Item1.SetResult(null);
			ongoing_unregistration.Remove(req);
			invocationHandler.Remove(unregistration);
		}

        // Handler for unregistration errors
		private void OnUnRegisterError(ParsedMessage m)
		{
			Id req = m.RequestId;
			String error = m.ErrorMessage;
			ongoing_unregistration[req].Item1.SetException(new Exception(error));
			ongoing_unregistration.Remove(req);
		}
		private void OnInvocation(ParsedMessage m)
		{
			Id reg = m.RegistrationId;
			// Any exception becomes an Error reply carrying the invocation's request Id and the
			// exception text. This includes KeyNotFoundException for an unknown registration Id
			// and a failed argument conversion inside a typed wrapper.
			try
			{
				Message result = invocationHandler[reg](m);
				session.SendMessage(result);
			}
			catch(Exception e)
			{
				Message error = Message.Error(MessageType.Invocation,m.RequestId,e.Message);
				session.SendMessage(error);
			}
			
		}


		/// <summary>
		/// Resolves with null once the reply arrives. The entry is recorded before sending, so a
		/// quick reply finds it.
		/// </summary>
		public async Task<Object> UnRegister(Id registration)
		{
			TaskCompletionSource<Object> unregistered = new TaskCompletionSource<Object>();
			Id req = Id.Random();
			ongoing_unregistration[req] = new Tuple<TaskCompletionSource<Object>,Id>(unregistered,registration);
			using (Message unreg = Message.UnRegister(req, registration))
			{
				session.SendMessage(unreg);
			}
			return await unregistered.Task;
		}
		/// <summary>
		/// Shared by the typed overloads. It records the pending entry before sending, so a fast
		/// Registered reply can find it. It then resolves with the registration Id that
		/// OnRegistered sets, or throws the error that OnRegisterError sets.
		/// </summary>
		private async Task<Id> Register(string procedure, Func<ParsedMessage, Message> handler)
		{
			Id req = Id.Random();
			TaskCompletionSource<Id> registered = new TaskCompletionSource<Id>();
			// Just record the procedure and wait
			ongoing_registration[req] = new Tuple<TaskCompletionSource<Id>,Func<ParsedMessage, Message>>(registered,handler);

			// Make registration message and send
			using (Message register = Message.Register(req, procedure))
			{
				session.SendMessage(register);
			}

			// async wait for response.
			return await registered.Task;
		}
		/// <summary>
		/// Wraps a function with no arguments. The invocation's arguments are ignored, and the
		/// result is sent back as the single argument of a Yield for the invocation's request.
		/// </summary>
		public async Task<Id> Register<R>(string procedure, Func<R> f)
	    {
            Func<ParsedMessage, Message> handler = (m) =>
            {
                R r = f();
                Message yield = Message.Yield(m.RequestId);
                yield.addArg<R>(r);
                return yield;
            };
            return await Register(procedure, handler);
        }
        /// <summary>
        /// Arguments are read by position, so A0 takes argument 0. The larger overloads below
        /// follow the same pattern up to four arguments.
        /// </summary>
        public async Task<Id> Register<R, A0>(string procedure, Func<A0, R> f)
        {
            Func<ParsedMessage, Message> handler = (m) =>
            {
                R r = f(m.GetArg<A0>(0));
                Message yield = Message.Yield(m.RequestId);
                yield.addArg<R>(r);
                return yield;
            };
            return await Register(procedure, handler);
        }
        public async Task<Id> Register<R, A0, A1>(string procedure, Func<A0, A1, R> f)
        {
            Func<ParsedMessage, Message> handler = (m) =>
            {
                R r = f(m.GetArg<A0>(0),m.GetArg<A1>(1));
                Message yield = Message.Yield(m.RequestId);
                yield.addArg<R>(r);
                return yield;
            };
            return await Register(procedure, handler);
        }
        public async Task<Id> Register<R, A0, A1, A2>(string procedure, Func<A0, A1, A2, R> f)
        {
            Func<ParsedMessage, Message> handler = (m) =>
            {
                R r = f(m.GetArg<A0>(0), m.GetArg<A1>(1), m.GetArg<A2>(2));
                Message yield = Message.Yield(m.RequestId);
                yield.addArg<R>(r);
                return yield;
            };
            return await Register(procedure, handler);
        }
        public async Task<Id> Register<R, A0, A1, A2, A3>(string procedure, Func<A0, A1, A2, A3, R> f)
        {
            Func<ParsedMessage, Message> handler = (m) =>
            {
                R r = f(m.GetArg<A0>(0), m.GetArg<A1>(1), m.GetArg<A2>(2), m.GetArg<A3>(3));
                Message yield = Message.Yield(m.RequestId);
                yield.addArg<R>(r);
                return yield;
            };
            return await Register(procedure, handler);
        }
	}
}
