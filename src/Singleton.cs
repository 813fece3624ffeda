using System;
using System.Reflection;

namespace BraroLin.TSC
{
	/// <summary>	
	/// Implementation of the Singleton pattern that is thread safe,
	/// leverages lazy initialization; and imposes no performance penalty for instantiation or field access
	/// </summary>
	public class Singleton<T> where T : Singleton<T>
	{
		protected Singleton()
		{
		}

		class Nested
		{
			// static constructor (which is implicitly private) is not called until we attempt 
			// to access the instance static field
			static Nested()
			{
				// The runtime runs this static constructor once, on first access to Instance, and
				// does so thread-safely.
				instance = InitializeInstance();
			}
			// Assigning before implicit initialization of static fields is triggered by accessing 
			// other static fields or the type has typeinitializer decoration (like beforefileinit)
			// before initialization is complete will not trigger singleton initialization, and will
			// result in a null reference exception
			internal static readonly T instance;

			private static T InitializeInstance()
			{
				ConstructorInfo ci = typeof(T).GetConstructor(BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[0], null);
				// Only non-public parameterless constructors are found; internal ones are rejected
				// too.
				if (ci == null || ci.IsAssembly) throw new Exception(string.Format("A private or protected constructor is missing for '{0}'.", typeof(T).Name));
				return ci.Invoke(null) as T;
			}
		}
		///<summary>
		/// Singleton instance
		/// </summary>
		public static T Instance
		{
			get
			{
				// If construction threw, every access throws TypeInitializationException.
				return Nested.instance;
			}
		}
	}
}
