/*
 * Mirrors one field of a target object over the network. Initialize compiles a getter, a setter
 * and an equality test between the field and a cached copy, StoredValue. CheckChanged reports
 * whether the field differs from that copy, Publish sends the copy, and Bind routes incoming
 * values into RemoteUpdate, which refreshes the copy and then either the field or a hook.
 * Initialize must run first, since the other members call its delegates.
 */
using System;
using System.Linq.Expressions;

using System.Reflection;

using UnityEngine;
using System.Net.Mime;

namespace XdeNetwork
{
    public class XdeSyncVarHolder<T> : XdeSyncVarInterface
    {
        public T StoredValue
        {
            get 
            {
                // The first read pulls the current field value into the copy, so the getter does
                // not hand back the default of T merely because nothing was stored yet.
                if (!stored_value_initialized)
                {
                    ReadValue();
                }
                return stored_value;
            }
            set
            {
                stored_value_initialized = true;
                stored_value = value;
            }
        }

        private T stored_value;
        private bool stored_value_initialized;

        public Func<bool> compare;
        public Func<T> getField;
        public Action<T> setField;
        public Action<T> customCB;

        public override string ToString()
        {
            return "SyncVarHolder<" + typeof(T).Name + ">(Field(" + info.Name + ") : holding " + this.StoredValue.ToString();
        }

        public override void Initialize(FieldInfo fi, System.Object target, string customCB)
        {
            this.stored_value_initialized = false;
            
            // create getter field
            MemberExpression exprFI = Expression.Field(Expression.Constant(target), fi);
            LambdaExpression lambda = Expression.Lambda(typeof(Func<T>), exprFI);
            getField = (Func<T>)lambda.Compile();


            // create setter field 
            ParameterExpression value = Expression.Parameter(typeof(T));
            LambdaExpression lambda2 = Expression.Lambda(typeof(Action<T>), Expression.Assign(exprFI, value), value);
            setField = (Action<T>)lambda2.Compile();


            // create equal
            MemberExpression exprStored = Expression.Field(Expression.Constant(this), "stored_value");
            // The comparison reads this holder's stored_value each time it runs, not the value
            // present at Initialize. Expression.Equal requires an equality operator for T, and a
            // type without one makes this line throw.
            LambdaExpression lambda3 = Expression.Lambda(typeof(Func<bool>), Expression.Equal(exprStored, exprFI));
            this.compare = (Func<bool>)lambda3.Compile();

            // check type of hook method
            this.CheckHook(target, customCB);
        }

        private void RemoteUpdate(T t)
        {
            StoredValue = t;
            // A valid hook replaces the field write: the field is set only when no hook was bound,
            // so a hook that wants the field updated must set it itself.
            if (customCB != null)
                customCB(t);
            else
                setField(t);
        }

        public override void ReadValue()
        {
            if(getField == null)
            {
                Debug.LogError("getField is not ready yet.");
            }
            StoredValue = getField();
        }

        public override System.Object GetValue()
        {
            return StoredValue;
        }

        /// <summary>
        /// Unlike RemoteUpdate, this writes the field directly and never calls the hook; the cast
        /// throws if o is not a T.
        /// </summary>
        public override void SetValue(System.Object o)
        {
            StoredValue = (T)o;
            setField((T)o);
        }

        public override bool CheckChanged()
        {
            if (!stored_value_initialized)
            {
                ReadValue();
            }

            // After each field change this stays true until ReadValue or a set brings the copy
            // back in line. On the first call, the copy is loaded from the field just before the
            // comparison.
            return !compare();
        }

        /// <summary>
        /// Sends the cached copy, not a fresh read of the field.
        /// </summary>
        public override void Publish(xsm2.XsmClient client)
        {
            client.send_rpc<T>(varTopic, false, StoredValue);
        }

        public override void Bind(xsm2.XsmClient client)
        {
            // Incoming values go through RemoteUpdate, which stores the value and then writes the
            // field or calls the hook.
            this.task = client.bind_rpc<T>(varTopic, (T s) => RemoteUpdate(s));
        }

        private void CheckHook(System.Object target, string hook)
        {
            // determine the hook method 
            if (hook != null && hook.Length > 0)
            {
                // get the method
                try
                {
                    MethodInfo mi = target.GetType().GetMethod(hook, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                    if (mi != null)
                    {
                        var paramList =
                            mi.GetParameters();
                        // The hook must be an instance method, public or not, that returns void
                        // and takes exactly one parameter of type T. A mismatch, a missing method
                        // or an ambiguous overload is logged and leaves customCB unset, so
                        // RemoteUpdate falls back to writing the field.
                        if (mi.ReturnType != typeof(void) || paramList.Length != 1 || paramList[0].ParameterType != typeof(T))
                        {
                            Debug.LogError("dync var hook method is not of type Action<" + typeof(T).Name + ">");
                            return;
                        }
                        customCB = (Action<T>)mi.CreateDelegate(typeof(Action<T>), target);
                    }
                    else
                    {
                        Debug.LogError("couldn't find hook method " + hook);
                    }
                }
                catch (AmbiguousMatchException)
                {
                    Debug.LogError("ambiguous hook method : " + hook);
                }
            }
        }
    }


}
