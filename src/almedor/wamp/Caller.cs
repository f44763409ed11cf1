/*
 * Invokes remote procedures over a ClientSession and turns each reply into an awaited value. Every
 * call gets a random request Id, and a callback for that Id is stored in responseHandlers before
 * the Call message is sent. OnResult also receives Call errors; it runs and removes the callback
 * when the Result or Error for that Id arrives. The callback completes a TaskCompletionSource with
 * argument 0 converted to R, or with the whole argument list as a MsgPackObject. On an error reply
 * it faults the task with the error text.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Dynamic;
using almedor.serialization.msgpack;

namespace almedor.wamp
{
	public class Caller
	{

		/// <summary>
		/// Pending calls keyed by request Id. Each entry lives from just before sending until its
		/// reply is dispatched.
		/// </summary>
		private Dictionary<Id, Action<ParsedMessage>> responseHandlers
			= new Dictionary<Id, Action<ParsedMessage>>();
		private ClientSession session;
		public Caller(ClientSession p)
		{
			session = p;
			session.Peer.registerHandler(MessageType.Result, OnResult);
			session.Peer.registerErrorHandler(MessageType.Call, OnCallError);
		}

		private void OnResult(ParsedMessage m)
		{
			Id id=m.RequestId;
			// The callback runs before the entry is removed. An Id with no pending entry throws
			// KeyNotFoundException from the indexer.
			responseHandlers[id](m);
			responseHandlers.Remove(id);
		}
		private void OnCallError(ParsedMessage m)
		{
			// Errors share the Result path because the stored callback tells the two apart by
			// message type.
			OnResult(m);
		}

		/// <summary>
		/// Typed form: completes with argument 0 of the Result, converted to R.
		/// </summary>
		private async Task<R> CallRPC<R>(Message call)
		{
			// fabric a task to be completed when response arrived.
			TaskCompletionSource<R> res = new TaskCompletionSource<R>();
			
			// Record the task
			responseHandlers[call.RequestId] = m =>
			{
				if(m.Type == MessageType.Error)
				{
					// For an unknown procedure whose details name it, the name is appended, giving
					// for example wamp.error.no_such_procedure : 'add'.
					if(m.ErrorMessage.Equals("wamp.error.no_such_procedure") && m.HasDetail("procedure"))
					{
						var proc_name = m.GetDetail<string>("procedure");
						res.SetException(new Exception(m.ErrorMessage + " : '"+proc_name+"'"));
					}
					else
						res.SetException(new Exception(m.ErrorMessage));
				}
				else if(m.Type == MessageType.Result)
				{
						// A failed conversion of argument 0 to R faults the awaited task instead
						// of escaping into the session's dispatch.
						try
						{
							res.SetResult(m.GetArg<R>(0));
						}
						catch(Exception e)
						{
							res.SetException(e);
						}
				}
			};
			// Send call
			session.SendMessage(call);
			// The request Id was read when the callback was stored, so the message can be released
			// once it is sent.
			call.Dispose();
			// async wait for response
			return await res.Task;
		}
		/// <summary>
		/// Untyped form: completes with the Result's whole argument list, left as a MsgPackObject.
		/// </summary>
		private async Task<MsgPackObject> CallRPC(Message call)
		{
			// fabric a task to be completed when response arrived.
			TaskCompletionSource<MsgPackObject> res = new TaskCompletionSource<MsgPackObject>();
			
			// Record the task
			responseHandlers[call.RequestId] = m =>
			{
				if(m.Type == MessageType.Error)
				{
					if(m.ErrorMessage.Equals("wamp.error.no_such_procedure") && m.HasDetail("procedure"))
					{
						var proc_name = m.GetDetail<string>("procedure");
						res.SetException(new Exception(m.ErrorMessage + " : '"+proc_name+"'"));
					}
					else
						res.SetException(new Exception(m.ErrorMessage));
				}
				else if(m.Type == MessageType.Result)
				{
					res.SetResult(m.GetArguments());
				}
			};
			// Send call
			session.SendMessage(call);
			call.Dispose();
			// async wait for response
			return await res.Task;
		}
		
        public async Task<MsgPackObject> CallRPC(string procedure)
		{
			// Start new Call
			Message call = Message.Call(Id.Random(), procedure);

            return await CallRPC(call);
		}
        /// <summary>
        /// With one type parameter, this overload and CallRPC&lt;R&gt;(string) differ only by
        /// parameter count. CallRPC&lt;int&gt;("p") selects the typed-result form.
        /// CallRPC&lt;int&gt;("p", 5) selects this one, where int is the argument type and the
        /// result stays untyped.
        /// </summary>
        public async Task<MsgPackObject> CallRPC<A0>(string procedure, A0 arg0)
        {
            // Start new Call
            Message call = Message.Call(Id.Random(), procedure);
            // add procedure arguments
            call.addArg<A0>(arg0);

            return await CallRPC(call);
        }
        public async Task<R> CallRPC<R>(string procedure)
		{
			// Start new Call
			Message call = Message.Call(Id.Random(), procedure);

			return await CallRPC<R>(call);
		}
        /// <summary>
        /// Arguments are appended in order, so arg0 becomes argument 0. The larger overloads below
        /// follow the same pattern up to five arguments.
        /// </summary>
        public async Task<R> CallRPC<R, A0>(string procedure, A0 arg0)
        {
            // Start new Call
            Message call = Message.Call(Id.Random(), procedure);
            // add procedure arguments
            call.addArg<A0>(arg0);

            return await CallRPC<R>(call);
        }
        public async Task<R> CallRPC<R, A0, A1>(string procedure, A0 arg0, A1 arg1)
        {
            // Start new Call
            Message call = Message.Call(Id.Random(), procedure);
            // add procedure arguments
            call.addArg<A0>(arg0);
            call.addArg<A1>(arg1);

            return await CallRPC<R>(call);
        }
        public async Task<R> CallRPC<R, A0, A1, A2>(string procedure, A0 arg0, A1 arg1, A2 arg2)
        {
            // Start new Call
            Message call = Message.Call(Id.Random(), procedure);
            // add procedure arguments
            call.addArg<A0>(arg0);
            call.addArg<A1>(arg1);
            call.addArg<A2>(arg2);

            return await CallRPC<R>(call);
        }
        public async Task<R> CallRPC<R, A0, A1, A2, A3>(string procedure, A0 arg0, A1 arg1, A2 arg2, A3 arg3)
        {
            // Start new Call
            Message call = Message.Call(Id.Random(), procedure);
            // add procedure arguments
            call.addArg<A0>(arg0);
            call.addArg<A1>(arg1);
            call.addArg<A2>(arg2);
            call.addArg<A3>(arg3);

            return await CallRPC<R>(call);
        }
        public async Task<R> CallRPC<R, A0, A1, A2, A3, A4>(string procedure, A0 arg0, A1 arg1, A2 arg2, A3 arg3, A4 arg4)
        {
            // Start new Call
            Message call = Message.Call(Id.Random(), procedure);
            // add procedure arguments
            call.addArg<A0>(arg0);
            call.addArg<A1>(arg1);
            call.addArg<A2>(arg2);
            call.addArg<A3>(arg3);
            call.addArg<A4>(arg4);

            return await CallRPC<R>(call);
        }
    }
}
