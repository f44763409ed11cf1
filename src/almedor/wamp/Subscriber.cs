using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Reflection;
using System.Linq.Expressions;

namespace almedor.wamp
{
	/// <summary>
	/// the subscriber implements methods to subscribe/unsubscribe to a topic 
	/// for a given wamp session
	/// </summary>
	public class Subscriber
	{
		ClientSession session;


		/// <summary>
		/// create a subscriber for a client session
		/// </summary>
		/// <param name="s"></param>
		public Subscriber(ClientSession s)
		{
			session = s;
			session.Peer.registerHandler(MessageType.Subscribed, OnSubscribed);
			session.Peer.registerHandler(MessageType.Unsubscribed, OnUnSubscribed);
			session.Peer.registerHandler(MessageType.Event, OnEvent);
			session.Peer.registerErrorHandler(MessageType.Subscribe, OnSubscribeError);
			session.Peer.registerErrorHandler(MessageType.Unsubscribe, OnUnSubscribeError);
		}
		
		/// <summary>
		/// Keyed by the raw ulong because OnEvent reads into one reused Id and looks up by its
		/// value.
		/// </summary>
		Dictionary<ulong, Action<ParsedMessage>> eventHandler = new Dictionary<ulong, Action<ParsedMessage>>();
		Dictionary<Id, Tuple<TaskCompletionSource<Id>, Action<ParsedMessage>>> ongoing_subscription 
			= new Dictionary<Id, Tuple<TaskCompletionSource<Id>, Action<ParsedMessage>>>();
		Dictionary<Id, Tuple<TaskCompletionSource<Object>, Id>> ongoing_unsubscription = new Dictionary<Id, Tuple<TaskCompletionSource<Object>,Id>>();


		/// <summary>
		/// The handler goes live before the awaiting task completes, so an event that arrives right
		/// after the ack still finds it. An unknown request id throws KeyNotFoundException.
		/// </summary>
		void OnSubscribed(ParsedMessage m)
		{
			Id req_id = m.RequestId;
			Id subscription = m.SubscriptionId;

			eventHandler[subscription.Value] = ongoing_subscription[req_id].Item2;
			ongoing_subscription[req_id].Item1.SetResult(subscription);
			ongoing_subscription.Remove(req_id);

		}

		void OnSubscribeError(ParsedMessage m)
		{
			Id req_id = m.RequestId;
			string error = m.ErrorMessage;
			ongoing_subscription[req_id].Item1.SetException(new Exception(error));
			ongoing_subscription.Remove(req_id);
		}

		/// <summary>
		/// The event handler is removed only after the router confirms, so events keep arriving
		/// until then.
		/// </summary>
		void OnUnSubscribed(ParsedMessage m)
		{
			Id req_id = m.RequestId;
			eventHandler.Remove(ongoing_unsubscription[req_id].Item2.Value);
			ongoing_unsubscription[req_id].Item1.SetResult(null);
			ongoing_unsubscription.Remove(req_id);
		}

		void OnUnSubscribeError(ParsedMessage m)
		{
			Id req_id = m.RequestId;
			string error = m.ErrorMessage;
			ongoing_unsubscription[req_id].Item1.SetException(new Exception(error));
			ongoing_unsubscription.Remove(req_id);
		}

		/// <summary>
		/// Reused for every event to avoid an allocation per message; it is not safe if OnEvent
		/// runs on two threads.
		/// </summary>
		Id sub_id = new Id(1);

		void OnEvent(ParsedMessage m)
		{
			m.GetSubscriptionId(ref sub_id);
			eventHandler[sub_id.Value](m);
		}

		/// <summary>
		/// UnSubscribe from a topic, call this method by 'await'ing for the result
		/// </summary>
		/// <param name="subscription">the subscription id</param>
		/// <returns>the task's result is always null</returns>
		public async Task<Object> UnSubscribe(Id subscription)
		{
			TaskCompletionSource<Object> tc = new TaskCompletionSource<Object>();
			Id id = Id.Random();
			ongoing_unsubscription[id] = new Tuple<TaskCompletionSource<Object>, Id>(tc, subscription);
			using (Message m = Message.Unsubscribe(id, subscription))
			{
				session.SendMessage(m);
			}
			return await tc.Task;
		}

