/*
 * Calls a method given only its namespace, class and method names as strings, using reflection.
 * Execute briefly subscribes EventMethod to the public event and raises it, so any other
 * subscribers and then ExecuteMethod get the same arguments, then unsubscribes again.
 * ExecuteMethod finds the type in the running assembly and picks the overload matching the
 * arguments' runtime types. It invokes static methods directly, and instance methods on the object
 * returned by a static GetInstance or on a newly created one. Any exception is logged and yields
 * null.
 */
using System;
using System.Reflection;
using UnityEngine;

public class EventInvokeHelper
{
    public delegate void EventHandler(string nameSpace, string className, string functionName, params object[] parameters);
    public event EventHandler eventHandler;

    static EventInvokeHelper instance;
    /// <summary>
    /// Created lazily on first access, with no locking between threads.
    /// </summary>
    public static EventInvokeHelper Instance
    {
        get
        {
            if (instance == null) { instance = new EventInvokeHelper(); }
            return instance;
        }
    }

    public void Execute(string nameSpace, string className, string functionName, params object[] parameters)
    {
        eventHandler += EventMethod;
        // After the += the event holds at least EventMethod, so this check always passes; handlers
        // run in subscription order, so earlier subscribers run before EventMethod.
        if (eventHandler != null) { eventHandler(nameSpace,className, functionName, parameters); }
        eventHandler -= EventMethod;
    }
    void EventMethod(string nameSpace, string className, string functionName, params object[] parameters)
    {
        ExecuteMethod(nameSpace, className, functionName, parameters);
    }
    public object ExecuteMethod(string Namespace, string className, string MethodName, params object[] parameters)
    {
        try
        {
            // Loads the assembly by the executing assembly's own name, so only types compiled into
            // the same assembly as this class are found.
            Assembly assemb = Assembly.Load(Assembly.GetExecutingAssembly().GetName());
            Type type;
            if (string.IsNullOrEmpty(Namespace))
            {
                type = assemb.GetType(className);
            }
            else
            {
                type = assemb.GetType(Namespace + "." + className);
            }


            if (type == null) { return null; }

            Type[] paramsTypes;
            if (parameters != null)
            {
                int i = 0;
                paramsTypes = new Type[parameters.Length];
                foreach (object o in parameters)
                {
                    // Overload lookup uses each argument's runtime type; a null argument throws
                    // here and ends in the catch, which returns null.
                    paramsTypes.SetValue(o.GetType(), i);
                    i++;
                }
            }
            else { paramsTypes = new Type[0]; }

            MethodInfo method = type.GetMethod(MethodName, paramsTypes);
            if (method == null) { return null; }
            if (method.IsStatic)
            {
                return method.Invoke(null, parameters);
            }
            else
            {
                // Instance methods run on whatever a public static parameterless GetInstance
                // returns, like the singletons in the process classes; otherwise a new object is
                // built with its parameterless constructor.
                MethodInfo getInstanceMethod = type.GetMethod("GetInstance");
                object obj;
                if (getInstanceMethod == null)
                {
                    obj = assemb.CreateInstance(type.FullName);
                }
                else
                {
                    obj = getInstanceMethod.Invoke(null, null);
                }
                return method.Invoke(obj, parameters);
            }
        }
        catch (Exception e)
        {
            Debug.LogErrorFormat("[EventInvokeHelper][ExecuteMethod] -> [{0}][{1}]:{2}", className, MethodName, e.Message);
            return null;
        }
    }
}
