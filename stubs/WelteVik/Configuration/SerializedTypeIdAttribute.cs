// Replaces the studio framework: the id under which a config or telemetry event class is stored in JSON.
using System;

namespace WelteVikCore.Configuration;

[AttributeUsage(AttributeTargets.Class, Inherited = false)]
public partial class SerializedTypeIdAttribute : Attribute
{
    public string TypeId { get; }

    public SerializedTypeIdAttribute(string typeId)
    {
        TypeId = typeId;
    }
}
