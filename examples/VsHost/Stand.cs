using System;
using System.Reflection;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;

namespace VsHost
{
	/// <summary>
	/// Stands for a COM object of Visual Studio: it can be cast to the interfaces it is given and
	/// answers each call with the target's method of the same name and parameter count. A member
	/// the target lacks answers E_NOTIMPL.
	/// </summary>
	public class Stand : RealProxy, IRemotingTypeInfo
	{
		private object m_oTarget;
		private Type[] m_aTypes;

		private Stand(object oTarget, Type[] aTypes) : base(typeof(MarshalByRefObject))
		{
			m_oTarget = oTarget;
			m_aTypes = aTypes;
		}

		public static object Make(object oTarget, params Type[] aTypes)
		{
			return new Stand(oTarget, aTypes).GetTransparentProxy();
		}

		public string TypeName { get; set; }

		public bool CanCastTo(Type tType, object oObject)
		{
			return Array.Exists(m_aTypes, t => tType.IsAssignableFrom(t));
		}

		public override IMessage Invoke(IMessage oMessage)
		{
			IMethodCallMessage oCall = (IMethodCallMessage)oMessage;
			MethodInfo oAsked = (MethodInfo)oCall.MethodBase;
			ParameterInfo[] aParams = oAsked.GetParameters();
			object[] aArgs = oCall.Args;
			object oReturn;

			MethodInfo oAnswer = Array.Find(m_oTarget.GetType().GetMethods(), m => m.Name == oAsked.Name && m.GetParameters().Length == aParams.Length);
			if (oAsked.DeclaringType == typeof(object))
				oReturn = oAsked.Name == "Equals" ? ReferenceEquals(GetTransparentProxy(), aArgs[0]) : oAsked.Invoke(this, aArgs);
			else if (oAnswer != null)
				oReturn = oAnswer.Invoke(m_oTarget, aArgs);
			else
			{
				for (int i = 0; i < aParams.Length; i++)
				{
					Type tOut = aParams[i].ParameterType.GetElementType();
					if (aParams[i].IsOut && tOut.IsValueType)
						aArgs[i] = Activator.CreateInstance(tOut);
				}
				oReturn = oAsked.ReturnType == typeof(int) ? (object)unchecked((int)0x80004001) : null;
			}

			return new ReturnMessage(oReturn, aArgs, aArgs.Length, oCall.LogicalCallContext, oCall);
		}
	}
}
