/*
 * Marks fields for synchronization with an optional hook method name, and wraps each such field in
 * a reflected XdeSyncVarHolder<T>, where T is the field's type, so callers handle every synced
 * field through one non-generic API. CreateVarInterface sets info and component before calling
 * Initialize.
 */
using System;
using System.Reflection;
using UnityEngine;
using System.Threading.Tasks;
using xsm2;
using almedor.wamp;

namespace XdeNetwork
{
  // add attribute
  [AttributeUsage(AttributeTargets.Field)]
  public class XdeSyncVar : Attribute {
    /// <summary>
    /// Hook method name given in the attribute, as in [XdeSyncVar("OnSizeModified")]; null from the
    /// parameterless constructor.
    /// </summary>
    public string m_hook;
    public XdeSyncVar(string hook) {
      m_hook = hook;
    }
    public XdeSyncVar() {
      m_hook = null;
    }
  }

  // wrap xsm in concrete class (avoid generic monster)
  public abstract class XdeSyncVarInterface {
    public FieldInfo info;
    public Component component;
    public string    varTopic;
    public Task<Id>  task;

    public abstract void Initialize(FieldInfo fi, System.Object target, string customCB);
    public abstract bool CheckChanged();
    public abstract void ReadValue();
    public abstract System.Object GetValue();
    public abstract void SetValue(System.Object o);
    public abstract void Publish(xsm2.XsmClient client);
    public abstract void Bind(xsm2.XsmClient client);
    /// <summary>
    /// async void, so callers cannot await it; use UnbindAsync when completion matters.
    /// </summary>
    public async void Unbind(xsm2.XsmClient client) {
      await UnbindAsync(client);
    }
    public async Task UnbindAsync(xsm2.XsmClient client) {
      // Does nothing while task is null; otherwise task.Result waits for the bind task to finish
      // before its Id is unbound.
      if(task != null)
        await client.unbind_rpc(task.Result);
    }

    public static XdeSyncVarInterface CreateVarInterface(FieldInfo info, Component c, string hook) {
      var type = info.FieldType;
      var xdi  = (XdeSyncVarInterface)Activator.CreateInstance(typeof(XdeSyncVarHolder<>).MakeGenericType(type));
      xdi.info = info;
      xdi.component = c;
      xdi.Initialize(info, c, hook);
      return xdi;
    }
  }
}
