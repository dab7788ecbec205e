using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.Xml;

namespace KactusDiscovery
{
	/// <summary>
	/// Builds the session channel to the application server at net.tcp://host:port/. The contract
	/// requires a session, so it takes NetTcpBinding.
	/// </summary>
	public class ServiceWrapper<T>
	{
		public T Channel { get; private set; }
		
		public ServiceWrapper(string host, string port)
		{
			ChannelFactory<T> factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None), new EndpointAddress("net.tcp://" + host + ":" + port + "/"));
			SerializadorObjetos.Aplicar(factory.Endpoint.Contract);
			Channel = factory.CreateChannel();
		}
	}
	
	/// <summary>
	/// Adds object[] to the known types of every operation; Mono ignores ServiceKnownType on
	/// synchronous operations, so an object parameter or result holding an object[] would not
	/// serialize. The client and the server both apply it to their contract before opening.
	/// </summary>
	public class SerializadorObjetos : DataContractSerializerOperationBehavior
	{
		public SerializadorObjetos(OperationDescription operation) : base(operation)
		{
		}
		
		public override XmlObjectSerializer CreateSerializer(Type type, string name, string ns, IList<Type> knownTypes)
		{
			return base.CreateSerializer(type, name, ns, ConObjetos(knownTypes));
		}
		
		public override XmlObjectSerializer CreateSerializer(Type type, XmlDictionaryString name, XmlDictionaryString ns, IList<Type> knownTypes)
		{
			return base.CreateSerializer(type, name, ns, ConObjetos(knownTypes));
		}
		
		private static IList<Type> ConObjetos(IList<Type> knownTypes)
		{
			List<Type> tipos = new List<Type>(knownTypes);
			tipos.Add(typeof(object[]));
			return tipos;
		}
		
		/// <summary>
		/// Puts this behaviour in place of the default serializer behaviour on each operation.
		/// </summary>
		public static void Aplicar(ContractDescription contrato)
		{
			foreach (OperationDescription operacion in contrato.Operations)
			{
				operacion.Behaviors.Remove<DataContractSerializerOperationBehavior>();
				operacion.Behaviors.Add(new SerializadorObjetos(operacion));
			}
		}
	}
}
