using System;
using System.Reflection;

namespace Tests.Rules
{
    /// <summary>
    /// Test double for an interface: every call goes to the given handler.
    /// </summary>
    public class Fake<T> : DispatchProxy
    {
        private Func<MethodInfo, object[], object> _handler;

        public static T Create(Func<MethodInfo, object[], object> handler)
        {
            var proxy = DispatchProxy.Create<T, Fake<T>>();
            ((Fake<T>)(object)proxy)._handler = handler;
            return proxy;
        }

        protected override object Invoke(MethodInfo targetMethod, object[] args) => _handler(targetMethod, args);
    }
}
