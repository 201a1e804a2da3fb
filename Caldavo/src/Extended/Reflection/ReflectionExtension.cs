/*
 * Reads a field or calls a method by name, public or not, on the object's runtime type.
 */
using System.Reflection;

namespace Caldavo.Extended.Reflection {
	public static class ReflectionExtension{
		public static T GetField<T>(this object obj, string fieldName) {
			FieldInfo info = obj.GetType().GetField(fieldName, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public);
			T val = (T)info.GetValue(obj);
			return val;
		}
		public static void InvokeMethod(this object obj, string methodName, params object[] args){
			// If no method of that name is found, nothing is invoked and no error is raised.
			MethodInfo info = obj.GetType().GetMethod(methodName, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public);
			if (info != null){
				info.Invoke(obj,args);
			}
		}
	}
}
