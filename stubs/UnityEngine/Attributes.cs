// Stand-in for Unity's script attributes: RequireComponent (honoured by AddComponent) and the editor-only markers.
namespace UnityEngine
{
    using System;

    /// <summary>AddComponent adds the named components first when the object lacks them.</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public sealed class RequireComponent : Attribute
    {
        internal readonly Type m_Type0;

        public RequireComponent(Type _requiredComponent)
        {
            m_Type0 = _requiredComponent;
        }
    }

    /// <summary>Editor marker: the script also runs in edit mode. The player runs scripts anyway.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ExecuteInEditMode : Attribute
    {
    }

    /// <summary>Editor marker: the field is not shown in the inspector (it is still serialized).</summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HideInInspector : Attribute
    {
    }

    /// <summary>Editor marker: the inspector shows the field as a slider between min and max.</summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class RangeAttribute : Attribute
    {
        public readonly float min;
        public readonly float max;

        public RangeAttribute(float _min, float _max)
        {
            min = _min;
            max = _max;
        }
    }
}
