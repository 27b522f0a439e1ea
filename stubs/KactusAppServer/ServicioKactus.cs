// Stand-in for the service of the Kactus application server (IKNmQuatanixWCF): each answer is computed
// from what the call sends, on an SQLite database in memory made at start from kactus.sql.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceModel;
using KNmQuatanixBD.ServiceReference;
using Microsoft.Data.Sqlite;

namespace KactusAppServer
{
    public class ServicioKactus : IAppServerWcfContract
    {
        private SqliteConnection conexion;
        private object[] usuario;
        private object empresa;

        public ServicioKactus(SqliteConnection conexion)
        {
            this.conexion = conexion;
        }

        public static SqliteConnection CrearBaseDatos()
        {
            SqliteConnection conexion = new SqliteConnection("Data Source=:memory:");
            conexion.Open();
            using (StreamReader script = new StreamReader(typeof(ServicioKactus).Assembly.GetManifestResourceStream("kactus.sql")))
            using (SqliteCommand comando = conexion.CreateCommand())
            {
                comando.CommandText = script.ReadToEnd();
                comando.ExecuteNonQuery();
            }
            return conexion;
        }

        /// <summary>
        /// Las sesiones del servidor piden el ingreso (ProgramLogin) antes de cualquier otra llamada.
        /// </summary>
        public void Validar(string operacion)
        {
            if (this.usuario == null && operacion != "ProgramLogin")
            {
                throw new FaultException("La sesión no ha ingresado: llame primero a ProgramLogin");
            }
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            List<object> fallidas = new List<object>();
            foreach (object[] fila in (object[])Delta)
            {
                try
                {
                    this.Ejecutar("INSERT OR REPLACE INTO " + ServicioKactus.Identificador(ProviderName) + " VALUES (" + ServicioKactus.Marcadores(fila.Length) + ")", fila);
                }
                catch (SqliteException)
                {
                    fallidas.Add(fila);
                }
            }
            ErrorCount = fallidas.Count;
            return fallidas.Count == 0 ? null : fallidas.ToArray();
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            object[] filas = this.Consultar(string.IsNullOrEmpty(CommandText) ? "SELECT * FROM " + ServicioKactus.Identificador(ProviderName) : CommandText, Params, Count);
            RecsOut = filas.Length;
            return filas;
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            return this.Consultar(this.SelectPorClave(ProviderName) + " IN (" + ServicioKactus.Marcadores(Data.Length) + ")", Data, -1);
        }

        public object AS_GetProviderNames()
        {
            return string.Join(",", this.Consultar("SELECT name FROM sqlite_master WHERE type = 'table' ORDER BY name", null, -1).Select(fila => ((object[])fila)[0]));
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            return this.Columnas(ProviderName);
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            return this.Consultar(this.SelectPorClave(ProviderName) + " = @p1", new[] { Row }, 1).FirstOrDefault();
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            this.Ejecutar(CommandText, Params as object[]);
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            object[] filas = this.Consultar("SELECT cod_usua, nom_usua, tip_usua FROM usuarios WHERE cod_usua = @p1 AND clave = @p2", pDataIN, -1);
            if (filas.Length == 0)
            {
                pDataOUT = null;
                pStError = "Usuario o clave no válidos";
                return 1;
            }
            this.usuario = (object[])filas[0];
            pDataOUT = this.usuario;
            pStError = "";
            return 0;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            pDataOUT = this.Consultar((string)pDataIN[0], pDataIN.Skip(1).ToArray(), -1);
            return pDataOUT.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            this.Ejecutar("UPDATE programas SET salidas = salidas + 1 WHERE cod_prog = @p1", new object[] { pStCodProg });
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            pDataOUT = pArrPrograma.Select(codigo => this.Consultar("SELECT ruta FROM programas WHERE cod_prog = @p1", new[] { codigo }, 1)
                .Select(fila => ((object[])fila)[0]).FirstOrDefault()).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            return this.Ejecutar((string)pDataIN[0], pDataIN.Skip(1).ToArray());
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            if (this.Consultar("SELECT cod_empr FROM empresas WHERE cod_empr = @p1", pDataIN, 1).Length == 0)
            {
                throw new FaultException("La empresa " + pDataIN[0] + " no existe");
            }
            this.empresa = pDataIN[0];
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            try
            {
                pDataOUT = this.Consultar((string)pDataIN[0], pDataIN.Skip(1).ToArray(), -1);
                pStError = "";
                return 0;
            }
            catch (SqliteException error)
            {
                pDataOUT = null;
                pStError = error.Message;
                return 1;
            }
        }

        public int Procesar(object[] pDataIn, out object[] pDataOut, out string pStError)
        {
            try
            {
                pDataOut = new object[] { this.Ejecutar((string)pDataIn[0], pDataIn.Skip(1).ToArray()) };
                pStError = "";
                return 0;
            }
            catch (SqliteException error)
            {
                pDataOut = null;
                pStError = error.Message;
                return 1;
            }
        }

        private object[] Columnas(string proveedor)
        {
            using (SqliteCommand comando = this.Comando("SELECT * FROM " + ServicioKactus.Identificador(proveedor), null))
            using (SqliteDataReader lector = comando.ExecuteReader())
            {
                return Enumerable.Range(0, lector.FieldCount).Select(i => (object)lector.GetName(i)).ToArray();
            }
        }

        private string SelectPorClave(string proveedor)
        {
            return "SELECT * FROM " + ServicioKactus.Identificador(proveedor) + " WHERE " + ServicioKactus.Identificador((string)this.Columnas(proveedor)[0]);
        }

        /// <summary>
        /// Las filas de la consulta, cada una un object[] (null por NULL), a lo más maximo cuando es 0 o más.
        /// </summary>
        private object[] Consultar(string sql, object[] argumentos, int maximo)
        {
            List<object> filas = new List<object>();
            using (SqliteCommand comando = this.Comando(sql, argumentos))
            using (SqliteDataReader lector = comando.ExecuteReader())
            {
                while ((maximo < 0 || filas.Count < maximo) && lector.Read())
                {
                    object[] fila = new object[lector.FieldCount];
                    lector.GetValues(fila);
                    filas.Add(fila.Select(valor => valor is DBNull ? null : valor).ToArray());
                }
            }
            return filas.ToArray();
        }

        private int Ejecutar(string sql, object[] argumentos)
        {
            using (SqliteCommand comando = this.Comando(sql, argumentos))
            {
                return comando.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Los argumentos van como @p1, @p2, …; la empresa de la sesión como @empresa.
        /// </summary>
        private SqliteCommand Comando(string sql, object[] argumentos)
        {
            SqliteCommand comando = this.conexion.CreateCommand();
            comando.CommandText = sql;
            comando.Parameters.AddWithValue("@empresa", this.empresa ?? DBNull.Value);
            for (int i = 0; argumentos != null && i < argumentos.Length; i++)
            {
                comando.Parameters.AddWithValue("@p" + (i + 1), argumentos[i] ?? DBNull.Value);
            }
            return comando;
        }

        private static string Identificador(string nombre)
        {
            return "\"" + nombre.Replace("\"", "\"\"") + "\"";
        }

        private static string Marcadores(int cantidad)
        {
            return string.Join(", ", Enumerable.Range(1, cantidad).Select(i => "@p" + i));
        }
    }
}
