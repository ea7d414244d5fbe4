using System;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceModel;
using Xunit;

namespace KNmConvaBD.Tests
{
    /// <summary>
    /// Each test opens the stand-in app server on a free port and drives KNmConva as a COM client does.
    /// </summary>
    public class KNmConvaTests : IDisposable
    {
        readonly int g_puerto;
        ServiceHost g_host;
        readonly KNmConva g_conva = new KNmConva();

        public KNmConvaTests()
        {
            // Binding port 0 lets the operating system pick a free port, and the listener is
            // stopped at once so the server host can bind that same port.
            TcpListener vLibre = new TcpListener(IPAddress.Loopback, 0);
            vLibre.Start();
            g_puerto = ((IPEndPoint)vLibre.LocalEndpoint).Port;
            vLibre.Stop();
            g_host = KNmConvaWCF.KNmConvaWCF.Abrir(g_puerto);
            g_conva.Set_Appserver("localhost", g_puerto.ToString());
        }

        public void Dispose()
        {
            // This runs again after Dispose_EndsTheChannel has already disposed the client, so a
            // second KNmConva.Dispose must not throw.
            g_conva.Dispose();
            g_host.Close();
        }

        int Login(string pUsuario, string pClave, out object pSalida, out string pError)
        {
            return g_conva.ProgramLogin(new object[] { pUsuario, pClave }, out pSalida, out pError);
        }

        [Fact]
        public void ProgramLogin_ReturnsUser_OrReasonWhenPasswordEmpty()
        {
            object vSalida;
            string vError;
            // The stub answers 1 with a reason that names the password when either credential is
            // empty, and it leaves the session logged out.
            Assert.Equal(1, Login("ana", "", out vSalida, out vError));
            Assert.Contains("password", vError);

            Assert.Equal(0, Login("ana", "secreto", out vSalida, out vError));
            // The first item of the login output is the user name, and the stub puts its session
            // id after it.
            Assert.Equal("ana", ((object[])vSalida)[0]);
        }

        void Entrar()
        {
            object vSalida;
            string vError;
            Assert.Equal(0, Login("ana", "secreto", out vSalida, out vError));
        }

        object[] Sql(params object[] pDatos)
        {
            object vSalida;
            string vError;
            Assert.Equal(0, g_conva.EjecutarSQL(pDatos, out vSalida, out vError));
            return (object[])vSalida;
        }

