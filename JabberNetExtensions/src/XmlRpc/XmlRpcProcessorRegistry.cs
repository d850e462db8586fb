/*
 * Maps XML-RPC method names to processors that call a method on a registered object by reflection.
 * Register walks the interfaces of a type and adds one MethodProcessor per method of each
 * interface marked XmlRpcInterface; GetProcessor finds a processor by name, and Execute invokes
 * its method. Every access to the map happens under a lock on it, so registration and lookup may
 * run on different threads.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using JabberNetExtensions.Xmpp;

namespace JabberNetExtensions.XmlRpc
{
    /// <summary>
    /// The methods that XmppXmlRpcServer answers, by their name "&lt;XmlRpcInterface&gt;.&lt;method&gt;".
    /// </summary>
    public class XmlRpcProcessorRegistry
    {
        public static readonly XmlRpcProcessorRegistry DEFAULT_REGISTRY = new XmlRpcProcessorRegistry();

        private Dictionary<string, IXmlRpcProcessor> _processors = new Dictionary<string, IXmlRpcProcessor>();

        public void CleanUp()
        {
            lock (_processors)
            {
                _processors.Clear();
            }
        }

        /// <summary>
        /// Registers every method of the [XmlRpcInterface] interfaces that the type implements, run on the given object.
        /// </summary>
        public void Register(object processor, Type type)
        {
            lock (_processors)
            {
                foreach (Type iface in type.GetInterfaces())
                {
                    XmlRpcInterface rpc = (XmlRpcInterface)Attribute.GetCustomAttribute(iface, typeof(XmlRpcInterface));
                    if (rpc == null)
                        continue;
                    foreach (MethodInfo method in iface.GetMethods())
                    {
                        string name = rpc.Value + "." + method.Name;
                        // An interface with attribute value X and method M gives the key X.M; a
                        // name already present, whether from another object or an overload, is
                        // replaced by the later one.
                        _processors[name] = new MethodProcessor(name, processor, method);
                    }
                }
            }
        }

        /// <summary>
        /// The processor of the method, or null.
        /// </summary>
        public IXmlRpcProcessor GetProcessor(string name)
        {
            IXmlRpcProcessor processor;
            lock (_processors)
            {
                // TryGetValue leaves processor null when the name is unknown.
                _processors.TryGetValue(name, out processor);
            }
            return processor;
        }

        private class MethodProcessor : IXmlRpcProcessor
        {
            private string _name;
            private object _target;
            private MethodInfo _method;

            public MethodProcessor(string name, object target, MethodInfo method)
            {
                _name = name;
                _target = target;
                _method = method;
            }

            public object Execute(params object[] args)
            {
                // Reflection wraps an exception thrown by the method in a
                // TargetInvocationException.
                return _method.Invoke(_target, args);
            }

            public string Name
            {
                get { return _name; }
            }

            public Type ReturnType
            {
                get { return _method.ReturnType; }
            }

            public Type[] ParameterTypes
            {
                // Builds a new array on each call.
                get { return Array.ConvertAll(_method.GetParameters(), p => p.ParameterType); }
            }
        }
    }
}
