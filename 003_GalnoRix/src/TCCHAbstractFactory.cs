using System;
using System.Collections.Generic;

namespace GalnoRix
{
	/// <summary>
	/// Creates objects only for types registered beforehand, keyed by the type's full name string.
	/// </summary>
	public class TCCHAbstractFactory
	{
		private Dictionary<string, Type> FClassList = null;

		public TCCHAbstractFactory()
		{
			FClassList = new Dictionary<string, Type>();
		}
	
		/// <summary>
		/// Clearing the dictionary in the finalizer only drops references; the dictionary is
		/// collected with the factory anyway.
		/// </summary>
		~TCCHAbstractFactory()
		{
			FClassList.Clear();	
		}

		public Object CreateInstance(Type ClassType)
		{
			Object CreateInstance_result = null;
			if (ClassType == null)
			{
				CreateInstance_result = null;
				OutError("CreateInstance", "ClassType cannot be null");
			}
			else
			{
				// An unregistered type yields null rather than an exception, so callers must check
				// the result.
				if (FClassList.ContainsKey(ClassType.ToString()))
				{
					CreateInstance_result = Activator.CreateInstance(ClassType);
				}
			}
			return CreateInstance_result;
		}

		public Object CreateInstance(string progId)
		{
			// A registered class is found by its short or full name; otherwise Type.GetType
			// resolves the name, and an unknown name ends up in the null branch above.
			Type classType = Type.GetType(progId);
			foreach (Type registered in FClassList.Values)
			{
				if (registered != null && (registered.Name == progId || registered.FullName == progId))
					classType = registered;
			}
			return CreateInstance(classType);
		}

		public static void OutError(string SourceMethodName, string Msg)
		{

		}

		public void RegisterClass(Type classType)
		{
			// Registering the same type twice is ignored rather than throwing.
			if (!FClassList.ContainsKey(classType.ToString()))
			{
				FClassList.Add(classType.ToString(), classType);
			}
		}

		public void RegisterClass(string progId)
		{
			// The key is the resolved type's name, as CreateInstance looks it up.
			Type classType = Type.GetType(progId);
			string key = classType?.ToString() ?? progId;
			if (!FClassList.ContainsKey(key))
			{
				FClassList.Add(key, classType);
			}
		}

		public void UnregisterClass(Type classType)
		{
			FClassList.Remove(classType.ToString());
		}

		public void UnregisterClass(string progId)
		{
			FClassList.Remove(Type.GetType(progId)?.ToString() ?? progId);
		}
	}
}
