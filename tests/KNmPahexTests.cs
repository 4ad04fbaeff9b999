using System;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.ServiceModel;
using AppServer;
using KNmPahexBD;
using Midas;
using Xunit;

namespace KNmPahexBD.Tests
{
    /// <summary>
    /// Each test talks to its own stand-in application server, opened in-process on a free
    /// loopback port, through KNmPahex as a client uses it.
    /// </summary>
    public class KNmPahexTests : IDisposable
    {
        /// <summary>
        /// Kept so that Reconectar can reopen the host on the very port the client was already
        /// pointed at.
        /// </summary>
        private readonly int puerto;
        /// <summary>
        /// Not readonly because Reconectar swaps in a new host on the same port.
        /// </summary>
        private ServiceHost host;
        private readonly KNmPahex cliente = new KNmPahex();
        /// <summary>
        /// The same client object seen through IAppServer, which is how the AS_ members are called
        /// here, as in the example client.
        /// </summary>
        private IAppServer Datos { get { return cliente; } }

        public KNmPahexTests()
        {
            // Port 0 lets the system choose a free port; the listener is stopped at once so that
            // Servidor.Abrir can bind it.
            TcpListener libre = new TcpListener(IPAddress.Loopback, 0);
            libre.Start();
            puerto = ((IPEndPoint)libre.LocalEndpoint).Port;
            libre.Stop();
            // These two names are all AS_GetProviderNames lists ("empleados,nomina"), and
            // Proveedor rejects any other name, such as "otro" below.
            host = Servidor.Abrir(puerto, "empleados", "nomina");
            cliente.Set_Appserver("localhost", puerto.ToString());
        }

        public void Dispose()
        {
            // The client is disposed first, then the host is aborted, which drops its sessions
            // without waiting for them to close.
            cliente.Dispose();
            host.Abort();
        }

        private int Login(string usuario, string clave, out object datos, out string error)
        {
            return cliente.ProgramLogin(new object[] { usuario, clave }, out datos, out error);
        }

        private void Login()
        {
            object datos;
            string error;
            // Both values are non-empty, so Servidor sets usuario and answers 0. Every later call
            // on that session needs this, since Sesion throws while usuario is null.
            Assert.Equal(0, Login("ana", "secreto", out datos, out error));
        }

        /// <summary>
        /// Drops every open connection the way an idle timeout would: a new host on the same port.
        /// </summary>
        private void Reconectar()
        {
            // The new host creates fresh per-session Servidor instances with usuario null, so the
            // client's next call lands on a session that has no login.
            host.Abort();
            host = Servidor.Abrir(puerto, "empleados", "nomina");
        }

        [Fact]
        public void SetAppserverAndProgramLogin_AnswerTheServersDataOrItsErrorText()
        {
            object datos;
            string error;
            Assert.Equal(0, Login("ana", "secreto", out datos, out error));
            Assert.Equal(new object[] { "ana" }, datos);
            Assert.Equal("", error);

            Assert.Equal(1, Login("ana", "", out datos, out error));
            // Servidor checks the user before the password, so "ana" with an empty password gives
            // this text; an empty user would give "Falta el usuario".
            Assert.Equal("Falta la contraseña del usuario ana", error);

            // A lone string in place of an object array is expected to fail with COMException
            // rather than be sent.
            Assert.Throws<COMException>(() => cliente.ProgramLogin("ana", out datos, out error));

            Reconectar();
            // ProgramLogin is not retried after the drop: it answers 1 with an error text instead
            // of throwing.
            Assert.Equal(1, Login("ana", "secreto", out datos, out error));
            Assert.NotEqual("", error);
        }

        [Fact]
        public void Generic_AnswersTheServersResultAndData_AndSendsDBNullAsOneEmptyItem()
        {
            Login();
            object datos;
            Assert.Equal(2, cliente.Generic(new object[] { "a", "b" }, out datos));
            // Servidor puts usuario, empresa and the comma-joined exits ahead of the inputs, here
            // "ana", "", "". The result 2 is the input count.
            Assert.Equal(new object[] { "ana", "", "", "a", "b" }, datos);

            // DBNull is expected to arrive as a one-item array holding "", so the count is 1 and
            // one "" follows the three session fields.
            Assert.Equal(1, cliente.Generic(DBNull.Value, out datos));
            Assert.Equal(new object[] { "ana", "", "", "" }, datos);
        }

