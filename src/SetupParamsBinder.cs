using System;
using System.Collections;
using System.Reflection;
using System.Runtime.Serialization;
using Sherpa.SherpaBSTier;

namespace ValraRia.Data
{
	/// <summary>
	/// Binds a saved setup parameter stream only to the parameter types and the types they hold, so
	/// that a stream naming any other type is refused before that type is made.
	/// </summary>
	public class SetupParamsBinder : SerializationBinder
	{
		private static readonly Type[] mAllowedTypes = { typeof(FileParams), typeof(MonitorBrowserParam),
			typeof(ElementSelect), typeof(ElementOrder), typeof(ColFilterList), typeof(ArrayList) };

		public override Type BindToType(string assemblyName, string typeName)
		{
			string assembly = new AssemblyName(assemblyName).Name;
			foreach (Type type in mAllowedTypes)
			{
				if ((type.FullName == typeName) && (type.Assembly.GetName().Name == assembly))
					return type;
			}
			throw new SerializationException("Type not allowed in the query parameters - " + typeName);
		}
	}
}
