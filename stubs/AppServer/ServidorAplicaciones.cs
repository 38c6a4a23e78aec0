// Stand-in for the application server: speaks the net.tcp framing ([MC-NMF]) with WCF's binary
// session encoding on loopback, and answers each operation of IKNmItaltWCF through one
// SesionKNmItalt per connection, found by reflection on the contract.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading.Tasks;
using System.Xml;
using KNmItaltBD.ServiceReference;

namespace AppServer
{
    public class ServidorAplicaciones
    {
        private static readonly Type[] TiposConocidos = { typeof(object[]) };
        private static readonly string Espacio = typeof(IKNmItaltWCF).GetCustomAttribute<ServiceContractAttribute>().Namespace;
        private static readonly Dictionary<string, MethodInfo> Operaciones = typeof(IKNmItaltWCF).GetMethods()
            .ToDictionary(m => m.GetCustomAttribute<OperationContractAttribute>().Action);

        private readonly ConcurrentDictionary<TcpClient, bool> conexiones = new ConcurrentDictionary<TcpClient, bool>();
        private TcpListener escucha;

        /// <summary>Data kept by AS_ApplyUpdates, by provider name; it outlives the sessions.</summary>
        public readonly ConcurrentDictionary<string, object> Datos = new ConcurrentDictionary<string, object>();
        /// <summary>Programs received by ActualizarSalidas, in order.</summary>
        public readonly ConcurrentQueue<string> ProgramasActualizados = new ConcurrentQueue<string>();
        public object Empresa;
        public int Logins;

        public int Puerto
        {
            get { return ((IPEndPoint)escucha.LocalEndpoint).Port; }
        }

        /// <summary>
        /// Listens on 127.0.0.1 at the port given, or at a free one when it is 0 (Puerto tells which).
        /// </summary>
        public void Iniciar(int puerto)
        {
            escucha = new TcpListener(IPAddress.Loopback, puerto);
            escucha.Start();
            Task.Run(Aceptar);
        }

        /// <summary>
        /// Closes every open connection, as a server restart or an idle timeout does.
        /// </summary>
        public void CerrarSesiones()
        {
            foreach (TcpClient conexion in conexiones.Keys)
                conexion.Close();
        }

        public void Detener()
        {
            escucha.Stop();
            CerrarSesiones();
        }

        private async Task Aceptar()
        {
            while (true)
            {
                TcpClient conexion;
                try
                {
                    conexion = await escucha.AcceptTcpClientAsync();
                }
                catch (Exception)
                {
                    return;
                }
                conexiones[conexion] = true;
                _ = Task.Run(() => Atender(conexion));
            }
        }

        private void Atender(TcpClient conexion)
        {
            try
            {
                Stream red = conexion.GetStream();
                LeerPreambulo(red);
                red.WriteByte(0x0B);

                MessageEncoder codificador = new BinaryMessageEncodingBindingElement().CreateMessageEncoderFactory().CreateSessionEncoder();
                BufferManager memoria = BufferManager.CreateBufferManager(0, int.MaxValue);
                SesionKNmItalt sesion = new SesionKNmItalt(this);
                // Sized Envelope records (0x06) until the End record (0x07).
                while (red.ReadByte() == 0x06)
                {
                    byte[] sobre = Leer(red, LeerTamano(red));
                    Message pedido = codificador.ReadMessage(new ArraySegment<byte>(sobre), memoria);
                    Message respuesta = Responder(sesion, pedido, codificador.MessageVersion);
                    respuesta.Headers.RelatesTo = pedido.Headers.MessageId;
                    ArraySegment<byte> bytes = codificador.WriteMessage(respuesta, int.MaxValue, memoria);
                    red.WriteByte(0x06);
                    EscribirTamano(red, bytes.Count);
                    red.Write(bytes.Array, bytes.Offset, bytes.Count);
                }
                red.WriteByte(0x07);
            }
            catch (Exception)
            {
                // The connection was dropped by the client or by CerrarSesiones.
            }
            finally
            {
                conexiones.TryRemove(conexion, out _);
                conexion.Close();
            }
        }

