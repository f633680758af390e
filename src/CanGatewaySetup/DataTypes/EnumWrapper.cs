/*
 * Pairs an enum value with a display name and selection flag; Value is fixed at construction,
 * which Json.NET fills through the marked constructor.
 */
using System;
using Newtonsoft.Json;

namespace CanGatewaySetup.Classes;

public class EnumWrapper<T> where T : Enum
{
    [JsonConstructor]
    public EnumWrapper(T value, string name)
    {
        Value = value;
        Name = name;
    }

    public T Value { get; }

    public string Name { get; set; }

    public bool IsSelected { get; set; }

    public static EnumWrapper<T> Create(T value, string name)
    {
        return new EnumWrapper<T>(value, name);
    }
}
