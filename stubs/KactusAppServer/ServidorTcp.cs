// Stand-in for the Kactus application server: it speaks net.tcp (the .NET Message Framing protocol) itself
// on 127.0.0.1, one connection a session with a ServicioKactus of its own, and closes a session left idle.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading;
using System.Xml;
using KNmQuatanixBD.ServiceReference;
using Microsoft.Data.Sqlite;

namespace KactusAppServer
{
    public static class ServidorTcp
    {
        private const string Ns = "http://kactus";

        private static readonly X509Certificate2 Certificado = ServidorTcp.CrearCertificado();

        /// <summary>
        /// dotnet run -- PUERTO [SEGUNDOS_INACTIVIDAD]
        /// </summary>
        public static void Main(string[] args)
        {
            Console.WriteLine(ServidorTcp.Iniciar(int.Parse(args[0]), args.Length > 1 ? int.Parse(args[1]) : 600));
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>
        /// Escucha en 127.0.0.1:puerto (0 toma uno libre) y devuelve el puerto.
        /// </summary>
        public static int Iniciar(int puerto, int segundosInactividad)
        {
            SqliteConnection conexion = ServicioKactus.CrearBaseDatos();
            TcpListener escucha = new TcpListener(IPAddress.Loopback, puerto);
            escucha.Start();
            new Thread(() =>
            {
                while (true)
                {
                    TcpClient cliente = escucha.AcceptTcpClient();
                    new Thread(() => ServidorTcp.Atender(cliente, segundosInactividad, conexion)) { IsBackground = true }.Start();
                }
            }) { IsBackground = true }.Start();
            return ((IPEndPoint)escucha.LocalEndpoint).Port;
        }

        private static void Atender(TcpClient cliente, int segundosInactividad, SqliteConnection conexion)
        {
            using (cliente)
            {
                Stream flujo = cliente.GetStream();
                flujo.ReadTimeout = segundosInactividad * 1000;
                MessageEncoder codificador = new BinaryMessageEncodingBindingElement().CreateMessageEncoderFactory().CreateSessionEncoder();
                BufferManager memoria = BufferManager.CreateBufferManager(0, int.MaxValue);
                ServicioKactus servicio = new ServicioKactus(conexion);
                try
                {
                    while (true)
                    {
                        int registro = flujo.ReadByte();
                        // The version, mode, via and known-encoding records are read and dropped
                        // without any check. A WCF net.tcp listener checks them and answers an
                        // unsupported version, encoding or via with a fault record.
                        if (registro == 0x00)
                        {
                            ServidorTcp.Leer(flujo, 2);
                        }
                        else if (registro == 0x01 || registro == 0x03)
                        {
                            ServidorTcp.Leer(flujo, 1);
                        }
                        else if (registro == 0x02)
                        {
                            ServidorTcp.Leer(flujo, ServidorTcp.LeerTamano(flujo));
                        }
                        else if (registro == 0x09)
                        {
                            ServidorTcp.Leer(flujo, ServidorTcp.LeerTamano(flujo));
                            flujo.WriteByte(0x0A);
                            SslStream seguro = new SslStream(flujo);
                            seguro.AuthenticateAsServer(ServidorTcp.Certificado);
                            flujo = seguro;
                        }
                        else if (registro == 0x0C && flujo is SslStream)
                        {
                            flujo.WriteByte(0x0B);
                        }
                        else if (registro == 0x06)
                        {
                            Message pedido = codificador.ReadMessage(new ArraySegment<byte>(ServidorTcp.Leer(flujo, ServidorTcp.LeerTamano(flujo))), memoria);
                            ArraySegment<byte> respuesta = codificador.WriteMessage(ServidorTcp.Responder(pedido, servicio, conexion), int.MaxValue, memoria);
                            flujo.WriteByte(0x06);
                            for (uint tamano = (uint)respuesta.Count; ; tamano >>= 7)
                            {
                                flujo.WriteByte((byte)(tamano < 0x80 ? tamano : (tamano & 0x7F) | 0x80));
                                if (tamano < 0x80)
                                {
                                    break;
                                }
                            }
                            flujo.Write(respuesta);
                        }
                        else
                        {
                            if (registro == 0x07)
                            {
                                flujo.WriteByte(0x07);
                            }
                            return;
                        }
                    }
                }
                catch (IOException)
                {
                    // La sesión estuvo inactiva (o el cliente se fue): el servidor la cierra.
                }
            }
        }

        /// <summary>
        /// El certificado TLS del servidor (localhost): se crea la primera vez y queda guardado, y de confianza, para el usuario.
        /// </summary>
        private static X509Certificate2 CrearCertificado()
        {
            const string Sujeto = "CN=localhost, O=KactusAppServer";
            using (X509Store propios = new X509Store(StoreName.My, StoreLocation.CurrentUser))
            using (X509Store raices = new X509Store(StoreName.Root, StoreLocation.CurrentUser))
            {
                propios.Open(OpenFlags.ReadWrite);
                raices.Open(OpenFlags.ReadWrite);
                X509Certificate2 certificado = propios.Certificates.Find(X509FindType.FindBySubjectDistinguishedName, Sujeto, false)
                    .FirstOrDefault(c => c.NotAfter > DateTime.Now.AddDays(1));
                if (certificado == null)
                {
                    CertificateRequest pedido = new CertificateRequest(Sujeto, RSA.Create(2048), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                    certificado = pedido.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddYears(5));
                    propios.Add(certificado);
                    raices.Add(X509CertificateLoader.LoadCertificate(certificado.RawData));
                }
                return certificado;
            }
        }

        private static Message Responder(Message pedido, ServicioKactus servicio, SqliteConnection conexion)
        {
            MethodInfo metodo = typeof(IAppServerWcfContract).GetMethods()
                .First(m => m.GetCustomAttribute<OperationContractAttribute>().Action == pedido.Headers.Action);
            string accion = metodo.GetCustomAttribute<OperationContractAttribute>().ReplyAction;
            ParameterInfo[] parametros = metodo.GetParameters();
            object[] argumentos = new object[parametros.Length];
            Message respuesta;
            try
            {
                XmlDictionaryReader lector = pedido.GetReaderAtBodyContents();
                lector.ReadStartElement(metodo.Name, Ns);
                foreach (ParameterInfo parametro in parametros.Where(p => !p.IsOut))
                {
                    argumentos[parametro.Position] = ServidorTcp.Serializador(parametro.ParameterType, parametro.Name).ReadObject(lector);
                }
                object resultado;
                lock (conexion)
                {
                    servicio.Validar(metodo.Name);
                    resultado = metodo.Invoke(servicio, argumentos);
                }
                MemoryStream cuerpo = new MemoryStream();
                XmlDictionaryWriter escritor = XmlDictionaryWriter.CreateTextWriter(cuerpo);
                escritor.WriteStartElement(metodo.Name + "Response", Ns);
                if (metodo.ReturnType != typeof(void))
                {
                    ServidorTcp.Serializador(metodo.ReturnType, metodo.Name + "Result").WriteObject(escritor, resultado);
                }
                foreach (ParameterInfo parametro in parametros.Where(p => p.ParameterType.IsByRef))
                {
                    ServidorTcp.Serializador(parametro.ParameterType, parametro.Name).WriteObject(escritor, argumentos[parametro.Position]);
                }
                escritor.WriteEndElement();
                escritor.Flush();
                respuesta = Message.CreateMessage(pedido.Version, accion, XmlDictionaryReader.CreateTextReader(cuerpo.ToArray(), XmlDictionaryReaderQuotas.Max));
            }
            catch (Exception error)
            {
                // Every exception is sent back with its own message as the fault reason, not only
                // a FaultException. A WCF service with default settings sends the text only for a
                // FaultException and gives a generic internal-error reason for anything else.
                respuesta = Message.CreateMessage(pedido.Version, new FaultCode("Receiver"), error.GetBaseException().Message, accion);
            }
            respuesta.Headers.RelatesTo = pedido.Headers.MessageId;
            return respuesta;
        }

        private static DataContractSerializer Serializador(Type tipo, string nombre)
        {
            return new DataContractSerializer(tipo.IsByRef ? tipo.GetElementType() : tipo, nombre, Ns, new[] { typeof(object[]) });
        }

        private static int LeerTamano(Stream flujo)
        {
            int tamano = 0;
            for (int desplazamiento = 0; ; desplazamiento += 7)
            {
                int octeto = ServidorTcp.Leer(flujo, 1)[0];
                tamano |= (octeto & 0x7F) << desplazamiento;
                if (octeto < 0x80)
                {
                    return tamano;
                }
            }
        }

        private static byte[] Leer(Stream flujo, int cantidad)
        {
            byte[] datos = new byte[cantidad];
            flujo.ReadExactly(datos);
            return datos;
        }
    }
}
