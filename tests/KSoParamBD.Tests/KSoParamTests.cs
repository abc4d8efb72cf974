/*
 * Drives KSoParam against the AppServer program and checks what its members return, how service
 * faults turn into COMException with the service's message, how Dispose handles a closed or
 * dropped session, how AS_ members log in again after the server restarts, and how DBNull and
 * non-array arguments are passed. Most tests share one server through the class fixture, each
 * using its own provider name; tests that freeze, kill or restart a server start their own, so the
 * shared one keeps running.
 */
namespace KSoParamBD.Tests
{
    using System;
    using System.Diagnostics;
    using System.Reflection;
    using System.Runtime.InteropServices;
    using System.ServiceModel;
    using Xunit;

    public class KSoParamTests : IClassFixture<AppServerProcess>
    {
        private readonly AppServerProcess server;

        public KSoParamTests(AppServerProcess server)
        {
            this.server = server;
        }

        [Fact]
        public void ProgramLogin_ReturnsTheUser_OrAnErrorForAWrongPasswordOrATimeout()
        {
            KSoParam param = server.Connect();
            object dataOut;
            string error;
            Assert.Equal(0, param.ProgramLogin(new object[] { "ana", "secreto" }, out dataOut, out error));
            Assert.Equal(new object[] { "ana" }, (object[])dataOut);
            Assert.Equal(1, param.ProgramLogin(new object[] { "ana", "mala" }, out dataOut, out error));
            Assert.Equal("Usuario o contraseña incorrectos", error);
            using (var own = new AppServerProcess())
            {
                KSoParam stalled = own.Login();
                // The private field com is read by reflection to cut the channel's operation
                // timeout to one second, so the frozen server makes ProgramLogin time out and
                // report a nonzero result rather than throw or hang.
                var channel = (IContextChannel)typeof(KSoParam).GetField("com", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(stalled);
                channel.OperationTimeout = TimeSpan.FromSeconds(1);
                // kill -STOP freezes the process without closing its socket, so the call waits
                // until the timeout.
                Process.Start("kill", "-STOP " + own.Process.Id).WaitForExit();
                Assert.NotEqual(0, stalled.ProgramLogin(new object[] { "ana", "secreto" }, out dataOut, out error));
            }
        }

        [Fact]
        public void ApplyUpdates_ThenGetRecords_GivesTheRowsBack()
        {
            KSoParam param = server.Login();
            object ownerData = null;
            object parameters = new object[0];
            int errorCount, recsOut;
            // The server returns null, yet the client gives DBNull.Value; the delta is split on
            // newlines, so two rows are stored.
            Assert.Equal(DBNull.Value, param.AS_ApplyUpdates("dspApply", "1;Ana\n2;Luis", -1, out errorCount, ref ownerData));
            Assert.Equal("1;Ana\n2;Luis", param.AS_GetRecords("dspApply", -1, out recsOut, 0, "", ref parameters, ref ownerData));
            Assert.Equal(2, recsOut);
            // A count of 1 takes only the first row, so RecsOut is 1.
            Assert.Equal("1;Ana", param.AS_GetRecords("dspApply", 1, out recsOut, 0, "", ref parameters, ref ownerData));
            Assert.Equal(1, recsOut);
        }

        [Fact]
        public void ProviderMembers_AnswerFromTheProvidersRows()
        {
            KSoParam param = server.Login();
            object ownerData = null;
            object parameters = null;
            param.AS_Execute("dspProv", "7;Eva", ref parameters, ref ownerData);
            param.AS_Execute("dspProv", "8;Juan", ref parameters, ref ownerData);
            Assert.Contains("dspProv", ((string)param.AS_GetProviderNames()).Split(','));
            // RowRequest returns the first row starting with the given value, so 8 finds 8;Juan,
            // and GetParams gives the row count, 2.
            Assert.Equal("8;Juan", param.AS_RowRequest("dspProv", "8", 0, ref ownerData));
            Assert.Equal(2, param.AS_GetParams("dspProv", ref ownerData));
            Assert.Equal("a,b", param.AS_DataRequest("dspProv", new object[] { "a", "b" }));
        }

        [Fact]
        public void SessionMembers_ReachTheServiceWithTheSessionsState()
        {
            KSoParam param = server.Login();
            object dataOut;
            string error;
            Assert.Equal(2, param.Generic(new object[] { "x", 1 }, out dataOut));
            Assert.Equal(new object[] { "x", 1 }, (object[])dataOut);
            Assert.InRange(param.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
            param.ActualizarSalidas("NM0001");
            // ActualizarSalidas only prints on the server, so the check reads the next line from
            // the shared server's standard output, ending with the session's user.
            Assert.Equal("ActualizarSalidas NM0001 ana", server.Process.StandardOutput.ReadLine());
            param.AsignaEmpresa(new object[] { "EMP01" });
            param.BuscarPathProgramaArreglo(new object[] { "NM0001", "NM0002" }, "", "A", "ana", out dataOut);
            // Each path joins the company set by AsignaEmpresa, the user type, the user code and
            // the program with backslashes.
            Assert.Equal(new object[] { "EMP01\\A\\ana\\NM0001", "EMP01\\A\\ana\\NM0002" }, (object[])dataOut);
            Assert.Equal(3, param.GenerarRMT(new object[] { "a", "b", "c" }));
            Assert.Equal(0, param.EjecutarSQL(new object[] { "SELECT 1" }, out dataOut, out error));
            Assert.Equal(new object[] { "SELECT 1" }, (object[])dataOut);
            Assert.Equal(1, param.EjecutarSQL(new object[] { "" }, out dataOut, out error));
            Assert.Equal("La sentencia SQL está vacía", error);
        }

        [Fact]
        public void Dispose_ClosesTheSession_AndAbortsAFaultedOne()
        {
            object dataOut;
            KSoParam param = server.Login();
            // Once the session is disposed, any further call throws COMException.
            param.Dispose();
            Assert.Throws<COMException>(() => param.Generic(new object[] { "x" }, out dataOut));
            using (var own = new AppServerProcess())
            {
                KSoParam dropped = own.Login();
                KSoParam faulted = own.Login();
                // Killing this server drops both sessions at once; dropped is disposed after one
                // failed call and faulted after two, and Dispose must not throw in either case.
                own.Dispose();
                Assert.Throws<COMException>(() => dropped.Generic(new object[] { "x" }, out dataOut));
                dropped.Dispose();
                // The client faults the dropped session's channel on the second failed call.
                Assert.Throws<COMException>(() => faulted.Generic(new object[] { "x" }, out dataOut));
                Assert.Throws<COMException>(() => faulted.Generic(new object[] { "x" }, out dataOut));
                faulted.Dispose();
            }
        }

        [Fact]
        public void ServiceFaults_BecomeCOMExceptionsWithTheServiceMessage()
        {
            KSoParam param = server.Login();
            object ownerData = null;
            object parameters = DBNull.Value;
            int recsOut;
            // The provider does not exist on the server, and the server's exception message
            // reaches the client unchanged as the COMException message.
            var e = Assert.Throws<COMException>(() => param.AS_GetRecords("dspNoExiste", -1, out recsOut, 0, "", ref parameters, ref ownerData));
            Assert.Equal("El proveedor dspNoExiste no existe", e.Message);
            // A connection that never logged in fails the server's login check.
            e = Assert.Throws<COMException>(() => server.Connect().AS_GetProviderNames());
            Assert.Equal("La sesión no ha ingresado: llame primero a ProgramLogin", e.Message);
        }

        [Fact]
        public void DroppedSession_ASMembersReconnectAndReplayTheLogin_OthersDoNot()
        {
            using (var own = new AppServerProcess())
            {
                KSoParam param = own.Login();
                // The restarted process on the same port has lost every session and every
                // provider.
                own.Dispose();
                own.Start();
                object dataOut;
                object ownerData = null;
                object parameters = null;
                // A member outside the AS_ group fails with the inactivity message and does not
                // log in again.
                var e = Assert.Throws<COMException>(() => param.Generic(new object[] { "x" }, out dataOut));
                Assert.EndsWith("El tiempo de inactividad ha sido superado, por favor ingrese nuevamente", e.Message);
                // The failed AS_Execute stores nothing, as the empty provider list shows, yet the
                // next AS_ call succeeds, so by then the session has been reopened and logged in
                // again, and Generic then works on it too.
                Assert.Throws<COMException>(() => param.AS_Execute("dspDrop", "1;Ana", ref parameters, ref ownerData));
                Assert.Equal("", param.AS_GetProviderNames());
                Assert.Equal(1, param.Generic(new object[] { "x" }, out dataOut));
            }
        }

        [Fact]
        public void ArgumentRules_DBNullIsSentAsAnEmptyString_AndNonArraysFail()
        {
            KSoParam param = server.Login();
            object ownerData = null;
            object parameters = null;
            object dataOut;
            string error;
            int recsOut;
            param.AS_Execute("dspArgs", "1;Ana", ref parameters, ref ownerData);
            parameters = DBNull.Value;
            // A null CommandText and DBNull params are accepted, and params comes back as an empty
            // string because DBNull is sent as one.
            Assert.Equal("1;Ana", param.AS_GetRecords("dspArgs", -1, out recsOut, 0, null, ref parameters, ref ownerData));
            Assert.Equal("", parameters);
            // DBNull passed as the data array becomes a one-element array holding an empty string,
            // so Generic returns 1.
            Assert.Equal(1, param.Generic(DBNull.Value, out dataOut));
            Assert.Equal(new object[] { "" }, (object[])dataOut);
            Assert.Equal("", param.AS_DataRequest("dspArgs", DBNull.Value));
            // A plain string where an array is expected fails, as a COMException from ProgramLogin
            // and as an InvalidCastException from AS_DataRequest.
            Assert.Throws<COMException>(() => param.ProgramLogin("ana", out dataOut, out error));
            Assert.Throws<InvalidCastException>(() => param.AS_DataRequest("dspArgs", "a"));
        }
    }
}
