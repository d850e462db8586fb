/*
 * Keeps a registry from service names to the interface types that declare them through the
 * UcpService attribute. The static constructor fills it once by walking UcpClient, UcpServer and
 * every interface they extend. Callers then turn names into types with GetServiceInterface or
 * GetServiceInterfaces. GetServiceNames does the opposite walk over whatever interfaces are passed
 * in, listing the names they carry without touching the registry.
 */
#region Using

using System;
using System.Collections.Generic;
using System.Reflection;
using JabberNetExtensions.Xmpp;

using Cyteren.Integration.Uci.Ucp.V20.Server;
using Cyteren.Integration.Uci.Ucp.V20.Client;

#endregion

namespace Cyteren.Integration.Uci.Ucp.V20 {
    /// <summary>
    /// AllowMultiple is false, so an interface carries at most one UcpService, which is why the
    /// walks below read only the first element.
    /// </summary>
    [AttributeUsage(AttributeTargets.Interface, AllowMultiple = false)]
    public class UcpService : Attribute {

        private string _value;

        public String Value {
            get { return _value; }
            set { _value = value; }
        }
    }

    public class UcpServices {

        /// <summary>
        /// Maps each service name to its interface type; filled by the static constructor and only
        /// read afterwards.
        /// </summary>
        private static IDictionary<string, Type> services;

        /// <summary>
        /// Runs before the first use of UcpServices, so every lookup already sees the complete
        /// registry.
        /// </summary>
        static UcpServices() {
            UcpServices.services = new Dictionary<string, Type>();
            RegisterServices(typeof(UcpClient), typeof(UcpServer));
        }

        /// <summary>
        /// Walks each interface and then the interfaces it extends; a type that is not an interface
        /// is skipped together with everything it implements. When a name is met twice, the indexer
        /// overwrites the entry, so the later type wins.
        /// </summary>
        private static void RegisterServices(params Type[] serviceInterfaces) {

            foreach (Type serviceInterface in serviceInterfaces) {

                if (serviceInterface.IsInterface) {
                    // Inherit is false, so only an attribute declared on this very interface
                    // counts, not one on a base interface.
                    UcpService[] attributes = (UcpService[]) serviceInterface.GetCustomAttributes(typeof(UcpService), false);
                    if (attributes != null && attributes.Length > 0) {
                        UcpServices.services[attributes[0].Value] = serviceInterface;
                    }

                    Type[] subInterfaces = serviceInterface.GetInterfaces();
                    if (subInterfaces.Length > 0) {
                        RegisterServices(subInterfaces);
                    }
                }
            }
        }

        /// <summary>
        /// Collects names parent first, then bases. GetInterfaces already returns every inherited
        /// interface and each is then recursed into, so a name reachable by several routes appears
        /// more than once: A extends B, B extends C gives A, B, C, C. Interfaces without the
        /// attribute add nothing.
        /// </summary>
        public static IList<string> GetServiceNames(params Type[] serviceInterfaces) {

            IList<string> serviceNames = new List<string>();

            foreach (Type serviceInterface in serviceInterfaces) {

                if (serviceInterface.IsInterface) {
                    UcpService[] attributes = (UcpService[])serviceInterface.GetCustomAttributes(typeof(UcpService), false);
                    if (attributes != null && attributes.Length > 0) {
                        serviceNames.Add(attributes[0].Value);
                    }

                    Type[] subInterfaces = serviceInterface.GetInterfaces();
                    if (subInterfaces.Length > 0) {
                        IList<string> subServices = GetServiceNames(subInterfaces);
                        foreach (string subService in subServices) {
                            serviceNames.Add(subService);
                        }
                    }
                }
            }

            return serviceNames;
        }

        /// <summary>
        /// Returns null rather than throwing for an unknown name; a null name makes ContainsKey
        /// throw ArgumentNullException.
        /// </summary>
        public static Type GetServiceInterface(string serviceName) {
            if (services.ContainsKey(serviceName)) {
                return services[serviceName];
            } else {
                return null;
            }
        }

        /// <summary>
        /// Keeps input order and drops names with no registered interface, so the result can be
        /// shorter than the preset capacity.
        /// </summary>
        public static IList<Type> GetServiceInterfaces(IList<string> serviceNames) {
            IList<Type> serviceInterfaces = new List<Type>(serviceNames.Count);
            foreach (string serviceName in serviceNames) {
                Type serviceInterface = GetServiceInterface(serviceName);
                if (serviceInterface != null) {
                    serviceInterfaces.Add(serviceInterface);
                }
            }
            return serviceInterfaces;
        }
    }

    /// <summary>
    /// This class defines constants that reference the used assembly.
    /// </summary>
    public struct AssemblyConstants {

        /// <summary>
        /// Assembly GUID constant.
        /// </summary>
        public const string ASSEMBLY_GUID = "afbcbcc2-dd7a-4984-b2a8-a6e14f8f031a";

        /// <summary>
        /// Subversion revision number constant.
        /// </summary>
        public const string SVN_REVISION = "342";

        /// <summary>
        /// Subversion date constant.
        /// </summary>
        public const string SVN_DATE = "2010/04/26 12:28:09";

        /// <summary>
        /// Subversion URL constant.
        /// </summary>
        public const string SVN_URL = "http://svn.example/repos/eai-uci/net/trunk/ucp";

        /// <summary>
        /// Assembly build date and time constant.
        /// </summary>
        public const string BUILD_TIME = "2010/04/26 12:28:29";

        /// <summary>
        /// Assembly version number constant.
        /// </summary>
        public const string VERSION = "2.0.2.342";

        /// <summary>
        /// Assembly company name constant.
        /// </summary>
        public const string COMPANY_NAME = "fensavex software GmbH";

        /// <summary>
        /// Assembly product name constant.
        /// </summary>
        public const string PRODUCT_NAME = "UCP";

        /// <summary>
        /// Assembly product description constant.
        /// </summary>
        public const string PRODUCT_DESCRIPTION = "CYTEREN User Call Protocol Utilities for .NET";
    }
}
