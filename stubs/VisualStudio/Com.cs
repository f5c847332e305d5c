// Part of the IDE stand-in (see Program.cs). Gives the plain classes of the stand-in the IDE's COM
// interfaces: a Castle DynamicProxy implements every interface a class names in [Com(...)] and
// routes each call to the class member of the same name; a member the class lacks fails loudly.
// Interfaces a loaded assembly embeds (no-PIA copies, same full name) are implemented as well, so
// casts in an add-in built with embedded interop types work too.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Castle.DynamicProxy;

namespace VisualStudioStandIn
{
    /// <summary>The COM interfaces a plain class of the stand-in plays.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    sealed class ComAttribute : Attribute
    {
        public ComAttribute(params Type[] interfaces) { Interfaces = interfaces; }
        public Type[] Interfaces { get; }
    }

    static class Com
    {
        private static readonly ProxyGenerator Generator = new ProxyGenerator();
        private static readonly ConditionalWeakTable<object, object> ProxyOf = new ConditionalWeakTable<object, object>();
        private static readonly ConditionalWeakTable<object, object> TargetOf = new ConditionalWeakTable<object, object>();

        /// <summary>With DEVENV_TRACE set, every call through the COM interfaces is printed to stderr.</summary>
        private static readonly bool Trace = Environment.GetEnvironmentVariable("DEVENV_TRACE") != null;

        public static T Wrap<T>(object target) { return (T)Wrap(target, typeof(T)); }

        /// <summary>The proxy that plays the plain object; the same one on every call.</summary>
        public static object Wrap(object target, Type wanted = null)
        {
            if (target == null) return null;
            if (wanted != null && wanted != typeof(object) && wanted.IsInstanceOfType(target)) return target;
            if (target.GetType().GetCustomAttribute<ComAttribute>() == null) return target;
            object proxy;
            if (ProxyOf.TryGetValue(target, out proxy) && (wanted == null || !wanted.IsInterface || wanted.IsInstanceOfType(proxy))) return proxy;
            var ifaces = new List<Type>(target.GetType().GetCustomAttribute<ComAttribute>().Interfaces);
            if (wanted != null && wanted.IsInterface && !ifaces.Contains(wanted)) ifaces.Add(wanted);
            foreach (Type t in ifaces.ToArray()) ifaces.AddRange(Embedded(t).Where(e => !ifaces.Contains(e)));
            var options = new ProxyGenerationOptions { BaseTypeForInterfaceProxy = typeof(ComObject) };
            proxy = Generator.CreateInterfaceProxyWithoutTarget(ifaces[0], ifaces.Skip(1).ToArray(), options, new Router(target));
            ProxyOf.Remove(target);
            ProxyOf.Add(target, proxy);
            TargetOf.Add(proxy, target);
            return proxy;
        }

        /// <summary>The plain object behind a proxy, or the object itself.</summary>
        public static object Unwrap(object o)
        {
            object target;
            return o != null && TargetOf.TryGetValue(o, out target) ? target : o;
        }

        // Copies of an interface that loaded assemblies embed (same full name, another type).
        private static IEnumerable<Type> Embedded(Type iface)
        {
            foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (a.IsDynamic || a == iface.Assembly) continue;
                Type t = null;
                try { t = a.GetType(iface.FullName, false); } catch (Exception) { }
                if (t != null && t != iface && t.IsInterface) yield return t;
            }
        }

        /// <summary>Calls the member of the plain object that has the interface member's name.</summary>
        public static object Call(object target, string name, object[] args, ParameterInfo[] wantedParams, Type wantedReturn, string where)
        {
            MethodInfo method = FindMethod(target.GetType(), name, args);
            if (method == null)
            {
                string message = "IDE stand-in lacks " + where + "." + name;
                Console.Error.WriteLine(message);
                throw new NotImplementedException(message);
            }
            ParameterInfo[] ps = method.GetParameters();
            object[] callArgs = new object[ps.Length];
            for (int i = 0; i < ps.Length; i++)
                callArgs[i] = i >= args.Length || args[i] == Type.Missing ? (ps[i].HasDefaultValue ? ps[i].DefaultValue : null) : Convert(args[i], ps[i].ParameterType);
            object result;
            try
            {
                result = method.Invoke(target, callArgs);
            }
            catch (TargetInvocationException e)
            {
                ExceptionDispatchInfoThrow(e.InnerException);
                throw;
            }
            for (int i = 0; i < ps.Length && i < args.Length; i++)
                if (ps[i].ParameterType.IsByRef)
                    args[i] = Outgoing(callArgs[i], wantedParams != null ? wantedParams[i].ParameterType.GetElementType() : typeof(object));
            return Outgoing(result, wantedReturn);
        }