		/// <summary>
		/// The pending entry is stored before sending, because the reply can arrive before
		/// SendMessage returns.
		/// </summary>
		async Task<Id> Subscribe(string topic, Action<ParsedMessage> handler)
		{
			Id id = Id.Random();
			TaskCompletionSource<Id> tc = new TaskCompletionSource<Id>();
			ongoing_subscription[id] = new Tuple<TaskCompletionSource<Id>, Action<ParsedMessage>>(tc, handler);
			using (Message m = Message.Subscribe(id, topic))
			{
				session.SendMessage(m);
			}
			return await tc.Task;
		}

		/// <summary>
		/// Subscribe to a topic, call this method by 'await'ing for the result
		/// the passed action will be called on subscription event with the
		/// arguments being provided as the underlying msgpack object and it 
		/// needs to be deserialized.
		/// This is used in the variadic case, where the number of argument is 
		/// unknown
		/// </summary>
		/// <param name="topic"></param>
		/// <param name="f">this action will be called with the event arguments</param>
		/// <returns></returns>
		public async Task<Id> Subscribe(string topic, Action<serialization.msgpack.MsgPackObject> f)
		{
			Action<ParsedMessage> handler = delegate(ParsedMessage m)
			{
				f(m.GetArguments());
			};
			return await Subscribe(topic, handler);
		}

		/// <summary>
		/// Subscribe to a topic, will directly call the passed method info with 
		/// the provied target object. The method used cannot return anything, and
		/// the event arguments will be deserialized from the msgpack buffer and passed to the
		/// method
		/// </summary>
		/// <param name="topic"></param>
		/// <param name="mi">the method info (must have return type void),e.g., typeof(someClass).GetMethod("someMemberMethod")</param>
		/// <param name="target">the target object</param>
		/// <returns></returns>
		public async Task<Id> Subscribe(string topic, MethodInfo mi, Object target)
		{
			ParameterInfo[] pi = mi.GetParameters();
			if (pi.Length == 0)
			{
				return await Subscribe(topic, (Action)mi.CreateDelegate(typeof(Action), target));
			}
			var size = pi.Length;
			ConstantExpression ce = Expression.Constant(target);
			var messageParameter = Expression.Parameter(typeof(ParsedMessage));
			MethodCallExpression[] mce = new MethodCallExpression[size];
			// Picks the GetArg overload that takes only an index and returns the value, not the
			// ref form.
			var getArg = typeof(ParsedMessage).GetMethod("GetArg", new Type[] { typeof(int) });
			for (int i=0;i<size;i++)
			{
				MethodInfo method = getArg.MakeGenericMethod(pi[i].ParameterType);
				mce[i] = Expression.Call(messageParameter, method, Expression.Constant(i));
			}

			// Compiling is costly, so it happens once per subscription and not per event.
			Action<ParsedMessage> handler = (Action<ParsedMessage>)Expression.Lambda(Expression.Call(ce, mi, mce), messageParameter).Compile();

			return await Subscribe(topic, handler);
		}
		
		/// <summary>
		/// Same as above except the the target's method cannot return anything and 
		/// cannot have any argument
		/// </summary>
		/// <param name="topic"></param>
		/// <param name="f">the method to call (for instance `new Action(delegate {  /* stuff /*})` or `new Action(SomeClass.SomeStaticMethod)` )</param>
		/// <returns>the subscription id</returns>
		public async Task<Id> Subscribe(string topic, Action f)
		{
			Action<ParsedMessage> handler = delegate(ParsedMessage m)
			{
				f();
			};
			return await Subscribe(topic, handler);
		}

		T arg_default_value<T>()
		{
			return serialization.msgpack.Registry.DefaultValue<T>();
		}

		/// <summary>
		/// Subscribe to a topic, call this method by 'await'ing for the result
		/// the passed action will be called on subscription event with the
		/// arguments being deserialized from the corresponding type, in this
		/// define the method should take 1 (one) argument
		/// </summary>
		/// <typeparam name="A0"></typeparam>
		/// <param name="topic"></param>
		/// <param name="f">the method to call for incoming events</param>
		/// <returns></returns>
		public async Task<Id> Subscribe<A0>(string topic, Action<A0> f)
		{
			// The captured locals are reused on each event and filled in place through the ref
			// form of GetArg, which can avoid a new allocation when the registry default gives a
			// reusable instance. The same value may therefore be handed to f again on the next
			// event, so f should not keep it.
			A0 arg0 = arg_default_value<A0>();
			Action<ParsedMessage> handler = delegate(ParsedMessage m)
			{
				m.GetArg<A0>(0, ref arg0);
				f(arg0);
			};
			return await Subscribe(topic, handler);
		}

