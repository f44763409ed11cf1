/*
 * Maps a component type string to a new client component built with the given client and id, so
 * callers can create the matching object by its type name.
 */
using almedor;

namespace xde.client.core
{

public class couplingsModuleFactory : IModuleFactory
{
  public IClientComponent createComponent(string type, XdeClient client, long id)
  {
      if(type == "core/CartesianPDCoupling")
        return new CartesianPDCoupling(client, id);

              if(type == "core/CartesianPDCouplingMonitor")
        return new CartesianPDCouplingMonitor(client, id);

              if(type == "core/InternalPDCoupling")
        return new InternalPDCoupling(client, id);

              if(type == "core/InternalPDCouplingMonitor")
        return new InternalPDCouplingMonitor(client, id);

              if(type == "core/ExternalWrench")
        return new ExternalWrench(client, id);

              if(type == "core/ForceSensor")
        return new ForceSensor(client, id);

              if(type == "core/ForceSensorMonitor")
        return new ForceSensorMonitor(client, id);

              if(type == "core/SerialForceSensor")
        return new SerialForceSensor(client, id);

      
   // Any type string not matched exactly (C# string == is an ordinal, case-sensitive comparison)
   // yields null, so callers must handle null for unknown types.
   return null;
  }
}

}
