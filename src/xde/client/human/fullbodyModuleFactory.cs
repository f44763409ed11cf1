/*
 * Maps a component type string to a new human client component, after registering two morphology
 * handlers with Registry once, on first use of the factory.
 */
using System;
using almedor.serialization.msgpack;
using xde_types.human;
using xde.client.human;

namespace xde.client.human
{
    public class fullbodyModuleFactory : IModuleFactory
    {
        /// <summary>
        /// Runs once before the first instance is created, so both registrations are in place
        /// before any component is built.
        /// </summary>
        static fullbodyModuleFactory()
        {
            Registry.Register<morpho_parameters_generator>(new xde_morpho_parameters_generator());
            Registry.Register<morphological_parameters>(new xde_morphological_parameters());
        }

        public IClientComponent createComponent(
            String type, XdeClient client, Int64 id)
        {
            // Matching is exact and case-sensitive; any other string, null included, falls through
            // to return null.
            if (type == "human/MorphologicalParameters")
            {
                return new MorphologicalParameters(client, id);
            }
            else
            if (type == "human/FullBody")
            {
                return new FullBody(client, id);
            }


            // Unknown type
            return null;
        }
    }
}