        /// <summary>
        /// Creates a table whose inserts keep the server busy for seconds, and gives the current
        /// channel a one-second timeout, so an insert times out after the server has applied it.
        /// </summary>
        void Lenta(string pTabla)
        {
            Sql("create table " + pTabla + " (ID integer)");
            // The recursive view yields the integers 1 to 20000000, and the trigger counts them
            // all after each inserted row.
            Sql("create view " + pTabla + "_N as with recursive N(X) as (select 1 union all select X + 1 from N where X < 20000000) select X from N");
            Sql("create trigger " + pTabla + "_T after insert on " + pTabla + " begin select count(*) from " + pTabla + "_N; end");
            // This reads KNmConva's private field com by name, so renaming that field makes
            // GetField return null and this line throw NullReferenceException.
            IContextChannel vCanal = (IContextChannel)typeof(KNmConva).GetField("com", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(g_conva);
            vCanal.OperationTimeout = TimeSpan.FromSeconds(1);
        }

        /// <summary>
        /// Reopening on the same port ends the client's session but keeps the static database, so
        /// the client's next call meets a lost session.
        /// </summary>
        void Reabrir()
        {
            g_host.Close();
            g_host = KNmConvaWCF.KNmConvaWCF.Abrir(g_puerto);
        }

        [Fact]
        public void Generic_ReturnsDataAndCount_DBNullAsOneEmptyItem()
        {
            Entrar();
            object vSalida;
            Assert.Equal(2, g_conva.Generic(new object[] { "a", 7 }, out vSalida));
            Assert.Equal(new object[] { "a", 7 }, vSalida);

            // The stub echoes its input and returns its length, so these checks show the client
            // sending DBNull as a one-item array that holds an empty string.
            Assert.Equal(1, g_conva.Generic(DBNull.Value, out vSalida));
            Assert.Equal(new object[] { "" }, vSalida);
        }

        [Fact]
        public void BuscarFechaServidor_ReturnsServerDate()
        {
            Entrar();
            Assert.InRange(g_conva.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void EjecutarSQL_RunsStatementsWithValues_ErrorReturnsOne()
        {
            Entrar();
            Sql("create table SQL4 (ID integer, NOMBRE text)");
            Sql("insert into SQL4 values (?, ?)", 1, "uno");
            Sql("insert into SQL4 values (?, ?)", 2, "dos");
            object[] vFilas = Sql("select ID, NOMBRE from SQL4 order by ID");
            // SQLite integers come back as long, so the expected rows use 1L and 2L, and an int 1
            // would not compare equal.
            Assert.Equal(new object[] { 1L, "uno" }, vFilas[0]);
            Assert.Equal(new object[] { 2L, "dos" }, vFilas[1]);

            object vSalida;
            string vError;
            // The misspelled keyword makes SQLite throw, and the stub turns that into a return of
            // 1 with the message rather than a fault.
            Assert.Equal(1, g_conva.EjecutarSQL(new object[] { "selec 1" }, out vSalida, out vError));
            Assert.Contains("syntax error", vError);

            Lenta("LENTA4");
            // The one-second timeout surfaces as a COMException.
            Assert.Throws<COMException>(() => g_conva.EjecutarSQL(new object[] { "insert into LENTA4 values (1)" }, out vSalida, out vError));
            // The count of 1 shows the server applied the timed-out insert once and the client did
            // not send it again.
            Assert.Equal(new object[] { 1L }, Sql("select count(*) from LENTA4")[0]);
        }

        [Fact]
        public void AsignaEmpresa_ActualizarSalidas_RecordsTheExit()
        {
            Entrar();
            g_conva.AsignaEmpresa(new object[] { "EMP5" });
            g_conva.ActualizarSalidas("PROG5");
            // The stub creates SALIDAS on first use and stores the logged-in user and the company
            // set just before, and PROG5 picks out this test's row.
            object[] vFila = (object[])Sql("select USUARIO, EMPRESA, PROGRAMA from SALIDAS where PROGRAMA = ?", "PROG5")[0];
            Assert.Equal(new object[] { "ana", "EMP5", "PROG5" }, vFila);
        }

        [Fact]
        public void BuscarPathProgramaArreglo_ReturnsPaths_NonArrayRaises()
        {
            Entrar();
            object vSalida;
            g_conva.BuscarPathProgramaArreglo(new object[] { "NM1", "NM2" }, "-x", "A", "ana", out vSalida);
            Assert.Equal(new object[] { "NM1.exe -x", "NM2.exe -x" }, vSalida);

            // Passing a string where an array is expected must surface as a COMException whose
            // message names InvalidCastException.
            COMException vError = Assert.Throws<COMException>(() => g_conva.BuscarPathProgramaArreglo("NM1", "-x", "A", "ana", out vSalida));
            Assert.Contains("InvalidCastException", vError.Message);
        }

        [Fact]
        public void GenerarRMT_ReturnsItemCount()
        {
            Entrar();
            Assert.Equal(3, g_conva.GenerarRMT(new object[] { "a", "b", "c" }));
        }

        [Fact]
        public void ProviderCalls_ApplyUpdatesThenReadBack()
        {
            Entrar();
            Sql("create table PROV8 (ID integer, NOMBRE text)");
            object vDueno = null;
            int vErrores;
            object vPaquete = "<NewDataSet><PROV8><ID>1</ID><NOMBRE>uno</NOMBRE></PROV8><PROV8><ID>2</ID><NOMBRE>dos</NOMBRE></PROV8></NewDataSet>";
            // The stub inserts one row per PROV8 element and returns null when no insert fails,
            // and the client hands that back as DBNull.Value.
            Assert.Equal(DBNull.Value, g_conva.AS_ApplyUpdates("PROV8", vPaquete, -1, out vErrores, ref vDueno));
            Assert.Equal(0, vErrores);
            Assert.Contains("PROV8", ((string)g_conva.AS_GetProviderNames()).Split(','));

            int vFilas;
            object vParams = DBNull.Value;
            // A null CommandText still yields both rows, as the stub does when it selects the
            // whole provider table. A Count of -1 keeps every row because the stub trims only when
            // Count is 0 or more.
            string vXml = (string)g_conva.AS_GetRecords("PROV8", -1, out vFilas, 0, null, ref vParams, ref vDueno);
            Assert.Equal(2, vFilas);
            Assert.Contains("<NOMBRE>uno</NOMBRE>", vXml);
            Assert.Contains("<NOMBRE>dos</NOMBRE>", vXml);

            vParams = 2;
            vXml = (string)g_conva.AS_GetRecords("PROV8", -1, out vFilas, 0, "select * from PROV8 where ID = ?", ref vParams, ref vDueno);
            Assert.Equal(1, vFilas);
            Assert.Contains("<NOMBRE>dos</NOMBRE>", vXml);
            // After the call the client has replaced the single parameter 2 with an empty string.
            Assert.Equal("", vParams);

            Assert.Null(g_conva.AS_GetParams("PROV8", ref vDueno));
            // The stub faults for a table that does not exist, and the client reports that fault
            // as a COMException.
            Assert.Throws<COMException>(() => g_conva.AS_GetParams("NOPE8", ref vDueno));
            // DBNull reaches the stub as one empty item, and joining that item gives an empty
            // string.
            Assert.Equal("", g_conva.AS_DataRequest("PROV8", DBNull.Value));
            Assert.Equal("fila", g_conva.AS_RowRequest("PROV8", "fila", 0, ref vDueno));

            Lenta("LENTA8");
            // As in EjecutarSQL, the timed-out insert raises, and the count below shows it was
            // applied exactly once.
            Assert.Throws<COMException>(() => g_conva.AS_ApplyUpdates("LENTA8", "<NewDataSet><LENTA8><ID>1</ID></LENTA8></NewDataSet>", -1, out vErrores, ref vDueno));
            Assert.Equal(new object[] { 1L }, Sql("select count(*) from LENTA8")[0]);
        }

        [Fact]
        public void AS_Execute_ChangesTable_SqlErrorRaises()
        {
            Entrar();
            Sql("create table EXE9 (ID integer)");
            object vDueno = null;
            object vParams = 9;
            g_conva.AS_Execute("EXE9", "insert into EXE9 values (?)", ref vParams, ref vDueno);
            Assert.Equal(new object[] { 9L }, Sql("select ID from EXE9")[0]);

            COMException vError = Assert.Throws<COMException>(() => g_conva.AS_Execute("EXE9", "insert into NOPE9 values (?)", ref vParams, ref vDueno));
            Assert.Contains("no such table", vError.Message);
        }

        [Fact]
        public void CallBeforeLogin_RaisesServerReason()
        {
            // A fresh client that has not logged in gets the stub's fault, and its reason appears
            // in the COMException message.
            COMException vError = Assert.Throws<COMException>(() => g_conva.BuscarFechaServidor());
            Assert.Contains("not logged in", vError.Message);
        }

        [Fact]
        public void LostSession_ReconnectsAndLogsInAgain_GenericReportsInactivity()
        {
            Entrar();
            Reabrir();
            object vSalida;
            string vTexto;
            // The first call after the session is lost raises, and the next Sql call succeeds
            // because the client has reconnected and logged in again.
            Assert.Throws<COMException>(() => g_conva.EjecutarSQL(new object[] { "select 1" }, out vSalida, out vTexto));
            Assert.Equal(new object[] { 1L }, Sql("select 1")[0]);

            Reabrir();
            int vFilas;
            object vParams = DBNull.Value, vDueno = null;
            // Unlike EjecutarSQL, AS_GetRecords succeeds on its first call after the session is
            // lost.
            g_conva.AS_GetRecords("X", -1, out vFilas, 0, "select 1 as UNO", ref vParams, ref vDueno);
            Assert.Equal(1, vFilas);

            Reabrir();
            // Generic does not recover after the session is lost and raises a COMException whose
            // message contains inactividad.
            COMException vError = Assert.Throws<COMException>(() => g_conva.Generic(new object[] { "a" }, out vSalida));
            Assert.Contains("inactividad", vError.Message);
        }

        [Fact]
        public void Dispose_EndsTheChannel()
        {
            Entrar();
            g_conva.Dispose();
            // Once disposed, the client raises a COMException instead of reaching the server.
            Assert.Throws<COMException>(() => g_conva.BuscarFechaServidor());
        }
    }
}
