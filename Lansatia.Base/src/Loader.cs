/*
 * Finds and constructs every concrete, non-generic class that implements a requested interface. It
 * draws on three sources in turn: the executing assembly, the assemblies added with
 * RegisterAssembly, and .dll or .exe files beside the assembly location that have a matching .mod
 * file. Files in that directory are inspected in the reflection-only context, so only matching
 * types are later loaded for execution, by their assembly-qualified name. A file is skipped when
 * its name contains, ignoring case, any entry of loader.suppress or of the block list.
 * Registration and every scan run under one named mutex, so they do not interleave.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Lansatia.Base {
	[SuppressMessage("ReSharper", "StaticMemberInGenericType")]
	[SuppressMessage("ReSharper", "UseStringInterpolation")]
	[Obfuscation(Exclude = true)]
	public static class Loader {
		/// <summary>
		/// Held for each scan and each change to the registered set; the two block-list methods do
		/// not take it.
		/// </summary>
		private static readonly GlobalMutex Mutex;

		static Loader() {
			_registeredAssemblies = new HashSet<Assembly>();
			_blockList = new HashSet<string>();

			Mutex = new GlobalMutex("Global\\Lansatia_4FD0F4AF-F71F-4350-B482-F5B843C349EA");
 		}

		/// <summary>
		/// Only forgets the registrations; assemblies already loaded stay loaded in the domain, and
		/// later scans simply stop visiting them.
		/// </summary>
		public static void ClearRegisterdAssemblies() {
			Mutex.Acquire();
			try {
				_registeredAssemblies.Clear();
			} finally {
				Mutex.Release();
			}
		}

		/// <summary>
		/// The set ignores duplicates, so registering the same assembly twice still scans it once.
		/// </summary>
		public static void RegisterAssembly(Assembly assembly) {
			Mutex.Acquire();
			try {
				_registeredAssemblies.Add(assembly);
			} finally {
				Mutex.Release();
			}
		}

		/// <summary>
		/// When some types fail to load, GetTypes throws ReflectionTypeLoadException, whose Types
		/// array holds null in their slots; the types that did load are still returned, so one bad
		/// dependency doesn't hide the rest of the assembly.
		/// </summary>
		private static IEnumerable<Type> GetTypesSafely(Assembly assembly) {
			try {
				return assembly.GetTypes();
			} catch (ReflectionTypeLoadException e) {
				return e.Types.Where(x => x != null);
			}
		}

		/// <summary>
		/// Returns one new instance per distinct matching class, built with its public
		/// parameterless constructor. A class that fails to resolve or construct is logged and left
		/// out, so the list can be shorter than the matches, or empty. Throws before taking the
		/// mutex when T is not an interface.
		/// </summary>
		public static List<T> Instance<T>() where T : class {
			if (!typeof(T).IsInterface) {
				throw new Exception("Loader only supports interfaces");
			}

			Mutex.Acquire();
			try {

				AppDomain domain = AppDomain.CurrentDomain;
				// Reflection-only loading does not resolve dependencies by itself; this handler
				// loads each requested dependency into the same context by name, so that types
				// whose interfaces or base types live in other assemblies can be inspected.
				ResolveEventHandler handler = (sender, args) => Assembly.ReflectionOnlyLoad(args.Name);

				domain.ReflectionOnlyAssemblyResolve += handler;
				try {

					// Candidate is a struct with default equality, so two entries are equal only
					// when both the name and the Type match; a class found in both the executing
					// assembly and the registered set is kept once.
					HashSet<Candidate> candidates = new HashSet<Candidate>();

					// Interfaces are compared by full name rather than by Type, because a type
					// inspected in the reflection-only context is a different Type object from the
					// runtime T.
					string find = typeof(T).FullName;

					foreach (Type type in GetTypesSafely(Assembly.GetExecutingAssembly())) {
						// Excludes abstract classes, interfaces (IsClass is false for them) and
						// generic classes, whether open or closed.
						if (!type.IsAbstract && type.IsClass && !type.IsGenericType) {
							foreach (Type implements in type.GetInterfaces()) {
								if (implements.FullName == find) {
									candidates.Add(new Candidate(type.AssemblyQualifiedName, type));
								}
							}
						}
					}

					foreach (Assembly assembly in _registeredAssemblies) {
						foreach (Type type in GetTypesSafely(assembly)) {
							if (!type.IsAbstract && type.IsClass && !type.IsGenericType) {
								foreach (Type implements in type.GetInterfaces()) {
									if (implements.FullName == find) {
										candidates.Add(new Candidate(type.AssemblyQualifiedName, type));
									}
								}
							}
						}
					}

					DirectoryInfo dir = new DirectoryInfo(PathFacade.GetDirectoryName(PathFacade.GetAssemblyLocation()));
					// Entries are separated by newlines, spaces or tabs. Splitting on each
					// separator alone leaves empty strings: "foo\r\nbar" gives foo, an empty entry
					// and bar. The next line drops them, since IndexOf of an empty string returns
					// 0 and would match every file.
					HashSet<string> suppressed = AtomicFile.ReadStream(PathFacade.Combine(dir.FullName, "loader.suppress")).ReadAllText().Split('\n', '\r', ' ', '\t').ToSet();
					suppressed.RemoveAll(x=>x.Trim().Length == 0);

					foreach (FileInfo file in dir.GetFiles("*.dll").Concat(dir.GetFiles("*.exe"))) {
						// Substring match ignoring case: an entry "test" skips both MyTests.dll
						// and TEST.exe.
						if (suppressed.Any(suppression => file.Name.IndexOf(suppression, StringComparison.OrdinalIgnoreCase) != -1)) {
							continue;
						}

						if (_blockList.Any(suppression => file.Name.IndexOf(suppression, StringComparison.OrdinalIgnoreCase) != -1)) {
							continue;
						}

						// A file is inspected only when a sibling with the same name and a .mod
						// extension exists: Foo.dll is scanned only if Foo.mod is there.
						if (PathFacade.FileExists(PathFacade.ChangeExtension(file.FullName, ".mod"))) {
							try {
								// Loaded reflection-only, so none of the file's code runs while it
								// is inspected; a file that is not a loadable assembly throws, and
								// the catch below passes over it.
								foreach (Type type in GetTypesSafely(Assembly.ReflectionOnlyLoadFrom(file.FullName))) {
									if (!type.IsAbstract && type.IsClass && !type.IsGenericType) {
										foreach (Type implements in type.GetInterfaces()) {
											if (implements.FullName == find) {
												// Reflection-only types can't be instantiated, so
												// only the assembly-qualified name is kept, and the
												// type is resolved again for execution below.
												candidates.Add(new Candidate(type.AssemblyQualifiedName, null));
											}
										}
									}
								}
							} catch (Exception) {
								// Not all assemblies will load.
							}
						}
					}

					List<T> instantiated = new List<T>();
					
					foreach (Candidate candidate in candidates) {
						try {
							if (candidate.Type == null) {
								// Resolving the assembly-qualified name loads the assembly for
								// execution. A null result becomes an exception, so the catch logs
								// it like any other construction failure.
								Type runtimeType = Type.GetType(candidate.TypeSignature);
								if (runtimeType == null) {
									throw new Exception("Failed to resolve type " + candidate.TypeSignature);
								}
								instantiated.Add((T)Activator.CreateInstance(runtimeType));
							} else {
								// GetConstructor returns null for a class without a public
								// parameterless constructor, and the resulting exception is logged
								// like any other.
								instantiated.Add((T)candidate.Type.GetConstructor(Type.EmptyTypes).Invoke(null));
							}
						} catch (Exception e) {
							Logger.LogException("Failed to construct type:" + candidate.TypeSignature, e);
						}
					}
					return instantiated;
				} finally {
					// Detached in finally, so handlers don't pile up across calls, even when a
					// scan throws.
					domain.ReflectionOnlyAssemblyResolve -= handler;
				}

			} finally {
				Mutex.Release();
			}
		}

		/// <summary>
		/// Batch form of Instance&lt;T&gt;. Each key of requests is an interface full name, and the
		/// instances built for it are appended to that key's list, which keeps what it already
		/// held. The directory and loader.suppress are read once for all keys. Keys are not checked
		/// to be interfaces.
		/// </summary>
		public static void Instance(Dictionary<string, List<object>> requests) {
			Mutex.Acquire();
			try {
				AppDomain domain = AppDomain.CurrentDomain;
				ResolveEventHandler handler = (sender, args) => Assembly.ReflectionOnlyLoad(args.Name);

				domain.ReflectionOnlyAssemblyResolve += handler;
				try {
					// Candidates are grouped per requested name, so a class implementing two
					// requested interfaces is built once for each.
					Dictionary<string, HashSet<Candidate>> candidates = new Dictionary<string, HashSet<Candidate>>();

					foreach (Type type in GetTypesSafely(Assembly.GetExecutingAssembly())) {
						if (!type.IsAbstract && type.IsClass && !type.IsGenericType) {
							foreach (Type implements in type.GetInterfaces()) {
								string fullname = implements.FullName;
								if (requests.ContainsKey(fullname)) {
									candidates.GetOrInsert(fullname).Add(new Candidate(type.AssemblyQualifiedName, type));
								}
							}
						}
					}

					foreach (Assembly assembly in _registeredAssemblies) {
						foreach (Type type in GetTypesSafely(assembly)) {
							if (!type.IsAbstract && type.IsClass && !type.IsGenericType) {
								foreach (Type implements in type.GetInterfaces()) {
									string fullname = implements.FullName;
									if (requests.ContainsKey(fullname)) {
										candidates.GetOrInsert(fullname).Add(new Candidate(type.AssemblyQualifiedName, type));
									}
								}
							}
						}
					}

					DirectoryInfo dir = new DirectoryInfo(PathFacade.GetDirectoryName(PathFacade.GetAssemblyLocation()));
					HashSet<string> suppressed = AtomicFile.ReadStream(PathFacade.Combine(dir.FullName, "loader.suppress")).ReadAllText().Split('\n', '\r', ' ', '\t').ToSet();
					suppressed.RemoveAll(x => x.Trim().Length == 0);

					foreach (FileInfo file in dir.GetFiles("*.dll").Concat(dir.GetFiles("*.exe"))) {
						if (suppressed.Any(suppression => file.Name.IndexOf(suppression, StringComparison.OrdinalIgnoreCase) != -1)) {
							continue;
						}

						if (_blockList.Any(suppression => file.Name.IndexOf(suppression, StringComparison.OrdinalIgnoreCase) != -1)) {
							continue;
						}

						if (PathFacade.FileExists(PathFacade.ChangeExtension(file.FullName, ".mod"))) {
							try {
								foreach (Type type in GetTypesSafely(Assembly.ReflectionOnlyLoadFrom(file.FullName))) {
									if (!type.IsAbstract && type.IsClass && !type.IsGenericType) {
										foreach (Type implements in type.GetInterfaces()) {
											string fullname = implements.FullName;
											if (requests.ContainsKey(fullname)) {
												candidates.GetOrInsert(fullname).Add(new Candidate(type.AssemblyQualifiedName, null));
											}
										}
									}
								}
							} catch (Exception) {
								// Not all assemblies will load.
							}
						}
					}

					foreach (KeyValuePair<string, List<object>> request in requests) {
						// Construction failures are logged and skipped per candidate, so one
						// broken class doesn't stop the other requests.
						foreach (var candidate in candidates.GetOrInsert(request.Key)) {
							try {
								if (candidate.Type == null) {
									Type runtimeType = Type.GetType(candidate.TypeSignature);
									if (runtimeType == null) {
										throw new Exception("Failed to resolve type " + candidate.TypeSignature);
									}
									request.Value.Add(Activator.CreateInstance(runtimeType));
								} else {
									request.Value.Add(candidate.Type.GetConstructor(Type.EmptyTypes).Invoke(null));
								}
							} catch (Exception e) {
								Logger.LogException("Failed to construct type:" + candidate.TypeSignature, e);
							}
						}
					}
				} finally {
					domain.ReflectionOnlyAssemblyResolve -= handler;
				}
			} finally {
				Mutex.Release();
			}
		}

		/// <summary>
		/// Builds the one class whose full name equals name and which implements T. Unlike the list
		/// methods, it does not catch resolve and construction failures, which leave through this
		/// method after the handler and mutex are released.
		/// </summary>
		public static T InstanceByName<T>(string name) {
			if (!typeof(T).IsInterface) {
				throw new Exception("Loader only supports interfaces");
			}

			Mutex.Acquire();
			try {

				AppDomain domain = AppDomain.CurrentDomain;
				ResolveEventHandler handler = (sender, args) => Assembly.ReflectionOnlyLoad(args.Name);

				domain.ReflectionOnlyAssemblyResolve += handler;
				try {
					HashSet<Candidate> candidates = new HashSet<Candidate>();

					string find = typeof(T).FullName;

					foreach (Type type in GetTypesSafely(Assembly.GetExecutingAssembly())) {
						if (!type.IsAbstract && type.IsClass && !type.IsGenericType && type.FullName == name) {
							foreach (Type implements in type.GetInterfaces()) {
								if (implements.FullName == find) {
									candidates.Add(new Candidate(type.AssemblyQualifiedName, type));
								}
							}
						}
					}

					foreach (Assembly assembly in _registeredAssemblies) {
						foreach (Type type in GetTypesSafely(assembly)) {
							if (!type.IsAbstract && type.IsClass && !type.IsGenericType && type.FullName == name) {
								foreach (Type implements in type.GetInterfaces()) {
									if (implements.FullName == find) {
										candidates.Add(new Candidate(type.AssemblyQualifiedName, type));
									}
								}
							}
						}
					}

					DirectoryInfo dir = new DirectoryInfo(PathFacade.GetDirectoryName(PathFacade.GetAssemblyLocation()));
					HashSet<string> suppressed = AtomicFile.ReadStream(PathFacade.Combine(dir.FullName, "loader.suppress")).ReadAllText().Split('\n', '\r', ' ', '\t').ToSet();
					suppressed.RemoveAll(x => x.Trim().Length == 0);

					foreach (FileInfo file in dir.GetFiles("*.dll").Concat(dir.GetFiles("*.exe"))) {
						if (suppressed.Any(suppression => file.Name.IndexOf(suppression, StringComparison.OrdinalIgnoreCase) != -1)) {
							continue;
						}

						if (_blockList.Any(suppression => file.Name.IndexOf(suppression, StringComparison.OrdinalIgnoreCase) != -1)) {
							continue;
						}

						if (PathFacade.FileExists(PathFacade.ChangeExtension(file.FullName, ".mod"))) {
							try {
								foreach (Type type in GetTypesSafely(Assembly.ReflectionOnlyLoadFrom(file.FullName))) {
									if (!type.IsAbstract && type.IsClass && !type.IsGenericType && type.FullName == name) {
										foreach (Type implements in type.GetInterfaces()) {
											if (implements.FullName == find) {
												candidates.Add(new Candidate(type.AssemblyQualifiedName, null));
											}
										}
									}
								}
							} catch (Exception) {
								// Not all assemblies will load.
							}
						}
					}

					List<T> instantiated = new List<T>();
					foreach (Candidate candidate in candidates) {
						if (candidate.Type == null) {
							Type runtimeType = Type.GetType(candidate.TypeSignature);
							if (runtimeType == null) {
								throw new Exception("Failed to find type " + candidate.TypeSignature);
							}
							instantiated.Add((T)Activator.CreateInstance(runtimeType));
						} else {
							instantiated.Add((T)candidate.Type.GetConstructor(Type.EmptyTypes).Invoke(null));
						}
					}
					// Counted after construction, so every candidate is already built even when
					// this throws: the same full name found in two different assemblies gives a
					// count of 2.
					if (instantiated.Count != 1) {
						throw new Exception("Failed to load an instance of type: '" + name + "' implementing interface: '" + typeof(T).FullName + "' found " + instantiated.Count.ToString(System.Globalization.CultureInfo.InvariantCulture) + " matching types.");
					}

					return instantiated.Single();
				} finally {
					domain.ReflectionOnlyAssemblyResolve -= handler;
				}
			} finally {
				Mutex.Release();
			}

		}
		
		/// <summary>
		/// Type is set for classes already loaded for execution and null for reflection-only
		/// matches, which are rebuilt from TypeSignature.
		/// </summary>
		private struct Candidate {
			public readonly Type Type;
			public readonly string TypeSignature;

			public Candidate(string typeSignature, Type type) {
				this.TypeSignature = typeSignature;
				this.Type = type;
			}
		}

		public static void ResetBlockList() {
			_blockList.Clear();
		}

		/// <summary>
		/// dll is a name fragment, matched like the entries of loader.suppress as a
		/// case-insensitive substring of each scanned file name; it affects only scans that start
		/// later.
		/// </summary>
		public static void RegisterBlockedDll(string dll) {
			_blockList.Add(dll);
		}

		private static readonly HashSet<Assembly> _registeredAssemblies;
		private static readonly HashSet<string> _blockList;
	}
}
