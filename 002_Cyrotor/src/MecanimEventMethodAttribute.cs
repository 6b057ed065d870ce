/*
 * Attribute that can mark a method, at most once per method.
 */
using System;

[AttributeUsage(AttributeTargets.Method, AllowMultiple = false)]
public class MecanimEventMethodAttribute : Attribute
{
    public MecanimEventMethodAttribute()
    {
    }
}