        /// <summary>
        /// Reads the Version, Mode, Via and Known Encoding records up to Preamble End (0x0C).
        /// </summary>
        private static void LeerPreambulo(Stream red)
        {
            int registro;
            while ((registro = red.ReadByte()) != 0x0C)
            {
                if (registro == 0x00)
                    Leer(red, 2);
                else if (registro == 0x01 || registro == 0x03)
                    Leer(red, 1);
                else if (registro == 0x02)
                    Leer(red, LeerTamano(red));
                else
                    throw new IOException("Registro de preámbulo desconocido: " + registro);
            }
        }

        /// <summary>
        /// Calls the operation whose Action the request carries, with the parameters read from its
        /// wrapper element, and writes the result, out and ref parameters into the reply wrapper.
        /// </summary>
        private static Message Responder(SesionKNmItalt sesion, Message pedido, MessageVersion version)
        {
            MethodInfo operacion = Operaciones[pedido.Headers.Action];
            ParameterInfo[] parametros = operacion.GetParameters();
            object[] valores = new object[parametros.Length];

            XmlDictionaryReader lector = pedido.GetReaderAtBodyContents();
            lector.ReadStartElement(operacion.Name, Espacio);
            foreach (ParameterInfo parametro in parametros.Where(p => !p.IsOut))
                valores[parametro.Position] = Serializador(parametro.ParameterType, parametro.Name).ReadObject(lector);

            object resultado;
            try
            {
                resultado = operacion.Invoke(sesion, valores);
            }
            catch (TargetInvocationException ex)
            {
                FaultException falta = ex.InnerException as FaultException ?? new FaultException(ex.InnerException.Message);
                return Message.CreateMessage(version, falta.Code, falta.Message, falta.Action);
            }

            string respuesta = operacion.GetCustomAttribute<OperationContractAttribute>().ReplyAction;
            return Message.CreateMessage(version, respuesta, new Cuerpo(escritor =>
            {
                escritor.WriteStartElement(operacion.Name + "Response", Espacio);
                if (operacion.ReturnType != typeof(void))
                    Serializador(operacion.ReturnType, operacion.Name + "Result").WriteObject(escritor, resultado);
                foreach (ParameterInfo parametro in parametros.Where(p => p.ParameterType.IsByRef))
                    Serializador(parametro.ParameterType, parametro.Name).WriteObject(escritor, valores[parametro.Position]);
                escritor.WriteEndElement();
            }));
        }

        private static DataContractSerializer Serializador(Type tipo, string nombre)
        {
            return new DataContractSerializer(tipo.IsByRef ? tipo.GetElementType() : tipo, nombre, Espacio, TiposConocidos);
        }

        private static byte[] Leer(Stream red, int cantidad)
        {
            byte[] bytes = new byte[cantidad];
            red.ReadExactly(bytes, 0, cantidad);
            return bytes;
        }

        /// <summary>
        /// Sizes go as 7-bit groups, low bits first, with the high bit set on every byte but the last.
        /// </summary>
        private static int LeerTamano(Stream red)
        {
            int tamano = 0;
            for (int desplazamiento = 0; ; desplazamiento += 7)
            {
                int b = red.ReadByte();
                if (b < 0)
                    throw new EndOfStreamException();
                tamano |= (b & 0x7F) << desplazamiento;
                if (b < 0x80)
                    return tamano;
            }
        }

        private static void EscribirTamano(Stream red, int tamano)
        {
            while (tamano >= 0x80)
            {
                red.WriteByte((byte)(tamano | 0x80));
                tamano >>= 7;
            }
            red.WriteByte((byte)tamano);
        }

        private class Cuerpo : BodyWriter
        {
            private readonly Action<XmlDictionaryWriter> escribir;

            public Cuerpo(Action<XmlDictionaryWriter> escribir) : base(true)
            {
                this.escribir = escribir;
            }

            protected override void OnWriteBodyContents(XmlDictionaryWriter writer)
            {
                escribir(writer);
            }
        }
    }
}
