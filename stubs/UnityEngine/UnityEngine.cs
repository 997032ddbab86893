/*
 * Stand-in for the game engine's assembly that scripts compile against; the engine is not rebuilt.
 * It holds just the types and members that the updater's code names and that the README's example
 * and the tests call: game objects with their components, the string-based AddComponent that
 * is obsolete and upgradable, and the runtime helper that updated scripts call instead of it.
 */
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class GameObject
    {
        private readonly List<Component> components = new List<Component>();

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type componentType)
        {
            var component = (Component)Activator.CreateInstance(componentType);
            component.gameObject = this;
            components.Add(component);
            return component;
        }

        [Obsolete("GameObject.AddComponent(string) is gone: use AddComponent<T>() (UnityUpgradable)", true)]
        public Component AddComponent(string className)
        {
            throw new NotSupportedException();
        }
    }

    public class Component
    {
        public GameObject gameObject { get; internal set; }

        public T AddComponent<T>() where T : Component
        {
            return gameObject.AddComponent<T>();
        }

        [Obsolete("Component.AddComponent(string) is gone: use AddComponent<T>() (UnityUpgradable)", true)]
        public Component AddComponent(string className)
        {
            throw new NotSupportedException();
        }
    }

    public class Rigidbody : Component
    {
    }
}

namespace UnityEngine.ScriptUpdating
{
    public static class RuntimeHelper
    {
        /// <summary>
        /// Adds the component named by a string that was not known when the script was updated;
        /// sourceInfo is the file, line and column of the call, for the error when no such type exists.
        /// </summary>
        public static Component AddComponent(GameObject gameObject, string sourceInfo, string name)
        {
            var type = Type.GetType(name) ?? typeof(Component).Assembly.GetType("UnityEngine." + name);
            if (type == null)
                throw new ArgumentException(sourceInfo + ": no component type " + name);
            return gameObject.AddComponent(type);
        }

        public static Component AddComponent(Component component, string sourceInfo, string name)
        {
            return AddComponent(component.gameObject, sourceInfo, name);
        }
    }
}
