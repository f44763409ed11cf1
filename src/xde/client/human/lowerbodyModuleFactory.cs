/*
 * Builds a LowerBody only when the type string is exactly human/LowerBody, returning null for any
 * other type.
 */
using xde_types;
using xde.client.core;

namespace xde.client.human {
    public class lowerbodyModuleFactory : IModuleFactory {
      public IClientComponent createComponent( string type, XdeClient client, long id ) {
        if ( type == "human/LowerBody" ) {
          return new LowerBody( client, id );
        }
        return null;
      }
    }
}
