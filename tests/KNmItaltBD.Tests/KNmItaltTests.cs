using System;
using System.Runtime.InteropServices;
using AppServer;
using Xunit;

namespace KNmItaltBD.Tests
{
    /// <summary>
    /// Each test drives KNmItalt as a COM client does, against the stand-in application server
    /// started in-process on a free loopback port.
    /// </summary>
    public class KNmItaltTests : IDisposable
    {
        private const string Inactividad = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        private readonly ServidorAplicaciones servidor = new ServidorAplicaciones();
        private readonly KNmItalt cliente = new KNmItalt();

        public KNmItaltTests()
        {
            // Port 0 lets the listener pick a free port; Puerto reads it back, so it is only valid
            // after Iniciar.
            servidor.Iniciar(0);
            cliente.Set_Appserver("localhost", servidor.Puerto.ToString());
        }

        public void Dispose()
        {
            cliente.Dispose();
            servidor.Detener();
        }

        private void Ingresar()
        {
            object datos;
            string error;
            Assert.Equal(0, cliente.ProgramLogin(new object[] { "ana" }, out datos, out error));
        }

        [Fact]
        public void ProgramLogin_AceptaUnUsuarioYRechazaUnoVacio()
        {
            object datos;
            string error;
            Assert.Equal(0, cliente.ProgramLogin(new object[] { "ana", 7 }, out datos, out error));
            Assert.Equal(new object[] { "ana", 7 }, datos);
            Assert.Equal("", error);

            Assert.Equal(1, cliente.ProgramLogin(new object[] { "" }, out datos, out error));
            Assert.Equal("Usuario no válido", error);
            Assert.Equal(1, servidor.Logins);
        }

        [Fact]
        public void Generic_DevuelveLosDatosYSuCantidad()
        {
            Ingresar();
            object datos;
            Assert.Equal(2, cliente.Generic(new object[] { "a", 2 }, out datos));
            Assert.Equal(new object[] { "a", 2 }, datos);
        }