        [Fact]
        public void BuscarFechaServidor_AnswersTheServersDate()
        {
            Login();
            // The one-minute margin on both sides allows for the call's duration; both ends read
            // the same clock.
            Assert.InRange(cliente.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void ActualizarSalidas_RecordsTheProgramsExit()
        {
            Login();
            cliente.ActualizarSalidas("NM001");
            cliente.ActualizarSalidas("NM002");
            object datos;
            cliente.Generic(new object[0], out datos);
            // Item 2 is the exits list, joined with "," in the order the calls were made.
            Assert.Equal("NM001,NM002", ((object[])datos)[2]);
        }

        [Fact]
        public void BuscarPathProgramaArreglo_AnswersAPathForEachProgram()
        {
            Login();
            object datos;
            cliente.BuscarPathProgramaArreglo(new object[] { "NM001", "NM002" }, "p=1", "A", "ana", out datos);
            // Each path is type/user/program?params, built item by item in input order.
            Assert.Equal(new object[] { "A/ana/NM001?p=1", "A/ana/NM002?p=1" }, datos);
        }

        [Fact]
        public void GenerarRMT_AnswersTheServersResult()
        {
            Login();
            Assert.Equal(3, cliente.GenerarRMT(new object[] { "2026", "12", "1" }));
        }

        [Fact]
        public void AsignaEmpresa_SetsTheSessionsCompany()
        {
            Login();
            cliente.AsignaEmpresa(new object[] { "EMP01" });
            object datos;
            cliente.Generic(new object[0], out datos);
            // Item 1 is the company, which stays set for later calls in the same session.
            Assert.Equal("EMP01", ((object[])datos)[1]);
        }

        [Fact]
        public void EjecutarSQL_AnswersResultDataAndErrorText()
        {
            Login();
            object datos;
            string error;
            Assert.Equal(0, cliente.EjecutarSQL(new object[] { "select 1", "x" }, out datos, out error));
            Assert.Equal(new object[] { "select 1", "x" }, datos);
            Assert.Equal("", error);

            // Only the first item is checked. Empty gives 1 and the fixed text, while success
            // echoes the whole input back as data.
            Assert.Equal(1, cliente.EjecutarSQL(new object[] { "" }, out datos, out error));
            Assert.Equal("Falta el texto SQL", error);
        }

        [Fact]
        public void ProviderReads_AnswerTheServersData()
        {
            Login();
            int recs;
            object parametros = new object[] { "a", "b" }, propietario = "o";
            Assert.Equal("empleados,nomina", Datos.AS_GetProviderNames());
            Assert.Equal("empleados|o", Datos.AS_GetParams("empleados", ref propietario));
            // Unir joins the provider and arguments with "|" and array items with ",". RecsOut is
            // the Params length, 2.
            Assert.Equal("empleados|10|0|select|a,b|o", Datos.AS_GetRecords("empleados", 10, out recs, 0, "select", ref parametros, ref propietario));
            Assert.Equal(2, recs);
            Assert.Equal("nomina|fila|1|o", Datos.AS_RowRequest("nomina", "fila", 1, ref propietario));
            Assert.Equal("nomina|a,b", Datos.AS_DataRequest("nomina", new object[] { "a", "b" }));
        }

        [Fact]
        public void ProviderReads_NormalizeNullCommandTextDBNullAndSingleValues()
        {
            Login();
            int recs;
            object parametros = DBNull.Value, propietario = "o";
            // A null CommandText gives an empty field, and DBNull Params arrive as one empty item,
            // so recs is 1. The ref Params is expected to come back as "", not as the value passed
            // in.
            Assert.Equal("empleados|5|0|||o", Datos.AS_GetRecords("empleados", 5, out recs, 0, null, ref parametros, ref propietario));
            Assert.Equal(1, recs);
            Assert.Equal("", parametros);

            parametros = "x";
            // A single value is wrapped in a one-item array, so recs is again 1, and "x" fills the
            // params field.
            Assert.Equal("empleados|5|0|select|x|o", Datos.AS_GetRecords("empleados", 5, out recs, 0, "select", ref parametros, ref propietario));
            Assert.Equal(1, recs);
            Assert.Equal("", parametros);

            // DBNull data gives an empty field after the provider name.
            Assert.Equal("nomina|", Datos.AS_DataRequest("nomina", DBNull.Value));
        }

        [Fact]
        public void ProviderWrites_ApplyUpdatesAndExecute()
        {
            Login();
            int errores;
            object propietario = "o";
            // Servidor returns null for a non-empty byte delta; the client is expected to hand
            // that back as DBNull.Value.
            Assert.Equal(DBNull.Value, Datos.AS_ApplyUpdates("nomina", new byte[] { 1 }, 0, out errores, ref propietario));
            Assert.Equal(0, errores);
            // An empty delta counts as one error, and the text names the provider.
            Assert.Equal("No hay cambios que aplicar en nomina", Datos.AS_ApplyUpdates("nomina", new byte[0], 0, out errores, ref propietario));
            Assert.Equal(1, errores);

            object parametros = "p";
            Datos.AS_Execute("empleados", "delete", ref parametros, ref propietario);
            // AS_Execute answers only through OwnerData, so propietario is overwritten with
            // provider|command|params.
            Assert.Equal("empleados|delete|p", propietario);
        }

        /// <summary>
        /// Mono's WCF reports a call on a dropped session as TimeoutException, not as a
        /// CommunicationException. On a timeout AS_GetRecords replays the login and answers, while
        /// AS_ApplyUpdates and EjecutarSQL replay the login but do not resend, as the server may
        /// already have done the work: the caller is told, and its next call answers.
        /// </summary>
        [Fact]
        public void RetryingCalls_OnADroppedConnection_ReplayTheLoginAndAnswer()
        {
            Login();
            int numero;
            string error;
            object datos, parametros = "x", propietario = "o";
            Reconectar();
            // The record text comes back despite the dropped session, so the client must replay
            // the credentials of the login at the start of this test.
            Assert.Equal("empleados|1|0|select|x|o", Datos.AS_GetRecords("empleados", 1, out numero, 0, "select", ref parametros, ref propietario));
            Reconectar();
            Assert.EndsWith("por favor ingrese nuevamente", Assert.Throws<COMException>(() => Datos.AS_ApplyUpdates("empleados", new byte[] { 1 }, 0, out numero, ref propietario)).Message);
            // This answers because the replayed login left the new session logged in.
            Assert.Equal(DBNull.Value, Datos.AS_ApplyUpdates("empleados", new byte[] { 1 }, 0, out numero, ref propietario));
            Reconectar();
            Assert.EndsWith("por favor ingrese nuevamente", Assert.Throws<COMException>(() => cliente.EjecutarSQL(new object[] { "select 1" }, out datos, out error)).Message);
            Assert.Equal(0, cliente.EjecutarSQL(new object[] { "select 1" }, out datos, out error));
        }

        [Fact]
        public void RetryingCalls_WhenTheReplayedLoginIsRefused_ThrowTheServersErrorText()
        {
            object datos;
            string error;
            Login();
            // This refused login, with an empty password, becomes the login the client replays
            // after Reconectar, so the replay fails with the server's own text.
            Login("ana", "", out datos, out error);
            Reconectar();
            object parametros = "x", propietario = "o";
            int numero;
            COMException e = Assert.Throws<COMException>(() => Datos.AS_GetRecords("empleados", 1, out numero, 0, "", ref parametros, ref propietario));
            Assert.Equal("Falta la contraseña del usuario ana", e.Message);
        }

        [Fact]
        public void Errors_ReachTheCallerAsCOMExceptionWithTheServersMessage()
        {
            object propietario = "o";
            // Before any login, Sesion throws a FaultException; its text reaches the caller inside
            // a COMException.
            Assert.Contains("No hay un inicio de sesión", Assert.Throws<COMException>(() => cliente.BuscarFechaServidor()).Message);
            Login();
            Assert.Equal("Proveedor desconocido: otro", Assert.Throws<COMException>(() => Datos.AS_GetParams("otro", ref propietario)).Message);
            Assert.Equal("Falta la empresa", Assert.Throws<COMException>(() => cliente.AsignaEmpresa(new object[] { "" })).Message);

            Reconectar();
            object datos;
            string mensaje = Assert.Throws<COMException>(() => cliente.Generic(new object[0], out datos)).Message;
            // Generic does not replay the login: after the drop, its message starts with a
            // "System." type name and ends with the idle-timeout text.
            Assert.StartsWith("System.", mensaje);
            Assert.EndsWith("El tiempo de inactividad ha sido superado, por favor ingrese nuevamente", mensaje);
        }

        [Fact]
        public void Dispose_DoesNothingBeforeSetAppserver_AndAbortsAFaultedChannel()
        {
            // A client never given Set_Appserver disposes without throwing.
            new KNmPahex().Dispose();

            Login();
            Reconectar();
            // The call on the dropped session is expected to fault the channel. The Dispose after
            // it, and the second one in the class Dispose, must then both pass without throwing.
            Assert.Throws<COMException>(() => cliente.BuscarFechaServidor());
            cliente.Dispose();
        }
    }
}
