/*
 * Runs KNmQuatanix end to end against ServidorTcp. Each Iniciar call builds its own in-memory
 * database and listens on a free port, so tests can change data without affecting one another.
 * Conectar only points the component at the server. Ingresar also logs in and asserts success,
 * because the service rejects every call other than ProgramLogin until a login succeeds. Server
 * errors are expected to reach the caller as COMException carrying the fault text.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using KactusAppServer;
using KNmQuatanixBD;
using Midas;
using Xunit;

namespace KNmQuatanixBD.Tests
{
    /// <summary>
    /// Cada prueba inicia el servidor de aplicaciones (stand-in) en un puerto libre y llama a KNmQuatanix como un cliente COM.
    /// </summary>
    public class KNmQuatanixTests
    {
        /// <summary>
        /// ServidorTcp never sends this text: an idle session is simply closed. The inactivity test
        /// only checks that a COMException message ends with it.
        /// </summary>
        private const string Inactividad = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        private static KNmQuatanix Conectar(int segundosInactividad = 600)
        {
            KNmQuatanix componente = new KNmQuatanix();
            // Port 0 makes Iniciar take a free port and return it. The service name is not
            // checked, because the stub drops the via record unread.
            componente.Set_Appserver("localhost:" + ServidorTcp.Iniciar(0, segundosInactividad), "KNmQuatanixWCF");
            return componente;
        }

        private static KNmQuatanix Ingresar(int segundosInactividad = 600)
        {
            KNmQuatanix componente = KNmQuatanixTests.Conectar(segundosInactividad);
            object datos;
            string error;
            // ADMIN/kactus is the login that the usuarios table is expected to accept.
            Assert.Equal(0, componente.ProgramLogin(new object[] { "ADMIN", "kactus" }, out datos, out error));
            return componente;
        }

        [Fact]
        public void ProgramLogin_ConLaClaveIngresa_YConOtraDevuelveElError()
        {
            KNmQuatanix componente = KNmQuatanixTests.Conectar();
            object datos;
            string error;
            // A failed login leaves the session without a user, so the second, correct attempt on
            // the same component still succeeds.
            Assert.Equal(1, componente.ProgramLogin(new object[] { "ADMIN", "otra" }, out datos, out error));
            Assert.Equal("Usuario o clave no válidos", error);
            Assert.Equal(0, componente.ProgramLogin(new object[] { "ADMIN", "kactus" }, out datos, out error));
            // The row holds cod_usua, nom_usua and tip_usua, in the order ProgramLogin selects
            // them.
            Assert.Equal(new object[] { "ADMIN", "Administrador", "A" }, datos);
            Assert.Equal("", error);
            componente.Dispose();
        }

        [Fact]
        public void IAppServer_LeeLosProveedores()
        {
            // KNmQuatanix is used here through its IAppServer interface, as a COM client would
            // call it.
            IAppServer servidor = KNmQuatanixTests.Ingresar();
            object propietario = null;
            // The table names come from sqlite_master ordered by name and are joined with commas.
            Assert.Equal("empleados,empresas,programas,usuarios", servidor.AS_GetProviderNames());
            Assert.Equal(new object[] { "cod_empl", "cod_empr", "nom_empl", "salario" }, servidor.AS_GetParams("empleados", ref propietario));
            object parametros = DBNull.Value;
            int cantidad;
            // Count 2 caps the rows in Consultar, and a null CommandText selects the whole table.
            // SQLite integers arrive as long (100L) and reals as double.
            object[] filas = (object[])servidor.AS_GetRecords("empleados", 2, out cantidad, 0, null, ref parametros, ref propietario);
            Assert.Equal(2, cantidad);
            Assert.Equal(new object[] { 100L, 1L, "Ana Pérez", 2500000.0 }, filas[0]);
            parametros = new object[] { 2 };
            // The single parameter is bound as @p1. Company 2 has one employee, whose NULL salario
            // comes back as null rather than DBNull.
            filas = (object[])servidor.AS_GetRecords("empleados", -1, out cantidad, 0, "SELECT nom_empl, salario FROM empleados WHERE cod_empr = @p1", ref parametros, ref propietario);
            Assert.Equal(new object[] { new object[] { "Marta Ruiz", null } }, filas);
            // RowRequest matches on the first column (cod_empl). A key with no row, such as 999,
            // gives null.
            Assert.Equal(new object[] { 101L, 1L, "Luis Gómez", 1800000.0 }, servidor.AS_RowRequest("empleados", 101, 0, ref propietario));
            Assert.Null(servidor.AS_RowRequest("empleados", 999, 0, ref propietario));
            // The test expects the rows in table order, 100 before 200, not in the order the keys
            // were passed.
            filas = (object[])servidor.AS_DataRequest("empleados", new object[] { 200, 100 });
            Assert.Equal(new object[] { 100L, 200L }, filas.Select(fila => ((object[])fila)[0]));
        }

        [Fact]
        public void IAppServer_EscribeEnLosProveedores()
        {
            IAppServer servidor = KNmQuatanixTests.Ingresar();
            object propietario = null;
            int errores;
            // When no row fails, the service returns null, and the caller is expected to see
            // DBNull.Value.
            Assert.Equal(DBNull.Value, servidor.AS_ApplyUpdates("empleados", new object[] { new object[] { 300, 2, "Nuevo Empleado", 1000.0 } }, -1, out errores, ref propietario));
            Assert.Equal(0, errores);
            Assert.Equal("Nuevo Empleado", ((object[])servidor.AS_RowRequest("empleados", 300, 0, ref propietario))[2]);
            object[] fallida = new object[] { 302, 2, null, null };
            // Each row is inserted on its own with no enclosing transaction. The row with null
            // values is expected to be rejected and returned, while the row for 301 stays written.
            object resultado = servidor.AS_ApplyUpdates("empleados", new object[] { new object[] { 301, 2, "Otro", null }, fallida }, -1, out errores, ref propietario);
            Assert.Equal(1, errores);
            Assert.Equal(new object[] { fallida }, resultado);
            Assert.NotNull(servidor.AS_RowRequest("empleados", 301, 0, ref propietario));
            // AS_Execute binds the array items as @p1 and @p2. The provider name is not used by
            // the service.
            object parametros = new object[] { 5000.0, 100 };
            servidor.AS_Execute("empleados", "UPDATE empleados SET salario = @p1 WHERE cod_empl = @p2", ref parametros, ref propietario);
            Assert.Equal(5000.0, ((object[])servidor.AS_RowRequest("empleados", 100, 0, ref propietario))[3]);
        }

        [Fact]
        public void ServiciosDelServidor_FechaEmpresaSalidasYRutas()
        {
            KNmQuatanix componente = KNmQuatanixTests.Ingresar();
            // Client and server run on the same machine, so the server date must fall within a
            // minute of the local clock.
            Assert.InRange(componente.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
            object datos;
            string error;
            // After AsignaEmpresa, every later command in the session binds @empresa to 2, which
            // leaves one employee.
            componente.AsignaEmpresa(new object[] { 2 });
            Assert.Equal(0, componente.EjecutarSQL(new object[] { "SELECT nom_empl FROM empleados WHERE cod_empr = @empresa" }, out datos, out error));
            Assert.Equal(new object[] { new object[] { "Marta Ruiz" } }, datos);
            componente.ActualizarSalidas("NMNOMINA");
            componente.ActualizarSalidas("NMNOMINA");
            // Two ActualizarSalidas calls give 2, so NMNOMINA starts at 0.
            componente.EjecutarSQL(new object[] { "SELECT salidas FROM programas WHERE cod_prog = @p1", "NMNOMINA" }, out datos, out error);
            Assert.Equal(new object[] { new object[] { 2L } }, datos);
            // A code with no program yields null in its position, so the output keeps one entry
            // per requested code.
            componente.BuscarPathProgramaArreglo(new object[] { "NMEMPLEA", "NOEXISTE", "NMNOMINA" }, "", "A", "ADMIN", out datos);
            Assert.Equal(new object[] { @"C:\Kactus\Nomina\NmEmplea.exe", null, @"C:\Kactus\Nomina\NmNomina.exe" }, datos);
        }

        [Fact]
        public void SqlYProcesos_DevuelvenFilasYErrores()
        {
            KNmQuatanix componente = KNmQuatanixTests.Ingresar();
            object datos;
            string error;
            // Only employee 100 (2500000) is above 2000000. Employee 101 earns 1800000.
            Assert.Equal(0, componente.EjecutarSQL(new object[] { "SELECT cod_empl FROM empleados WHERE salario > @p1", 2000000 }, out datos, out error));
            Assert.Equal(new object[] { new object[] { 100L } }, datos);
            // EjecutarSQL turns the SQLite error into a return value of 1 plus the message,
            // instead of throwing.
            Assert.Equal(1, componente.EjecutarSQL(new object[] { "SELECT * FROM nada" }, out datos, out error));
            Assert.Contains("no such table: nada", error);
            // Procesar returns the number of changed rows. Company 1 has two employees (100 and
            // 101), so the result is 2.
            Assert.Equal(0, componente.Procesar(new object[] { "UPDATE empleados SET salario = salario + @p1 WHERE cod_empr = @p2", 100, 1 }, out datos, out error));
            Assert.Equal(new object[] { 2 }, datos);
            Assert.Equal(1, componente.Procesar(new object[] { "UPDATE nada SET x = 1" }, out datos, out error));
            Assert.Contains("no such table: nada", error);
            Assert.Equal(2, componente.Generic(new object[] { "SELECT * FROM empresas" }, out datos));
            Assert.Equal(2, ((object[])datos).Length);
            // Employees 100, 101 and 200 all match, so 3 rows are deleted.
            Assert.Equal(3, componente.GenerarRMT(new object[] { "DELETE FROM empleados WHERE cod_empl >= @p1", 100 }));
        }

        [Fact]
        public void SesionInactiva_ConectaEIngresaDeNuevo()
        {
            // Each component gets its own server with a 1-second idle limit. The 2-second sleep
            // below lets every server close its connection.
            KNmQuatanix[] componentes = Enumerable.Range(0, 3).Select(i => KNmQuatanixTests.Ingresar(1)).ToArray();
            Thread.Sleep(2000);
            object parametros = DBNull.Value;
            object propietario = null;
            int cantidad;
            // After the timeout, the test expects this call and the EjecutarSQL below to succeed,
            // while Generic on the third component must fail with the inactivity text.
            componentes[0].AS_GetRecords("empresas", -1, out cantidad, 0, "", ref parametros, ref propietario);
            Assert.Equal(2, cantidad);
            object datos;
            string error;
            Assert.Equal(0, componentes[1].EjecutarSQL(new object[] { "SELECT 1" }, out datos, out error));
            Assert.Equal(new object[] { new object[] { 1L } }, datos);
            COMException excepcion = Assert.Throws<COMException>(() => componentes[2].Generic(new object[] { "SELECT 1" }, out datos));
            Assert.EndsWith(Inactividad, excepcion.Message);
        }

        [Fact]
        public void ErroresDelServidor_LleganComoCOMException()
        {
            KNmQuatanix componente = KNmQuatanixTests.Conectar();
            // Validar's fault text for a session without a login arrives unchanged as the
            // COMException message.
            Assert.Equal("La sesión no ha ingresado: llame primero a ProgramLogin", Assert.Throws<COMException>(() => componente.BuscarFechaServidor()).Message);
            object datos;
            string error;
            componente.ProgramLogin(new object[] { "ADMIN", "kactus" }, out datos, out error);
            // Company 9 is not in empresas, so AsignaEmpresa faults and leaves the session's
            // company unchanged.
            Assert.Equal("La empresa 9 no existe", Assert.Throws<COMException>(() => componente.AsignaEmpresa(new object[] { 9 })).Message);
            componente.Dispose();
            // After Dispose, any call is expected to fail with a COMException.
            Assert.Throws<COMException>(() => componente.BuscarFechaServidor());
        }
    }
}
