using System;
using UnityEngine;

/// <summary>
/// A method call sent to the other process (or to this one when not split) by ProcessSender:
/// the target is found by namespace, class and method name.
/// </summary>
[Serializable]
public class FunCall
{
    public string Namespace;
    public string className;
    public string MethodName;
    public FunParam[] parameters;
}

/// <summary>
/// One argument of a FunCall. Exactly one value is set, as text; the receiver turns it back into
/// the type its field names (Vector3Value and ColorValue hold JsonUtility text).
/// </summary>
[Serializable]
public class FunParam
{
    public string IntValue;
    public string FloatValue;
    public string BoolValue;
    public string StringValue;
    public string Vector3Value;
    public string ColorValue;
    public ObjValue objectValue;
}

/// <summary>
/// An object argument: its JsonUtility text and the class it is read back as.
/// </summary>
[Serializable]
public class ObjValue
{
    public string json;
    public string className;
    public string Namespace;

    public ObjValue()
    {
    }

    public ObjValue(object obj, string className, string Namespace)
    {
        json = JsonUtility.ToJson(obj);
        this.className = className;
        this.Namespace = Namespace;
    }

    public object GetValue()
    {
        Type type = typeof(ObjValue).Assembly.GetType(string.IsNullOrEmpty(Namespace) ? className : Namespace + "." + className);
        return JsonUtility.FromJson(json, type);
    }
}
