/*
 * Makes sure a proxy library next to the executing assembly exists and is at least as new as a
 * template file beside the application executable. When it is not, the library is rebuilt from
 * that template with its placeholders filled in. The library is then loaded by reflection, and
 * four method handles plus one instance are cached in static fields. The public methods forward to
 * those handles, so they work only if the static constructor finished without throwing.
 */
using System;
using System.IO;
using System.CodeDom.Compiler;
using System.Windows.Forms;
using System.Reflection;
using Microsoft.CSharp;

namespace Subassembly
{
	class Bordstein_mit_Rundung_und_Betonmulde
	{
		/// <summary>
		/// Single instance shared by every wrapper object, so all calls act on the same proxy
		/// state.
		/// </summary>
		private static Object _subassemblyProxy;
		private static System.Reflection.MethodInfo _DrawMethod;
		private static System.Reflection.MethodInfo _GetLogicalNamesMethod;
		private static System.Reflection.MethodInfo _GetInputParametersMethod;
		private static System.Reflection.MethodInfo _GetOutputParametersMethod;

		static Bordstein_mit_Rundung_und_Betonmulde()
		{
			_subassemblyProxy = null;
			_DrawMethod = null;
			_GetLogicalNamesMethod = null;
			_GetInputParametersMethod = null;
			_GetOutputParametersMethod = null;

			string prodExecutingDir = System.IO.Path.GetDirectoryName(
				Assembly.GetExecutingAssembly().Location
				);
			string productDLLPath = System.IO.Path.Combine(
					prodExecutingDir, "8f14f18051054a27b5c28794ca0e3e14_Proxy.dll");

			string proxyTemplateDir = System.IO.Path.GetDirectoryName(Application.ExecutablePath);
			string proxyTemplatePath = System.IO.Path.Combine(proxyTemplateDir, "ProxyDllTemplate.tpl");
			bool forceCompile = false;
			// The library is rebuilt when it is missing, or when the template was written after
			// it; for example, a template saved later than the library triggers a rebuild.
			if (!File.Exists(productDLLPath))
				forceCompile = true;
			else
			{
				if (File.Exists(proxyTemplatePath))
				{
					DateTime LastDLLWriteTime = File.GetLastWriteTime(productDLLPath);
					DateTime LastTemplateWriteTime = File.GetLastWriteTime(proxyTemplatePath);
					if (LastDLLWriteTime < LastTemplateWriteTime)
					{
						forceCompile = true;
					}
				}
				else
				{
					// If the library exists but the template is gone, the existing library is loaded
					// as it is.
				}
			}
			if (forceCompile)
			{
				// When a rebuild is needed the template must exist, since File.ReadAllText throws
				// if it does not and the type initializer then fails.
				String tpl = File.ReadAllText(proxyTemplatePath);
				string cs = tpl.Replace("%SubassemblyClassName_Proxy%", "Bordstein_mit_Rundung_und_Betonmulde");
				cs = cs.Replace("%XamlFileName_Proxy%", "8f14f18051054a27b5c28794ca0e3e14");
				cs = cs.Replace("%Version_Proxy%", "10.5.604.0");
				string winFormsPath = "System.Windows.Forms.dll";
				string cSharpPath = "Microsoft.CSharp.dll";
				string systemPath = "System.dll";
				string[] referencedAssemblies = { winFormsPath, cSharpPath, systemPath };
				// If compiling throws, no library is left behind, so the next load sees it missing
				// and tries to compile again.
				if (File.Exists(productDLLPath))
					File.Delete(productDLLPath);
				CompileCodes(cs, referencedAssemblies, productDLLPath);
			}
			InitializeMethods(productDLLPath);
		}

		private static void InitializeMethods(String dllFile)
		{
			try
			{
				Assembly assembly = Assembly.LoadFrom(dllFile);

				Type theProductClass = assembly.GetType("Autodesk.SubassemblyComposer.CivilRuntime.Bordstein_mit_Rundung_und_Betonmulde", true);
				_DrawMethod = theProductClass.GetMethod("Draw");
				_GetLogicalNamesMethod = theProductClass.GetMethod("GetLogicalNames");
				_GetInputParametersMethod = theProductClass.GetMethod("GetInputParameters");
				_GetOutputParametersMethod = theProductClass.GetMethod("GetOutputParameters");

				_subassemblyProxy = Activator.CreateInstance(theProductClass);
			}
			catch (Exception e)
			{
				// The original exception is kept as the inner exception.
				throw new ApplicationException("Failed to load the proxy library! " + e.Message, e);
			}
		}

		private static void CompileCodes(string sourceCodes, string[] assembliesReferenced, string outputDLLPath)
		{
			// The third argument asks the compiler to include debug information in the output.
			System.CodeDom.Compiler.CompilerParameters compilerParams = new CompilerParameters(assembliesReferenced, outputDLLPath, true);
			compilerParams.GenerateExecutable = false;
			using (CSharpCodeProvider csc = new CSharpCodeProvider())
			{
				CompilerResults compilerResults = csc.CompileAssemblyFromSource(
					compilerParams,
					sourceCodes);
				// Only errors abort the build; warnings alone let the library be loaded.
				if (compilerResults.Errors.HasErrors)
				{
					throw new ApplicationException("Failed to compile assembly from source!" + compilerResults.Errors.ToString());
				}
			}
		}

		public void Draw()
		{
			// Passing null as the argument array only works for a parameterless target method, and
			// any return value is discarded.
			_DrawMethod.Invoke(_subassemblyProxy, null);
		}

		public void GetLogicalNames()
		{
			_GetLogicalNamesMethod.Invoke(_subassemblyProxy, null);
		}

		public void GetOutputParameters()
		{
			_GetOutputParametersMethod.Invoke(_subassemblyProxy, null);
		}

		public void GetInputParameters()
		{
			_GetInputParametersMethod.Invoke(_subassemblyProxy, null);
		}
	}
}