        [Fact]
        public void BuscarFechaServidor_DaLaHoraDelServidor()
        {
            Ingresar();
            Assert.InRange(cliente.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void ActualizarSalidasYAsignaEmpresa_LleganAlServidor()
        {
            Ingresar();
            cliente.ActualizarSalidas("NOMINA");
            cliente.AsignaEmpresa(new object[] { "E01" });
            // Both calls return nothing, so the server's queue and field are the only way to see
            // that they arrived.
            Assert.Equal(new[] { "NOMINA" }, servidor.ProgramasActualizados);
            Assert.Equal("E01", servidor.Empresa);
        }

        [Fact]
        public void BuscarPathProgramaArreglo_DaUnTextoPorPrograma()
        {
            Ingresar();
            object datos;
            cliente.BuscarPathProgramaArreglo(new object[] { "P1", "P2" }, "x", "A", "ana", out datos);
            Assert.Equal(new object[] { "P1 x A ana", "P2 x A ana" }, datos);
        }

        [Fact]
        public void GenerarRMT_DevuelveLaCantidad()
        {
            Ingresar();
            Assert.Equal(3, cliente.GenerarRMT(new object[] { 1, 2, 3 }));
        }

        [Fact]
        public void EjecutarSQL_EjecutaORechazaUnaSentenciaVacia()
        {
            Ingresar();
            object datos;
            string error;
            Assert.Equal(0, cliente.EjecutarSQL(new object[] { "select 1" }, out datos, out error));
            Assert.Equal(new object[] { "select 1" }, datos);

            Assert.Equal(1, cliente.EjecutarSQL(new object[] { "" }, out datos, out error));
            Assert.Equal("La sentencia SQL está vacía", error);
        }

        [Fact]
        public void Proveedores_GuardanYLeenLosDatos()
        {
            Ingresar();
            int errores, registros;
            object dueno = "", parametros = new object[] { "p" };
            Assert.Equal(DBNull.Value, cliente.AS_ApplyUpdates("Empleados", new object[] { "ana", 30 }, 0, out errores, ref dueno));
            Assert.Equal(0, errores);

            object leidos = cliente.AS_GetRecords("Empleados", -1, out registros, 0, "select", ref parametros, ref dueno);
            Assert.Equal(new object[] { new object[] { "ana", 30 }, "select", new object[] { "p" } }, leidos);
            Assert.Equal(1, registros);
            Assert.Equal(new object[] { "ana", 30 }, cliente.AS_GetParams("Empleados", ref dueno));
            // Provider names come back as one comma-joined, sorted string, and only Empleados
            // holds data here.
            Assert.Equal("Empleados", cliente.AS_GetProviderNames());
        }

        [Fact]
        public void PedidosDeProveedor_DevuelvenLoEnviado()
        {
            Ingresar();
            object dueno = "", parametros = "";
            Assert.Equal(new object[] { "d" }, cliente.AS_DataRequest("Empleados", new object[] { "d" }));
            Assert.Equal("fila", cliente.AS_RowRequest("Empleados", "fila", 0, ref dueno));
            cliente.AS_Execute("Empleados", "delete", ref parametros, ref dueno);
            Assert.Equal("delete", parametros);
        }

        [Fact]
        public void Dispose_CierraElCanal()
        {
            Ingresar();
            cliente.Dispose();
            COMException ex = Assert.Throws<COMException>(() => cliente.GenerarRMT(new object[] { 1 }));
            Assert.Contains("System.ObjectDisposedException", ex.Message);
        }

        [Fact]
        public void ValoresSinArreglo_SeEnvuelvenAntesDeEnviar()
        {
            Ingresar();
            object datos;
            // DBNull.Value goes out as the one-item array { "" }, so Generic returns its length,
            // 1, and echoes that array.
            Assert.Equal(1, cliente.Generic(DBNull.Value, out datos));
            Assert.Equal(new object[] { "" }, datos);
            Assert.Equal(new object[] { "" }, cliente.AS_DataRequest("Empleados", DBNull.Value));

            int registros;
            object dueno = "", parametros = DBNull.Value;
            // Nothing was stored under Empleados in this test, so the first item is null. A null
            // CommandText arrives as "", and DBNull Params arrive as { "" }.
            Assert.Equal(new object[] { null, "", new object[] { "" } }, cliente.AS_GetRecords("Empleados", -1, out registros, 0, null, ref parametros, ref dueno));
            parametros = 5;
            Assert.Equal(new object[] { null, "", new object[] { 5 } }, cliente.AS_GetRecords("Empleados", -1, out registros, 0, null, ref parametros, ref dueno));
            Assert.Equal("", parametros);

            COMException ex = Assert.Throws<COMException>(() => cliente.Generic("a", out datos));
            // A plain string is neither an array nor DBNull, and the client is expected to fail
            // with an InvalidCastException reported through a COMException.
            Assert.Contains("InvalidCastException", ex.Message);
        }

        [Fact]
        public void FaltaDelServidor_LlegaConSuTexto()
        {
            COMException ex = Assert.Throws<COMException>(() => cliente.BuscarFechaServidor());
            Assert.Equal("La sesión no está abierta, ingrese primero", ex.Message);
        }

        [Fact]
        public void SesionPerdida_SeReconectaEIngresaDeNuevo()
        {
            Ingresar();
            servidor.CerrarSesiones();
            int registros;
            object dueno = "", parametros = "";
            // This is a read after the connection drops. The client is expected to reconnect, log
            // in again (Logins goes to 2) and resend the call, so the result arrives as if nothing
            // happened.
            object leidos = cliente.AS_GetRecords("Empleados", -1, out registros, 0, "select", ref parametros, ref dueno);
            Assert.Equal(new object[] { null, "select", new object[] { "" } }, leidos);
            Assert.Equal(2, servidor.Logins);

            // A write whose reply is lost is not sent again: the server may already have run it.
            servidor.CerrarSesiones();
            object datos;
            string error;
            COMException ex = Assert.Throws<COMException>(() => cliente.EjecutarSQL(new object[] { "select 1" }, out datos, out error));
            Assert.Equal("System.ServiceModel.CommunicationException  " + Inactividad, ex.Message);
            // The client still reconnects and logs in (3 logins), but the caller gets the
            // exception; the next call on the new session succeeds.
            Assert.Equal(3, servidor.Logins);
            Assert.Equal(0, cliente.EjecutarSQL(new object[] { "select 1" }, out datos, out error));

            servidor.CerrarSesiones();
            int errores;
            ex = Assert.Throws<COMException>(() => cliente.AS_ApplyUpdates("Empleados", new object[] { "ana" }, 0, out errores, ref dueno));
            Assert.Equal("System.ServiceModel.CommunicationException" + Inactividad, ex.Message);
            Assert.Equal(4, servidor.Logins);
            // The delta was not resent after the fourth login, so the server stored nothing under
            // Empleados.
            Assert.False(servidor.Datos.ContainsKey("Empleados"));
        }

        [Fact]
        public void SesionPerdida_SinReconexion()
        {
            Ingresar();
            servidor.CerrarSesiones();
            object datos;
            COMException ex = Assert.Throws<COMException>(() => cliente.Generic(new object[] { "a" }, out datos));
            // Generic is not retried either after the connection drops.
            Assert.Equal("System.ServiceModel.CommunicationException" + Inactividad, ex.Message);

            servidor.Detener();
            // Detener stops the listener, so the same port now refuses connections; Set_Appserver
            // points the client there afresh.
            cliente.Set_Appserver("localhost", servidor.Puerto.ToString());
            string error;
            Assert.Equal(1, cliente.ProgramLogin(new object[] { "ana" }, out datos, out error));
            Assert.Equal(0, datos);
            // A failed connection is reported through the return code 1, datos 0 and an error text
            // naming the port, not through an exception.
            Assert.Contains(servidor.Puerto.ToString(), error);
        }
    }
}
