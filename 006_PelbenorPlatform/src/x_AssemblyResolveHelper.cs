/*
 * Redirects assembly loads that the runtime cannot satisfy to assemblies loaded from fixed file
 * paths, and can also dump the list of loaded assemblies. ActivateBindingRedirect registers
 * entries per simple name through AddRedirect, which loads each file at once, and then hooks the
 * AppDomain's AssemblyResolve event. The handler looks up the requested simple name and returns
 * the first registered entry whose DoRedirect accepts the requested version. The order of the
 * AddRedirect calls therefore decides which entry wins when version ranges overlap.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using Pelbenor.BizFactory;
using Pelbenor.Common.HelpLib;

namespace Pelbenor.Platform
{
	public class x_AssemblyResolveHelper
	{
		/// <summary>
		/// Writes each loaded assembly's full name, sorted by full name, to the console and to
		/// LoadedAssemblies.txt in the temp folder. Any failure is logged and not rethrown.
		/// </summary>
		public static void ListLoadedAssemblies()
		{
			try
			{
				string text = "LoadedAssemblies.txt";
				text = Path.Combine(Path.GetTempPath(), text);

				// Ensure the file is deleted before writing
				if (File.Exists(text))
				{
					File.Delete(text);
				}

				using (StreamWriter streamWriter = new StreamWriter(text))
				{
					foreach (Assembly item in AppDomain.CurrentDomain.GetAssemblies().OrderBy((Assembly a) => a.FullName).ToList())
					{
						Console.WriteLine(item.FullName);
						streamWriter.WriteLine(item.FullName);
					}
				}
			}
			catch (Exception ex)
			{
				PELBENORHelper.LogException(new StackFrame(), ex);
			}
		}

		/// <summary>
		/// Keyed by simple assembly name. Each list keeps registration order, which is the order
		/// the resolve handler tries the entries.
		/// </summary>
		private Dictionary<string, List<AssemblyRedirectInfo>> _assemblyDictionary = new Dictionary<string, List<AssemblyRedirectInfo>>();

		/// <summary>
		/// Assembly.LoadFile runs here, at registration, so a missing file throws from this call. A
		/// repeated name appends to its list rather than replacing the earlier entry.
		/// </summary>
		public void AddRedirect(string name, string assemblyPath, string fromVersion, string toVersion)
		{
			if (!_assemblyDictionary.ContainsKey(name))
			{
				_assemblyDictionary.Add(name, new List<AssemblyRedirectInfo>());
			}

			_assemblyDictionary[name].Add(new AssemblyRedirectInfo(name, Assembly.LoadFile(assemblyPath), fromVersion, toVersion));
		}

		public void ActivateBindingRedirect()
		{
			try
			{
				// All registrations and the event hookup share one try block, so a failed load
				// skips every later AddRedirect and leaves the handler unattached.
				string applicatonBasePath = PelbenorContextSingleton.Get().ApplicatonBasePath;

				AddRedirect("System.Text.Encodings.Web", applicatonBasePath + "PelbenorAssemblies\\System.Text.Encodings.Web.dll", "0", "8.0.0.0");
				AddRedirect("System.Text.Json", applicatonBasePath + "PelbenorAssemblies\\System.Text.Json.dll", "4.0.1.3", "8.0.0.0");
				// This optional entry is registered only when the file exists. Because it comes
				// after the base-path entry for the same name, that earlier entry is tried first.
				if (File.Exists("C:\\A_GitHub\\V3Projects\\Net\\Platform\\Pelbenor.Platform.ConsoleTest\\AssemblyVersions\\System.Text.Json.4.7.2\\System.Text.Json.dll"))
					AddRedirect("System.Text.Json", "C:\\A_GitHub\\V3Projects\\Net\\Platform\\Pelbenor.Platform.ConsoleTest\\AssemblyVersions\\System.Text.Json.4.7.2\\System.Text.Json.dll", "0", "4.0.1.2");
				AddRedirect("System.Runtime.CompilerServices.Unsafe", applicatonBasePath + "PelbenorAssemblies\\System.Runtime.CompilerServices.Unsafe.dll", "0", "6.0.0.0");
				AddRedirect("System.Memory", applicatonBasePath + "PelbenorAssemblies\\System.Memory.dll", "0", "4.0.1.2");
				AddRedirect("Microsoft.Bcl.AsyncInterfaces", applicatonBasePath + "PelbenorAssemblies\\Microsoft.Bcl.AsyncInterfaces.dll", "2.0.0.0", "8.0.0.0");
				if (File.Exists("C:\\A_GitHub\\V3Projects\\Net\\Platform\\Pelbenor.Platform.ConsoleTest\\AssemblyVersions\\Microsoft.Bcl.AsyncInterfaces.1.1.1\\Microsoft.Bcl.AsyncInterfaces.dll"))
					AddRedirect("Microsoft.Bcl.AsyncInterfaces", "C:\\A_GitHub\\V3Projects\\Net\\Platform\\Pelbenor.Platform.ConsoleTest\\AssemblyVersions\\Microsoft.Bcl.AsyncInterfaces.1.1.1\\Microsoft.Bcl.AsyncInterfaces.dll", "0", "1.1.1.1");
				AddRedirect("System.Threading.Tasks.Extensions", applicatonBasePath + "\\PelbenorAssemblies\\System.Threading.Tasks.Extensions.dll", "0", "8.0.0.0");
				AddRedirect("System.Buffers", applicatonBasePath + "PelbenorAssemblies\\System.Buffers.dll", "0", "10.0.0.0");
				AddRedirect("System.Numerics.Vectors", applicatonBasePath + "PelbenorAssemblies\\System.Numerics.Vectors.dll", "0", "10.0.0.0");

				AppDomain.CurrentDomain.AssemblyResolve += CurrentDomain_AssemblyResolve;
			}
			catch (Exception ex)
			{
				PELBENORHelper.LogException(new StackFrame(), ex);
			}
		}

		/// <summary>
		/// Matching uses the simple name only; culture and public key token are not compared, and
		/// the token is only logged. Returning null lets the load fail as it normally would.
		/// </summary>
		private Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
		{
			AssemblyName name = new AssemblyName(args.Name);

			string name2 = name.Name;
			Console.WriteLine(name.Name);

			if (_assemblyDictionary.ContainsKey(name2))
			{
				foreach (AssemblyRedirectInfo item in _assemblyDictionary[name2])
				{
					// Version is null when the requested name carries no version, and null is then
					// passed to DoRedirect.
					bool flag = item.DoRedirect(name.Version?.ToString());
					string publicKeyTokenFromAssembly = GetPublicKeyTokenFromAssembly(name.GetPublicKeyToken());
					string text = "AssemblyResolve | " + name.Name + " --> requested ver: " + name.Version?.ToString() + " - if redirect, return ver: " + item.TargetAssembly.GetName().Version?.ToString() + " PublicKeyToken: " + publicKeyTokenFromAssembly + " - DoRedirect: " + flag;
					Console.WriteLine(text);
					PELBENORHelper.LogException(new StackFrame(), new Exception(text));
					if (flag)
					{
						return item.TargetAssembly;
					}
				}
			}

			return null;
		}

		/// <summary>
		/// Renders each byte as two lowercase hex digits in order, so {0xB0, 0x3F} gives "b03f". A
		/// null or empty token gives "None".
		/// </summary>
		private static string GetPublicKeyTokenFromAssembly(byte[] tokenBytes)
		{
			if (tokenBytes == null || tokenBytes.Length == 0)
			{
				return "None";
			}

			string text = string.Empty;
			for (int i = 0; i < tokenBytes.GetLength(0); i++)
			{
				text += $"{tokenBytes[i]:x2}";
			}

			return text;
		}
	}
}
