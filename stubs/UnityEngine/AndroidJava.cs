// Stand-in for the Unity engine's bridge to Android Java (AndroidJavaClass, AndroidJavaObject). There is no
// Java here: a class name such as "com.example.Plugin" resolves to the C# stand-in class of the same full
// name in stubs/, and calls reach its methods of the same name.
using System;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class AndroidJavaObject
    {
        readonly Type type;
        readonly object instance;

        public AndroidJavaObject(string className, params object[] args)
            : this(resolve(className), null)
        {
            instance = Activator.CreateInstance(type, args);
        }

        internal AndroidJavaObject(Type type, object instance)
        {
            this.type = type;
            this.instance = instance;
        }

        static Type resolve(string className)
        {
            var type = typeof(AndroidJavaObject).Assembly.GetType(className);
            if (type == null)
            {
                throw new Exception("java.lang.ClassNotFoundException: " + className);
            }
            return type;
        }

        object invoke(string methodName, object[] args, BindingFlags flags)
        {
            // Overloads are told apart only by name and argument count, not by argument types. A
            // name with no match throws InvalidOperationException from First, where Unity throws
            // an AndroidJavaException.
            var m = type.GetMethods(flags | BindingFlags.Public).First(e => e.Name == methodName && e.GetParameters().Length == args.Length);
            var result = m.Invoke(instance, args);
            if (result != null && !(result is string) && !result.GetType().IsPrimitive)
            {
                return new AndroidJavaObject(result.GetType(), result);
            }
            return result;
        }

        public void Call(string methodName, params object[] args)
        {
            invoke(methodName, args, BindingFlags.Instance);
        }

        public T Call<T>(string methodName, params object[] args)
        {
            return (T)invoke(methodName, args, BindingFlags.Instance);
        }

        public void CallStatic(string methodName, params object[] args)
        {
            invoke(methodName, args, BindingFlags.Static);
        }

        public T CallStatic<T>(string methodName, params object[] args)
        {
            return (T)invoke(methodName, args, BindingFlags.Static);
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className)
            : base(Type.GetType(className + ", " + typeof(AndroidJavaClass).Assembly.FullName, true), null)
        {
        }
    }
}
