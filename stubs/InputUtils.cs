// Stand-in for the input utilities library (LethalCompanyInputUtils): an InputAction for each marked
// property. There is no keyboard, so the default key is only declared; the host presses the action.
using System;
using System.Reflection;
using LethalCompanyInputUtils.BindingPathEnums;
using UnityEngine.InputSystem;

namespace LethalCompanyInputUtils.BindingPathEnums
{
    public enum KeyboardControl { L }
}

namespace LethalCompanyInputUtils.Api
{
    [AttributeUsage(AttributeTargets.Property)]
    public class InputActionAttribute : Attribute
    {
        public InputActionAttribute(KeyboardControl kbmPath) { }

        public string Name { get; set; }
    }

    public abstract class LcInputActions
    {
        protected LcInputActions()
        {
            foreach (var property in GetType().GetProperties())
            {
                if (property.GetCustomAttribute<InputActionAttribute>() != null)
                {
                    property.SetValue(this, new InputAction());
                }
            }
        }
    }
}
