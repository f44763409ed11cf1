// Stand-in for Netcode's code generation: as Netcode's IL post-processor does, it rewrites each RPC method of the
// assembly ([ServerRpc], [ClientRpc], [Rpc(SendTo...)]) so that a call sends the RPC instead of running the method
// where it is called. Here the sending is the stand-in's NetworkBehaviour.__RpcRuns (stubs/UnityEngine/Netcode), called
// at the top of the method with the method's name, its targets and its ClientRpcParams: the body runs only where
// Netcode runs it. An assembly already rewritten is left as it is.
using System;
using System.Linq;
using Mono.Cecil;
using Mono.Cecil.Cil;
using Mono.Cecil.Rocks;

namespace NetcodeCodegen
{
    static class Program
    {
        const string HOOK = "__RpcRuns";
        // Unity.Netcode.SendTo: a ServerRpc goes to the server, a ClientRpc to the clients and host (those of its params)
        const int SEND_TO_SERVER = 2, SEND_TO_CLIENTS_AND_HOST = 7;

        static int Main(string[] p_args)
        {
            // the assembly, then the folders of the assemblies it references (where the attributes' enums are read)
            string path = p_args[0];
            bool symbols = System.IO.File.Exists(System.IO.Path.ChangeExtension(path, ".pdb"));
            var resolver = new DefaultAssemblyResolver();
            foreach (string folder in p_args.Skip(1)) resolver.AddSearchDirectory(folder);
            using (ModuleDefinition module = ModuleDefinition.ReadModule(path, new ReaderParameters { ReadWrite = true, ReadSymbols = symbols, AssemblyResolver = resolver }))
            {
                int rewritten = 0;
                foreach (MethodDefinition method in module.GetTypes().SelectMany(p_type => p_type.Methods).Where(p_method => p_method.HasBody).ToArray())
                {
                    CustomAttribute rpc = method.CustomAttributes.FirstOrDefault(p_attribute => p_attribute.AttributeType.Namespace == "Unity.Netcode"
                        && (p_attribute.AttributeType.Name == "ServerRpcAttribute" || p_attribute.AttributeType.Name == "ClientRpcAttribute" || p_attribute.AttributeType.Name == "RpcAttribute"));
                    if (rpc == null || method.Body.Instructions.Any(p_instruction => (p_instruction.Operand as MethodReference)?.Name == HOOK)) continue;
                    int target = rpc.AttributeType.Name == "ServerRpcAttribute" ? SEND_TO_SERVER
                        : rpc.AttributeType.Name == "ClientRpcAttribute" ? SEND_TO_CLIENTS_AND_HOST : Convert.ToInt32(rpc.ConstructorArguments[0].Value);
                    Rewrite(module, method, rpc.AttributeType.Scope, target);
                    rewritten++;
                }
                if (rewritten == 0) return 0;
                module.Write(new WriterParameters { WriteSymbols = symbols });
                Console.WriteLine("NetcodeCodegen: " + rewritten + " RPC methods of " + module.Name + " sent as Netcode sends them");
            }
            return 0;
        }

        /// <summary>At the top of the method: if (!this.__RpcRuns("Name", target, (object)clientRpcParams or null)) return;</summary>
        static void Rewrite(ModuleDefinition p_module, MethodDefinition p_method, IMetadataScope p_netcode, int p_target)
        {
            var behaviour = new TypeReference("Unity.Netcode", "NetworkBehaviour", p_module, p_netcode);
            var sendTo = new TypeReference("Unity.Netcode", "SendTo", p_module, p_netcode, true);
            var hook = new MethodReference(HOOK, p_module.TypeSystem.Boolean, behaviour) { HasThis = true };
            hook.Parameters.Add(new ParameterDefinition(p_module.TypeSystem.String));
            hook.Parameters.Add(new ParameterDefinition(sendTo));
            hook.Parameters.Add(new ParameterDefinition(p_module.TypeSystem.Object));
            ParameterDefinition clientParams = p_method.Parameters.FirstOrDefault(p_parameter => p_parameter.ParameterType.FullName == "Unity.Netcode.ClientRpcParams");

            p_method.Body.SimplifyMacros();
            ILProcessor il = p_method.Body.GetILProcessor();
            Instruction first = p_method.Body.Instructions[0];
            il.InsertBefore(first, il.Create(OpCodes.Ldarg_0));
            il.InsertBefore(first, il.Create(OpCodes.Ldstr, p_method.Name));
            il.InsertBefore(first, il.Create(OpCodes.Ldc_I4, p_target));
            if (clientParams != null)
            {
                il.InsertBefore(first, il.Create(OpCodes.Ldarg, clientParams));
                il.InsertBefore(first, il.Create(OpCodes.Box, clientParams.ParameterType));
            }
            else il.InsertBefore(first, il.Create(OpCodes.Ldnull));
            il.InsertBefore(first, il.Create(OpCodes.Call, hook));
            il.InsertBefore(first, il.Create(OpCodes.Brtrue, first));
            il.InsertBefore(first, il.Create(OpCodes.Ret));
            p_method.Body.OptimizeMacros();
        }
    }
}
