// Stands in for the CAD host's proxy template: each call writes its name and the three filled-in values.
using System;

namespace Autodesk.SubassemblyComposer.CivilRuntime
{
	public class %SubassemblyClassName_Proxy%
	{
		private static void Write(string call)
		{
			Console.WriteLine(call + " %SubassemblyClassName_Proxy% %XamlFileName_Proxy% %Version_Proxy%");
		}

		public void Draw()
		{
			Write("Draw");
		}

		public void GetLogicalNames()
		{
			Write("GetLogicalNames");
		}

		public void GetInputParameters()
		{
			Write("GetInputParameters");
		}

		public void GetOutputParameters()
		{
			Write("GetOutputParameters");
		}
	}
}
