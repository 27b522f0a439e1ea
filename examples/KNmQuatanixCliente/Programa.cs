// Does the part of a VB or Delphi caller, which COM would join to the component: creates KNmQuatanix,
// logs in and asks the application server for its date, its providers and the records of one of them.
using System;
using KNmQuatanixBD;

namespace KNmQuatanixCliente
{
    public static class Programa
    {
        /// <summary>
        /// dotnet run -- SERVIDOR:PUERTO SERVICIO USUARIO CLAVE
        /// </summary>
        public static void Main(string[] args)
        {
            KNmQuatanix componente = new KNmQuatanix();
            componente.Set_Appserver(args[0], args[1]);
            object datos;
            string error;
            int resultado = componente.ProgramLogin(new object[] { args[2], args[3] }, out datos, out error);
            // Only result 0 means the login worked; datos is cast to object[] only then, and
            // otherwise error holds the reason.
            Console.WriteLine("ProgramLogin: " + resultado + " " + (resultado == 0 ? string.Join(", ", (object[])datos) : error));
            if (resultado == 0)
            {
                Console.WriteLine("Fecha del servidor: " + componente.BuscarFechaServidor());
                string proveedores = Convert.ToString(componente.AS_GetProviderNames());
                Console.WriteLine("Proveedores: " + proveedores);
                // The first name of the comma-separated list; an empty list gives an empty name.
                string proveedor = proveedores.Split(',')[0];
                object parametros = DBNull.Value;
                object propietario = null;
                int cantidad;
                object[] filas = (object[])componente.AS_GetRecords(proveedor, -1, out cantidad, 0, "", ref parametros, ref propietario);
                Console.WriteLine(cantidad + " registros de " + proveedor + ":");
                // Each record is itself an object[]; the foreach cast throws on anything else.
                foreach (object[] fila in filas)
                {
                    Console.WriteLine("  " + string.Join(" | ", fila));
                }
            }
            componente.Dispose();
        }
    }
}