		/// <summary>
		/// Subscribe to a topic,call this method by 'await'ing for the result
		/// the passed action will be called on subscription event with the
		/// arguments being deserialized from the corresponding type, in this
		/// define the method should take 2 (two) arguments
		/// </summary>
		/// <typeparam name="A0"></typeparam>
		/// <typeparam name="A1"></typeparam>
		/// <param name="topic"></param>
		/// <param name="f">the method to call for incoming events</param>
		/// <returns>the subscription id</returns>
		public async Task<Id> Subscribe<A0, A1>(string topic, Action<A0, A1> f)
		{
			A0 arg0 = arg_default_value<A0>();
			A1 arg1 = arg_default_value<A1>();
			Action<ParsedMessage> handler = delegate(ParsedMessage m)
			{
				m.GetArg<A0>(0, ref arg0);
				m.GetArg<A1>(1, ref arg1);
				f(arg0, arg1);
			};
			return await Subscribe(topic, handler);
		}

		/// <summary>
		/// Subscribe to a topic, call this method by 'await'ing for the result
		/// the passed action will be called on subscription event with the
		/// arguments being deserialized from the corresponding type, in this
		/// define the method should take 3 (three) argument
		/// </summary>
		/// <typeparam name="A0"></typeparam>
		/// <typeparam name="A1"></typeparam>
		/// <typeparam name="A2"></typeparam>
		/// <param name="topic"></param>
		/// <param name="f">the method to call for incoming events</param>
		/// <returns>the subscription id</returns>
		public async Task<Id> Subscribe<A0, A1, A2>(string topic, Action<A0, A1, A2> f)
		{
			A0 arg0 = arg_default_value<A0>();
			A1 arg1 = arg_default_value<A1>();
			A2 arg2 = arg_default_value<A2>();
			Action<ParsedMessage> handler = delegate(ParsedMessage m)
			{
				m.GetArg<A0>(0, ref arg0);
				m.GetArg<A1>(1, ref arg1);
				m.GetArg<A2>(2, ref arg2);
				f(arg0, arg1, arg2);
			};
			return await Subscribe(topic, handler);
		}

		/// <summary>
		/// Subscribe to a topic, call this method by 'await'ing for the result
		/// the passed action will be called on subscription event with the
		/// arguments being deserialized from the corresponding type, in this
		/// define the method should take 4 (four) argument
		/// </summary>
		/// <typeparam name="A0"></typeparam>
		/// <typeparam name="A1"></typeparam>
		/// <typeparam name="A2"></typeparam>
		/// <typeparam name="A3"></typeparam>
		/// <param name="topic"></param>
		/// <param name="f">the method to call for incoming events</param>
		/// <returns>the subscription id</returns>
		public async Task<Id> Subscribe<A0, A1, A2, A3>(string topic, Action<A0, A1, A2, A3> f)
		{
			A0 arg0 = arg_default_value<A0>();
			A1 arg1 = arg_default_value<A1>();
			A2 arg2 = arg_default_value<A2>();
			A3 arg3 = arg_default_value<A3>();
			Action<ParsedMessage> handler = delegate(ParsedMessage m)
			{
				m.GetArg<A0>(0, ref arg0);
				m.GetArg<A1>(1, ref arg1);
				m.GetArg<A2>(2, ref arg2);
				m.GetArg<A3>(3, ref arg3);
				f(arg0, arg1, arg2, arg3);
			};
			return await Subscribe(topic, handler);
		}