        private static void ExceptionDispatchInfoThrow(Exception e)
        {
            System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e).Throw();
        }

        private static MethodInfo FindMethod(Type type, string name, object[] args)
        {
            var candidates = type.GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance)
                .Where(m => m.Name == name && m.GetParameters().Length >= args.Length
                            && m.GetParameters().Skip(args.Length).All(p => p.IsOptional)).ToList();
            return candidates.FirstOrDefault(m => m.GetParameters().Take(args.Length).Select((p, i) => Fits(args[i], p.ParameterType)).All(ok => ok))
                   ?? candidates.FirstOrDefault();
        }

        private static bool Fits(object arg, Type type)
        {
            if (type.IsByRef) type = type.GetElementType();
            if (arg == null || arg == Type.Missing) return !type.IsValueType || type == typeof(object);
            return type.IsInstanceOfType(arg) || type.IsInstanceOfType(Unwrap(arg)) || (type.IsValueType && arg is IConvertible);
        }

        private static object Convert(object arg, Type type)
        {
            if (type.IsByRef) type = type.GetElementType();
            if (arg == null || type.IsInstanceOfType(arg)) return arg;
            object plain = Unwrap(arg);
            if (type.IsInstanceOfType(plain)) return plain;
            if (type.IsEnum && arg is IConvertible) return Enum.ToObject(type, arg);
            if (type.IsValueType && arg is IConvertible) return System.Convert.ChangeType(arg, type);
            return arg;
        }

        private static object Outgoing(object value, Type wanted)
        {
            if (value == null) return null;
            if (wanted == null || wanted == typeof(void)) return value;
            if (wanted.IsEnum && !(value is Enum) && value is IConvertible) return Enum.ToObject(wanted, value);
            if (wanted.IsEnum && value is Enum && value.GetType() != wanted) return Enum.ToObject(wanted, System.Convert.ToInt64(value));
            if (wanted == typeof(IEnumerator) && value is IEnumerator e) return Enumerate(e);
            return Wrap(value, wanted);
        }

        private static IEnumerator Enumerate(IEnumerator e)
        {
            while (e.MoveNext()) yield return Wrap(e.Current);
        }

        private class Router : IInterceptor
        {
            private readonly object _target;
            public Router(object target) { _target = target; }

            public void Intercept(IInvocation invocation)
            {
                MethodInfo m = invocation.Method;
                if (!m.DeclaringType.IsInterface) { invocation.Proceed(); return; }
                object[] args = invocation.Arguments;
                if (Trace) Console.Error.WriteLine("[com] " + m.DeclaringType.Name + "." + m.Name + "(" + string.Join(", ", args) + ")");
                try
                {
                    invocation.ReturnValue = Call(_target, m.Name, args, m.GetParameters(), m.ReturnType, m.DeclaringType.Name);
                }
                catch (Exception e)
                {
                    if (Trace) Console.Error.WriteLine("[com]   threw " + e.GetType().Name + ": " + e.Message);
                    // The caller gets the plain object's exception with its own type. A call
                    // across real COM returns an HRESULT instead, which .NET turns back into an
                    // exception mapped from that code, often a COMException.
                    throw;
                }
                for (int i = 0; i < args.Length; i++)
                    if (m.GetParameters()[i].ParameterType.IsByRef) invocation.SetArgumentValue(i, args[i]);
            }
        }
    }

    /// <summary>Base of every proxy: late-bound (dynamic) calls go to the plain object as well.</summary>
    public class ComObject : DynamicObject
    {
        private object Target { get { return Com.Unwrap(this); } }

        public override bool TryInvokeMember(InvokeMemberBinder binder, object[] args, out object result)
        {
            result = Com.Call(Target, binder.Name, args, null, typeof(object), GetType().Name);
            return true;
        }

        public override bool TryGetMember(GetMemberBinder binder, out object result)
        {
            result = Com.Call(Target, "get_" + binder.Name, new object[0], null, typeof(object), GetType().Name);
            return true;
        }

        public override bool TrySetMember(SetMemberBinder binder, object value)
        {
            Com.Call(Target, "set_" + binder.Name, new object[] { value }, null, typeof(void), GetType().Name);
            return true;
        }

        /// <summary>
        /// Calling the proxy itself always goes to a member named Item here. A real COM object
        /// calls its default (DISPID_VALUE) member, which is Item on the DTE collections but may be
        /// another member elsewhere.
        /// </summary>
        public override bool TryInvoke(InvokeBinder binder, object[] args, out object result)
        {
            result = Com.Call(Target, "Item", args, null, typeof(object), GetType().Name);
            return true;
        }
    }
}
