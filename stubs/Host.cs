// Stands in for the CAD host: loads the subassembly class by name and makes its four calls.
using System;

namespace Host
{
	class Program
	{
		static void Main()
		{
			Type subassemblyType = Type.GetType("Subassembly.Bordstein_mit_Rundung_und_Betonmulde, Subassembly", true);
			Object subassembly = Activator.CreateInstance(subassemblyType);
			foreach (string call in new string[] { "GetLogicalNames", "GetInputParameters", "GetOutputParameters", "Draw" })
				subassemblyType.GetMethod(call).Invoke(subassembly, null);
		}
	}
}