		/// <summary>
		/// Subscribe to a topic, call this method by 'await'ing for the result
		/// the passed action will be called on subscription event with the
		/// arguments being deserialized from the corresponding type, in this
		/// define the method should take 5 (five) argument
		/// </summary>
		/// <typeparam name="A0"></typeparam>
		/// <typeparam name="A1"></typeparam>
		/// <typeparam name="A2"></typeparam>
		/// <typeparam name="A3"></typeparam>
		/// <typeparam name="A4"></typeparam>
		/// <param name="topic"></param>
		/// <param name="f">the method to call for incoming events</param>
		/// <returns>the subscription id</returns>
		public async Task<Id> Subscribe<A0, A1, A2, A3, A4>(string topic, Action<A0, A1, A2, A3, A4> f)
		{
			A0 arg0 = arg_default_value<A0>();
			A1 arg1 = arg_default_value<A1>();
			A2 arg2 = arg_default_value<A2>();
			A3 arg3 = arg_default_value<A3>();
			A4 arg4 = arg_default_value<A4>();
			Action<ParsedMessage> handler = delegate(ParsedMessage m)
			{
				m.GetArg<A0>(0, ref arg0);
				m.GetArg<A1>(1, ref arg1);
				m.GetArg<A2>(2, ref arg2);
				m.GetArg<A3>(3, ref arg3);
				m.GetArg<A4>(4, ref arg4);
				f(arg0, arg1, arg2, arg3, arg4);
				    
			};
			return await Subscribe(topic, handler);
		}

		/// <summary>
		/// Subscribe to a topic, call this method by 'await'ing for the result
		/// the passed action will be called on subscription event with the
		/// arguments being deserialized from the corresponding type, in this
		/// define the method should take 6 (six) argument
		/// </summary>
		/// <typeparam name="A0"></typeparam>
		/// <typeparam name="A1"></typeparam>
		/// <typeparam name="A2"></typeparam>
		/// <typeparam name="A3"></typeparam>
		/// <typeparam name="A4"></typeparam>
		/// <typeparam name="A5"></typeparam>
		/// <param name="topic"></param>
		/// <param name="f">the method to call for incoming events</param>
		/// <returns>the subscription id</returns>
		public async Task<Id> Subscribe<A0, A1, A2, A3, A4, A5>(string topic, Action<A0, A1, A2, A3, A4, A5> f)
		{
			A0 arg0 = arg_default_value<A0>();
			A1 arg1 = arg_default_value<A1>();
			A2 arg2 = arg_default_value<A2>();
			A3 arg3 = arg_default_value<A3>();
			A4 arg4 = arg_default_value<A4>();
			A5 arg5 = arg_default_value<A5>();
			Action<ParsedMessage> handler = delegate(ParsedMessage m)
			{
				m.GetArg<A0>(0, ref arg0);
				m.GetArg<A1>(1, ref arg1);
				m.GetArg<A2>(2, ref arg2);
				m.GetArg<A3>(3, ref arg3);
				m.GetArg<A4>(4, ref arg4);
				m.GetArg<A5>(5, ref arg5);
				f(arg0, arg1, arg2, arg3, arg4, arg5);
			};
			return await Subscribe(topic, handler);
		}

		/// <summary>
		/// Subscribe to a topic, call this method by 'await'ing for the result
		/// the passed action will be called on subscription event with the
		/// arguments being deserialized from the corresponding type, in this
		/// define the method should take 7 (seven) argument
		/// </summary>
		/// <typeparam name="A0"></typeparam>
		/// <typeparam name="A1"></typeparam>
		/// <typeparam name="A2"></typeparam>
		/// <typeparam name="A3"></typeparam>
		/// <typeparam name="A4"></typeparam>
		/// <typeparam name="A5"></typeparam>
		/// <typeparam name="A6"></typeparam>
		/// <param name="topic"></param>
		/// <param name="f">the method to call for incoming events</param>
		/// <returns>the subscription id</returns>
		public async Task<Id> Subscribe<A0, A1, A2, A3, A4, A5, A6>(string topic, Action<A0, A1, A2, A3, A4, A5, A6> f)
		{
			A0 arg0 = arg_default_value<A0>();
			A1 arg1 = arg_default_value<A1>();
			A2 arg2 = arg_default_value<A2>();
			A3 arg3 = arg_default_value<A3>();
			A4 arg4 = arg_default_value<A4>();
			A5 arg5 = arg_default_value<A5>();
			A6 arg6 = arg_default_value<A6>();
			Action<ParsedMessage> handler = delegate(ParsedMessage m)
			{
				m.GetArg<A0>(0, ref arg0);
				m.GetArg<A1>(1, ref arg1);
				m.GetArg<A2>(2, ref arg2);
				m.GetArg<A3>(3, ref arg3);
				m.GetArg<A4>(4, ref arg4);
				m.GetArg<A5>(5, ref arg5);
				m.GetArg<A6>(6, ref arg6);
				f(arg0, arg1, arg2, arg3, arg4, arg5, arg6);
			};
			return await Subscribe(topic, handler);
		}

