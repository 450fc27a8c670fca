using System;
using System.Reflection;
using System.Collections;


namespace gob
{
	/// <summary>
	/// Summary description for ClassHelper.
	/// </summary>
	public class ClassHelper
	{
		public ClassHelper()
		{
		}

		/// <summary>
		/// Locates a type by its name and namespace
		/// </summary>
		public static Type FindClass(string ClassName)
		{
			try
			{
				Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();

				Type tt = null;
				foreach(Assembly assem in assemblies)
				{
					AssemblyName aname = assem.GetName(false);
					// A bare name is tried first with the assembly name in front, then as given.
					// The first assembly that matches wins, so load order decides between
					// duplicate names.
					if (ClassName.StartsWith(aname.Name+".") == false)
					{
						tt = assem.GetType(aname.Name+"."+ClassName,false);
					}
					if (tt == null)
					{
						tt = assem.GetType(ClassName,false);
					}
					if (tt != null)
					{
						return tt;
					}
				}
			}
			catch(Exception e)
			{
				throw e;
			}

			return null;
		}
		public static bool CallMethod(Type tt, string methodname, string args)
		{
			char[] delim = new char[] {','};
            string[] sargs = args.Split(delim);
			// An empty string gives null, not one empty argument, so the zero-parameter overload
			// is matched.
			if (args.Length == 0)
				sargs = null;
            
			return CallMethod(tt,methodname,sargs);
		}

		/// <summary>
		/// Calls a static method in a class that has string only arguments
		/// </summary>
		public static bool CallMethod(Type tt, string methodname, string[] args)
		{
			ArrayList alist = new ArrayList();
			for(int i=0;args != null && i<args.Length;i++)
				alist.Add(typeof(string));
			// Only an overload with exactly args.Length string parameters is found.
			MethodInfo mi = tt.GetMethod(methodname,(Type[])alist.ToArray(typeof(Type)));
			if (mi != null)
			{
				if (mi.IsStatic)
				{
					mi.Invoke(null,args);
				}
				else
				{
					// For instance methods a new object is made each call, which needs a public
					// parameterless constructor.
					object o = System.Activator.CreateInstance(tt);
					mi.Invoke(o,args);
				}
				return true;
			}
			throw new Exception(String.Format("Unknown method {0} in {1}",methodname,tt.Name));
		}

		public static bool CallMethod(object o, string methodname, string[] args)
		{
			Type tt = o.GetType();
			

			// Only public instance methods are searched, by name alone. More than one overload
			// with that name throws AmbiguousMatchException.
			MethodInfo mi = tt.GetMethod(methodname,BindingFlags.Public | BindingFlags.Instance);
			if (mi != null)
			{
				try
				{
				if (mi.IsStatic)
				{
					mi.Invoke(null,args);
				}
				else
				{
					mi.Invoke(o,args);
				}
				return true;
				}
				catch(System.Reflection.TargetInvocationException tie)
				{
					throw tie;
				}
			}
			else
				throw new Exception(String.Format("Unknown method {0} in {1}",methodname,o.GetType().Name));
		}

		/// <summary>
		/// Calls the specified method on an object
		/// </summary>
		/// <param name="o">Object to call the method on</param>
		/// <param name="methodname">The method</param>
		/// <param name="args">The arguments - string only currently</param>
		public static bool CallMethod(object o, string methodname, string args)
		{
			string[] sargs = null;
            // Null and empty strings both mean no arguments.
            if (args != null)
            {
                char[] delim = new char[] { ',' };
                sargs = args.Split(delim);
                if (args.Length == 0)
                    sargs = null;
            }
			return CallMethod(o,methodname,sargs);
		}

		/// <summary>
		/// Determines if the object has an interface. interface names are full classname
		/// ie System.ICloneable
		/// </summary>
		public static bool HasInterface(object o, string iname)
		{
			if (o == null)
				return false;
			Type t = o.GetType();
			// GetInterface matches a simple or full name, for example "IDataEdit" or
			// "System.ICloneable".
			if (t.GetInterface(iname) == null)
				return false;
			else
				return true;
		}
		
	}
}
