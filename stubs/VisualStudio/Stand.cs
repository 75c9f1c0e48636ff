// Stands in for the objects of the Visual Studio automation model (EnvDTE, EnvDTE80, CommandBars): a RealProxy
// over the real interface that answers only the members given to it; a property set is read back by its getter.
using System;
using System.Collections.Generic;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;

namespace VisualStudio
{
    public class Stand : RealProxy, IRemotingTypeInfo
    {
        private readonly Dictionary<string, Func<object[], object>> members = new Dictionary<string, Func<object[], object>>();
        private readonly Type type;

        public Stand(Type type) : base(type)
        {
            this.type = type;
        }

        /// <summary>Makes a T from pairs of member name ("get_Name", "Item"...) and a value or a Func&lt;object[], object&gt;.</summary>
        public static T Of<T>(params object[] pairs)
        {
            var stand = new Stand(typeof(T));
            for (int i = 0; i < pairs.Length; i += 2) stand.Set((string)pairs[i], pairs[i + 1]);
            return (T)stand.GetTransparentProxy();
        }

        /// <summary>The stand behind a proxy made by Of, to add or change members.</summary>
        public static Stand Behind(object proxy)
        {
            return (Stand)RemotingServices.GetRealProxy(proxy);
        }

        public Stand Set(string name, object member)
        {
            members[name] = member as Func<object[], object> ?? (args => member);
            return this;
        }

        public object Get(string name, params object[] args)
        {
            Func<object[], object> member;
            return members.TryGetValue(name, out member) ? member(args) : null;
        }

        public override IMessage Invoke(IMessage msg)
        {
            var call = (IMethodCallMessage)msg;
            object[] args = call.Args;
            Func<object[], object> member;
            object result = null;
            try
            {
                if (members.TryGetValue(call.MethodName, out member)) result = member(args);
                else if (call.MethodName.StartsWith("set_")) Set("get_" + call.MethodName.Substring(4), args[args.Length - 1]);
                else if (call.MethodName == "GetType") result = type;
                else if (call.MethodName == "GetHashCode") result = GetHashCode();
                else if (call.MethodName == "Equals") result = args[0] != null && RemotingServices.IsTransparentProxy(args[0]) && RemotingServices.GetRealProxy(args[0]) == this;
                else if (call.MethodName == "ToString") result = type.Name;
                else throw new NotImplementedException(type.Name + "." + call.MethodName + " is not in the stand-in IDE");
                if (((System.Reflection.MethodInfo)call.MethodBase).ReturnType == typeof(void)) result = null;
            }
            catch (Exception ex)
            {
                return new ReturnMessage(ex, call);
            }

            return new ReturnMessage(result, args, args.Length, call.LogicalCallContext, call);
        }

        string IRemotingTypeInfo.TypeName
        {
            get { return type.FullName; }
            set { }
        }

        bool IRemotingTypeInfo.CanCastTo(Type targetType, object o)
        {
            return targetType.IsInterface;
        }
    }
}
