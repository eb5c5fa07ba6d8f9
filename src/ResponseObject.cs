using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

/// <summary>
/// Base class for response objects that make use of InitRequired attribute
/// </summary>
public abstract class ResponseObject : UnityEngine.ISerializationCallbackReceiver
{
    //checks whether an object has initialized - used only for objects within an ApiResponse
    public bool initialized = false;

    /// <summary>
    /// Sets initialized only when every InitRequired field differs from its type default, for
    /// example 0 for int or null for string.
    /// </summary>
    public virtual void OnAfterDeserialize()
    {
        //get all feilds
        FieldInfo[] fields = this.GetType().GetFields();

        //check which one are intitialization required, check that it's not contain a default value
        IEnumerable<FieldInfo> required = fields.Where(p => p.IsDefined(typeof(InitRequiredAttribute), true));
        IEnumerable<FieldInfo> withDefValue = required.Where(p => 
            {
                object value = p.GetValue(this);
                // Value types compare against a boxed default instance, reference types against
                // null.
                object def = p.FieldType.IsValueType ? Activator.CreateInstance(p.FieldType) : null;
                return object.Equals(value, def);
            });
            
        //if all of required feilds has values, mark this object as initialized
        if (withDefValue.Count() == 0)
            initialized = true;
    }
    public virtual void OnBeforeSerialize() { }
}
