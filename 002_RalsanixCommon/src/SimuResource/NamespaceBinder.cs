/*
 * Json.NET binder that maps type names under the flat Ralsanix.Common.SimuResource namespace to
 * the same-named types in its J1939 and Profinet sub-namespaces. The map is built once from the
 * executing assembly's types. On write, BindToName emits the full type name with no assembly, and
 * on read BindToType applies the map before resolving the type.
 */
using Newtonsoft.Json.Serialization;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Ralsanix.Common.SimuResource
{
    public class NamespaceBinder : ISerializationBinder
	{
		static readonly Dictionary<string, string> RedirectMap = new Dictionary<string, string>();

		static NamespaceBinder()
		{
			foreach (var type in Assembly.GetExecutingAssembly().GetTypes().Where(t => t.Namespace != null &&
				(t.Namespace.Equals(newNamespaceJ1939) || t.Namespace.Equals(newNamespaceProfinet))))
			{
				string key = oldNamespace + "." + type.Name;
				string value = type.FullName;
				RedirectMap[key] = value;
			}
		}

		const string oldNamespace = "Ralsanix.Common.SimuResource";
		const string newNamespaceJ1939 = "Ralsanix.Common.SimuResource.J1939";
		const string newNamespaceProfinet = "Ralsanix.Common.SimuResource.Profinet";

		public Type BindToType(string assemblyName, string typeName)
		{
			// Redirect type names if necessary
			if (RedirectMap.TryGetValue(typeName, out string newTypeName))
			{
				typeName = newTypeName;
			}

			// Falls back to the unqualified name when the assembly-qualified lookup returns null.
			return Type.GetType($"{typeName}, {assemblyName}") ?? Type.GetType(typeName);
		}

		public void BindToName(Type serializedType, out string assemblyName, out string typeName)
		{
			assemblyName = null;
			typeName = serializedType.FullName;
		}
	}

}