		/// <summary>
		/// Subscribe to a topic, call this method by 'await'ing for the result
		/// the passed action will be called on subscription event with the
		/// arguments being deserialized from the corresponding type, in this
		/// define the method should take 8 (eight) argument
		/// </summary>
		/// <typeparam name="A0"></typeparam>
		/// <typeparam name="A1"></typeparam>
		/// <typeparam name="A2"></typeparam>
		/// <typeparam name="A3"></typeparam>
		/// <typeparam name="A4"></typeparam>
		/// <typeparam name="A5"></typeparam>
		/// <typeparam name="A6"></typeparam>
		/// <typeparam name="A7"></typeparam>
		/// <param name="topic"></param>
		/// <param name="f">the method to call for incoming events</param>
		/// <returns>the subscription id</returns>
		public async Task<Id> Subscribe<A0, A1, A2, A3, A4, A5, A6, A7>(string topic, Action<A0, A1, A2, A3, A4, A5, A6, A7> f)
		{
			A0 arg0 = arg_default_value<A0>();
			A1 arg1 = arg_default_value<A1>();
			A2 arg2 = arg_default_value<A2>();
			A3 arg3 = arg_default_value<A3>();
			A4 arg4 = arg_default_value<A4>();
			A5 arg5 = arg_default_value<A5>();
			A6 arg6 = arg_default_value<A6>();
			A7 arg7 = arg_default_value<A7>();
			Action<ParsedMessage> handler = delegate(ParsedMessage m)
			{
				m.GetArg<A0>(0, ref arg0);
				m.GetArg<A1>(1, ref arg1);
				m.GetArg<A2>(2, ref arg2);
				m.GetArg<A3>(3, ref arg3);
				m.GetArg<A4>(4, ref arg4);
				m.GetArg<A5>(5, ref arg5);
				m.GetArg<A6>(6, ref arg6);
				m.GetArg<A7>(7, ref arg7);
				f(arg0, arg1, arg2, arg3, arg4, arg5, arg6, arg7);
			};
			return await Subscribe(topic, handler);
		}

		/// <summary>
		/// Subscribe to a topic, call this method by 'await'ing for the result
		/// the passed action will be called on subscription event with the
		/// arguments being deserialized from the corresponding type, in this
		/// define the method should take 9 (nine) argument
		/// </summary>
		/// <typeparam name="A0"></typeparam>
		/// <typeparam name="A1"></typeparam>
		/// <typeparam name="A2"></typeparam>
		/// <typeparam name="A3"></typeparam>
		/// <typeparam name="A4"></typeparam>
		/// <typeparam name="A5"></typeparam>
		/// <typeparam name="A6"></typeparam>
		/// <typeparam name="A7"></typeparam>
		/// <typeparam name="A8"></typeparam>
		/// <param name="topic"></param>
		/// <param name="f">the method to call for incoming events</param>
		/// <returns>the subscription id</returns>
		public async Task<Id> Subscribe<A0, A1, A2, A3, A4, A5, A6, A7, A8>(string topic, Action<A0, A1, A2, A3, A4, A5, A6, A7, A8> f)
		{
			A0 arg0 = arg_default_value<A0>();
			A1 arg1 = arg_default_value<A1>();
			A2 arg2 = arg_default_value<A2>();
			A3 arg3 = arg_default_value<A3>();
			A4 arg4 = arg_default_value<A4>();
			A5 arg5 = arg_default_value<A5>();
			A6 arg6 = arg_default_value<A6>();
			A7 arg7 = arg_default_value<A7>();
			A8 arg8 = arg_default_value<A8>();
			Action<ParsedMessage> handler = delegate(ParsedMessage m)
			{
				m.GetArg<A0>(0, ref arg0);
				m.GetArg<A1>(1, ref arg1);
				m.GetArg<A2>(2, ref arg2);
				m.GetArg<A3>(3, ref arg3);
				m.GetArg<A4>(4, ref arg4);
				m.GetArg<A5>(5, ref arg5);
				m.GetArg<A6>(6, ref arg6);
				m.GetArg<A7>(7, ref arg7);
				m.GetArg<A8>(8, ref arg8);
				f(arg0, arg1, arg2, arg3, arg4, arg5, arg6, arg7, arg8);
			};
			return await Subscribe(topic, handler);
		}
	}
}
