/*
 * Creates a Model when the type string is "control/Model" and returns null for every other type.
 */
using xde.client.core;

namespace xde.client.control {
  public class modelModuleFactory : IModuleFactory {
    static modelModuleFactory() {
    }
    public IClientComponent createComponent(string type, XdeClient client, long id) {
      if(type == "control/Model") {
        return new Model(client, id);
      } else return null;
    }
  }
}
