/*
 * Abstract singleton base whose subclasses supply an application id and name.
 */
using System;
using System.Security.Cryptography;
using MITEMEX.Data;

namespace MITEMEX.Windows
{
	public abstract class MutexName<T> : Singleton<T> where T : class, new()
	{
		public abstract String AppId();
		public abstract String AppName();
	}
}
